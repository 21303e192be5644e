/*
 * Declares a sink for trace messages, written with or without a line ending.
 */
namespace sytevel.Common.Logging.Abstractions
{
    public interface ITraceListener
    {
        void Write(string message);

        void WriteLine(string message);
    }
}
