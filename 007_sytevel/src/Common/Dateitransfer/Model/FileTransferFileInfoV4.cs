/*
 * WCF message contract for sending one file. Its mandatory headers add a DestinationPath to the
 * identity, source name, DestinationTypeV4 type, parent folder and length, and the file content is
 * the single body member.
 */
using System;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using System.IO;
using System.ServiceModel;


namespace sytevel.Common.Dateitransfer.Model
{
    [MessageContract]
    public class FileTransferFileInfoV4 : IDisposable
    {
        public FileTransferFileInfoV4()
        {
            // A fresh GUID in format N (32 hex digits, no hyphens) gives each instance its own
            // identity, which the V4 extensions combine with the extension to name the stored
            // file.
            Identity = Guid.NewGuid().ToString("N");
        }

        [MessageHeader(MustUnderstand = true)]
        public string Identity { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string SourceFileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string DestinationPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DestinationTypeV4 DestinationType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string ParentFolder { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long Length { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream = null;
            }
        }
    }
}
