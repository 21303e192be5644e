/*
 * One method, GetRuleViolationObjectDescription, returning a string; ISupportCheckDeletionRules
 * and ISupportValidate both inherit it.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportRuleViolationObjectDescription
   {
      string GetRuleViolationObjectDescription();
   }
}
