using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.Native;
using sytevel.Common.Extensions;

namespace sytevel
{
    using System;
    using System.Collections.Generic;
    using System.IdentityModel.Tokens;


    /// <summary>
    /// Every guard builds its exception and hands it to ThrowException, which attaches data, a help
    /// link and a trimmed stack trace, logs it, and throws. The shorter overloads only fill in null
    /// for the parts they leave out, so the behaviour lives in the longest overload of each group.
    /// </summary>
    public static class ExceptionFactory
    {
        private static readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The flag is a single static value shared by every thread and caller in the process.
        /// Suspending logging in one place silences exception logging for all guards until
        /// ResetLogging is called.
        /// </summary>
        private static bool useExceptionLogging = true;

        /// <summary>
        /// Only the logging inside ThrowException is switched off. Exceptions are still built,
        /// enriched and thrown as before.
        /// </summary>
        public static void SuspendLogging()
        {
            ExceptionFactory.useExceptionLogging = false;
        }

        /// <summary>
        /// Turns exception logging back on. It does not count nested SuspendLogging calls, so the
        /// first reset re-enables logging for everyone.
        /// </summary>
        public static void ResetLogging()
        {
            ExceptionFactory.useExceptionLogging = true;
        }

        #region Check Parameter for Null Values

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> ist.</exception>
        public static void ThrowIfArgumentIsNull(object argument, string paramName)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(argument, paramName, null, null, null, null);

        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> ist.</exception>
        public static void ThrowIfArgumentIsNull(object argument, string paramName, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(argument, paramName, null, null, message, arg);
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn das Argument <see langword="null"/> ist.</exception>
        public static void ThrowIfArgumentIsNull(object argument, string paramName, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(argument, paramName, null, data, message, arg);
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn das Argument <see langword="null"/> ist.</exception>
        public static void ThrowIfArgumentIsNull(object argument, string paramName, string helpLink, Dictionary<string, object> data, string message, params object[] arg)
        {
            // Only a real null reference triggers the throw. Empty strings, empty collections and
            // default values pass.
            if (argument == null)
            {
                // When no message is given, arg is ignored and the framework's default
                // ArgumentNullException text is used.
                if (string.IsNullOrEmpty(message))
                {
                    ExceptionFactory.ThrowException(new ArgumentNullException(paramName), helpLink, data);
                }
                else
                {
                    // The message is a composite format string. Literal braces must be doubled,
                    // and every placeholder needs a matching entry in arg, or string.Format throws
                    // a FormatException here instead of the intended exception.
                    ExceptionFactory.ThrowException(new ArgumentNullException(paramName, string.Format(message, arg)), helpLink, data);
                }
            }
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> oder leer ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> oder leer ist.</exception>
        public static void ThrowIfArgumentIsNullOrEmpty(string argument, string paramName)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(argument, paramName, null, null, null, null);
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> oder leer ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> oder leer ist.</exception>
        public static void ThrowIfArgumentIsNullOrEmpty(string argument, string paramName, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(argument, paramName, null, null, message, arg);
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> oder leer ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> oder leer ist.</exception>
        public static void ThrowIfArgumentIsNullOrEmpty(string argument, string paramName, Dictionary<string, object> data, string message, params object[] arg)
        {
            ThrowIfArgumentIsNullOrEmpty(argument, paramName, null, data, message, arg);
        }

        /// <summary>
        /// Prüft ferner ob das übergebene Argument <see langword="null"/> oder leer ist.
        /// </summary>
        /// <param name="argument">Das zu prüfende Argument.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Eine Fehlermeldung, die wenn das Argument <see langword="null"/> ist, zurückgegeben wird.</param>
        /// <param name="arg">Ein Array von Fehlermeldung Argumenten.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen wenn das Argument <see langword="null"/> oder leer ist.</exception>
        public static void ThrowIfArgumentIsNullOrEmpty(string argument, string paramName, string helpLink, Dictionary<string, object> data, string message, params object[] arg)
        {
            // Both null and the empty string are rejected, but whitespace-only strings pass.
            // Either case is reported as ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(argument))
            {
                if (string.IsNullOrEmpty(message))
                {
                    ExceptionFactory.ThrowException(new ArgumentNullException(paramName), helpLink, data);
                }
                else
                {
                    ExceptionFactory.ThrowException(new ArgumentNullException(paramName, string.Format(message, arg)), helpLink, data);
                }
            }
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <exception cref="ArgumentOutOfRangeException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgumentOutOfRange(bool condition, string paramName)
        {
            ExceptionFactory.ThrowIfArgumentOutOfRange(condition, paramName, null, null, null, null);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentOutOfRangeException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgumentOutOfRange(bool condition, string paramName, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgumentOutOfRange(condition, paramName, null, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentOutOfRangeException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgumentOutOfRange(bool condition, string paramName, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgumentOutOfRange(condition, paramName, null, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentOutOfRangeException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgumentOutOfRange(bool condition, string paramName, string helpLink, Dictionary<string, object> data, string message, params object[] arg)
        {
            // The caller's condition is true when the value is invalid, so the range test is
            // inverted at the call site, e.g. ThrowIfArgumentOutOfRange(count < 0, "count").
            if (condition)
            {
                if (string.IsNullOrEmpty(message))
                {
                    ExceptionFactory.ThrowException(new ArgumentOutOfRangeException(paramName), helpLink, data);
                }
                else
                {
                    ExceptionFactory.ThrowException(new ArgumentOutOfRangeException(paramName, string.Format(message, arg)), helpLink, data);
                }
            }
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgument(bool condition, string paramName)
        {
            ExceptionFactory.ThrowIfArgument(condition, paramName, null, null, null, null);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgument(bool condition, string paramName, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgument(condition, paramName, null, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgument(bool condition, string paramName, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfArgument(condition, paramName, null, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception mit der angegebenen Information zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="paramName">Name des Parameters in der aufrufenden Funktion.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="ArgumentException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfArgument(bool condition, string paramName, string helpLink, Dictionary<string, object> data, string message, params object[] arg)
        {
            if (condition)
            {
                // Without a message the ArgumentException is built from the null or empty message
                // alone, so paramName does not appear on the thrown exception in this branch.
                if (string.IsNullOrEmpty(message))
                {
                    ExceptionFactory.ThrowException(new ArgumentException(message), helpLink, data);
                }
                else
                {
                    // ArgumentException takes the message first and the parameter name second, the
                    // reverse of ArgumentNullException and ArgumentOutOfRangeException above.
                    ExceptionFactory.ThrowException(new ArgumentException(string.Format(message, arg), paramName), helpLink, data);
                }
            }
        }

        #endregion

        #region ThrowIf

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIf(condition, null, null, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, Exception innerException, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIf(condition, null, innerException, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIf(condition, null, null, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIf(condition, null, innerException, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, string helpLink, Exception innerException, string message, params object[] arg)
        {
            ThrowIf(condition, helpLink, innerException, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="InvalidOperationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIf(bool condition, string helpLink, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
        {
            if (condition)
            {
                // message is always run through string.Format, so every ThrowIf overload needs a
                // non-null message whose placeholders match arg. innerException may be null.
                ExceptionFactory.ThrowException(new InvalidOperationException(string.Format(message, arg), innerException), helpLink, data);
            }
        }

        #endregion

        #region Throw NotImplemented

        /// <summary>
        /// Gibt eine <see cref="NotImplementedException"/> Exception zurück.
        /// </summary>
        public static void ThrowNotImplemented()
        {
            // Passes null data and no help link, so the result carries only the "STACK" entry.
            ExceptionFactory.ThrowException(new NotImplementedException(), null, null);
        }

        /// <summary>
        /// Gibt eine <see cref="NotImplementedException"/> Exception mit der angegebenen Information zurück.
        /// </summary>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        public static void ThrowNotImplemented(string message, params object[] arg)
        {
            ExceptionFactory.ThrowNotImplemented(null, message, arg);
        }

        /// <summary>
        /// Gibt eine <see cref="NotImplementedException"/> Exception mit der angegebenen Information zurück.
        /// </summary>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        public static void ThrowNotImplemented(Dictionary<string, object> data, string message, params object[] arg)
        {
            // Unlike the parameterless overload, this one formats message, so message must be a
            // non-null composite format string.
            ExceptionFactory.ThrowException(new NotImplementedException(string.Format(message, arg)), null, data);
        }

        #endregion

        #region Throw NotSupportedException

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="NotSupportedException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowNotSupportedIf(bool condition, string message, params object[] arg)
        {
            ExceptionFactory.ThrowNotSupportedIf(condition, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="NotSupportedException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowNotSupportedIf(bool condition, Dictionary<string, object> data, string message, params object[] arg)
        {
            if (condition)
            {
                // No help link overload exists for this exception type. The data dictionary is the
                // only way to add context.
                ExceptionFactory.ThrowException(new NotSupportedException(string.Format(message, arg)), null, data);
            }
        }

        #endregion

        #region Throw SecurityValidationException

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="SecurityTokenValidationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfSecurityTokenIsInvalid(bool condition, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(condition, null, null, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="SecurityTokenValidationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfSecurityTokenIsInvalid(bool condition, Exception innerException, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(condition, null, innerException, null, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="SecurityTokenValidationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfSecurityTokenIsInvalid(bool condition, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(condition, null, null, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="SecurityTokenValidationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfSecurityTokenIsInvalid(bool condition, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
        {
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(condition, null, innerException, data, message, arg);
        }

        /// <summary>
        /// Prüft die übergebene Bedingung und gibt eine Exception zurück wenn diese den Wert <see langword="true"/> hat.
        /// </summary>
        /// <param name="condition">Die zu prüfende Bedingung.</param>
        /// <param name="helpLink">Ein Link einer Hilfedatei.</param>
        /// <param name="innerException">Die innere Exception.</param>
        /// <param name="data"> Beliebige zusätzliche Key-Value Informationen zur Exception.</param>
        /// <param name="message">Fehlermeldung die in die Exception geschrieben wird.</param>
        /// <exception cref="SecurityTokenValidationException">Wird geworfen wenn die Bedingung den Wert <see langword="true"/> hat.</exception>
        public static void ThrowIfSecurityTokenIsInvalid(bool condition, string helpLink, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
        {
            if (condition)
            {
                // Raised as a WIF SecurityTokenValidationException, so handlers that catch that
                // type see it as a token failure rather than a generic invalid operation.
                ExceptionFactory.ThrowException(new SecurityTokenValidationException(string.Format(message, arg), innerException), helpLink, data);
            }
        }

        #endregion

        #region Throw FaultException

        /// <summary>
        /// Gibt eine <see cref="FaultException"/> mit der angegebenen Information zurück.
        /// </summary>
        /// <param name="code">Der Fehlercode.</param>
        /// <param name="action">Die aufrufende Anwendung (i.e., Methodenaufruf, Webservice oder OfficeExtension.</param>
        /// <param name="message">Die Fehlermeldung.</param>
        public static void ThrowFaultException(int code, string action, string message)
        {
            ExceptionFactory.ThrowFaultException(code, action, message, null);
        }

        /// <summary>
        /// Gibt eine <see cref="FaultException"/> mit der angegebenen Information(en) zurück.
        /// </summary>
        /// <param name="code">Der Fehlercode.</param>
        /// <param name="action">Die aufrufende Anwendung (i.e., Methodenaufruf, Webservice oder OfficeExtension.</param>
        /// <param name="message">Die Fehlermeldung.</param>
        /// <param name="innerException">Die innere Exception.</param>
        public static void ThrowFaultException(int code, string action, string message, Exception innerException)
        {
            // Builds one reason text from the caller message and every nested exception message.
            // Each message is followed by a newline, e.g. "Save failed", then inner "Timeout" and
            // "Socket closed", giving three lines.
            string fullMessage = string.Empty;

            if (!string.IsNullOrEmpty(message))
            {
                fullMessage = message + Environment.NewLine;
            }

            // innerException is reused as the cursor, so the walk goes down the whole
            // InnerException chain, outermost first.
            while (innerException != null)
            {
                fullMessage += string.Format("{0}" + Environment.NewLine, innerException.Message);

                innerException = innerException.InnerException;
            }

            // The numeric code becomes the fault code name as its decimal string, e.g. 404 gives
            // "404". No help link or data is attached; logging and "STACK" still apply. Service
            // clients receive the text in FaultReason, not the inner exceptions.
            ExceptionFactory.ThrowException(new FaultException(new FaultReason(fullMessage), new FaultCode(code.ToString()), action), null, null);
        }

        #endregion

        /// <summary>
        /// data must not be null, since it is enumerated directly; the callers check for null
        /// first. Each key must be new to exception.Data, because Data.Add throws on a duplicate
        /// key.
        /// </summary>
        private static void AddExceptionData(Exception exception, Dictionary<string, object> data = null)
        {
            foreach (var item in data)
            {
                exception.Data.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Shared tail for all non-entity guards. The order is data, help link, stack entry, log,
        /// throw, so the log entry already holds everything that was attached.
        /// </summary>
        private static void ThrowException<TException>(TException exception, string helpLink, Dictionary<string, object> data) where TException : Exception
        {

            if (data != null)
            {
                ExceptionFactory.AddExceptionData(exception, data);
            }

            // An empty help link leaves any existing HelpLink unchanged, so it is never
            // overwritten with an empty string.
            if (!string.IsNullOrEmpty(helpLink))
            {
                exception.HelpLink = helpLink;
            }
            
            // The trimmed stack trace is stored under the key "STACK" after the caller's data has
            // been copied. A caller dictionary that already holds "STACK" makes this Add throw an
            // ArgumentException in place of the intended exception.
            string relevantStackTrace = exception.GetRelevantStackTrace();
            exception.Data.Add("STACK", relevantStackTrace);

            if (ExceptionFactory.useExceptionLogging)
            {
                // Logging happens before the throw, so the error is recorded even when a caller
                // catches the exception and carries on. ToDetailedString is passed as the message,
                // so the Data entries added above (including "STACK") reach the log.
                logger.Error(exception, exception.ToDetailedString());
            }
            throw exception;
        }

        #region Extension to feed the Exception with Data from an Entity
        /// <summary>
        /// Entity guards throw InvalidOperationException, like ThrowIf, but also record which
        /// entity or entity type was involved.
        /// </summary>
        public static void ThrowIfEntity<TEntity>(TEntity sourceEntity, bool condition, string message, params object[] arg)
            where TEntity : IEntity
        {
            ExceptionFactory.ThrowIfEntity(sourceEntity, condition, null, null, null, message, arg);
        }

        public static void ThrowIfEntity<TEntity>(TEntity sourceEntity, bool condition, Exception innerException, string message, params object[] arg)
            where TEntity : IEntity
        {
            ExceptionFactory.ThrowIfEntity(sourceEntity, condition, null, innerException, null, message, arg);
        }

        public static void ThrowIfEntity<TEntity>(TEntity sourceEntity, bool condition, Dictionary<string, object> data, string message, params object[] arg)
            where TEntity : IEntity
        {
            ExceptionFactory.ThrowIfEntity(sourceEntity, condition, null, null, data, message, arg);
        }

        public static void ThrowIfEntity<TEntity>(TEntity sourceEntity, bool condition, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
            where TEntity : IEntity
        {
            ExceptionFactory.ThrowIfEntity(sourceEntity, condition, null, innerException, data, message, arg);
        }

        public static void ThrowIfEntity<TEntity>(TEntity sourceEntity, bool condition, string helpLink, Exception innerException, Dictionary<string, object> data, string message, params object[] arg)
            where TEntity : IEntity
        {
            // The entity is only read when condition is true. A null sourceEntity is allowed and
            // is recorded by its type instead.
            if (condition)
            {
                ExceptionFactory.ThrowException<InvalidOperationException, TEntity>(sourceEntity, new InvalidOperationException(string.Format(message, arg), innerException), helpLink, data);
            }
        }

        public static void ThrowIfEntityIsNull<TEntity>(TEntity sourceEntity, string message, params object[] arg)
            where TEntity : IEntity
        {
            ExceptionFactory.ThrowIfEntityIsNull(sourceEntity, null, null, message, arg);
        }

        public static void ThrowIfEntityIsNull<TEntity>(TEntity sourceEntity, string helpLink, Dictionary<string, object> data, string message, params object[] arg)
            where TEntity : IEntity
        {
            // For reference types this compares the entity to null. For a value type implementing
            // IEntity the comparison is always false, so nothing is ever thrown.
            if (sourceEntity == null)
            {
                ExceptionFactory.ThrowException<InvalidOperationException, TEntity>(sourceEntity, new InvalidOperationException(string.Format(message, arg)), helpLink, data);
            }
        }

        /// <summary>
        /// The entity entries are added before the caller's data. Caller data that reuses the key
        /// "Entity" or "Type" makes Data.Add throw an ArgumentException.
        /// </summary>
        private static void ThrowException<TException, TEntity>(TEntity sourceEntity, TException exception, string helpLink, Dictionary<string, object> data)
            where TException : Exception
            where TEntity : IEntity
        {
            if (sourceEntity != null)
            {
                // Only the entity's ToString text is stored, not the object, so the exception does
                // not keep the entity alive and the text reflects the entity's state at the moment
                // of the throw.
                exception.Data.Add("Entity", sourceEntity.ToString());
            }
            else
            {
                // Without an instance, the static type argument is recorded, e.g. the interface
                // type when the caller's variable is typed as an interface.
                exception.Data.Add("Type", typeof(TEntity));
            }

            if (!string.IsNullOrEmpty(helpLink))
            {
                exception.HelpLink = helpLink;
            }

            if (data != null)
            {
                ExceptionFactory.AddExceptionData(exception, data);
            }

            string relevantStackTrace = exception.GetRelevantStackTrace();
            exception.Data.Add("STACK", relevantStackTrace);

            if (ExceptionFactory.useExceptionLogging)
            {
                logger.Error(exception, exception.ToDetailedString());
            }
            throw exception;
        }
        #endregion
    }

    /// <summary>
    /// Extension methods for reading attributes declared on a property together with those supplied
    /// through MetadataHelper.
    /// </summary>
    public static class ObjectExtensions
    {
        #region Reading Attributes - just a method, which cross-products properties and attributes

        /// <summary>
        /// Extension methode zum Lesen und zur Abfrage von Attributen die für eine bestimmte Eigenschaft definiert worden sind.
        /// </summary>
        /// <typeparam name="TAttribute">Das abzufragende Attribut</typeparam>
        /// <param name="type">Der Typ des Objects.</param>
        /// <param name="propertyName">Der Name der Eigenschaft.</param>
        public static IEnumerable<TAttribute> GetMetaDataAttributes<TAttribute>(this Type type, string propertyName) where TAttribute : Attribute
        {
            // GetProperty finds only public properties by exact name and case. A missing name is
            // turned into an InvalidOperationException on the next line.
            PropertyInfo info = type.GetProperty(propertyName);
            ExceptionFactory.ThrowIf(info == null, "Das Objekt vom Typ '{0}' hat keine Eigenschaft mit dem Namen '{1}'", type, propertyName);

            
            IEnumerable<TAttribute> retValue = null;
            // inherit: true also returns attributes declared on overridden base properties.
            IEnumerable<TAttribute> metaDataAttributes = info.GetCustomAttributes<TAttribute>(inherit: true);
            IEnumerable<Attribute> externalAndFluentAPIAttributes = MetadataHelper.GetExternalAndFluentAPIAttributes(type, propertyName);

            // GetCustomAttributes returns an empty sequence rather than null, so null comes back
            // only from MetadataHelper. In practice the first two branches decide the result.
            if (metaDataAttributes != null && externalAndFluentAPIAttributes!=null)
            {
                // Union drops duplicates by Attribute equality, which compares field values, so
                // the same attribute given both on the property and externally is returned once.
                // The result is lazily evaluated on each enumeration.
                retValue = metaDataAttributes.Union(externalAndFluentAPIAttributes.OfType<TAttribute>());
            }
            else if(metaDataAttributes != null)
            {
                retValue = metaDataAttributes;
            }
            else if (externalAndFluentAPIAttributes != null)
            {
                retValue = externalAndFluentAPIAttributes.OfType<TAttribute>(); ;
            }

            return retValue;

        }

        /// <summary>
        /// Extension methode zum Lesen und zur Abfrage von Attributen die für eine bestimmte Eigenschaft definiert worden sind.
        /// </summary>
        /// <typeparam name="TAttribute">Das abzufragende Attribut</typeparam>
        /// <param name="instance">Das konkrete Objekt / Entity.</param>
        /// <param name="propertyName">Der Name der Eigenschaft.</param>
        public static IEnumerable<TAttribute> GetMetaDataAttributes<TAttribute>(this Object instance, string propertyName) where TAttribute : Attribute
        {
            // The runtime type is used, so attributes are read from the derived class of the
            // instance, not from the declared variable type. A null instance throws
            // NullReferenceException here.
            return instance.GetType().GetMetaDataAttributes<TAttribute>(propertyName);
        }

        #endregion
    }
}
