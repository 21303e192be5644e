/*
 * An exception that carries an error code, subsystem, object ID and details besides its message.
 * The detailed constructor stores its values as given. The single-string constructor keeps the raw
 * text in Details and uses a copy with every "<...>" span removed as the Message.
 */
namespace sytevel.Common.Core.Exceptions
{
    using System;
    using sytevel.Common.Extensions;

    public class TZalraviaException : Exception
    {
        public TZalraviaException(int errorCode, string message, string details, string subsystem, string objectID) : base(message)
        {
            this.ErrorCode = errorCode;
            this.Details = details;
            this.SubSystem = subsystem;
            this.ObjectID = objectID;
        }

        /// <summary>
        /// ErrorCode is fixed at 1000, and subsystem and object ID are empty rather than null. A
        /// null or empty errorInfo already fails inside the base-constructor argument.
        /// </summary>
        public TZalraviaException(string errorInfo) : base(GetSmartErrorString(errorInfo))
        {
            this.ErrorCode = 1000;
            this.Details = errorInfo;
            this.SubSystem = string.Empty;
            this.ObjectID = string.Empty;
        }

        public int ErrorCode { get; private set; }

        public string SubSystem { get; private set; }

        public string ObjectID { get; private set; }

        public string Details { get; private set; }

        /// <summary>
        /// Removes "&lt;...&gt;" spans one at a time, recursing until none remains:
        /// "a&lt;b&gt;c" becomes "ac".
        /// Null or empty input throws ArgumentNullException.
        /// </summary>
        public static string GetSmartErrorString(string errorString)
        {
            try
            {
                if (string.IsNullOrEmpty(errorString))
                {
                    throw new ArgumentNullException("errorString");
                }
                // Each pass removes the first "<", the first ">" after it and everything between
                // them. So "a<b<c>d" loses "<b<c>" in one pass and becomes "ad". A ">" that comes
                // before any "<", as in "x>y", is never matched, and that text is returned
                // unchanged.
                int begin = errorString.IndexOf("<");
                int end = -1;
                if (begin >= 0) end = errorString.IndexOf(">", begin);
                if (begin >= 0 && end >= 0 && begin < end)
                {
                    errorString = errorString.Left(begin) + errorString.Substring(end + 1);
                    errorString = GetSmartErrorString(errorString);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return errorString;
        }
    }
}
