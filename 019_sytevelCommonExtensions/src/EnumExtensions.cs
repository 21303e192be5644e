using System;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="System.Enum"/> Objekt.
    /// </summary>
    public static partial class EnumExtensions
    {
    
        /// <summary>
        /// Konvertiert eine Eingabeenumeration in eine andere Au unter Verwendung von <see cref="T:System.Enum"/>.TryParse`1().
        /// </summary>
        /// <typeparam name="TEnum">Der Ziel-Enum-Typ, in den konvertiert werden soll.</typeparam>
        /// <param name="enumeration">Der zu konvertierende Eingabeenum.</param>
        /// <param name="ignoreCase">
        /// <c>true</c> Groß-/Kleinschreibung beim Vergleich ignorieren.<br/>
        /// <c>false</c> ansonsten.
        /// </param>
        /// <returns>Der TEnum-Wert, der TEnum entspricht.</returns>
        public static TEnum ConvertToEnum<TEnum>(this Enum enumeration, bool ignoreCase = true) where TEnum : struct, IConvertible
        {
            if (enumeration == null)
            {
                throw new System.ArgumentNullException(nameof(enumeration));
            }

            // The struct constraint alone allows any value type, so the enum check happens at run
            // time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new System.ArgumentException($"Der Eingabewert für {enumeration} muss eine Enumeration sein.", nameof(enumeration));
            }

            // Conversion goes by member name, not by numeric value; with ignoreCase true, "Open"
            // matches "OPEN".
            if (Enum.TryParse(enumeration.ToString(), ignoreCase, out TEnum result))
            {
                return result;
            }
            else
            {
                // A name missing in TEnum throws here.
                throw new System.InvalidOperationException(string.Format("Der Eingabwert '{0}' kann nicht in den Typ '{1}' konvertiert werden.", enumeration, typeof(TEnum)));
            }
        }


        /// <summary>
        /// Konvertiert eine Eingabeenumeration unter Verwendung von <see cref="T:System.Enum"/>.TryParse`1() in einen anderen Typ, um GraphQL-konform zu sein.
        /// </summary>
        /// <typeparam name="TEnum">Der Ziel-Enum-Typ, in den konvertiert werden soll.</typeparam>
        /// <param name="enumeration">Der zu konvertierende Eingabeenum.</param>
        /// <returns>Der TEnum-Wert, der TEnum entspricht.</returns>
        public static TEnum ConvertToGraphQLEnum<TEnum>(this Enum enumeration) where TEnum : struct, IConvertible
        {
            if (enumeration == null)
            {
                throw new System.ArgumentNullException(nameof(enumeration));
            }

            if (!typeof(TEnum).IsEnum)
            {
                throw new System.ArgumentException($"Der Eingabewert für {enumeration} muss eine Enumeration sein.", nameof(enumeration));
            }

            // The name is changed to constant case before parsing, e.g. InProgress to IN_PROGRESS,
            // and compared ignoring case.
            if (Enum.TryParse(enumeration.ToString().ToConstantCase(), true, out TEnum result))
            {
                return result;
            }
            else
            {
                throw new System.InvalidOperationException(string.Format("Der Eingabwert '{0}' kann nicht in den Typ '{1}' konvertiert werden.", enumeration, typeof(TEnum)));
            }
        }

        /// <summary>
        /// Konvertiert einen GraphQL-kompatiblen Eingabe-Enum-Wert in einen nicht GraphQL-kompatiblen Eingabe-Enum-Typ unter Verwendung von System.Enum.TryParse`1().
        /// </summary>
        /// <typeparam name="TEnum">Der Ziel-Enum-Typ, in den konvertiert werden soll.</typeparam>
        /// <param name="enumeration">Der zu konvertierende Eingabeenum.</param>
        /// <returns>Der TEnum-Wert, der TEnum entspricht.</returns>
        public static TEnum ConvertFromGraphQLEnum<TEnum>(this Enum enumeration) where TEnum : struct, IConvertible
        {
            if (enumeration == null)
            {
                throw new System.ArgumentNullException(nameof(enumeration));
            }

            if (!typeof(TEnum).IsEnum)
            {
                throw new System.ArgumentException($"Der Eingabewert für {enumeration} muss eine Enumeration sein.", nameof(enumeration));
            }

            // The reverse step: IN_PROGRESS is turned into PascalCase, e.g. InProgress, before
            // parsing.
            if (Enum.TryParse(enumeration.ToString().ToPascalCase(), true, out TEnum result))
            {
                return result;
            }
            else
            {
                throw new System.InvalidOperationException(string.Format("Der Eingabwert '{0}' kann nicht in den Typ '{1}' konvertiert werden.", enumeration, typeof(TEnum)));
            }
        }
    }
}
