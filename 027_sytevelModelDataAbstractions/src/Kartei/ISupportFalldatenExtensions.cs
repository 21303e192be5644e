/*
 * Builds the validation rules for case data: the format of Diagnosegruppe, the pairing of an
 * approval type with its date or code, and the format of each ICD10 key. Every condition is true
 * on a violation and reads obj when the rule runs.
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
	
	public static class ISupportFalldatenExtensions
	{
		public static IEnumerable<ValidationRule> GetValidationRules(this ISupportFalldaten obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");

			// The Genehmigung rule fires only when Genehmigungsart is set to something other than
			// keine and both Genehmigungsdatum and Genehmigungskennzeichen are empty; either one
			// is enough.
			return new List<ValidationRule>()
			{
                	new ValidationRule("Diagnosegruppe", 
                                             () => obj.Diagnosegruppe != null && !obj.Diagnosegruppe.IsValidDiagnosegruppe()
		                		 , () => "Die Diagnosegruppe " + obj.Diagnosegruppe + " ist nicht gültig (Formatierungs- oder Plausibilitätsfehler)."
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("Genehmigungskennzeichen", 
                                             () => obj.Genehmigungsart != null && obj.Genehmigungsart != Genehmigungsart.keine && obj.Genehmigungsdatum == null && string.IsNullOrEmpty(obj.Genehmigungskennzeichen)
		                		 , () => "Wenn die Eigenschaft Genehmigungsart gesetzt ist, muss entweder Genehmigungsdatum oder Genehmigungskennzeichen gleichzeitig ausgefüllt sein."
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("ICD10", 
                                             () => {bool b = false; 
                                            			// A null or empty ICD10 collection passes. Once one
                                            			// key fails, the || short-circuits, so the remaining
                                            			// keys are not tested and the result stays true.
                                            			if (obj.ICD10 != null) 
                                            				foreach (var z in obj.ICD10) 
                                            					b = b || !z.IsValidICD10(); 
                                            			return b; }
		                		 , () => "Die Eigenschaft ICD10 enthält falsch formatierte Diagnoseschlüssel: " + obj.ICD10.ToJsonArray()
		                		 , ExecutionContext.Model)
		};
		}
	}
}
