/*
 * Declares the WCF service contract for file transfer, with three generations of upload
 * operations. Each generation has a normal and a legacy-mode variant that take the same request
 * type. It adds queries for legacy mode and maximum file size, and inherits the operations of two
 * XPO service contracts.
 */
using System;
using System.ServiceModel;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Dateitransfer.Model;

namespace sytevel.Components.Dateitransfer.bl.Common
{
    [ServiceContract]
    public interface IDateitransferService : IObjectService, ISerializableObjectLayerService
    {
        /// <summary>
        /// Every upload variant returns a FileTransferFileResult, whichever request version it
        /// takes.
        /// </summary>
        [OperationContract]
        FileTransferFileResult UploadV3(FileTransferFileInfoV3 fileTransferFileInfo);
        [OperationContract]
        FileTransferFileResult UploadLegacyModeV3(FileTransferFileInfoV3 request);
        /// <summary>
        /// Kept on the contract for V2 callers, while new code calling it gets an Obsolete warning.
        /// </summary>
        [OperationContract] [Obsolete("Do not use this Method. Only for Backwardcompatibility available.")]
        FileTransferFileResult UploadV2(FileTransferFileInfoV2 fileTransferFileInfo);
        [OperationContract] [Obsolete("Do not use this Method. Only for Backwardcompatibility available.")]
        FileTransferFileResult UploadLegacyModeV2(FileTransferFileInfoV2 request);
        [OperationContract] [Obsolete("Do not use this Method. Only for Backwardcompatibility available.")]
        FileTransferFileResult Upload(FileTransferFileInfo request);
        [OperationContract] [Obsolete("Do not use this Method. Only for Backwardcompatibility available.")]
        FileTransferFileResult UploadLegacyMode(FileTransferFileInfo request);
        [OperationContract]
        bool IsLegacyMode();
        /// <summary>
        /// Returns the size limit as a double.
        /// </summary>
        [OperationContract]
        double GetMaxFileSize();
    }
}
