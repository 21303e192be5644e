/*
 * Exception type that only forwards its message to the Exception base.
 */
using System;

namespace sytevel.Common.Core.Exceptions
{
    public class QueryDeleteException : Exception
    {
        public QueryDeleteException(String message) : base(message)
        {
            
        }
    }
}
