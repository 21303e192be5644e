/*
 * Builds the validation rules for a person: the name must be present and the birth date must not
 * lie in the future.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Validation;

namespace sytevel.Model.Data.Abstractions.Abstract
{
  public static class ISupportPersonExtensions
  {
    public static IEnumerable<ValidationRule> GetValidationRules(this ISupportPerson obj)
    {
      if (obj is null)
        throw new ArgumentNullException(nameof(obj));

      // Geburtsdatum is nullable. A lifted comparison with null yields false, so a missing birth
      // date passes, and the message then shows it as empty.
      return [new ValidationRule(nameof(ISupportPerson.Name), () => string.IsNullOrEmpty(obj.Name), () => "Der Name muss angegeben werden."), new ValidationRule(nameof(ISupportPerson.Geburtsdatum), () => obj.Geburtsdatum > DateTime.Today, () => $"Das Geburtsdatum {obj.Geburtsdatum?.ToShortDateString()} liegt in der Zukunft.")];
    }
  }
}
