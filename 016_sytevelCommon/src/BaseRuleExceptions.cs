/*
 * Two sealed exception types derived from BaseRuleException, one for broken deletion rules and one
 * for broken validation rules. Each constructor only forwards its arguments to the base class, so
 * any handling of the source object lives there.
 */
using System;
using sytevel.Common.Exceptions;

namespace sytevel.Common
{
    /// <summary>
    /// Thrown by CheckObjectDeletionRules, which passes the checked object as the source and the
    /// joined violation messages as the message.
    /// </summary>
    public sealed class DeletionRuleException : BaseRuleException
    {
        #region Construction

        public DeletionRuleException()
        {
        }

        public DeletionRuleException(string message)
            : base(message)
        {
        }

        public DeletionRuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public DeletionRuleException(object sourceObject, string message)
            : base(sourceObject, message)
        {
        }

        public DeletionRuleException(object sourceObject, string message, Exception innerException)
            : base(sourceObject, message, innerException)
        {
        }

        #endregion
    }

    /// <summary>
    /// Thrown by ValidateObject in the same way, with the validated object as the source.
    /// </summary>
    public sealed class ValidationRuleException : BaseRuleException
    {
        #region Construction

        public ValidationRuleException()
        {
        }

        public ValidationRuleException(string message)
            : base(message)
        {
        }

        public ValidationRuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ValidationRuleException(object sourceObject, string message)
            : base(sourceObject, message)
        {
        }

        public ValidationRuleException(object sourceObject, string message, Exception innerException)
            : base(sourceObject, message, innerException)
        {
        }

        #endregion
    }
}
