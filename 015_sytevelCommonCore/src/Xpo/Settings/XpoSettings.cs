/*
 * Carries a single settable flag saying whether tracing is enabled.
 */
namespace sytevel.Common.Core.Xpo.Settings
{
	public class XpoSettings
	{
		public bool IsTraceEnabled { get; set; }
	}
}
