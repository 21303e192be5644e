// Stand-in for Advantage.Data.Provider.AdsException and AdsInfoMessageEventArgs: the error number
// the callers test (5035 record locked by another connection, 7078 login refused) and the
// progress-message event arguments.
using System;
using System.Data.Common;

namespace Advantage.Data.Provider
{
    public class AdsException : DbException
    {
        /// <summary>A record is locked by another connection.</summary>
        internal const int RecordLocked = 5035;
        /// <summary>The data source cannot be found or opened.</summary>
        internal const int CannotOpen = 6000;
        /// <summary>The SQL statement failed.</summary>
        internal const int SqlError = 7200;

        public AdsException(string message, int number, Exception inner = null) : base(message, inner)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public class AdsInfoMessageEventArgs : EventArgs
    {
        public AdsInfoMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
