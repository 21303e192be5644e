/*
 * Builds the IBAN validation rules for an object that carries an IBAN. Both rules are tied to
 * ExecutionContext.Save, unlike rules created without a context.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Enumerations;
using sytevel.Common.Data.Validation;
using sytevel.Model.Data.Abstractions.Abstract.Extensions;

namespace sytevel.Model.Data.Abstractions.Abstract
{
  public static class ISupportIBANExtensions
  {
    public static IEnumerable<ValidationRule> GetIBANValidationRules(this ISupportIBAN iban)
    {
      if (iban is null)
        throw new ArgumentNullException(nameof(iban));

      // The first rule flags a null or empty IBAN. The second flags any value that fails the
      // German IBAN check.
      return [new ValidationRule("IBAN", () => string.IsNullOrEmpty(iban.IBAN), () => "Die Eigenschaft 'IBAN' darf nicht leer sein.", ExecutionContext.Save), new ValidationRule("IBAN", () => !iban.IBAN.IsValidDEIBAN(), () => "Die Eigenschaft 'IBAN' muss eine gültige DE-IBAN enthalten.", ExecutionContext.Save)];
    }
  }
}
