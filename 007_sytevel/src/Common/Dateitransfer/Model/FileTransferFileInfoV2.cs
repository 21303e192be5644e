/*
 * WCF message contract for sending one file, with its describing values as mandatory headers and
 * the content as the single body member. Unlike FileTransferFileInfo, it carries a parent folder
 * instead of a destination file name.
 */
using sytevel.Common.Dateitransfer.Model.Enumerations;
using System;
using System.IO;
using System.ServiceModel;

namespace sytevel.Common.Dateitransfer.Model
{
    [Obsolete("Use FileTransferFileInfoV3 instead.")]
    [MessageContract]
    public class FileTransferFileInfoV2 : IDisposable
    {

        public FileTransferFileInfoV2()
        {
            // Format N gives 32 hex digits without hyphens, so each new instance starts with its
            // own identity, which GetDestinationFileName puts in front of the extension.
            Identity = Guid.NewGuid().ToString("N");
        }

        [MessageHeader(MustUnderstand = true)]
        public string Identity { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string SourceFileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DestinationType DestinationType { get; set; }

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
