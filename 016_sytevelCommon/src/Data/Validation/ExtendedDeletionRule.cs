/*
 * One delegate both tests and describes a deletion violation: it returns message text, and null or
 * empty text means no violation. IsValid stores that text, so GetMessage reports the latest
 * IsValid result and must be called after it.
 */
using System;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Data.Validation
{
   public sealed class ExtendedDeletionRule : IDeletionRule
   {
      private readonly Func<string> _deletionRuleFunction;

      public ExtendedDeletionRule(Func<string> deletionRuleFunction,
         Data.Enumerations.ExecutionContext executionContext)
      {
         _deletionRuleFunction = deletionRuleFunction;
         ExecutionContext = executionContext;
      }

      public bool IsValid()
      {
         _message = _deletionRuleFunction.Invoke();

         return string.IsNullOrEmpty(_message);
      }

      public string GetMessage()
      {
         return _message;
      }

      #region Properties

      public Data.Enumerations.ExecutionContext ExecutionContext { get; }

      /// <summary>
      /// Stays empty until IsValid is called for the first time.
      /// </summary>
      private string _message = string.Empty;

      #endregion
   }
}
