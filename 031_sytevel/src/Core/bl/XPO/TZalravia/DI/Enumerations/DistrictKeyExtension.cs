/*
 * Checks whether a district key belongs to a given province by mapping the leading two characters
 * of the district's enum value to the province keys allowed for it. IsProvinceCompatible builds
 * that list through the private lookup on each call and tests membership, so the switch is the
 * single place where prefixes are assigned.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations
{
	using System;
	using sytevel.Common.Extensions;
	using System.Collections.Generic;

	/// <summary>
	/// einige Extensions für Aufzählungstyp DistrictKey.
	/// </summary>
	public static class DistrictKeyExtension
	{
		/// <summary>
		/// prüft, ob der DistrictKey im selben Adressbereich des ProvinceKey liegt.
		/// Wenn der DistrictKey in das falsche Bundesland gepackt wird, ist der Fall klar: Sofort falsch
		/// </summary>
		public static bool IsProvinceCompatible(this DistrictKey enumeration, ProvinceKey provinceKey)
		{
			bool retVal = false;
			// Example: a district whose value starts with "47" yields a list holding only
			// Rheinland_Pfalz, so passing Hessen returns false. A prefix not in the switch gives
			// an empty list and false for every province.
			if (GetCompatibleProvinceKeys(enumeration).Contains(provinceKey))
			{
				retVal = true;
			}
			return retVal;
		}

		private static List<ProvinceKey> GetCompatibleProvinceKeys(DistrictKey districtKey) 
		{
			List<ProvinceKey> retVal = new List<ProvinceKey>();

			try
			{
				// The text form of the enum value is tested, not its numeric value; several
				// prefixes such as "20" and "38" lead to the same province.
				string ketToTest = districtKey.GetEnumValue();
				switch (ketToTest.Left(2))
				{
					case "01":
						retVal.Add(ProvinceKey.Schleswig_Holstein);
						break;
					case "02":
						retVal.Add(ProvinceKey.Hamburg);
						break;
					case "03":
						retVal.Add(ProvinceKey.Bremen);
						break;
					case "17":
						retVal.Add(ProvinceKey.Niedersachsen);
						break;
					case "20":
						retVal.Add(ProvinceKey.Nordrhein_Westfalen);
						break;
					case "38":
						retVal.Add(ProvinceKey.Nordrhein_Westfalen);
						break;
					case "46":
						retVal.Add(ProvinceKey.Hessen);
						break;
					case "47":
						retVal.Add(ProvinceKey.Rheinland_Pfalz);
						break;
					case "48":
						retVal.Add(ProvinceKey.Rheinland_Pfalz);
						break;
					case "49":
						retVal.Add(ProvinceKey.Rheinland_Pfalz);
						break;
					case "50":
						retVal.Add(ProvinceKey.Rheinland_Pfalz);
						break;
					case "55":
						retVal.Add(ProvinceKey.Baden_Wuerttemberg);
						break;
					case "60":
						retVal.Add(ProvinceKey.Baden_Wuerttemberg);
						break;
					case "61":
						retVal.Add(ProvinceKey.Baden_Wuerttemberg);
						break;
					case "62":
						retVal.Add(ProvinceKey.Baden_Wuerttemberg);
						break;
					case "71":
						retVal.Add(ProvinceKey.Bayern);
						break;
					case "72":
						retVal.Add(ProvinceKey.Berlin);
						break;
					case "73":
						retVal.Add(ProvinceKey.Saarland);
						break;
					case "78":
						retVal.Add(ProvinceKey.Mecklenburg_Vorpommern);
						break;
					case "83":
						retVal.Add(ProvinceKey.Brandenburg);
						break;
					case "88":
						retVal.Add(ProvinceKey.Sachsen_Anhalt);
						break;
					case "93":
						retVal.Add(ProvinceKey.Thueringen);
						break;
					case "98":
						retVal.Add(ProvinceKey.Sachsen);
						break;
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			// Each matched case adds exactly one province, so the list holds at most one entry.
			return retVal;
		}
	}
}
