/*
 * Like IDeletionRule, except that each rule also names the property it checks.
 */
using sytevel.Common.Data.Enumerations;

namespace sytevel.Common.Data.Abstractions
{
   public interface IValidationRule
   {
      string PropertyName { get; }

      bool IsValid();

      string GetMessage();

      ExecutionContext ExecutionContext { get; }
   }
}
