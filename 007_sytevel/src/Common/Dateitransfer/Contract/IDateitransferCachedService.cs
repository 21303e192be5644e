/*
 * Declares the service contract used by the upload worker: three upload operations that differ in
 * request type and mode, download operations with a listing call, and two queries, legacy mode and
 * maximum file size, that the worker makes before uploading.
 */
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Core.bl.XPO.TZalravia.Service;
using System.ServiceModel;

namespace sytevel.Common.Dateitransfer.Contract
{
    [ServiceContract]
    public interface IDateitransferCachedService
        : ITZalraviaCachedObjectService, ICachedObjectService
    {
        [OperationContract]
        FileTransferFileResult UploadV4(FileTransferFileInfoV4 fileTransferFileInfo);

        [OperationContract]
        FileTransferFileResult UploadV3(FileTransferFileInfoV3 fileTransferFileInfo);

        [OperationContract]
        FileTransferFileResult UploadLegacyModeV3(FileTransferFileInfoV3 request);

        [OperationContract]
        FileTransferFileInfoV4 DownloadV4(FileToDownloadRequest request);

        [OperationContract]
        void SetDownloadSuccessful(FileToDownloadRequest request);

        [OperationContract]
        FilesToDownloadResult GetFilesToDownload();

        [OperationContract]
        bool IsLegacyMode();

        /// <summary>
        /// Returned as a double; the upload worker treats a value of zero or below as no size
        /// limit.
        /// </summary>
        [OperationContract]
        double GetMaxFileSize();
    }
}
