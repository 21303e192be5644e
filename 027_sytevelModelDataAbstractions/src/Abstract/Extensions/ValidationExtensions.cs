/*
 * Tests health-sector identifier strings and exposes the regex patterns used for it. IK checks
 * classify a value by its Left(2) or Left(4) prefix, while the other validators report whether
 * Regex finds any match of a REGEX_ property. Most patterns use word boundaries rather than
 * anchors, so a value inside longer text still matches. GroupPattern and OrPattern assemble
 * REGEX_SEEK for spotting several identifiers in free text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using sytevel.Common.Extensions;

namespace sytevel.Model.Data.Abstractions.Abstract.Extensions
{
	public static class ValidationExtensions
	{
		#region Ein Institutseintrag kann sein ...

		/// <summary>
		/// Null throws and an empty string is false, unlike IsValidVSNR and IsLeistungerbringerIK,
		/// which accept empty; other input goes to the overload taking a bool.
		/// </summary>
		public static bool IsValidIK(this string ik)
		{
			if (ik is null) throw new ArgumentNullException(nameof(ik));

			if (ik.Length == 0) return false;

			return ik.IsValidIK(false);
		}

		/// <summary>
		/// The 1036 prefix is excluded here and claimed by IsHeilfuersorgeIK instead, so these two
		/// checks never both hold for one value.
		/// </summary>
		public static bool IsKrankenkassenIK(this string ik)
		{
			return ik.Left(2) == "10" && ik.Left(4) != "1036";
		}

		public static bool IsHeilfuersorgeIK(this string ik)
		{
			return ik.Left(2) == "97" || ik.Left(4) == "1036";
		}

		public static bool IsPBeaKKIK(this string ik)
		{
			return ik.Left(2) == "95";
		}

		public static bool IsSozialhilfeIK(this string ik)
		{
			return ik.Left(2) == "13";
		}

		/// <summary>
		/// Because 1036 counts as Heilfuersorge, every value starting with 10 passes, as do the
		/// prefixes 13, 95 and 97.
		/// </summary>
		public static bool IsMuster13IK(this string ik)
		{
			return ik.IsKrankenkassenIK()
				|| ik.IsHeilfuersorgeIK()
				|| ik.IsSozialhilfeIK()
				|| ik.IsPBeaKKIK();
		}

		public static bool IsUnfallkassenIK(this string ik)
		{
			return ik.Left(2) == "12";
		}

		public static bool IsPhysioIK(this string ik)
		{
			return ik.Left(2) == "43"
				|| ik.Left(2) == "44";
		}

		public static bool IsPodoIK(this string ik)
		{
			return ik.Left(2) == "39";
		}

		public static bool IsLogoIK(this string ik)
		{
			return ik.Left(2) == "40";
		}

		public static bool IsKurverwaltungIK(this string ik)
		{
			return ik.Left(2) == "47";
		}

		public static bool IsErnaehrungstherapieIK(this string ik)
		{
			return ik.Left(2) == "49"
				|| ik.Left(2) == "59";
		}

		public static bool IsErgoIK(this string ik)
		{
			return ik.Left(2) == "48";
		}

		public static bool IsFruehfoerderIK(this string ik)
		{
			return ik.Left(2) == "49";
		}

		public static bool IsKrankenhausIK(this string ik)
		{
			return ik.Left(2) == "26";
		}

		public static bool IsPrivatpraxisIK(this string ik)
		{
			return ik.Left(2) == "99";
		}

		public static bool IsAbrechnungsdienstIK(this string ik)
		{
			return ik == "660200444";
		}

		/// <summary>
		/// Null throws, but an empty string counts as true; otherwise any of the prefixes 43, 44,
		/// 48, 40, 39, 49, 26, 47 or 99 makes it pass.
		/// </summary>
		public static bool IsLeistungerbringerIK(this string ik)
		{
			if (ik is null) throw new ArgumentNullException(nameof(ik));

			return ik.Length == 0
				|| ik.IsPhysioIK()
				|| ik.IsErgoIK()
				|| ik.IsLogoIK()
				|| ik.IsPodoIK()
				|| ik.IsFruehfoerderIK()
				|| ik.IsKrankenhausIK()
				|| ik.IsKurverwaltungIK()
				|| ik.IsPrivatpraxisIK();
		}

		#endregion

		public static string REGEX_HPN
		{
			get { return @"(\b([1-9A]\d{4})\b)"; }
		}

		public static bool IsHPN(this string hpn)
		{
			return Regex.Matches(hpn, REGEX_HPN).Count > 0;
		}

		public static string REGEX_BSNR
		{
			get
			{
				return @"(\b(?:(999999999)|((01|02|03|06|07|08|09|10|11|12|13|14|15|16|17|18|19|20|21|24|25|27|28|31|37|38|39|40|41|42|43|44|45|46|47|48|49|50|51|52|53|54|55|56|57|58|59|60|61|62|63|64|65|66|67|68|69|70|71|72|73|78|79|80|81|83|85|86|87|88|89|90|91|93|94|95|96|98)(\d{7}))|((35|75)(01|02|03|06|07|08|09|10|11|12|13|14|15|16|17|18|19|20|21|24|25|27|28|31|37|38|39|40|41|42|43|44|45|46|47|48|49|50|51|52|53|54|55|56|57|58|59|60|61|62|63|64|65|66|67|68|69|70|71|72|73|78|79|80|81|83|85|86|87|88|89|90|91|93|94|95|96|98)(\d{5})))\b)";
			}
		}

		/// <summary>
		/// Searches for REGEX_SVNR anywhere in the string, so surrounding text does not prevent a
		/// match.
		/// </summary>
		public static bool IsValidSVNR(this string svnr)
		{
			if (svnr is null) throw new ArgumentNullException(nameof(svnr));

			return Regex.Matches(svnr, REGEX_SVNR).Count > 0;
		}

		public static bool IsValidBSNR(this string bsnr)
		{
			if (bsnr is null) throw new ArgumentNullException(nameof(bsnr));

			return Regex.Matches(bsnr, REGEX_BSNR).Count > 0;
		}

		public static bool IsEntlassmanagement(this string bsnr)
		{
			if (bsnr is null) throw new ArgumentNullException(nameof(bsnr));

			return bsnr.Left(2) == "75";
		}

		public static bool IsValidVSNR(this string input)
		{
			if (input is null) throw new ArgumentNullException(nameof(input));

			if (string.IsNullOrEmpty(input)) return true;

			return input.IsValidVSNR(false);
		}

		public static bool IsValidVersichertenstatus(this string status)
		{
			if (status is null) throw new ArgumentNullException(nameof(status));

			status = status.RemoveWhiteSpaces();
			if (status.Length == 0) return false;
			if (status.Length > 7) return false;

			return Regex.Matches(status, REGEX_VSTATUS).Count > 0;
		}

		public static string REGEX_VSTATUS
		{
			// Starts with 1, 3 or 5, and up to five more digits may follow. A seventh digit fits
			// only when the second is 4, 6, 7, 8 or 9, so 1400000 matches while 1000000 and 2 do
			// not.
			get { return @"\b(([135])([46789]?)([0-9]?)(\d{0,4}))\b"; }
		}

		/// <summary>
		/// len must be 1, 3, 5 or 7, and this is checked before the status itself. The status is
		/// then cut or zero-padded on the right: '1' with len 5 gives 10000, and 5912345 with len 3
		/// gives 591.
		/// </summary>
		public static string FormatVersichertenstatus(this string status, int len = 5)
		{
			switch (len)
			{
				case 1:
				case 3:
				case 5:
				case 7:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(len));
			}

			if (!status.IsValidVersichertenstatus()) throw new ArgumentException($"Der Wert '{status}' ist kein gültiger Versichertenstatus");

			status = status.RemoveWhiteSpaces();
			if (status.Length > len) status = status.Substring(0, len);

			return status.PadRight(len).Replace(' ', '0');
		}

		public static bool IsValidDiagnosegruppe(this string gruppe)
		{
			if (gruppe is null) throw new ArgumentNullException(nameof(gruppe));

			gruppe = gruppe.RemoveWhiteSpaces();

			return Regex.Matches(gruppe, REGEX_DIAGNOSEGRUPPE).Count > 0;
		}

		public static string REGEX_DIAGNOSEGRUPPE
		{
			// Whole-word codes with optional digit and letter suffixes, such as WS1, EX2B, PNC or
			// 9999; lowercase input does not match.
			get { return @"\b(WS[1-2][A-G]?|EX[1-4][A-D]?|CS[A-B]?|ZN[1-2][A-C]?|PN[A-C]?|AT[1-3][A-C]?|GEA?|LY[1-3][A-B]?|SO[1-5]A?|DF[A-C]?|NF|QF|CD[1-2][A-D]?|ZNSZ|CSZ[A-C]?|LYZ[1-2]|ST[1-4]|SP[1-6,Z]|RE[1-2]|SF|SC[1-2,Z]|SB[1-7]|EN[1-4]|PS[1-5]|OFZ|SAS|CF|9999)\b"; }
		}

		public static string REGEX_ICD10
		{
			// Anchored to the whole string: a capital letter, two digits, an optional dot with one
			// or two digits, then up to two letters from AVGZRLB. M54.5 and M54.5G match; M545 and
			// m54 do not.
			get { return @"^([A-Z]\d{2})(\.\d{1,2})?([AVGZRLB]{1,2})?$"; }
		}

		public static bool IsValidICD10(this string input)
		{
			if (input is null) throw new ArgumentNullException(nameof(input));

			return Regex.Matches(input, REGEX_ICD10).Count > 0;
		}

		public static bool IsValidDEIBAN(this string iban)
		{
			if (iban is null) throw new ArgumentNullException(nameof(iban));

			// ignore empty values without throwing an exception
			iban = iban.RemoveSpaces();
			if (string.IsNullOrEmpty(iban)) return true;

			// Check format
			if (!iban.IsValidRegExMatch(REGEX_DE_IBAN_REGEX)) return false;

			// Check mod97 value. Check is done according to ISO 7064 (MOD
			// 97-10)
			string checksum = iban.Substring(2, 2);

			// Builds the 18-digit bank part, then 1314 for the letters D and E, then the check
			// digits, giving 24 digits whose remainder modulo 97 must be 1. Substring(4, 18)
			// relies on the format check having fixed the length at 22.
			return Remainder97(iban.Substring(4, 18) + "1314" + checksum) == 1;
		}

		/// <summary>
		/// Reduces a digit string too long for Int32 by folding: the remainder of the first eight
		/// digits replaces them, and the shorter string recurses. For 123456789 the first eight
		/// give 3, then 39 % 97 = 39.
		/// </summary>
		static private int Remainder97(string input)
		{
			if (input.Length < 9) return Convert.ToInt32(input, CultureInfo.InvariantCulture) % 97;

			return Remainder97((Remainder97(input.Left(8)).ToString(CultureInfo.InvariantCulture) + input.Substring(8)).Trim());
		}

		public static bool IsValidKundennummer(this string input)
		{
			if (input is null) throw new ArgumentNullException(nameof(input));

			return Regex.Matches(input, REGEX_KUNDENNUMMER).Count > 0;
		}

		public static bool IsAbrechnungsdienstRechnungsnummer(this string input)
		{
			if (input is null) throw new ArgumentNullException(nameof(input));

			return Regex.Matches(input, REGEX_STRECHNUNGSNUMMER).Count > 0;
		}

		/// <summary>
		/// For pattern a and name x the result is (?'x'a); without a name it is (a).
		/// </summary>
		public static string GroupPattern(this string pattern, string groupname = null)
		{
			if (pattern is null) throw new ArgumentNullException(nameof(pattern));

			if (groupname != null) return $"(?'{groupname}'{pattern})";

			return $"({pattern})";
		}

		/// <summary>
		/// Only the right-hand side gets the group name, so chained calls build a flat alternation
		/// such as a|(?'y'b)|(?'z'c).
		/// </summary>
		public static string OrPattern(this string pattern, string or, string groupname = null)
		{
			if (pattern is null) throw new ArgumentNullException(nameof(pattern));
			if (or is null) throw new ArgumentNullException(nameof(or));

			if (groupname != null) or = or.GroupPattern(groupname);

			return $"{pattern}|{or}";
		}

		public static string REGEX_DE_IBAN_REGEX
		{
			get { return @"^(DE\d{2})(\d{4})(\d{4})(\d{4})(\d{4})(\d{2})$"; }
		}

		public static string REGEX_DE_IBAN_SUBST
		{
			get { return @"$1 $2 $3 $4 $5 $6"; }
		}

		public static string REGEX_NINER
		{
			get { return @"(\b\d{9}\b)"; }
		}

		public static string REGEX_LANR
		{
			get { return REGEX_NINER; }
		}

		public static bool IsValidLANR(this string lanr)
		{
			if (lanr is null) throw new ArgumentNullException(nameof(lanr));

			// The digit loop reads from index 0, so the nine-digit run must start the string; a
			// number behind a space or label text is not a valid LANR.
			if (!Regex.IsMatch(lanr, "^" + REGEX_LANR)) return false;

			// Digits 0 to 5 get alternating weights 4 and 9, and the digit at index 6 must equal
			// 10 minus the sum's last digit, with 10 turned into 0. For 123456 the sum is
			// 4+18+12+36+20+54 = 144, so the seventh digit must be 6, as in 123456601.
			int sum = 0;
			int mod = 4;

			for (int i = 0; i < 6; i++)
			{
				sum += int.Parse(lanr[i].ToString(), NumberStyles.Integer) * mod;
				mod = mod == 4 ? 9 : 4;
			}

			int checksum = 10 - (sum % 10);
			if (checksum == 10) checksum = 0;

			return checksum == int.Parse(lanr[6].ToString(), NumberStyles.Integer);
		}

		public static string REGEX_VSNR
		{
			get { return @"(\b[A-Z]\d{9}\b)"; }
		}

		public static string REGEX_SVNR
		{
			// Matches a listed two-digit prefix, then six digits whose first is 0 to 3 and third
			// is 0 or 1, then a capital letter and three digits. One optional whitespace character
			// may follow each of the first three parts, so 12150385A123 and 12 150385 A 123 both
			// match.
			get { return @"(\b(02|03|04|08|09|10|11|12|13|14|15|16|17|18|19|20|21|23|24|25|26|28|29|40|38|39|80|81|82|89)\s?([0-3]\d[0-1]\d{3})\s?[A-Z]\s?(\d{3})\b)"; }
		}

		public static string REGEX_FALLNUMMER
		{
			get { return @"(\b0\d{5}\d?\b)"; }
		}

		public static string REGEX_REGISTER // und wohnortnähe Zuweisungsnummer
		{
			get { return @"(\b[1-9]\d{0,6}\b)"; }
		}

		public static string REGEX_KUNDENNUMMER
		{
			get { return @"(\b[6][1-6]\d{3}\b)"; }
		}

		public static string REGEX_STRECHNUNGSNUMMER
		{
			get { return @"(\b[Q][1-6]\d{8,9}\b)"; }
		}

		public static string REGEX_DATUM
		{
			// Allows at most one separator between the parts. Because ,-\/ is a range, the class
			// covers dot, comma, hyphen and slash, so 15.03.2021, 15/03/2021 and 15032021 all
			// match.
			get { return @"(\b(?'day'[0-3]\d)[.,-\/]?(?'month'[0-1]\d)[.,-\/]?(?'year'(19|20)\d{2})\b)"; }
		}

		public static string REGEX_KIK
		{
			// Nine digits starting with 10, 12, 13, 95 or 97, the prefixes used by the
			// Krankenkassen, Unfallkassen, Sozialhilfe, PBeaKK and Heilfuersorge checks.
			get { return @"(\b(10|12|13|95|97)\d{7}\b)"; }
		}

		public static string REGEX_SEEK
		{
			get
			{
				// Alternatives are tried left to right at each position. 15032021 is therefore
				// taken as a date, while 150320 lacks a four-digit year and falls through to
				// register.
				string REGEX_SEEK = REGEX_DATUM.GroupPattern("date");
				REGEX_SEEK = REGEX_SEEK.OrPattern(REGEX_REGISTER, "register"); // register um nicht mit day kollidieren
				REGEX_SEEK = REGEX_SEEK.OrPattern(REGEX_FALLNUMMER, "fall");
				REGEX_SEEK = REGEX_SEEK.OrPattern(REGEX_VSNR, "vsnr");
				REGEX_SEEK = REGEX_SEEK.OrPattern(REGEX_SVNR, "svnr");
				REGEX_SEEK = REGEX_SEEK.OrPattern(REGEX_NINER, "niner");

				return REGEX_SEEK.GroupPattern(); // 'seek'
			}
		}

		public static string REGEX_BRACE
		{
			// Captures into brace the text between parentheses when it holds no dot or opening
			// parenthesis: (Knie links) yields Knie links, and (a.b) does not match.
			get { return @"(\((?'brace'[^\(.]*))\)"; }
		}
	}
}
