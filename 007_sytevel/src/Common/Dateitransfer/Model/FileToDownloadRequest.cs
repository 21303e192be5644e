/*
 * WCF message contract that asks for one file by name. The name travels as a header the receiver
 * must understand, and Dispose does nothing.
 */
using System.ServiceModel;

namespace sytevel.Common.Dateitransfer.Model
{
    [MessageContract]
    public class FileToDownloadRequest
    {
        #region private members

        #endregion private members

        #region public members

        [MessageHeader(MustUnderstand = true)]
        public string File { get; set; }

        #endregion public members

        #region public methods

        public void Dispose()
        {
        }
            
        #endregion public methods       
    }
}
