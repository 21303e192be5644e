/*
 * Returns the validation rules for assigning an invoice: exactly one recipient reference, a
 * patient, and a Verordnungstyp other than Selbstzahler. Each condition is true on a violation and
 * reads obj when it is evaluated.
 */
namespace sytevel.Model.Data.Abstractions.Rechnungen
{
	using System;
	using System.Collections.Generic;
	
	using sytevel.Common.Data.Enumerations;
	using sytevel.Common.Data.Validation;
	using sytevel.Common.Extensions;
	using Abstract.Extensions;
	
	using Kartei.Enumerations;
	
	public static class ISupportRechnungszuordnungExtensions
	{
		/// <summary>
		/// The PatientId rule fires on Guid.Empty, which equals default(Guid), so both tests match
		/// the same value.
		/// </summary>
		public static IEnumerable<ValidationRule> GetValidationRules(this ISupportRechnungszuordnung obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");
			
			// Both recipient rules are filed under RechnungsempfaengerIK and together allow
			// exactly one of RechnungsempfaengerIK and AndererRechnungsempfaengerId. If both are
			// set, the first rule fires; if neither is set, the second fires.
			return new List<ValidationRule>()
			{
                		new ValidationRule("RechnungsempfaengerIK", 
                                             () => obj.AndererRechnungsempfaengerId != null && obj.RechnungsempfaengerIK != null
		                		 , () => "Die Eigenschaften RechnungsempfaengerIK und AndererRechnungsempfaengerId dürfen nicht gleichzeitig ausgefüllt sein."
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("RechnungsempfaengerIK", 
                                             () => obj.AndererRechnungsempfaengerId == null && obj.RechnungsempfaengerIK == null
		                		 , () => "Eine der Eigenschaften RechnungsempfaengerIK und AndererRechnungsempfaengerId muss ausgefüllt sein."
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("PatientId", 
                                                 () => obj.PatientId == default(Guid) || obj.PatientId == System.Guid.Empty
		                		 , () => "Die Eigenschaft PatientId muss ausgefüllt sein."
		                		 , ExecutionContext.Model)
		              ,	new ValidationRule("Verordnungstyp", 
                                                 () => obj.Verordnungstyp == Verordnungstyp.Selbstzahler
		                		 , () => "Die Eigenschaft Verordnungstyp muss ausgefüllt sein."
		                		 , ExecutionContext.Model)
		};
		}
	}
}
