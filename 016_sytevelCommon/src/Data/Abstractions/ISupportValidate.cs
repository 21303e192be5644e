/*
 * Validation contract: Validate, string errors per property name, and an IsValid check keyed by
 * property name.
 */
using System.Collections.Generic;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportValidate : ISupportExecutionContext, ISupportRuleViolationObjectDescription
   {
      void Validate();

      IEnumerable<string> GetValidationErrors(string propertyName);

      bool IsValid(string propertyName);
   }
}
