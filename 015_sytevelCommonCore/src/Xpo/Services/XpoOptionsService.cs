/*
 * Switches XPO SQL tracing from the XpoSettings options. Configure passes IsTraceEnabled to
 * SetTraceEnabled, which sets the level of the TraceSwitch stored in ConnectionProviderSql. It
 * also attaches the NLog listener to the global Trace.Listeners, or detaches it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.Reflection;
using sytevel.Common.Core.Xpo.Abstractions;
using sytevel.Common.Core.Xpo.Settings;
using DevExpress.Xpo.DB;

namespace sytevel.Common.Core.Xpo.Services
{
	public class XpoOptionsService : IXpoOptionsService
	{
		private readonly ILogger<XpoOptionsService> _logger;
		private readonly IOptions<XpoSettings> _options;
		private readonly TraceListener _traceListener;
		private bool _isTraceEnabled;

		/// <summary>
		/// The trace output of the mapper goes to NLog through an NLog trace listener.
		/// </summary>
		public XpoOptionsService(ILogger<XpoOptionsService> logger, IOptions<XpoSettings> options)
		{
			_logger = logger;
			_options = options;
			_traceListener = new NLog.NLogTraceListener();
		}

		public void Configure()
		{
			SetTraceEnabled(_options.Value.IsTraceEnabled);
		}

		private void SetTraceEnabled(bool isEnabled)
		{
			// The flag starts false and skips unchanged values, so the listener is added at most
			// once and a disabled setting on the first call does nothing.
			if (_isTraceEnabled == isEnabled)
			{
				return;
			}

			// The switch is read through reflection from a non-public static field.
			var trcSwitch = (TraceSwitch)typeof(ConnectionProviderSql).GetField("xpoSwitch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			if (isEnabled)
			{
				trcSwitch.Level = TraceLevel.Info;
				_traceListener.Name = "xpo";
				Trace.Listeners.Add(_traceListener);
			}
			else
			{
				trcSwitch.Level = TraceLevel.Off;
				Trace.Listeners.Remove(_traceListener);
			}
			_isTraceEnabled = isEnabled;
		}
	}
}
