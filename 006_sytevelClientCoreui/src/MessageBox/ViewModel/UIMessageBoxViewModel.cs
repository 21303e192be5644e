/*
 * View model behind a custom WPF message box. Under the DevExpress POCO convention, setting
 * MessageBoxButton, MessageBoxImage, MessageBoxDefaultResult or IsUACElevationRequired runs the
 * matching On...Changed method, which derives the button visibility, default flags, icon and UAC
 * shield images the view binds to. Each button command records MessageBoxResult and closes the
 * window through CurrentWindowService. Close receives the closing event arguments and either turns
 * the close into Cancel or blocks it until a button was pressed. Subclasses hook in through the
 * empty OnOK, OnYes, OnNo, OnCancel and OnClosing methods.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.Win32;

namespace sytevel.Client.Core.ui.MessageBox.ViewModel
{
    [POCOViewModel()]
    public class UIMessageBoxViewModel : UIViewModel
    {
        /// <summary>
        /// Set when closing the window, not a button, triggers Cancel, so Cancel does not ask the
        /// service to close a window already closing and Close does not run Cancel twice.
        /// </summary>
        bool isClosing = false;

        /// <summary>
        /// The POCO type generated by ViewModelSource overrides these getters to return the
        /// services found for the view, preferring locally registered ones.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferLocal)]
        protected virtual ICurrentWindowService CurrentWindowService
        {
            get { return null; }
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferLocal)]
        protected virtual IUIMessageBoxService MessageBoxService
        {
            get { return null; }
        }

        #region Create
        /// <summary>
        /// Use Create rather than new so the generated type with change notification and service
        /// lookup is built.
        /// </summary>
        public static UIMessageBoxViewModel Create()
        {
            return ViewModelSource.Create(() => new UIMessageBoxViewModel());
        }
        #endregion Create

        #region Constructor
        public UIMessageBoxViewModel() : base()
        {
            this.Icon = "icon".GetImage();
            this.MessageBoxButton = System.Windows.MessageBoxButton.OK;
            // Called explicitly so the OK button is visible for the default button set.
            this.OnMessageBoxButtonChanged();
            this.MessageBoxImage = System.Windows.MessageBoxImage.None;
            this.MessageBoxResult = System.Windows.MessageBoxResult.None;
            this.MessageBoxDefaultResult = System.Windows.MessageBoxResult.None;
        }
        #endregion Constructor

        #region Commands
        /// <summary>
        /// The hook runs before the result is set, so OnOK still sees the previous
        /// MessageBoxResult.
        /// </summary>
        virtual public void OK()
        {
            this.OnOK();
            this.MessageBoxResult = System.Windows.MessageBoxResult.OK;
            this.CurrentWindowService.Close();
        }

        virtual public void Yes()
        {
            this.OnYes();
            this.MessageBoxResult = System.Windows.MessageBoxResult.Yes;
            this.CurrentWindowService.Close();
        }

        virtual public void No()
        {
            this.OnNo();
            this.MessageBoxResult = System.Windows.MessageBoxResult.No;
            this.CurrentWindowService.Close();
        }

        /// <summary>
        /// When reached from Close the window is already closing, so closing it again through the
        /// service is skipped.
        /// </summary>
        virtual public void Cancel()
        {
            this.OnCancel();
            this.MessageBoxResult = System.Windows.MessageBoxResult.Cancel;
            if (!this.isClosing) this.CurrentWindowService.Close();
        }

        /// <summary>
        /// With no result yet, a box that shows Cancel turns the close into Cancel once and returns
        /// before OnClosing; a box without Cancel sets e.Cancel so the window stays open. E.g.
        /// closing an OKCancel box from its title bar gives Cancel, while on a YesNo box it does
        /// nothing. Once a result exists, OnClosing runs.
        /// </summary>
        public void Close(CancelEventArgs e)
        {
            if (this.MessageBoxResult == MessageBoxResult.None)
            {
                if (this.IsCancelVisible && !this.isClosing)
                {
                    this.isClosing = true;
                    this.Cancel();
                    return;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            this.OnClosing();
        }
        #endregion Commands

        #region Properties
        virtual public MessageBoxResult MessageBoxResult { get; protected set; }

        virtual public string Caption { get; set; }

        virtual public string Message { get; set; }

        virtual public bool IsOKVisible { get; protected set; }

        virtual public bool IsYesVisible { get; protected set; }

        virtual public bool IsNoVisible { get; protected set; }

        virtual public bool IsCancelVisible { get; protected set; }

        virtual public bool? IsOKDefault { get; protected set; }

        virtual public bool? IsYesDefault { get; protected set; }

        virtual public bool? IsNoDefault { get; protected set; }

        virtual public bool? IsCancelDefault { get; protected set; }

        /// <summary>
        /// Only ever assigned true by OnMessageBoxButtonChanged: IsCancel for OKCancel and
        /// YesNoCancel, IsNoCancel for YesNo.
        /// </summary>
        virtual public bool? IsCancel { get; protected set; }

        virtual public bool? IsNoCancel { get; protected set; }

        virtual public MessageBoxImage MessageBoxImage { get; set; }

        virtual public MessageBoxButton MessageBoxButton { get; set; }

        virtual public MessageBoxResult MessageBoxDefaultResult { get; set; }

        virtual public ImageSource OKImageSource { get; protected set; }

        virtual public ImageSource YesImageSource { get; protected set; }

        virtual public bool IsOKImageSourceVisible { get; protected set; }

        virtual public bool IsYesImageSourceVisible { get; protected set; }

        /// <summary>
        /// When true and the process is not elevated, OnIsUACElevationRequiredChanged puts a shield
        /// image on OK and Yes.
        /// </summary>
        virtual public bool? IsUACElevationRequired { get; set; }

        virtual public bool ShowInTaskbar { get; set; }

        virtual public ImageSource Icon { get; protected set; }

        /// <summary>
        /// Computed on each read with a new BitmapImage; it has no setter, so
        /// OnMessageBoxImageChanged raises its notification. Hand also covers Error and Stop,
        /// Information covers Asterisk and Warning covers Exclamation, since those enum members
        /// share values; None gives no image.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                ImageSource result = null;
                switch (this.MessageBoxImage)
                {
                    case System.Windows.MessageBoxImage.None:
                        result = null;
                        break;
                    case System.Windows.MessageBoxImage.Information:
                        result = new BitmapImage(new System.Uri(@"pack://application:,,,/sytevel.Client.Core.ui.Images;component/Default/48x48/misc/info_48x48.png")); ;
                        break;
                    case System.Windows.MessageBoxImage.Hand:
                        result = new BitmapImage(new System.Uri(@"pack://application:,,,/sytevel.Client.Core.ui.Images;component/Default/48x48/misc/error_48x48.png"));
                        break;
                    case System.Windows.MessageBoxImage.Warning:
                        result = new BitmapImage(new System.Uri(@"pack://application:,,,/sytevel.Client.Core.ui.Images;component/Default/48x48/misc/warning_48x48.png"));
                        break;
                    case System.Windows.MessageBoxImage.Question:
                        result = new BitmapImage(new System.Uri(@"pack://application:,,,/sytevel.Client.Core.ui.Images;component/Default/48x48/misc/help_48x48.png"));
                        break;
                    default:
                        break;
                }
                return result;
            }
        }

        public void OnMessageBoxImageChanged()
        {
            this.RaisePropertyChanged(p => p.Image);
        }

        /// <summary>
        /// All four flags are cleared first so switching, e.g., from YesNoCancel to OK hides the
        /// others; an unknown value leaves every button hidden.
        /// </summary>
        public void OnMessageBoxButtonChanged()
        {
            this.IsOKVisible = false;
            this.IsYesVisible = false;
            this.IsNoVisible = false;
            this.IsCancelVisible = false;
            switch (this.MessageBoxButton)
            {
                case System.Windows.MessageBoxButton.OK:
                    this.IsOKVisible = true;
                    break;
                case System.Windows.MessageBoxButton.OKCancel:
                    this.IsOKVisible = true;
                    this.IsCancelVisible = true;
                    this.IsCancel = true;
                    break;
                case System.Windows.MessageBoxButton.YesNo:
                    this.IsYesVisible = true;
                    this.IsNoVisible = true;
                    this.IsNoCancel = true;
                    break;
                case System.Windows.MessageBoxButton.YesNoCancel:
                    this.IsCancelVisible = true;
                    this.IsYesVisible = true;
                    this.IsNoVisible = true;
                    this.IsCancel = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UACHelper.IsRunAsAdmin decides too, so an elevated process shows no shield even when
        /// elevation is required.
        /// </summary>
        public void OnIsUACElevationRequiredChanged()
        {
            if (this.IsUACElevationRequired == true && !UACHelper.IsRunAsAdmin())
            {
                this.OKImageSource = ImageSourceExtensions.GetUACShieldIcon();
                this.IsOKImageSourceVisible = true;
                this.YesImageSource = ImageSourceExtensions.GetUACShieldIcon();
                this.IsYesImageSourceVisible = true;
            }
            else
            {
                this.OKImageSource = null;
                this.IsOKImageSourceVisible = false;
                this.YesImageSource = null;
                this.IsYesImageSourceVisible = false;
            }
        }

        /// <summary>
        /// Marks the button matching the default result; None and other values set no flag.
        /// </summary>
        public void OnMessageBoxDefaultResultChanged()
        {
            switch (this.MessageBoxDefaultResult)
            {
                case System.Windows.MessageBoxResult.OK:
                    this.IsOKDefault = true;
                    break;
                case System.Windows.MessageBoxResult.Yes:
                    this.IsYesDefault = true;
                    break;
                case System.Windows.MessageBoxResult.No:
                    this.IsNoDefault = true;
                    break;
                case System.Windows.MessageBoxResult.Cancel:
                    this.IsCancelDefault = true;
                    break;
                default:
                    break;
            }
        }
        #endregion Properties

        #region Private Members
        /// <summary>
        /// Empty hooks for subclasses; the commands call them before recording the result, and
        /// OnClosing runs only when the window closes after a result was set.
        /// </summary>
        protected virtual void OnOK()
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnYes()
        {
        }

        protected virtual void OnNo()
        {
        }

        protected virtual void OnClosing()
        {
        }
        #endregion Private Members
    }
}
