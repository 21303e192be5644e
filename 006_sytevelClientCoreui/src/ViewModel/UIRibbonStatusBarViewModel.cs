/*
 * Holds the status bar's zoom level, which starts at 100 and returns to 100 through
 * ResetZoomLevel. As a POCO view model created through ViewModelSource, its virtual ZoomLevel
 * raises change notifications when set.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
    public class UIRibbonStatusBarViewModel : UIViewModel, Interfaces.ISupportZoomLevelViewModel
    {
        #region FACTORY METHODS

        public static UIRibbonStatusBarViewModel Create()
        {
            return ViewModelSource.Create<UIRibbonStatusBarViewModel>();
        }

        #endregion FACTORY METHODS

        #region CONSTRUCTORS

        public UIRibbonStatusBarViewModel()
        {
            ZoomLevel = 100;
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Accepts any double; no range check is applied here.
        /// </summary>
        public virtual double ZoomLevel { get; set; }
    
        #endregion PROPERTIES

        #region PROPERTIES CALCULATED

        #endregion PROPERTIES CALCULATED

        #region COMMANDS
        #endregion COMMANDS

        #region METHODS

        public void ResetZoomLevel()
        {
            ZoomLevel = 100d;
        }

        #endregion METHODS

        #region INTERFACE IMPLEMENTATION
        #endregion INTERFACE IMPLEMENTATION
    }

}
