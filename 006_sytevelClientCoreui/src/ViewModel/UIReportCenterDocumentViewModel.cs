/*
 * Lists the reports that can be opened in the report center by scanning configured assemblies for
 * concrete report types and creating one instance of each. Refresh is disabled while progress is
 * shown. It runs DoRefresh through ExecuteRefreshAsync with a waiting message, and DoRefresh
 * replaces the collection's source with the newly built list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.Reporting;
using sytevel.Client.Core.ui.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace sytevel.Client.Core.ui.ViewModel
{

    [POCOViewModel]
    public class UIReportCenterDocumentViewModel : UIDataCollectionDocumentViewModel<XPBaseReport>
    {
        #region FACTORY METHODS

        public static UIReportCenterDocumentViewModel Create()
        {
            return ViewModelSource.Create<UIReportCenterDocumentViewModel>();
        }

        #endregion FACTORY METHODS

        #region CONSTRUCTORS

        public UIReportCenterDocumentViewModel()
        {
            // Sets the caption, the ribbon context name and the caption icon; the document can be
            // closed and docked but not floated.
            Caption = "Listen & Belege";
            RibbonBarContext = "ReportCenter";
            CaptionImage = ImageSourceExtensions.GetImage("Images.Default.report_open.report_open_16x16");

            AllowClose = true;
            AllowDock = true;
            AllowFloat = false;
            ShowCloseButton = true;
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES
        #endregion PROPERTIES

        #region PROPERTIES CALCULATED

        #endregion PROPERTIES CALCULATED

        #region COMMANDS

        public async Task Refresh()
        {
            await RefreshAsync();
        }
        public bool CanRefresh()
        {
            if (IsProgressVisible == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion COMMANDS

        #region METHODS

        protected async override Task RefreshAsync()
        {
            await ExecuteRefreshAsync(DoRefresh, "Die Liste mit den Belegen wird aktualisiert. Bitte haben Sie einen Moment Geduld.");
        }

        private void DoRefresh()
        {
            IList<XPBaseReport> list = new List<XPBaseReport>();
            // ReportAssemblies is a semicolon-separated list with empty entries dropped, so
            // "A.dll;;B.dll;" yields two assemblies to load.
            IList<String> assemblies = new Config.Client.Core.Reporting.Settings().ReportAssemblies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (String assembly in assemblies)
            {
                // Keeps non-abstract types that pass the XPBaseReport check and whose name does
                // not contain "Base", so a class named ReportBaseX is skipped as well.
                foreach (Type type in Assembly.LoadFrom(assembly).GetTypes().Where(t => t.IsInstanceOf(typeof(XPBaseReport)) && t.IsAbstract == false && t.Name.Contains("Base") == false).ToList())
                {
                    // Each report type needs a public parameterless constructor; otherwise
                    // Activator.CreateInstance throws and the refresh ends there.
                    XPBaseReport report = Activator.CreateInstance(type) as XPBaseReport;
                    list.Add(report);
                }
            }
            // Skipped when there is no collection; otherwise each refresh swaps in newly created
            // report instances.
            Collection?.UpdateSourceCollection(list);
        }
        #endregion METHODS

        #region INTERFACE IMPLEMENTATION
        #endregion INTERFACE IMPLEMENTATION
    }

}
