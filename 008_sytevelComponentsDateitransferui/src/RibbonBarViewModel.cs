/*
 * Ribbon commands, each forwarded by name to the base class through ExecuteCommandByName, with its
 * enabled state queried through CanExecuteCommandByName. This class holds no logic of its own, and
 * each button is a pair of methods.
 */
using DevExpress.Mvvm.DataAnnotations;
using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Components.Dateitransfer.ui.Client.ViewModel
{
    /// <summary>
    /// Represents a view model of SytevelRibbon.
    /// This is a POCO view model class. See http://documentation.devexpress.com/#MVVM/CustomDocument17399 for more details.
    /// </summary>
    [POCOViewModel]
    public class RibbonBarViewModel : UIRibbonBarViewModel
    {

        //
        // header
        //
        public void Home() { ExecuteCommandByName("Home"); }
        /// <summary>
        /// Every query passes the command name with "Can" in front. The strings are fixed, so
        /// renaming a method here does not change what is invoked.
        /// </summary>
        public bool CanHome() { return CanExecuteCommandByName("CanHome"); }
        public void Rename() { ExecuteCommandByName("Rename"); }
        public bool CanRename() { return CanExecuteCommandByName("CanRename"); }
        public void Save() { ExecuteCommandByName("Save"); }
        public bool CanSave() { return CanExecuteCommandByName("CanSave"); }

        public void Refresh() { ExecuteCommandByName("Refresh"); }
        public bool CanRefresh() { return CanExecuteCommandByName("CanRefresh"); }

        public void AddFolder() { ExecuteCommandByName("AddFolder"); }

        public bool CanAddFolder() { return CanExecuteCommandByName("CanAddFolder"); }


        public void DeleteFolder() { ExecuteCommandByName("DeleteFolder"); }

        public bool CanDeleteFolder() { return CanExecuteCommandByName("CanDeleteFolder"); }


        /// <summary>
        /// AddFile is enabled or disabled only by whatever CanAddFile resolves to through the base
        /// class.
        /// </summary>
        public void AddFile() { ExecuteCommandByName("AddFile"); }
        public bool CanAddFile() { return CanExecuteCommandByName("CanAddFile"); }


        public void Logout() { ExecuteCommandByName("Logout"); }
        public bool CanLogout() { return CanExecuteCommandByName("CanLogout"); }

    }
}
