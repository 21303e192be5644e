/*
 * Property-scoped validation rule driven by one delegate that returns error text, where null or
 * empty means valid. IsValid caches that text, so call it before GetMessage, which otherwise
 * returns the empty initial value.
 */
using System;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Data.Validation
{
   public sealed class ExtendedValidationRule : IValidationRule
   {
      private readonly Func<string> _validationFunction;

      public ExtendedValidationRule(string propertyName, Func<string> validationFunction,
         Data.Enumerations.ExecutionContext executionContext)
      {
         PropertyName = propertyName;
         _validationFunction = validationFunction;

         ExecutionContext = executionContext;
      }

      public bool IsValid()
      {
         _message = _validationFunction.Invoke();

         return string.IsNullOrEmpty(_message);
      }

      public string GetMessage()
      {
         return _message;
      }

      #region Properties

      public string PropertyName { get; }
      public Data.Enumerations.ExecutionContext ExecutionContext { get; }

      /// <summary>
      /// Overwritten on every IsValid call; if the delegate returns null, this holds null.
      /// </summary>
      private string _message = string.Empty;

      #endregion
   }
}
