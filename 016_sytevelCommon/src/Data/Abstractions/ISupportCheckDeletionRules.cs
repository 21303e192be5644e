/*
 * Deletion check contract that adds read-only status, execution context and violation description:
 * run the checks, list violations as strings, or ask CanBeDeleted.
 */
using System.Collections.Generic;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportCheckDeletionRules : ISupportIsReadOnly, ISupportExecutionContext,
      ISupportRuleViolationObjectDescription
   {
      void CheckDeletionRules();

      IEnumerable<string> GetDeletionRulesViolations();

      bool CanBeDeleted();
   }
}
