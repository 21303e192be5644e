/*
 * Provides the single validation rule for an object referring to a service provider. It fires
 * whenever LeistungserbringerIK does not pass IsLeistungerbringerIK and is reported in
 * ExecutionContext.Model.
 */
namespace sytevel.Model.Data.Abstractions.Rechnungen
{
	using System;
	using System.Collections.Generic;
	
	using sytevel.Common.Data.Enumerations;
	using sytevel.Common.Data.Validation;
	using sytevel.Common.Extensions;
	using Abstract.Extensions;
	
	public static class ISupportBezugLeistungserbringerExtensions
	{
		public static IEnumerable<ValidationRule> GetValidationRules(this ISupportBezugLeistungserbringer obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");

			// Any IK value, null included, goes straight to IsLeistungerbringerIK.
			return new List<ValidationRule>()
			{
                	new ValidationRule("LeistungserbringerIK", 
                                             () => !obj.LeistungserbringerIK.IsLeistungerbringerIK()
		                		 , () => "Die Eigenschaft LeistungserbringerIK ist ungültig: " + obj.LeistungserbringerIK + "."
		                		 , ExecutionContext.Model)
		};
		}
	}
}
