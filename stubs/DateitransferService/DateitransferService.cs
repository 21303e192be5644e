// Stands in for the Dateitransfer server, which is not part of this code: a cached object service (028's base,
// in-memory objects) with the file operations of IDateitransferCachedService over a folder on this machine:
//   <folder>/Upload/<destination type>/<parent folder>/<file>  uploaded files (interface uploads keep their folder below the upload folder)
//   <folder>/Download/<file>                                   files waiting for download (put there by the operator)
//   <folder>/Downloaded/<file>                                 files whose download the client confirmed
using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Dateitransfer.Contract;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Stubs.Dateitransfer
{
    public class DateitransferService : CachedObjectService, IDateitransferCachedService
    {
        static DateitransferService()
        {
            ServiceDataStore = new DataCacheRoot(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema));
        }

        /// <summary>
        /// Folder holding the Upload, Download and Downloaded folders.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "Dateitransfer");

        /// <summary>
        /// Largest file (bytes) the clients may upload.
        /// </summary>
        public static double MaxFileSize { get; set; } = 10 * 1024 * 1024;

        protected override XPDictionary GetDictionary()
        {
            return new XPReflectionDictionary();
        }

        public FileTransferFileResult UploadV4(FileTransferFileInfoV4 fileTransferFileInfo)
        {
            // DestinationPath is the file's folder relative to the client's upload folder.
            string name = Path.Combine((fileTransferFileInfo.DestinationPath ?? string.Empty).TrimStart('\\', '/'), fileTransferFileInfo.SourceFileName);
            return Store(fileTransferFileInfo.FileByteStream, fileTransferFileInfo.DestinationType.ToString(), fileTransferFileInfo.ParentFolder, name);
        }

        public FileTransferFileResult UploadV3(FileTransferFileInfoV3 fileTransferFileInfo)
        {
            return Store(fileTransferFileInfo.FileByteStream, fileTransferFileInfo.DestinationType.ToString(), fileTransferFileInfo.ParentFolder, fileTransferFileInfo.SourceFileName);
        }

        public FileTransferFileResult UploadLegacyModeV3(FileTransferFileInfoV3 request)
        {
            return UploadV3(request);
        }

        private static FileTransferFileResult Store(Stream content, string destinationType, string parentFolder, string name)
        {
            try
            {
                string file = Path.Combine(Folder, "Upload", destinationType, parentFolder ?? string.Empty, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    content.CopyTo(stream);
                }
                return new FileTransferFileResult { FileTransferStatus = FileTransferStatus.Imported };
            }
            catch (Exception e)
            {
                return new FileTransferFileResult { FileTransferStatus = FileTransferStatus.Error, Exception = e };
            }
        }

        public FilesToDownloadResult GetFilesToDownload()
        {
            string folder = Path.Combine(Folder, "Download");
            var result = new FilesToDownloadResult();
            if (Directory.Exists(folder))
            {
                result.Files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Select(file => file.Substring(folder.Length + 1)).OrderBy(file => file).ToList();
            }
            result.HasFiles = result.Files.Count > 0;
            return result;
        }

        public FileTransferFileInfoV4 DownloadV4(FileToDownloadRequest request)
        {
            string file = Path.Combine(Folder, "Download", request.File);
            return new FileTransferFileInfoV4
            {
                SourceFileName = Path.GetFileName(file),
                DestinationPath = request.File,
                DestinationType = DestinationTypeV4.Interface,
                Length = new FileInfo(file).Length,
                FileByteStream = new MemoryStream(File.ReadAllBytes(file)),
            };
        }

        public void SetDownloadSuccessful(FileToDownloadRequest request)
        {
            string target = Path.Combine(Folder, "Downloaded", request.File);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Delete(target);
            File.Move(Path.Combine(Folder, "Download", request.File), target);
        }

        public bool IsLegacyMode()
        {
            return false;
        }

        public double GetMaxFileSize()
        {
            return MaxFileSize;
        }
    }
}
