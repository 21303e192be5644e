/*
 * Builds the validation rules for an address object. At present it returns one rule, which flags a
 * non-empty e-mail address that the shared checker rejects.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Enumerations;
using sytevel.Common.Data.Validation;
using sytevel.Common.Extensions;

namespace sytevel.Model.Data.Abstractions.Abstract
{
  public static class ISupportAdresseExtensions
  {
    public static IEnumerable<ValidationRule> GetAdresseValidationRules(this ISupportAdresse adresse)
    {
      if (adresse is null)
        throw new ArgumentNullException(nameof(adresse));

      // A null or empty e-mail passes. The lambdas capture the object, so the address is read each
      // time the rule runs.
      return [new ValidationRule("Email", () => !string.IsNullOrEmpty(adresse.Email) && !adresse.Email.IsValidEMailAddress(true, false), () => $"Die E-Mail Adresse '{adresse.Email}' ist ungültig.")];
    }
  }
}
