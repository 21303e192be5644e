/*
 * Shows the child folders (Members) of a root folder as a collection and offers commands to go
 * home, refresh, save, add, delete and rename them. Every change goes through one XPO UnitOfWork
 * from the cached service client. Its ObjectChanged handler marks the parent as modified and puts
 * an asterisk on the caption, and Save commits and clears that mark. Assigning Entity runs
 * OnEntityChanged, which sets the caption and icon and then loads the collection. While
 * IsProgressVisible is true, every command except Save is disabled.
 */
using System;
using System.Threading.Tasks;
using sytevel.Client.Core.ui.ViewModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Dateitransfer.Contract;
using DevExpress.Mvvm.POCO;
using System.Windows.Media;
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.Dispatcher;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Messages;

namespace sytevel.Components.Dateitransfer.ui.Client.ViewModel
{
    [POCOViewModel]
    public class RootFolderViewModel : EntityCollectionDocumentViewModel<RootFolder, Folder>
    {
        /// <summary>
        /// ViewModelSource builds the DevExpress POCO descendant that generates commands from the
        /// public methods and their Can methods, so instances should come from here rather than
        /// from new.
        /// </summary>
        public static RootFolderViewModel Create()
        {
            return ViewModelSource.Create<RootFolderViewModel>();
        }

        public RootFolderViewModel()
        {
            AllowDock = false;
            AllowFloat = false;
        }

        #region Variablen

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Variablen

        #region Commands

        #region Home

        public void Home()
        {
            if (DocumentManagerService != null)
            {
                // Only brings an already open document with id "Welcome" to the front; if none
                // exists, nothing happens.
                IDocument document = DocumentManagerService.FindDocumentById("Welcome");
                if (document != null)
                    document.Show();
            }
        }

        public bool CanHome()
        {
            if (IsProgressVisible == false)
                return true;
            else
                return false;
        }

        #endregion Home

        #region Refresh

        public async Task Refresh()
        {
            await RefreshAsync();
        }

        public bool CanRefresh()
        {
            if (IsProgressVisible == false)
                return true;
            else
                return false;
        }

        #endregion Refresh

        #region Save

        public override void Save()
        {
            // The IsObjectsSaving check keeps a second commit from starting while one is still
            // running.
            if (UnitOfWork != null && !UnitOfWork.IsObjectsSaving)
            {
                UnitOfWork.CommitChanges();
                // Clearing the flag after the commit lets UnitOfWork_ObjectChanged set it again on
                // the next edit, and the caption loses its asterisk.
                this.Entity.Parent.IsModified = false;
                Caption = this.Entity.Parent.DisplayCaption;
            }
        }

        public override bool CanSave()
        {
            // Save is offered only after UnitOfWork_ObjectChanged has set IsModified on
            // Entity.Parent.
            if (UnitOfWork != null && !UnitOfWork.IsObjectsSaving && this.Entity.Parent.IsModified == true)
                return true;
            else
                return false;
        }

        #endregion Save

        #region AddFolder

        public void AddFolder()
        {
            AddFolderAsync();
        }

