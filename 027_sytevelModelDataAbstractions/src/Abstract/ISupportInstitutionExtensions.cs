/*
 * Builds the validation rules for an institution: an optional required-IK rule, an IK format rule
 * and a required Name1 rule. The list therefore holds three rules when the IK is mandatory and two
 * otherwise.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Enumerations;
using sytevel.Common.Data.Validation;
using sytevel.Common.Extensions;

namespace sytevel.Model.Data.Abstractions.Abstract
{
  public static class ISupportInstitutionExtensions
  {
    public static IEnumerable<ValidationRule> GetInstitutionValidationRules(this ISupportInstitution institution, bool ikmandatory = false)
    {
      if (institution is null)
        throw new ArgumentNullException(nameof(institution));

      List<ValidationRule> result = [];

      // Only this rule catches an empty IK, and only on save. Without the flag, an empty IK
      // produces no error at all.
      if (ikmandatory)
        result.Add(new ValidationRule("IK", () => string.IsNullOrEmpty(institution.IK), () => "Das Feld 'IK' muss ausgefüllt werden.", ExecutionContext.Save));

      // The format check skips empty values. For example, with ikmandatory true and IK "", only
      // the rule above fires.
      result.Add(new ValidationRule("IK", () => !string.IsNullOrEmpty(institution.IK) && !institution.IK.IsValidIK(false), () => $"Das IK '{institution.IK}' ist ungültig."));
      result.Add(new ValidationRule("Name1", () => string.IsNullOrEmpty(institution.Name1), () => "Das Feld 'Name1' muss ausgefüllt werden."));

      return result;
    }
  }
}
