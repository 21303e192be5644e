/*
 * WCF message contract for sending one file, laid out like FileTransferFileInfoV2 but with its
 * destination type taken from DestinationTypeV3. The describing values are mandatory headers, and
 * the content is the single body member.
 */
using System;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using System.IO;
using System.ServiceModel;


namespace sytevel.Common.Dateitransfer.Model
{
    [MessageContract]
    public class FileTransferFileInfoV3 : IDisposable
    {
        public FileTransferFileInfoV3()
        {
            Identity = Guid.NewGuid().ToString("N");
        }

        [MessageHeader(MustUnderstand = true)]
        public string Identity { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string SourceFileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DestinationTypeV3 DestinationType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string ParentFolder { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long Length { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        /// <summary>
        /// Clears the stream reference without closing the stream, so the holder of the stream
        /// stays responsible for it.
        /// </summary>
        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream = null;
            }
        }
    }
}