        public bool CanAddFolder()
        {
            if (IsProgressVisible == false)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The new folder is committed at once rather than waiting for Save, so the reloaded
        /// Members already contain it.
        /// </summary>
        private async void AddFolderAsync()
        {
            //Neuer Datensatz
            Folder folder = new Folder(this.UnitOfWork);
            folder.Parent = this.Entity;
            folder.Caption = "Neuer Ordner";
            this.UnitOfWork.CommitChanges();

            //Collection aktualisieren
            this.Entity.Members.Reload();

            //Collection neu erstellen
            await this.ExecuteAsync(() => {
                // Runs on the current synchronization context because the bound collection is
                // updated. Selection happens only after the await, so the new row exists when it
                // is selected.
                this.Collection?.UpdateSourceCollection(this.Entity.Members);
            }, "Die Ansicht wird aktualisiert. Bitte haben Sie einen Moment Geduld.", TaskScheduler.FromCurrentSynchronizationContext());

            //Datensatz selektieren
            this.SelectedEntity = folder;
        }

        #endregion AddFolder

        #region DeleteFolder

        /// <summary>
        /// The dialog defaults to No. A confirmed delete is committed immediately, then Members is
        /// reloaded and the view rebuilt through RefreshAsync.
        /// </summary>
        public async void DeleteFolder()
        {
            //Rückfrage ob gelöscht werden soll
            if (this.MessageBoxService.Show(string.Format("Soll der Ordner '{0}' gelöscht werden?", this.SelectedEntity.Caption), "Frage", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                //Entity löschen
                this.UnitOfWork.Delete(this.SelectedEntity);
                this.UnitOfWork.CommitChanges();

                //Collection aktualisieren
                this.Entity.Members.Reload();

                //Collection neu erstellen
                await this.RefreshAsync();
            }
        }

        public bool CanDeleteFolder()
        {
            // Only an empty folder can be deleted, meaning one whose Members count is 0, and only
            // while the list has focus and a selection.
            if (IsProgressVisible == false && IsFocused && this.SelectedEntity != null && this.SelectedEntity.Members.Count == 0)
                return true;
            else
                return false;
        }

        #endregion DeleteFolder

        #region Rename

        public void Rename()
        {
            // With focus and a selection, the selected folder enters edit mode. Otherwise the
            // message carries this view model, which CanRename never enables, so only a direct
            // call reaches that branch.
            if (IsFocused && this.SelectedEntity != null)
            {
                Messenger.Default.Send(new EnterEditModeMessage(this.SelectedEntity));
            }
            else
            {
                Messenger.Default.Send(new EnterEditModeMessage(this));
            }
        }

        public bool CanRename()
        {
            if (IsProgressVisible == false)
            {
                if (this.SelectedEntity != null && IsFocused)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        #endregion Rename

        #endregion Commands

        #region Methoden

        protected override UnitOfWork CreateUnitOfWork()
        {
            // Subscribing when the unit of work is created means every change made through it
            // reaches the modified and caption handling.
            var uow = CachedObjectServiceClient<IDateitransferCachedService>.Client.GetClientUnitOfWork();

            //Changed-Events abonnieren
            uow.ObjectChanged += UnitOfWork_ObjectChanged;


            return uow;
        }

        private void UnitOfWork_ObjectChanged(object sender, ObjectChangeEventArgs e)
        {
            // The first pending change sets IsModified and turns a caption such as "Projects" into
            // "Projects*". Once the flag is set, later changes skip this branch.
            if (this.Entity != null && this.Entity.Parent != null && this.Entity.Parent.IsModified == false && this.UnitOfWork.IsObjectsSaving == false && this.UnitOfWork.GetObjectsToSave().Count > 0)
            {
                this.Entity.Parent.IsModified = true;
                this.Caption = string.Format("{0}*", this.Entity.Parent.DisplayCaption);
            }
            else if (this.Entity != null && this.Entity.Parent != null && this.UnitOfWork != null && this.UnitOfWork.IsObjectsSaving == false && this.UnitOfWork.GetObjectsToSave().Count == 0)
            {
                // When nothing is left to save, the caption drops the asterisk, but IsModified is
                // left as it is.
                this.Caption = this.Entity.Parent.DisplayCaption;
            }
        }

        private void UpdateCollection()
        {
            this.Collection?.UpdateSourceCollection(this.Entity.Members);
        }

        public ImageSource GetFolderImage(Folder entity)
        {
            // The icon depends on the member count: 0 gives the empty folder image, more gives the
            // filled one, and a null entity gives "NullImage".
            if (entity != null && entity.Members.Count == 0)
            {
                return ImageSourceExtensions.GetImage("DocumentFolderEmpty");
            }
            else if (entity != null && entity.Members.Count > 0)
            {
                return ImageSourceExtensions.GetImage("DocumentFolder");
            }
            else
            {
                return ImageSourceExtensions.GetImage("NullImage");
            }
        }

        protected async override void OnEntityChanged()
        {
            if (Entity != null)
            {
                this.Caption = this.Entity?.Parent?.DisplayCaption;
                // The icon name is the parent's DisplayImageSourceString plus "_16x16", so
                // "Folder" becomes "Folder_16x16", resized to 16 by 16 pixels.
                this.CaptionImage = ImageSourceExtensions.CreateResizedImage(ImageSourceExtensions.GetImage($"{this.Entity?.Parent?.DisplayImageSourceString}_16x16"), 16, 16);
                await this.RefreshAsync();
            }
        }

        protected async override Task RefreshAsync()
        {
            // Goes through ExecuteRefreshAsync with a wait message on the UI scheduler, so the
            // collection is rebuilt on the UI thread.
            await this.ExecuteRefreshAsync(() => {
                Collection?.UpdateSourceCollection(Entity.Members);
            }, "Die Ansicht wird aktualisiert. Bitte haben Sie einen Moment Geduld.", TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion Methoden
    }
}
