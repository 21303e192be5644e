/*
 * Supplies the validation rules for an ILeistung as a list of ValidationRule objects. Each holds a
 * property name, a condition that is true on a violation, a message factory and the context it
 * applies to. The conditions check that Zeile is in a fixed set, that Kennung is filled, and that
 * the amounts agree with each other. All lambdas capture obj and read it only when they are
 * evaluated.
 */
namespace sytevel.Model.Data.Abstractions.Kartei
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	
	using sytevel.Common.Data.Enumerations;
	using sytevel.Common.Data.Validation;
	using sytevel.Common.Extensions;
	using Abstract.Extensions;
	
	using Rechnungen;
	using Abstract;
	
	public static class ILeistungExtensions
	{
		public static IEnumerable<ValidationRule> GetValidationRules(this ILeistung obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");
			
			// The two product rules apply only when IsAusgerechnet is true; for example Menge 2,
			// Faktor 1.5 and Preis 10 expect a Bruttobetrag of 30. The Nettobetrag and
			// Steuerbetrag rules test the same equation, Brutto = Netto + Steuer, so they fire
			// together. Kennung is checked in the BusinessLayer context, the rest in Model.
			return new List<ValidationRule>()
			{
                	new ValidationRule("Zeile", 
                                             () => !gueltigeZeilennummern.Any(x => x == obj.Zeile)
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} ist ungültig.", obj.Zeile, "Zeile")
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("Kennung", 
                                             () => string.IsNullOrEmpty(obj.Kennung)
		                		 , () => "Die Eigenschaft Kennung muss ausgefüllt sein."
		                		 , ExecutionContext.BusinessLayer)
		              ,	new ValidationRule("Bruttobetrag", 
                                                 () => obj.IsAusgerechnet && obj.Bruttobetrag != (decimal)obj.Menge*obj.Faktor*obj.Preis
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} entspricht nicht der Multiplikaton von  {2}, {3} und {4}.", obj.Bruttobetrag, "Bruttobetrag", "Menge", "Faktor", "Preis")
		                		 , ExecutionContext.Model)
		                ,	new ValidationRule("Zuzahlungsbetrag", 
                                                 () => obj.IsAusgerechnet && obj.Zuzahlungsbetrag != (decimal)obj.Menge*obj.Faktor*obj.Zuzahlung
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} entspricht nicht der Multiplikaton von {2}, {3} und {4}.", obj.Zuzahlungsbetrag, "Zuzahlungsbetrag", "Menge", "Faktor", "Zuzahlung")
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("Nettobetrag", 
                                                 () => obj.Nettobetrag != obj.Bruttobetrag - obj.Steuerbetrag
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} entspricht nicht der Differenz aus {2} und {3}.", obj.Nettobetrag, "Nettobetrag", "Bruttobetrag", "Steuerbetrag")
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("Steuerbetrag", 
                                                 () => obj.Steuerbetrag != obj.Bruttobetrag - obj.Nettobetrag
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} entspricht nicht der Differenz aus {2} und {3}.", obj.Steuerbetrag, "Steuerbetrag", "Bruttobetrag", "Nettobetrag")
		                		 , ExecutionContext.Model)
				};
		}
		
		/// <summary>
		/// Allowed values for Zeile. Membership is an equality test, so the order carries no
		/// meaning; a Zeile of 5 makes the Zeile rule fire.
		/// </summary>
		private static readonly int[] gueltigeZeilennummern = new int[]{1, 2, 3, 4, 98, 90, 91, 99};
	}
}
