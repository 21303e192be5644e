/*
 * Lists the account types used by the client verbs and service contracts. None is the zero value
 * an unset property holds, and the A and B captions mirror their names.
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
	public enum AccountType
	{
		[ValueAndCaption("")]
		None = 0,
		[ValueAndCaption("A")]
		A = 1,
		[ValueAndCaption("B")]
		B = 2,
	}
}
