using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Texts for logging an exception.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Type, message and Data entries of the exception and of each inner exception, outermost first.
        /// </summary>
        public static string ToDetailedString(this Exception exception)
        {
            var text = new StringBuilder();

            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                {
                    text.AppendLine("---> Inner Exception:");
                }

                text.AppendLine($"{current.GetType().FullName}: {current.Message}");
                foreach (DictionaryEntry entry in current.Data)
                {
                    text.AppendLine($"   {entry.Key}: {entry.Value}");
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// The stack trace of a thrown exception; for one not thrown yet, the current call stack
        /// without the frames of the guard helpers that build and throw it.
        /// </summary>
        public static string GetRelevantStackTrace(this Exception exception)
        {
            if (!string.IsNullOrEmpty(exception.StackTrace))
            {
                return exception.StackTrace;
            }

            var frames = (new StackTrace(1, true).GetFrames() ?? new StackFrame[0])
                .SkipWhile(frame => frame.GetMethod()?.DeclaringType == typeof(ExceptionFactory) || frame.GetMethod()?.DeclaringType == typeof(ExceptionExtensions));

            var text = new StringBuilder();
            foreach (var frame in frames)
            {
                MethodBase method = frame.GetMethod();
                text.Append($"   at {method?.DeclaringType?.FullName}.{method?.Name}");
                if (!string.IsNullOrEmpty(frame.GetFileName()))
                {
                    text.Append($" in {frame.GetFileName()}:line {frame.GetFileLineNumber()}");
                }

                text.AppendLine();
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Assembly information.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The AssemblyCopyright text, or an empty string when the assembly has none.
        /// </summary>
        public static string GetCopyright(this Assembly assembly)
        {
            return assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
        }
    }
}
