/*
 * Holds one Bundesland, KV_Bezirk and Abrechnungscode with a target data file, and joins their
 * enum values through PadRStr with widths 2, 4 and 2, plus a literal 4, into one key.
 */
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;


namespace sytevel.Core.bl.EDI.TPMLA.Model
{
	public class Localizer
	{
		public Bundesland Bundesland { get; set; }

		public KV_Bezirk KV_Bezirk { get; set; }

		public Abrechnungscode Abrechnungscode { get; set; }

		public string DataFile { get; set; }

		public string Value
		{
			get
			{
				return $"{this.Bundesland.GetEnumValue().PadRStr(2)}{this.KV_Bezirk.GetEnumValue().PadRStr(4)}{this.Abrechnungscode.GetEnumValue().PadRStr(2)}4";
			}
		}
	}
}
