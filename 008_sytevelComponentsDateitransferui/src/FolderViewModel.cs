/*
 * Shows the documents of one folder, uploads files chosen by the user into that folder with
 * per-file and total progress, and decides when delete, add and rename apply. Setting Entity
 * triggers RefreshAsync, which reloads the folder when it has no pending changes and pushes its
 * Members into the bound collection. AddFile saves the folder if it has pending changes, then
 * AddFileAsync shows a file dialog and checks file types and sizes through UploadTask.
 * UploadSelectedFilesAsync then sends the files one after another to the transfer service, which
 * reports back through ProgressChangedCallBack. The four byte-counter fields are shared by those
 * two methods and are reset at the start of each batch, and the unit of work is borrowed from the
 * parent RootFolderViewModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using NLog;
using sytevel.Client.Core.ui;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Messages;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Dateitransfer.Contract;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using sytevel.Components.Dateitransfer.bl.Client;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.OF;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using sytevel.Common.Extensions;
using sytevel.Common.Dateitransfer.Model.FileTypes;

namespace sytevel.Components.Dateitransfer.ui.Client.ViewModel
{
    /// <summary>
    /// Represents a view model containing the Folder entity.
    /// This is a POCO view model.
    /// </summary>
    [POCOViewModel]
    public class FolderViewModel : EntityCollectionViewModel<Folder, _Document>, ISupportEntityViewModel, ISupportUnitOfWorkViewModel, IUIViewModel, ISupportParentViewModel, ISupportParameter, ISupportProgressViewModel, IDisposable, IXPNotifyDataErrorInfo, System.ComponentModel.INotifyDataErrorInfo, ISupportAsyncProcessingService, ISupportChildViewModel
    {

        /// <summary>
        /// Goes through ViewModelSource so that the DevExpress POCO proxy adds change notification
        /// to the virtual properties; an instance made with new would not raise it.
        /// </summary>
        public static FolderViewModel Create() => ViewModelSource.Create<FolderViewModel>();

        /// <summary>
        /// Is called when the Entity has been initialized or its value has been changed.
        /// </summary>
        protected override async void OnEntityChanged()
        {
            UpdateCaption();
            this.RaisePropertiesChanged();
            // RefreshAsync reads Entity without a null check, so it only runs once a folder is
            // set.
            if (Entity != null)
            {
                await RefreshAsync();
            }

            
        }

    
        public FolderViewModel()
        {
            // CanAddFile and AddFileAsync both read this flag, so it must start false or adding
            // files stays disabled.
            IsUploadProgressVisible = false;


        }





        public System.Windows.Media.ImageSource GetDocumentImage(_Document entity)
        {
            // Passes the unknown-type key as a second argument next to the document's own key,
            // then scales the result to 48 by 48.
            return resourceBase.GetImage(GetDocumentImageKey(entity), GetDocumentImageKey(null)).CreateResizedImage(48, 48);
        }


        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private string GetDocumentImageKey(_Document entity)
        {
            // The .HMR test comes first and matches case-sensitively, so an HMR document that is
            // also a DocumentPDF gets the HMR image; any other document maps its extension to a
            // file name, for example " .docx" becomes "Images/FileTypes/docx.png".
            if (entity is not null)
            {
                if (entity.Extension == ".HMR")
                {
                    return "XAML/HMR.xaml";
                }
                else if (entity.IsInstanceOf(typeof(sytevel.Core.bl.XPO.TZalravia.OF.DocumentPDF)))
                {
                    return "Images/FileTypes/PDF.png";
                }
                else
                {
                    return "Images/FileTypes/" + entity.Extension.Trim().Replace(".", "") + ".png";
                }
            }
            else
            {
                return "XAML/UnknownType.xaml";
            }

        }





        public virtual string FileProgressText { get; protected set; }
        public virtual double FileProgress { get; protected set; }
        public virtual string TotalProgressText { get; protected set; }
        public virtual double TotalProgress { get; protected set; }
        public virtual bool IsUploadProgressVisible { get; protected set; }

        /// <summary>
        /// Byte counters written by UploadSelectedFilesAsync and ProgressChangedCallBack; they are
        /// doubles, so the percentage divisions keep their fractions.
        /// </summary>
        double totalBytes = 0;
        double totalBytesTransferred = 0;

        double fileBytes = 0;
        double fileBytesTransferred = 0;




       public  override bool CanDelete()
        {
            // Deleting is allowed only for an empty folder while the unit of work is neither
            // loading nor saving.
            if (UnitOfWork is not null && Entity is not null && !UnitOfWork.IsObjectsLoading && !UnitOfWork.IsObjectsSaving && Entity.Members.Count == 0)
            {
                return true;
            }
            return false;
        }



        public void Rename()
        {
            // When the list has focus and a document is selected, that document enters edit mode;
            // otherwise the folder itself does.
            if (IsFocused && SelectedEntity is not null)
            {
                Messenger.Default.Send(new EnterEditModeMessage(SelectedEntity));
            }
            else
            {
                Messenger.Default.Send(new EnterEditModeMessage(this));
            }
        }


        /// <summary>
        /// Refreshes data.
        /// </summary>
        public async Task Refresh()
        {
            await RefreshAsync();
        }





        public void AddFile()
        {
            // A folder with pending changes is saved before the upload starts.
            if (Entity is not null && UnitOfWork is not null && UnitOfWork.IsObjectToSave(Entity))
            {
               Save();
            }
            // AddFileAsync is async void, so AddFile returns at its first await and AddFileAsync
            // reports its own errors.
            AddFileAsync();
        }






        public bool CanAddFile()
        {
            // Blocks a second upload, or one during a refresh, while either progress indicator is
            // shown.
            if (!IsProgressVisible && !IsUploadProgressVisible) return true;
            return false;
        }






        private async void AddFileAsync()
        {
            Stream[] openedStreams = null;
            try
            {
               
                    // The flag is set before the dialog opens and cleared in finally, so it also
                    // works as a guard against running twice, and a cancelled dialog or an
                    // exception still re-enables adding.
                    if (!IsUploadProgressVisible && Entity is not null)
                    {

                        IsUploadProgressVisible = true;

                       OpenFileDialog dialog = new OpenFileDialog();
                       dialog.Filter = FileTypeHelper.GetFileTypesString();
                       dialog.Multiselect = true;
                       if (dialog.ShowDialog() == true)
                       {
                           double maxFileSize = CachedObjectServiceClient<IDateitransferCachedService>.GetClient<DateitransferServiceClient>().GetMaxFileSize();

                           // These streams belong to this method; finally disposes them whether
                           // the upload succeeds, is rejected or throws.
                           openedStreams = dialog.OpenFiles();
                           var UploadTask = new UploadTask(Entity.UOID, openedStreams, dialog.FileNames, maxFileSize);

                           string filesToLarge = string.Empty;
                           string filesNotAllowed = string.Empty;

                           filesNotAllowed = UploadTask.GetFilesNotAllowed();
                           if (filesNotAllowed != string.Empty)
                           {
                               MessageBoxService.Show("Die folgenden ausgewählten Dateien besitzen einen nicht erlaubten Dateityp." + Environment.NewLine + Environment.NewLine + filesNotAllowed, "Hinweis", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                           }

                           // The size check runs only when every file type is allowed, so the user
                           // sees at most one warning per attempt.
                           if (filesNotAllowed == string.Empty)
                           {
                               filesToLarge = UploadTask.GetFilesToLarge();

                               if (filesToLarge != string.Empty)
                               {
                                   MessageBoxService.Show("Die folgenden ausgewählten Dateien überschreiten die maximale Dateigröße. Die maximale Dateigröße beträgt " + UploadTask.ConvertBytesToMeasuringUnit(UploadTask.MaxFileSize, UploadTask.MaxFileSize) + " " + UploadTask.GetMeasuringUnit(UploadTask.MaxFileSize) + "." + Environment.NewLine + Environment.NewLine + filesToLarge, "Hinweis", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                               }
                           }


                           // Uploading starts only when neither check found a file.
                           if (filesToLarge == string.Empty && filesNotAllowed == string.Empty)
                           {
                               // Each batch gets a new token source, which is cleared once the
                               // batch finishes.
                               CancellationTokenSource = new CancellationTokenSource();
                               await UploadSelectedFilesAsync(UploadTask, CancellationTokenSource.Token);
                               CancellationTokenSource = null;
                           }
                       }

                      
                    }
                
            }
            catch (Exception exp)
            {
                MessageBoxService.Show(exp);
            }
            finally
            {
                if (openedStreams != null) foreach (Stream s in openedStreams) s?.Dispose();

                IsUploadProgressVisible = false;
            }

        }




        private async Task UploadSelectedFilesAsync(UploadTask uploadTask, CancellationToken cancellationToken)
        {
            int pos = 0;

            // Reset so that percentages from an earlier batch do not carry over; totalBytes
            // becomes the sum of the stream lengths, for example 2000 + 3000 = 5000.
            totalBytes = 0;
            totalBytesTransferred = 0;

            fileBytes = 0;
            fileBytesTransferred = 0;

            int countFiles = uploadTask.SelectedFileStreams.Count();

            foreach (Stream stream in uploadTask.SelectedFileStreams)
            {
                totalBytes = totalBytes + stream.Length;
            }

           
                UnitOfWork.CommitChanges();
            

            foreach (Stream stream in uploadTask.SelectedFileStreams)
            {
               
                // pos pairs each stream with the file name at the same index, so both lists must
                // be in the same order.
                string currentFile = uploadTask.SelectedFileNames[pos];

                string currentFileName = Path.GetFileName(currentFile);

                fileBytesTransferred = 0;
              
                // UploadV3 is given the file path, and the stream is only used for its length; the
                // token can only stop Task.Run before the delegate starts, not interrupt an upload
                // in progress.
                var result = await Task.Run(() => { return CachedObjectServiceClient<IDateitransferCachedService>.GetClient<DateitransferServiceClient>().UploadV3(currentFile, Entity.UOID, DestinationTypeV3.Ablage, ProgressChangedCallBack); }, cancellationToken);

                // Any status other than Imported stops the remaining files. Files already uploaded
                // stay stored, and the exception reaches the message box in AddFileAsync.
                if (result.FileTransferStatus != FileTransferStatus.Imported)
                {
                    throw new InvalidOperationException(String.Format("Das Dokument '{0}' wurde nicht korrent übertragen.", currentFileName));
                }

                // Reloading the folder and its members after each file keeps the display image
                // current; the line below raises a change notification for it.
                Entity.Reload();
                Entity.Members.Reload();

                this.RaisePropertyChanged(x => x.Entity.DisplayImageSourceString);

                pos++;
            }

         
            // A final refresh shows the new documents in the collection.
            await RefreshAsync();
        }




        private void ProgressChangedCallBack(ProgressChangedEventArgs e)
        {
            try
            {
                // Events with a zero length are ignored, which also keeps FileProgress from
                // dividing by zero.
                if (e.Length != 0)
                {

                    if (fileBytesTransferred < e.BytesRead)
                    {
                        // Replaces this file's earlier count with the new one. Example with files
                        // of 2000 and 3000 bytes: reads of 1000 and then 2000 give totals of 1000
                        // (20%) and 2000 (40%); the second file starts with fileBytesTransferred
                        // reset to 0, so a read of 1500 gives 3500 (70%).
                        totalBytesTransferred = totalBytesTransferred - fileBytesTransferred + e.BytesRead;
                        TotalProgress = totalBytesTransferred * 100 / totalBytes;
                    }

                    fileBytesTransferred = e.BytesRead;
                    fileBytes = e.Length;

                    FileProgress = e.BytesRead * 100 / e.Length;

                    // Both texts use the form "transferred von total" plus a unit, rounded to
                    // three decimals, with the unit chosen from the larger value.
                    this.FileProgressText = string.Format("{0} von {1}{2}", Math.Round(UploadTask.ConvertBytesToMeasuringUnit(fileBytesTransferred, fileBytes), 3), Math.Round(UploadTask.ConvertBytesToMeasuringUnit(fileBytes, fileBytes), 3), UploadTask.GetMeasuringUnit(fileBytes));
                    this.TotalProgressText = string.Format("{0} von {1}{2}", Math.Round(UploadTask.ConvertBytesToMeasuringUnit(totalBytesTransferred, totalBytes), 3), Math.Round(UploadTask.ConvertBytesToMeasuringUnit(totalBytes, totalBytes), 3), UploadTask.GetMeasuringUnit(totalBytes));

                }

            }
            catch (Exception)
            {

                throw;
            }
        }


        protected override UnitOfWork CreateUnitOfWork()
        {
            // Shares the parent RootFolderViewModel's unit of work, so this folder's commits and
            // reloads run in the parent's session; the cast fails if that object is not a
            // UnitOfWork.
            return (UnitOfWork)this.GetParentViewModel<RootFolderViewModel>().UnitOfWork;
        }





        const string resourceBase = "pack://application:,,,/sytevel.Client.Dateitransfer.ui;component/Resources/";

        protected override async Task RefreshAsync()
        {
            // Reloads from the database only when there are no pending changes, so unsaved edits
            // are not overwritten.
            if (!UnitOfWork.IsObjectToSave(Entity))
            {
                logger.Debug("Reload Entity '{0}'", Entity);
                Entity.Reload();
            }
            // The collection update runs on the scheduler of the calling synchronization context,
            // normally the UI thread.
            await ExecuteRefreshAsync(new Action(() => { Collection?.UpdateSourceCollection(Entity?.Members); }), "Die Ansicht wird aktualisiert. Bitte haben Sie einen Moment Geduld.", TaskScheduler.FromCurrentSynchronizationContext());
        }







        /// <summary>
        /// Exposes the typed Entity through the interface as IEntity.
        /// </summary>
        IEntity ISupportEntityViewModel.Entity => Entity;
    }
}
