using System.Diagnostics;
using sytevel.Common.Logging.Abstractions;

namespace sytevel.Common.Logging.TraceListeners
{
    /// <summary>
    /// Listener that discards every message, so attaching it produces no trace output.
    /// </summary>
    public class NullLoggerTraceListener : TraceListener, ITraceListener
    {
        /// <summary>
        /// When overridden in a derived class, writes a message to the listener you
        /// create in the derived class.
        /// </summary>
        /// <param name="message">
        /// A message to write.
        /// </param>
        public override void Write(string message)
        {
        }

        /// <summary>
        /// When overridden in a derived class, writes the specified message to the
        /// listener you create in the derived class, followed by a line terminator.
        /// </summary>
        /// <param name="message">
        /// A message to write.
        /// </param>
        public override void WriteLine(string message)
        {
        }
    }
}
