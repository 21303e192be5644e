/*
 * WCF message contract reporting the outcome of a transfer: the status is a mandatory header, any
 * exception travels in the body, and Dispose does nothing.
 */
using System;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using System.ServiceModel;


namespace sytevel.Common.Dateitransfer.Model
{
    [MessageContract]
    public class FileTransferFileResult : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public FileTransferStatus FileTransferStatus { get; set; }        

        [MessageBodyMember(Order = 1)]
        public Exception Exception { get; set; }

        public void Dispose()
        {
        }
    }
}
