/*
 * Extends window settings with the zoom level of the main view model's status bar. The zoom is
 * stored along with the window bounds and applied back on restore. New instances start at 100, and
 * a zoom of zero or less is not applied.
 */
using System;
using System.Windows;
using NLog;
using sytevel.Client.Core.ui.ViewModel.Interfaces;

namespace sytevel.Client.Core.ui.Settings
{
    public class MainWindowSettings : WindowSettings
    {
        #region Members

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        public MainWindowSettings()
        {
            ZoomLevel = 100;
        }

        public Double ZoomLevel { get; set; }

        #region Method for Main Window

        public void Restore(Window window, IMainViewModel mainViewModel)
        {
            Restore(window, mainViewModel.DefaultWidth, mainViewModel.DefaultHeight);

            if (ZoomLevel > 0)
            {
                mainViewModel.StatusBarViewModel.ZoomLevel = ZoomLevel;
            }
        }

        public void Save(
            ClientWindowSettings clientWindowSettings,
            Window window, 
            IMainViewModel mainViewModel)
        {
            // The zoom is copied before the base Save, because that call stores this object in the
            // list and writes the file.
            ZoomLevel = mainViewModel.StatusBarViewModel.ZoomLevel;

            Save(clientWindowSettings, window);
        }

        #endregion
    }
}
