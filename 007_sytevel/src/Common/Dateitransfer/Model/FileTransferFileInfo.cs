/*
 * WCF message contract describing one file for transfer. Identity, destination type, source and
 * destination names and length travel as headers that must be understood, and the file content is
 * the single body member.
 */
using sytevel.Common.Dateitransfer.Model.Enumerations;
using System;
using System.IO;
using System.ServiceModel;

namespace sytevel.Common.Dateitransfer.Model
{
    [Obsolete("Use FileTransferFileInfoV2 instead.")]
    [MessageContract]
    public class FileTransferFileInfo : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string Identity { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DestinationType DestinationType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string SourceFileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string DestinationFileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long Length { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        /// <summary>
        /// Only drops the reference to the stream; closing the stream is left to whoever holds it.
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
