/*
 * Base class for the client's DevExpress POCO view models. It tracks child view models, runs work
 * off the UI thread behind a progress indicator, and exposes validation errors for binding.
 * ExecuteAsync ties these parts together: it shows progress, asks the async processing service to
 * pause grid updates, and runs the function through Task.Run or a given scheduler. It reports
 * failures through the message box service and restores state in finally. Validation runs at
 * construction and on each property change of the generated proxy. Results are stored in a
 * concurrent dictionary keyed by property name, which HasErrors and GetErrors read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Docking;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core;
using sytevel.Common.Core.Validation;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
    public abstract class UIViewModel : 
        IUIViewModel, 
        IXPNotifyDataErrorInfo, 
        ISupportAsyncProcessingService
    {
        #region Fields

        /// <summary>
        /// Maps each property name to its current errors. HasErrors treats a key with an empty list
        /// the same as a missing key.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors = 
            new ConcurrentDictionary<string, List<ValidationErrorInfo>>();

        #endregion

        #region Constructor

        public UIViewModel()
        {
            ChildViewModels = new List<IUIViewModel>();

            // In the designer, the progress overlay is shown with placeholder text so the view can
            // be laid out.
            if (POCOViewModelExtensions.IsInDesignMode(this))
            {
                IsProgressVisible = true;
                ProgressMessage = "Bitte warten. (Design Mode)";
            }

            // The POCO proxy generated by DevExpress implements INotifyPropertyChanged, so this
            // branch runs for proxy instances. Each change revalidates that one property, and the
            // whole object is validated once here.
            if (this is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)this).PropertyChanged += (s, e) =>
                {
                    this.Validate(e.PropertyName, true);
                };
                this.Validate(true);
            }
        }

        #endregion

        #region Service Properties
        /// <summary>
        /// The POCO proxy overrides these null getters to resolve services. PreferParents looks in
        /// the parent view model's services first.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        public virtual IDocumentManagerService DocumentManagerService
        {
            get { return null; }
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IUIWizardService WizardService
        {
            get { return null; }
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IUICurrentWindowService CurrentWindowService
        {
            get { return null; }
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ISplashScreenService SplashScreenService
        {
            get { return null; }
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IUIMessageBoxService MessageBoxService
        {
            get { return null; }
        }

        /// <summary>
        /// Resolved with the default search mode rather than PreferParents, unlike the other
        /// services.
        /// </summary>
        [ServiceProperty]
        protected virtual IUIAsyncProcessingService AsyncProcessingService
        {
            get { return null; }
        }

        #endregion

        #region Implementation of IViewModel

        public IList<IUIViewModel> ChildViewModels { get; protected set; }

        public virtual CancellationTokenSource CancellationTokenSource { get; protected set; }

        public virtual bool IsFocused { get; protected set; }

        protected virtual void OnParameterChanged()
        {
        }

        /// <summary>
        /// The parameter carries the previous parent. Registration is skipped when the new parent
        /// is a UIMainViewModel, so top-level view models are not listed as its children.
        /// </summary>
        protected virtual void OnParentViewModelChanged(object parentViewModel)
        {
            // UnRegister old Parent Container
            if (parentViewModel is IUIViewModel oldParentViewModel)
            {
                oldParentViewModel.RemoveChildViewModel(this);
            }

            // Register new Parent Container
            if (this.ParentViewModel != null && 
                !(this.ParentViewModel is UIMainViewModel))
            {
                this.RegisterChildViewModelAtParentViewModel();
            }
        }

        public virtual bool IsCancelTaskVisible { get; protected set; }

        protected virtual bool HasErrors()
        {
            return this.validationErrors.
                Where(kvp => kvp.Value.Any()).
                Any();
        }
        #endregion

        #region Virtuals

        protected virtual void OnLoaded()
        {
        }

        #endregion

        #region ExecuteAsync

        /// <summary>
        /// Wraps the action in a function returning true so both overloads share one code path; the
        /// result is discarded.
        /// </summary>
        protected async Task ExecuteAsync(Action action, 
            string progressMessage, TaskScheduler scheduler = null)
        {
            await this.ExecuteAsync(() =>
            {
                action();
                return true;
            }, progressMessage, scheduler);
        }

        protected virtual async Task<TResult> ExecuteAsync<TResult>(
            Func<TResult> function, string progressMessage, TaskScheduler scheduler = null)
        {
            var result = default(TResult);

            // Only one operation at a time per view model; a second call while busy is dropped
            // rather than queued, and leaves the running operation's state alone.
            if (IsProgressVisible) return result;

            try
            {
                if (String.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }

                // State is set before the task starts, so the progress check above rejects reentry
                // from the moment work begins.
                ProgressMessage = progressMessage;
                IsProgressVisible = true;
                if (AsyncProcessingService != null)
                {
                    AsyncProcessingService.BeginUpdate();
                }
                CancellationTokenSource = new CancellationTokenSource();
                // Without a scheduler the work runs on the thread pool; a given scheduler, such as
                // the UI one, runs it there instead. The token only stops a task that has not yet
                // started, since the function itself never receives it.
                if (scheduler == null)
                {
                    result = await Task.Run(() => function(), CancellationTokenSource.Token);
                }
                else
                {
                    result = await Task.Factory.StartNew(() => function(), 
                        CancellationTokenSource.Token,
                        TaskCreationOptions.None, 
                        scheduler);
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from the services above, is shown to the user, and
                // the default result is returned instead.
                MessageBoxService.Show(exception);
            }
            finally
            {
                // Runs on both success and failure, so each BeginUpdate is matched and the next
                // ExecuteAsync call is accepted.
                if (AsyncProcessingService != null)
                {
                    AsyncProcessingService.EndUpdate();
                }
                CancellationTokenSource = null;
                IsProgressVisible = false;
            }

            return result;
        }

        #endregion

        #region IUIViewModel implementation
        public virtual void IsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            IsFocused = (Boolean)e.NewValue;
        }

        /// <summary>
        /// Signals the running operation's token and hides the progress overlay.
        /// </summary>
        public virtual void CancelTask()
        {
            this.CancellationTokenSource.Cancel();
            if (IsProgressVisible)
            {
                IsProgressVisible = false;
            }
        }

        virtual public Boolean CanCancelTask()
        {
            return false;
        }

        public void Loaded()
        {
            this.OnLoaded();
        }

        #endregion

        #region IUIViewModel implementation

        virtual public object ParentViewModel { get; set; }

        virtual public object Parameter { get; set; }

        virtual public string ProgressMessage { get; protected set; }

        virtual public Boolean IsProgressVisible { get; protected set; }

        /// <summary>
        /// Command(false) keeps the POCO proxy from generating a command for Dispose.
        /// </summary>
        [Command(false)]
        public virtual void Dispose()
        {
            // Remove innerself from Parents Children List.
            this.UnRegisterChildViewModelAtParentViewModel();
        }

        #endregion

        #region Implementation of IInteractionValidatable

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        System.Collections.IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            return this.GetErrors(propertyName);
        }

        bool INotifyDataErrorInfo.HasErrors
        {
            get { return HasErrors(); }
        }

        /// <summary>
        /// Raises ErrorsChanged so bound controls query GetErrors again for the named property.
        /// </summary>
        void IXPNotifyDataErrorInfo.RaisePropertyErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        ConcurrentDictionary<string, List<ValidationErrorInfo>> IXPNotifyDataErrorInfo.GetValidationErrors()
        {
            return validationErrors;
        }

        #endregion

        #region ISupportAsyncProcessingService Implementation.

        /// <summary>
        /// This explicit implementation exposes the protected service property through the
        /// interface.
        /// </summary>
        IUIAsyncProcessingService ISupportAsyncProcessingService.AsyncProcessingService
        {
            get { return AsyncProcessingService; }
        }

        #endregion
    }
}
