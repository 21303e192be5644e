/*
 * Maps rows of the TRMTYPE table to an XPO persistent object holding a type code, its label and
 * kind, two flags, two integer settings and the providers linked to it. Several of these columns
 * hold text in the database while the properties expose enums, booleans or integers. The
 * ValueConverter attributes translate between the two when rows are loaded and saved.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.SYREVAN.TZalravia.Scheduler.Model.Enumerations;
using sytevel.Common.SYREVAN.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{                                 
	[Persistent("TRMTYPE")]
	public class QualifikationInfo : SchedulerEntity
	{
		public QualifikationInfo(Session session)
			: base(session)
		{
		}

		string qualfifikation;
		[Persistent("TYPE"), Size(5)]
		public string Qualfifikation
		{
			get
			{
				return qualfifikation;
			}
			set
			{
				SetPropertyValue(nameof(Qualfifikation), ref qualfifikation, value);
			}
		}

		string bezeichnung;
		[Persistent("Bezeichng"), Size(25)]
		public string Bezeichnung
		{
			get
			{
				return bezeichnung;
			}
			set
			{
				SetPropertyValue(nameof(Bezeichnung), ref bezeichnung, value);
			}
		}

		Qualifikationsart qualifikationsart;
		/// <summary>
		/// The enum is written as a string of up to six characters through EnumStringValueConverter
		/// rather than as a number.
		/// </summary>
		[ValueConverter(typeof(EnumStringValueConverter<Qualifikationsart>))]
		[Persistent("Art"), Size(6)]
		public Qualifikationsart Qualifikationsart
		{
			get
			{
				return qualifikationsart;
			}
			set
			{
				SetPropertyValue(nameof(Qualifikationsart), ref qualifikationsart, value);
			}
		}

		bool? useDienstplan;
		[ValueConverter(typeof(IsBestaetigtBoolStringValueConverter))]
		[Persistent("Dienstpl"), Size(4)]
		public bool? UseDienstplan
		{
			get
			{
				return useDienstplan;
			}
			set
			{
				SetPropertyValue(nameof(UseDienstplan), ref useDienstplan, value);
			}
		}

		int? drucktakt;
		/// <summary>
		/// Stored as text in a 17-character column and turned into a nullable int by
		/// IntStringValueConverter, unlike Standardtakt, which maps TAKT directly with no
		/// converter.
		/// </summary>
		[ValueConverter(typeof(IntStringValueConverter))]
		[Persistent("REGEL_TAKT"), Size(17)]
		public int? Drucktakt
		{
			get
			{           
				return drucktakt;
			}
			set
			{
				SetPropertyValue(nameof(Drucktakt), ref drucktakt, value);
			}
		}



		bool? isDruckbar;
		[ValueConverter(typeof(IsBestaetigtBoolStringValueConverter))]
		[Persistent("PRNPLAN"), Size(4)]
		public bool? IsDruckbar
		{
			get
			{
				return isDruckbar;
			}
			set
			{
				SetPropertyValue(nameof(IsDruckbar), ref isDruckbar, value);
			}
		}

		int? standardtakt;
		[Persistent("TAKT")]
		public int? Standardtakt
		{
			get
			{
				return standardtakt;
			}
			set
			{
				SetPropertyValue(nameof(Standardtakt), ref standardtakt, value);
			}
		}

		/// <summary>
		/// The Association attribute lets XPO fill and maintain this collection from the matching
		/// association on Provider; GetCollection returns the collection XPO keeps under this
		/// property name.
		/// </summary>
		[Association]
		public XPCollection<Provider> Behandler
		{
			get { return GetCollection<Provider>(nameof(Behandler)); }
		}

		protected override void Default()
        {
            base.Default();
        }
	}
}
