/*
 * Supplies the validation rules for an ILeistungsvorlage as a list of ValidationRule objects, each
 * with a property name, a condition that is true on a violation, a lazily built message and an
 * ExecutionContext. Zeile must be in a fixed set, HPN and Leistungserbringergruppe must be filled,
 * and the amounts must agree with Menge, Faktor, Preis, Zuzahlung and Steuerbetrag. The lambdas
 * capture obj and read its current values whenever the rules are evaluated.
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
	
	using Abstract;
	
	public static class ILeistungsvorlageExtensions
	{
		/// <summary>
		/// Throws ArgumentNullException for a null obj before any rule is built, because every
		/// lambda dereferences it.
		/// </summary>
		public static IEnumerable<ValidationRule> GetValidationRules(this ILeistungsvorlage obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");
			
			// HPN is required for every Zeile except 99: Zeile 1 with an empty HPN fires, while
			// Zeile 99 with an empty HPN does not. The HPN and Leistungserbringergruppe checks run
			// in ExecutionContext.BusinessLayer, the others in Model. The product rules apply only
			// when IsAusgerechnet is set, and the Nettobetrag and Steuerbetrag rules test the same
			// equation.
			return new List<ValidationRule>()
			{
                	new ValidationRule("Zeile", 
                                             () => !gueltigeZeilennummern.Any(x => x == obj.Zeile)
		                		 , () => string.Format("Der Wert {0} der Eigenschaft {1} ist ungültig.", obj.Zeile, "Zeile")
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("HPN", 
                                             () => obj.Zeile != 99 && string.IsNullOrEmpty(obj.HPN)
		                		 , () => "Die Eigenschaft HPN muss ausgefüllt sein."
		                		 , ExecutionContext.BusinessLayer)
		              ,	new ValidationRule("Leistungserbringergruppe", 
                                             () => string.IsNullOrEmpty(obj.Leistungserbringergruppe)
		                		 , () => "Die Eigenschaft Leistungserbringergruppe muss ausgefüllt sein."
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
		/// Allowed Zeile values, tested by equality, so the order has no meaning; a Zeile of 5
		/// fires the Zeile rule.
		/// </summary>
		private static readonly int[] gueltigeZeilennummern = new int[]{1, 2, 3, 4, 98, 90, 91, 99};
	}
}
