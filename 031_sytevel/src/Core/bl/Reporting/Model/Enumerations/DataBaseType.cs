/*
 * The first two names match the statistics DatabaseType, but the third member differs, so value 2
 * means something different in each enum.
 */
namespace sytevel.Core.bl.Reporting.Model.Enumerations
{
	public enum DatabaseType
	{
		TPBCL,
		XMIG,
		YOUCASH
	}
}
