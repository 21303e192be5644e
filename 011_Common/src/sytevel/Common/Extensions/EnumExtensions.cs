using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using sytevel.Common.Attributes;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Enthält die Erweiterungsmethoden für Enumerationstypen.
    /// </summary>
    public static partial class EnumExtensions
    {
        #region Private, konstante Felder
        /// <summary> Enthält die Zuordnung zwischen Wert und Bezeichung einer Enumeration. </summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<Object, String>> _enumCaptionDictionary =
            new();

        #endregion

        #region Öffentliche Methoden
        /// <summary>
        /// Gibt die Bezeichung zu einem Enumerationswert zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, von der die Bezeichnung zurückgegeben werden soll.</param>
        /// <returns>Gibt eine Zeichenfolge zurück, die einen Namen darstellt.</returns>
        public static String GetEnumCaption(this Enum enumeration)
        {
            String        returnValue;
            if (enumeration == null)
            {
                throw new ArgumentNullException(nameof(enumeration));
            }

            returnValue = String.Empty;

            // Captions are cached per enum type, so each type's fields and attributes are read by
            // reflection only once. Later calls are a single dictionary lookup.
            if (_enumCaptionDictionary.TryGetValue(enumeration.GetType(), out ConcurrentDictionary<Object, String> captions))
            {
                if (captions.TryGetValue(enumeration, out String caption))
                {
                    returnValue = caption;
                }
            }
            else
            {
                captions = null;

                // The type is looked up again before the cache is built. This way a type that was
                // added since the first lookup is not built a second time.
                if (!_enumCaptionDictionary.TryGetValue(enumeration.GetType(), out captions))
                {
                    captions = new ConcurrentDictionary<Object, String>();

                    foreach (Object singleEnumeration in Enum.GetValues(enumeration.GetType()))
                    {
                        String     newCaption;
                        FieldInfo? infoEnum = enumeration.GetType().GetField(singleEnumeration.ToString());

                        newCaption = String.Empty;

                        if (infoEnum == null)
                        {
                            newCaption = Enum.GetName(enumeration.GetType(), enumeration);
                        }

                        ValueAndCaptionAttribute[]? attribute = (ValueAndCaptionAttribute[]?)infoEnum?.GetCustomAttributes(typeof(ValueAndCaptionAttribute), false);

                        // A member without a ValueAndCaptionAttribute keeps an empty caption, and
                        // that empty caption is cached for it.
                        if ((attribute != null) && (attribute.Length > 0))
                        {
                            newCaption = attribute[0].Caption;
                        }

                        // Keys are the boxed member values. Two members that share one underlying
                        // number produce equal keys, so the second TryAdd fails and the entry
                        // already present is kept.
                        captions.TryAdd(singleEnumeration, newCaption);
                    }

                    // If another caller added the same type between the lookup above and this
                    // point, that entry is kept.
                    _enumCaptionDictionary.TryAdd(enumeration.GetType(), captions);
                }
            }

            // An empty result also covers members that are cached with an empty caption. For those
            // members the second lookup returns empty again.
            if (String.IsNullOrEmpty(returnValue))
            {
                if (_enumCaptionDictionary.TryGetValue(enumeration.GetType(), out captions))
                {
                    if (captions.TryGetValue(enumeration, out String caption))
                    {
                        returnValue = caption;
                    }
                }
                else
                {
                    // The member name is only used when the type is still not in the cache at this
                    // point.
                    returnValue = Enum.GetName(enumeration.GetType(), enumeration);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gibt den Enumerationswert für eine Bezeichnung zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, die verwendet werden soll.</param>
        /// <param name="caption">Bezeichnung, für welche der Enumerationswert zurückgegeben werden soll.</param>
        /// <returns>Gibt den dazugehörenden Enumerationswert zurück.</returns>
        public static Enum GetEnumFromCaption(this Enum enumeration, String caption)
        {
            if (enumeration == null)
            {
                throw new ArgumentNullException(nameof(enumeration));
            }

            Enum returnValue = null;

            // Members are compared in the order Enum.GetValues returns them, and the first one
            // whose caption equals the argument wins. Because members without an attribute have an
            // empty caption, passing an empty string matches the first such member.
            foreach (Enum singleEnumeration in Enum.GetValues(enumeration.GetType()))
            {
                if (singleEnumeration.GetEnumCaption() == caption)
                {
                    returnValue = singleEnumeration;
                    break;
                }
            }

            if (returnValue == null)
            {
                // No member matching the caption is reported as an error, unlike GetEnumFromValue,
                // which never throws for an unmatched value.
                throw new ArgumentException("Für die Bezeichnung '" + caption + "' wurde kein passender Enumerationswert gefunden.", nameof(enumeration));
            }

            return returnValue;
        }

        /// <summary>
        /// Gibt den Enumerationswert zum Standardwert einer Bezeichnung zurück.
        /// </summary>
        /// <typeparam name="TEnum">Typ der Enumeration.</typeparam>
        /// <param name="enumeration">Enumeration, die verwendet werden soll.</param>
        /// <param name="value">Wert, für welchen die Bezeichnung zurückgegeben werden soll.</param>
        /// <param name="defaultValue">Standardwert des Enumerationswertes.</param>
        /// <returns>Gibt die dazugehörende Bezeichnung zurück.</returns>
        public static TEnum GetEnumFromValue<TEnum>(this TEnum enumeration, String value, TEnum defaultValue) where TEnum : struct, IConvertible
        {
            // Null or empty input returns defaultValue without comparing any members.
            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            TEnum returnValue = defaultValue;

            foreach (TEnum singleEnumeration in Enum.GetValues(typeof(TEnum)))
            {
                if (GetEnumValue(singleEnumeration) == value)
                {
                    returnValue = singleEnumeration;
                    break;
                }
            }

            // When no member's value matches, the result is defaultValue.
            return returnValue;
        }

        /// <summary>
        /// Gibt den Enumerationswert zum Standardwert einer Bezeichnung zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, die verwendet werden soll.</param>
        /// <param name="value">Wert, für welchen die Bezeichnung zurückgegeben werden soll.</param>
        /// <param name="defaultValue">Standardwert des Enumerationswertes.</param>
        /// <returns>Gibt die dazugehörende Bezeichnung zurück.</returns>
        public static Enum GetEnumFromValue(this Enum enumeration, String value, Enum defaultValue)
        {
            if (enumeration == null)
            {
                throw new ArgumentNullException(nameof(enumeration));
            }

            if (defaultValue == null)
            {
                throw new ArgumentNullException(nameof(defaultValue));
            }

            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // This stays defaultValue when nothing matches, so an unmatched non-empty value
            // returns defaultValue.
            Enum returnValue = defaultValue;

            foreach (Enum singleEnumeration in Enum.GetValues(enumeration.GetType()))
            {
                // Matching uses GetEnumValue, so it compares the attribute Value, or the member
                // name when the member has no attribute. The comparison is ordinal and
                // case-sensitive.
                if (GetEnumValue(singleEnumeration) == value)
                {
                    returnValue = singleEnumeration;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gibt die Enumeration als Auflistung zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, von welcher die Auflistung zurückgegeben werden soll.</param>
        /// <returns>Gibt die Auflistung der Enumeration zurück.</returns>
        public static IDictionary<Enum, String> ToDictionary(this Enum enumeration)
        {
            if (enumeration == null)
            {
                throw new ArgumentNullException(nameof(enumeration));
            }

            Dictionary<Enum, String> returnValue = new();

            foreach (Enum singleEnumeration in Enum.GetValues(enumeration.GetType()))
            {
                // Dictionary.Add throws when two members share one underlying value, because they
                // are equal keys.
                returnValue.Add(singleEnumeration, singleEnumeration.GetEnumCaption());
            }

            return returnValue;
        }

        /// <summary>
        /// Gibt den Wert einer Enumeration zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, von welcher der Wert zurückgegeben werden soll.</param>
        /// <returns>Gibt eine Zeichenfolge zurück, die einen Wert darstellt.</returns>
        public static String GetEnumValue<TEnum>(this TEnum enumeration) where TEnum : struct, IConvertible
        {
            // The field is looked up by ToString(). A value that has no single named member, such
            // as a combination of flags or an undefined number, finds no field. In that case the
            // string form itself is returned.
            ValueAndCaptionAttribute? attribute = enumeration.GetType()?.GetField(enumeration.ToString()!)?.GetCustomAttribute<ValueAndCaptionAttribute>(false);

            return (attribute != null ? attribute.Value : enumeration.ToString()!);
        }

        /// <summary>
        /// Gibt den Wert einer Enumeration zurück.
        /// </summary>
        /// <param name="enumeration">Enumeration, von welcher der Wert zurückgegeben werden soll.</param>
        /// <returns>Gibt eine Zeichenfolge zurück, die einen Wert darstellt.</returns>
        public static String GetEnumValue(this Enum enumeration)
        {
            if (enumeration == null)
            {
                throw new ArgumentNullException(nameof(enumeration));
            }

            ValueAndCaptionAttribute? attribute = enumeration.GetType()?.GetField(enumeration.ToString())?.GetCustomAttribute<ValueAndCaptionAttribute>(false);

            // Without the attribute, the value is the member name, so members without an attribute
            // can still be found by name through GetEnumFromValue.
            return (attribute != null ? attribute.Value : enumeration?.ToString());
        }
        #endregion
    }
}
