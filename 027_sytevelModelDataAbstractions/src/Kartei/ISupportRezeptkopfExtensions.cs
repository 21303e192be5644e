/*
 * Assembles the validation rules for a prescription header. It first takes over the person rules
 * from ISupportPersonExtensions, then appends checks on the issue date, the accident day, the
 * insurance status, KIK, VSNR and SVNR. Each condition is true on a violation, and a null optional
 * value skips its check.
 */
namespace sytevel.Model.Data.Abstractions.Kartei
{
	using System;
	using System.Collections.Generic;
	
	using sytevel.Common.Data.Enumerations;
	using sytevel.Common.Data.Validation;
	using sytevel.Common.Extensions;
	using Abstract;
	using Abstract.Extensions;
	
	using Rechnungen;
	
	public static class ISupportRezeptkopfExtensions
	{
		public static IEnumerable<ValidationRule> GetValidationRules(this ISupportRezeptkopf obj) 
		{
			if(obj == null)
				throw new ArgumentNullException("obj");
			
			List<ValidationRule> list = new List<ValidationRule>();

			// Called as a plain static method; the person rules lead the returned list.
			list.AddRange(ISupportPersonExtensions.GetValidationRules(obj));
			
                	// Compared with DateTime.Today, which is midnight of the current local day, so
                	// a Datum exactly at that midnight passes while any later instant fires.
                	list.Add(new ValidationRule("Datum", 
                                             () => obj.Datum > System.DateTime.Today
		                		 , () => "Das Ausstellungsdatum '" + obj.Datum.ToShortDateString() + "' ist nicht zulässig. Es liegt in der Zukunft."
		                		 , ExecutionContext.Model));
                		 
                	// This rule shares the name Datum with the rule above, so both report against
                	// the same property. A Unfalltag after Datum fires; an equal value passes.
                	list.Add(new ValidationRule("Datum", 
                                             () => obj.Unfalltag != null && obj.Unfalltag.Value > obj.Datum
		                		 , () => "Das Ausstellungsdatum '" + obj.Datum.ToShortDateString() + "' darf nicht vor dem Unfalltag liegen."
		                		 , ExecutionContext.Model));
                		 	
	                list.Add(new ValidationRule("Status", 
                                             () => obj.Status != null && !obj.Status.IsValidVersichertenstatus()
		                		 , () => "Die Eigenschaft Versichertenstatus '" + obj.Status + "' ist ungültig."
		                		 , ExecutionContext.Model));
		                		 			
	                // The IK must pass both IsValidIK and IsMuster13IK; failing either one fires
	                // the rule.
	                list.Add(new ValidationRule("KIK", 
                                             () => obj.KIK != null && (!obj.KIK.IsValidIK() || !obj.KIK.IsMuster13IK())
		                		 , () => "Das IK '" + obj.KIK + "' ist nicht zulässig. Es muss sich um ein gültiges IK einer Krankenkasse oder sonstigen Rechnungsempfänger handeln."
		                		 , ExecutionContext.Model));

                	list.Add(new ValidationRule("VSNR", 
                                             () => obj.VSNR != null && !obj.VSNR.IsValidVSNR()
		                		 , () => "Die Versichertennummer (VSNR) '" + obj.VSNR + "' ist nicht gültig (Formatierungs- oder Prüfziffernfehler)."
		                		 , ExecutionContext.Model));
                		 	
                	list.Add(new ValidationRule("SVNR", 
                                             () => obj.SVNR != null && !obj.SVNR.IsValidSVNR()
		                		 , () => "Das Sozialversicherungsnummer (SVNR) '" + obj.SVNR + "' ist nicht gültig (Formatierungs- oder Plausibilitätsfehler)."
		                		 , ExecutionContext.Model));
		                
				return list;
		}
	}
}
