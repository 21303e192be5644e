/*
 * Adapts a bool predicate and a message delegate into an IDeletionRule. Neither delegate is
 * checked for null, so a null delegate throws on first use. The message text is produced anew on
 * every GetMessage call.
 */
using System;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Data.Validation
{
   public sealed class DeletionRule : IDeletionRule
   {
      private readonly Func<bool> _deletionRuleFunction;
      private readonly Func<string> _messageFunction;

      public DeletionRule(Func<bool> deletionRuleFunction, Func<string> messageFunction,
         Data.Enumerations.ExecutionContext executionContext)
      {
         _deletionRuleFunction = deletionRuleFunction;
         _messageFunction = messageFunction;
         ExecutionContext = executionContext;
      }

      public bool IsValid()
      {
         // A true result from the predicate means a violation, so true gives false here.
         return !_deletionRuleFunction.Invoke();
      }

      public string GetMessage()
      {
         return _messageFunction.Invoke();
      }

      #region Properties

      public Data.Enumerations.ExecutionContext ExecutionContext { get; }

      #endregion
   }
}
