using System;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Enumerations;

namespace sytevel.Common.Exceptions
{
    /// <summary>
    /// This is the base class for business rule exceptions.
    /// </summary>
    /// <remarks>
    /// This kind of exceptions carries information about the source class involved.
    /// By convention all exceptions should inherit from this base class.
    /// </remarks>
    public abstract class BaseRuleException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRuleException"/> class.
        /// Use this contructor if you do not have a message.
        /// </summary>
        protected BaseRuleException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRuleException"/> class.
        /// </summary>
        /// <param name="message">The text of the exception message.</param>
        protected BaseRuleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRuleException"/> class.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="message">The text of the exception message.</param>
        protected BaseRuleException(object sourceObject, string message)
            : base(message)
        {
            // Only the constructors that take a source object fill Data. The message-only ones
            // leave it empty, without even the exception type.
            AddExceptionData(sourceObject);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRuleException"/> class.
        /// </summary>
        /// <param name="message">The text of the exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        protected BaseRuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRuleException"/> class.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="message">The text of the exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        protected BaseRuleException(object sourceObject, string message, Exception innerException)
            : base(message, innerException)
        {
            // Adds the same entries as the source-object constructor without an inner exception.
            // Nothing from the inner exception is copied into Data.
            AddExceptionData(sourceObject);
        }

        /// <summary>
        /// Adds the exception data.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        private void AddExceptionData(object sourceObject)
        {
            // GetType() returns the runtime subclass here, so the concrete exception's name is
            // recorded. This entry is written even when the source object is null.
            Data.Add("ExceptionType", GetType().Name);
            // The checks are independent, so an object implementing several descriptor interfaces
            // contributes every matching entry. Keys are fixed and this runs once on a fresh Data,
            // so Data.Add never meets a duplicate key.
            if (sourceObject != null && sourceObject.IsInstanceOf<ISupportObjectDescriptor>())
            {
                var objectDescriptor = (ISupportObjectDescriptor)sourceObject;
                // ObjectDescriptor and Type always appear together, since both come from the same
                // interface.
                Data.Add("ObjectDescriptor", objectDescriptor.GetObjectDescriptor());
                Data.Add("Type", objectDescriptor.GetTypeDescriptor());
            }
            if (sourceObject != null && sourceObject.IsInstanceOf<ISupportIdDescriptor>())
            {
                var idDescriptor = (ISupportIdDescriptor)sourceObject;
                Data.Add("Id", idDescriptor.GetIdDescriptor());
            }
            if (sourceObject != null && sourceObject.IsInstanceOf<ISupportSessionDescriptor>())
            {
                var sessionDescriptor = (ISupportSessionDescriptor)sourceObject;
                Data.Add("Session", sessionDescriptor.GetSessionDescriptor());
            }
            if (sourceObject != null && sourceObject.IsInstanceOf<ISupportRuleViolationObjectDescription>())
            {
                var ruleViolationObjectDescriptor = (ISupportRuleViolationObjectDescription)sourceObject;
                Data.Add("RuleViolationObjectDescription", ruleViolationObjectDescriptor.GetRuleViolationObjectDescription());
            }
        }
    }
}
