/*
 * Defines three numbered values: Unbekannt, Mitarbeiter and Operator. Unbekannt is 0, so an
 * uninitialized field of this type holds it.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Localization;
using sytevel.Common.Core.Data;
using sytevel.Common.Attributes;
using sytevel.Server.Core;
using DevExpress.Xpo.Metadata;

namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
	public enum BenutzerTyp
	{
		Unbekannt = 0,
		Mitarbeiter = 1,
		Operator = 2,
	}
}
