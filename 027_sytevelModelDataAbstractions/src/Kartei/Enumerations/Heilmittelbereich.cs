/*
 * Enumerates Heilmittelbereich values 0 to 5, each with only a named Caption in ValueAndCaption,
 * so keiner shows Keine Angabe and Logopaedie shows the longer Stimm-, Sprech-, Sprach- und
 * Schlucktherapie caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	public enum Heilmittelbereich
	{
		[ValueAndCaption(Caption = "Keine Angabe")]
		keiner = 0,
		[ValueAndCaption(Caption = "Physiotherapie")]
		Physiotherapie = 1,
		[ValueAndCaption(Caption = "Podologische Therapie")]
		Podologie = 2,
		[ValueAndCaption(Caption = "Stimm-, Sprech-, Sprach- und Schlucktherapie")]
		Logopaedie = 3,
		[ValueAndCaption(Caption = "Ergotherapie")]
		Ergotherapie = 4,
		[ValueAndCaption(Caption = "Ernährungstherapie")]
		Ernaehrungstherapie = 5
	}
}
