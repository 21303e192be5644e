/*
 * Enumerates sex values, each tagged with a ValueAndCaption text; keines is 0 with an empty text
 * and no member has value 1.
 */
using System.Xml.Serialization;
using sytevel.Common.Attributes;

namespace sytevel.Model.Data.Abstractions.Abstract.Enumerations
{
	public enum Geschlecht
	{
		[ValueAndCaption("")]
		keines = 0,

		[ValueAndCaption("weiblich")]
		weiblich = 2,

		[ValueAndCaption("männlich")]
		maennlich = 3,

		[ValueAndCaption("divers")]
		divers = 4,
	}
}
