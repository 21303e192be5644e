/*
 * Suspends and resumes data refreshes on grid controls while a long operation runs, so the grids
 * redraw once at the end rather than on every change. BeginUpdate and EndUpdate must be called in
 * pairs. Each call handles the directly set GridControl first and then every UIGridControl found
 * under LayoutRoot. Both pass their work to Dispatcher.Invoke, so they can be called from any
 * thread and block until the UI thread has finished.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using NLog;
using sytevel.Client.Core.ui.Controls;
using sytevel.Client.Core.ui.Extensions;
using System.Linq;
using System.Windows;

namespace sytevel.Client.Core.ui.Services
{
    public class UIAsyncProcessingService : ServiceBase, IUIAsyncProcessingService
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties
        /// <summary>
        /// A null value skips this grid in both BeginUpdate and EndUpdate.
        /// </summary>
        public static readonly DependencyProperty GridControlProperty = DependencyProperty.Register(
            "GridControl", typeof(GridControl), typeof(UIAsyncProcessingService), new PropertyMetadata(null));
        public GridControl GridControl
        {
            get { return (GridControl)GetValue(GridControlProperty); }
            set { SetValue(GridControlProperty, value); }
        }

        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register(
            "LayoutRoot", typeof(DependencyObject), typeof(UIAsyncProcessingService), new PropertyMetadata(null));
        public DependencyObject LayoutRoot
        {
            get { return (DependencyObject)GetValue(LayoutRootProperty); }
            set { SetValue(LayoutRootProperty, value); }
        }

        #endregion

        #region IUIAsyncProcessingService implementation.

        public void BeginUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                if (GridControl != null)
                {
                    GridControl.BeginDataUpdate();
                    logger.Trace($"GridControl: '{GridControl}', BeginDataUpdate()");
                }

                if (LayoutRoot != null)
                {
                    // ToList takes a snapshot before iterating. The children are searched again in
                    // EndUpdate, so a grid added or removed between the two calls receives only
                    // one half of the pair.
                    foreach (var uiGridControl in LayoutRoot.FindLogicalChildrenOfType<UIGridControl>().ToList())
                    {
                        uiGridControl.BeginDataUpdate();
                    }
                }
            });
        }

        public void EndUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                if (GridControl != null)
                {
                    GridControl.EndDataUpdate();
                    logger.Trace($"GridControl: '{GridControl}', EndDataUpdate()");
                }

                if (LayoutRoot != null)
                {
                    foreach (var uiGridControl in LayoutRoot.FindLogicalChildrenOfType<UIGridControl>().ToList())
                    {
                        uiGridControl.EndDataUpdate();
                    }
                }
            });
        }

        #endregion

    }
}
