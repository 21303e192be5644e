/*
 * Builds the validation rules for an IBegegnung. Each ValidationRule pairs a property name with a
 * condition that is true when the value breaks the rule, a message built on demand and
 * ExecutionContext.Model. The lambdas capture obj, so they read its properties when they run, not
 * when the list is built.
 */
namespace sytevel.Model.Data.Abstractions.Kartei
{
	using System;
	using System.Collections.Generic;
	
	using sytevel.Common.Data.Enumerations;
	using sytevel.Common.Data.Validation;
	using sytevel.Common.Extensions;
	using Abstract.Extensions;
	
	using Enumerations;
	using Rechnungen;
	
	public static class IBegegnungExtensions
	{
		public static IEnumerable<ValidationRule> GetValidationRules(this IBegegnung obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");

			// Beginn is compared with Verordnung.Datum only when a Verordnung exists, is not in
			// compatibility mode and is not private. A missing Ende always passes; Beginn 10:00
			// with Ende 09:30 fires.
			return new List<ValidationRule>()
			{
                	new ValidationRule("Beginn", 
                                             () => obj.Verordnung != null && !obj.Verordnung.IsCompatiblityMode() && !obj.Verordnung.Verordnungstyp.IsPrivat() && obj.Beginn < obj.Verordnung.Datum
		                		 , () => string.Format("Der Zeitpunkt den Beginn der Begegnung {0} darf nicht vor dem Verordnunsdatum {1} liegen.", obj.Beginn, obj.Verordnung?.Datum)
		                		 , ExecutionContext.Model),
                	new ValidationRule("Ende", 
                                             () => obj.Ende != null && obj.Ende.Value < obj.Beginn
		                		 , () => string.Format("Der Zeitpunkt für das Ende der Begegnung darf nicht vor dem Beginn liegen: {0}.", obj.Ende)
		                		 , ExecutionContext.Model)
		};
		}
	}
}
