/*
 * Property-scoped validation rule built from a bool predicate and a message delegate, each invoked
 * on every call with nothing cached. The execution context defaults to Frontend when the caller
 * omits it.
 */
using System;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Data.Validation
{
   public sealed class ValidationRule : IValidationRule
   {
      private readonly Func<bool> _validationFunction;
      private readonly Func<string> _messageFunction;

      public ValidationRule(string propertyName, Func<bool> validationFunction, Func<string> messageFunction,
         Data.Enumerations.ExecutionContext executionContext = Data.Enumerations.ExecutionContext.Frontend)
      {
         PropertyName = propertyName;
         _validationFunction = validationFunction;
         _messageFunction = messageFunction;
         ExecutionContext = executionContext;
      }

      public bool IsValid()
      {
         // Inverted like DeletionRule: a predicate that returns true makes IsValid return false.
         return !_validationFunction.Invoke();
      }

      public string GetMessage()
      {
         return _messageFunction.Invoke();
      }

      #region Properties

      public string PropertyName { get; }
      public Data.Enumerations.ExecutionContext ExecutionContext { get; }

      #endregion
   }
}
