/*
 * WCF message contract answering a download listing: a mandatory HasFiles header, plus the file
 * list and an optional exception as ordered body members. HasFiles is set separately and not
 * computed from Files, which starts as an empty list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace sytevel.Common.Dateitransfer.Model
{
    [MessageContract]
    public class FilesToDownloadResult
    {

        #region private members

        #endregion private members

        #region public members

        [MessageHeader(MustUnderstand = true)]
        public bool HasFiles { get; set; }

        [MessageBodyMember(Order = 1)]
        public List<string> Files { get; set; } = new List<string>();

        [MessageBodyMember(Order = 2)]
        public Exception Exception { get; set; }

        #endregion public members

        #region public methods

        public void Dispose()
        {
        }

        #endregion public methods

    }
}
