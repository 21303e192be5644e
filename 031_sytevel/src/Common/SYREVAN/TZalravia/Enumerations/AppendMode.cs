/*
 * Two append positions: before as 0 and after as 1.
 */
using sytevel.Common.Data.Abstractions; using DevExpress.Xpo.DB;

namespace sytevel.Common.SYREVAN.TZalravia.Enumerations
{
	public enum AppendMode
	{
        AppendBefore,
        AppendAfter
	}
}
