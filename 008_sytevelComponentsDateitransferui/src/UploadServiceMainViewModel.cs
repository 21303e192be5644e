using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpo;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Dateitransfer.Contract;
using sytevel.Common.Extensions;
using sytevel.Components.Dateitransfer.bl.Client;
using sytevel.Core.bl.XPO.TZalravia.OF;

namespace sytevel.Components.Dateitransfer.ui.Client.ViewModel
{
    /// <summary>
    /// Main view model of the upload window (UploadServiceMainView): the ribbon forwards its commands
    /// to the active document and to this view model; once the window is loaded it signs in to the
    /// file-transfer service and opens a RootFolderView document for each root folder the service
    /// gives the client.
    /// </summary>
    [POCOViewModel]
    public class UploadServiceMainViewModel : UIMainViewModel
    {
        public static UploadServiceMainViewModel Create()
        {
            return ViewModelSource.Create<UploadServiceMainViewModel>();
        }

        public UploadServiceMainViewModel()
        {
            this.Title = "Cloud-Service Upload";
            this.RibbonBarViewModel = ViewModelSource.Create<RibbonBarViewModel>();
            this.RibbonBarViewModel.SetParentViewModel(this);
        }

        public virtual RibbonBarViewModel RibbonBarViewModel { get; protected set; }

        protected override void OnShowDefaultDocuments()
        {
            // Without a sign-in there is nothing to show: cancelling the login box closes the window.
            if (CachedObjectServiceClient<IDateitransferCachedService>.Client == null && !this.Login())
            {
                this.Close(true);
                return;
            }

            using (UnitOfWork unitOfWork = CachedObjectServiceClient<IDateitransferCachedService>.Client.GetClientUnitOfWork())
            {
                foreach (RootFolder rootFolder in new XPQuery<RootFolder>(unitOfWork).ToList())
                {
                    var document = this.DocumentManagerService.CreateDocument("RootFolderView", rootFolder, this);
                    document.Id = rootFolder.Identity;
                    document.Show();
                }
            }
        }

        /// <summary>
        /// Signs in at the endpoint "wsHttpDateitransfer" with the user name and password of the login
        /// box and the valid client certificate of the cloud-service issuer (CurrentUser\My), if any.
        /// False when the login box is cancelled.
        /// </summary>
        private bool Login()
        {
            var result = this.MessageBoxService.ShowExtended("UILoginMessageBoxView", this, 0,
                "Bitte geben Sie den Benutzernamen und das Kennwort für den Cloud-Service ein.", this.Title,
                MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);
            if (result.MessageBoxResult != MessageBoxResult.OK)
                return false;

            string username = (result.ExtendedResults as List<object>)[0] as string;
            SecureString password = (result.ExtendedResults as List<object>)[1] as SecureString;

            X509Certificate2 certificate;
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                certificate = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName,
                    new Config.Client.Core.CloudService.Settings().CertficateIssuerDistinguishedName, true)
                    .OfType<X509Certificate2>().FirstOrDefault();
            }

            DateitransferServiceClient.CreateServiceClient("wsHttpDateitransfer", certificate, username, password.ToUnsecureString());
            return true;
        }
    }
}
