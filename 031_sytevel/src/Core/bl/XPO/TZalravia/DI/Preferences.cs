/*
 * Persistent preferences for an XPO object that hold a tariff region, supplier key, association,
 * an API key, a holiday area and a link to a company, plus a consistency check over them. The enum
 * properties are stored as strings through EnumStringValueConverter with small column sizes, and
 * every setter goes through SetPropertyValue so XPO raises change notification. ValidateLegacy2
 * clears earlier results, records one message per failed rule and then hands over to the base
 * validation, so its outcome depends on the field values and on Company being set before it runs.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
	using sytevel.Common.Core.Xpo.Converters;
	using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.Attributes;
	using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
	using RegionKey = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.RegionKey;
	using sytevel.Common.Extensions;
	/// <summary>
	/// Rows are stored in the parent class's table, which _Preferences maps to DIPREF.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "1951")]
	public class Preferences : _Preferences
	{
		private RegionKey regionKey;
		public Preferences(Session session)
			: base(session)
		{
		}
		/// <summary>
		/// Size(2) limits the column to two characters, so the converted string of each RegionKey
		/// must fit that width.
		/// </summary>
		[ValueConverter(typeof(EnumStringValueConverter<RegionKey>))]
		[Persistent("RegionKey")]
		[Size(2)]
		public RegionKey RegionKey
		{
			get => regionKey;
			set => SetPropertyValue(nameof(RegionKey), ref regionKey, value);
		}
		private SupplierKey supplierKey;
		[ValueConverter(typeof(EnumStringValueConverter<SupplierKey>))]
		[Persistent("SupplierKey")]
		[Size(2)]
		public SupplierKey SupplierKey
		{
			get => supplierKey;
			set => SetPropertyValue(nameof(SupplierKey), ref supplierKey, value);
		}
		private AssociationType association;
		[Persistent("Association")]
		public AssociationType Association
		{
			get => association;
			set => SetPropertyValue(nameof(Association), ref association, value);
		}
		private string _aselloApiKey;
		[Persistent("AselloApiKey")]
		[Size(36)]
		public string AselloApiKey
		{
			get => _aselloApiKey;
			set => SetPropertyValue(nameof(AselloApiKey), ref _aselloApiKey, value);
		}

		/// <summary>
		/// Stored under the column HolidayOption with room for four characters.
		/// </summary>
		private Feiertagsgebiet _feiertagsgebiet;
		[ValueConverter(typeof(EnumStringValueConverter<Feiertagsgebiet>))]
		[Persistent("HolidayOption")]
		[Size(4)]
		public Feiertagsgebiet Feiertagsgebiet
		{
			get => _feiertagsgebiet;
			set => SetPropertyValue(nameof(Feiertagsgebiet), ref _feiertagsgebiet, value);
		}

		private Company company;
		/// <summary>
		/// Company is read during validation to compare its ProvinceKey with RegionKey.
		/// </summary>
		[DevExpress.Xpo.Association]
		public Company Company
		{
			get => company;
			set => SetPropertyValue(nameof(Company), ref company, value);
		}

		public override IEnumerable<ValidationResult> ValidateLegacy2(ValidationContext validationContext)
		{
			// Results are cleared first so a repeated validation does not keep messages from an
			// earlier run.
			ClearValidationResults();

			// SupplierKey and Association validation:
			//	
			if (SupplierKey == SupplierKey.Krankengymnast_Physiotherapeut || SupplierKey == SupplierKey.Masseur_Badebetrieb)
			{
				// Each supplier group has its own allowed associations; a supplier key outside the
				// four groups skips the pairing check entirely.
				if (Association != AssociationType.IFK && Association != AssociationType.VPT &&
					Association != AssociationType.VDB && Association != AssociationType.VSK &&
					Association != AssociationType.PVS && Association != AssociationType.ZVK)
				{
					AddValidationResult(nameof(SupplierKey), $"Berufsgruppe '{SupplierKey.GetEnumCaption()}' und Berufsverband '{Association.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else if (SupplierKey == SupplierKey.Logopaede || SupplierKey == SupplierKey.Sonstige_Sprachtherapeut || SupplierKey == SupplierKey.Sprachpaedagoge_Dipl_Paedagoge)
			{
				if (Association != AssociationType.dbl && Association != AssociationType.dba &&
					Association != AssociationType.dbs && Association != AssociationType.dgs)
				{
					AddValidationResult(nameof(SupplierKey), $"Berufsgruppe '{SupplierKey.GetEnumCaption()}' und Berufsverband '{Association.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else if (SupplierKey == SupplierKey.Ergotherapeut)
			{
				if (Association != AssociationType.DVE && Association != AssociationType.BED)
				{
					AddValidationResult(nameof(SupplierKey), $"Berufsgruppe '{SupplierKey.GetEnumCaption()}' und Berufsverband '{Association.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else if (SupplierKey == SupplierKey.Podologen || SupplierKey == SupplierKey.Med_Fusspfleger)
			{
				if (Association != AssociationType.VDP && Association != AssociationType.ZFD)
				{
					AddValidationResult(nameof(SupplierKey), $"Berufsgruppe '{SupplierKey.GetEnumCaption()}' und Berufsverband '{Association.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			// Independent of the pairing checks above; the default enum value counts as empty.
			if (SupplierKey == default(SupplierKey))
			{
				AddValidationResult(nameof(SupplierKey), $"Die Berufsgruppe darf nicht leer sein.");
			}
			if (RegionKey == default(RegionKey))
			{
				AddValidationResult(nameof(RegionKey), $"Das Tarifgebiet darf nicht leer sein.");
			}

			// Provinzschlüssel und Tarifgebiet
			//

			// NW aufsplitten...
			if (this.Company == null)
			{
				// Without a company there is no state to compare the tariff region with.
			}
			else if (this.Company.ProvinceKey == ProvinceKey.Nordrhein_Westfalen)
			{
				// In NRW the three sub-regions and the whole state are accepted, e.g. a company in
				// Nordrhein_Westfalen with RegionKey Lippe passes.
				if (RegionKey != RegionKey.Nordrhein && RegionKey != RegionKey.Westfalen_Lippe && RegionKey != RegionKey.Lippe && RegionKey != RegionKey.Nordrhein_Westfalen)
				{
					AddValidationResult(nameof(RegionKey), $"Bundesland '{this.Company.ProvinceKey.GetEnumCaption()}' und Tarifgebiet '{RegionKey.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else if (this.Company.ProvinceKey == ProvinceKey.Berlin)
			{
				if (RegionKey != RegionKey.Berlin && RegionKey != RegionKey.Berlin_Ost && RegionKey != RegionKey.Berlin_West)
				{
					AddValidationResult(nameof(RegionKey), $"Bundesland '{this.Company.ProvinceKey.GetEnumCaption()}' und Tarifgebiet '{RegionKey.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else if (this.Company.ProvinceKey == ProvinceKey.Baden_Wuerttemberg)
			{
				if (RegionKey != RegionKey.Stuttgart_und_Karlsruhe && RegionKey != RegionKey.Freiburg_und_Thuebingen && RegionKey != RegionKey.Baden_Wuerttemberg)
				{
					AddValidationResult(nameof(RegionKey), $"Bundesland '{this.Company.ProvinceKey.GetEnumCaption()}' und Tarifgebiet '{RegionKey.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			else
			{
				// For other states the enum member names must match as text, e.g.
				// ProvinceKey.Hessen passes only with a RegionKey member also named Hessen,
				// whatever the numeric values are.
				if (System.Enum.GetName(typeof(ProvinceKey), this.Company.ProvinceKey) != System.Enum.GetName(typeof(RegionKey), RegionKey))
				{
					AddValidationResult(nameof(RegionKey), $"Bundesland '{this.Company.ProvinceKey.GetEnumCaption()}' und Tarifgebiet '{RegionKey.GetEnumCaption()}' passen nicht zusammen.");
				}
			}
			// Base validation runs after the local rules have recorded their messages.
			return base.ValidateLegacy2(validationContext);
		}

	}
}
