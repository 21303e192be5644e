/*
 * Converts between sequences and text in two shapes: JSON arrays, read and written through
 * System.Text.Json, and brace-delimited database array text such as {a,b,c}. The two JSON readers
 * differ. ToEnumerableWithDeserializer hands the whole text to JsonSerializer, while ToEnumerable
 * walks a JsonDocument and picks one typed reader per element based on T. ToArrayString produces
 * the brace format that ArrayStringToEnumerableString and ArrayStringToEnumerableGuid split apart
 * again. ToJsonArray writes untyped sequences by checking each element's runtime type. The methods
 * share no state and can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für eine Auflistung.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Serialisiert eine Auflistung in ein JSON-Formatiertes <see cref="T:System.Array"/>.
        /// </summary>
        /// <typeparam name="T">Typ T.</typeparam>
        /// <param name="input">Auflistung die serialisiert werden soll.</param>
        /// <returns>Auflistung als JSON-Formatiertes <see cref="T:System.Array"/>.</returns>
        public static string ToJsonArrayWithSerializer<T>(this IEnumerable<T> input)
        {
            // Indented output spreads the array over several lines, one element per line; a null
            // sequence serializes as the JSON literal null.
            var options = new JsonSerializerOptions { WriteIndented = true };
            return JsonSerializer.Serialize(input, options);
        }

        /// <summary>
        /// Deserialisiert eine JSON-Formatierte Zeichenfolge mit <see cref="T:System.Text.Json.JsonSerializer"/> in ein IEnumerable Objekt.
        /// </summary>
        /// <typeparam name="T">Typ T.</typeparam>
        /// <param name="input">Zeichenfolge die deserialisiert werden soll.</param>
        /// <returns>Enumerbales Objekt.</returns>
        public static IEnumerable<T> ToEnumerableWithDeserializer<T>(this string input)
        {
            // Uses default serializer options, so unlike ToEnumerable this rejects trailing commas
            // and comments; the JSON literal null yields a null result rather than an empty
            // sequence.
            return JsonSerializer.Deserialize<IEnumerable<T>>(input);
        }

        /// <summary>
        /// Deserialisiert eine JSON-Formatierte Zeichenfolge in ein IEnumerable Objekt.
        /// </summary>
        /// <typeparam name="T">Typ T.</typeparam>
        /// <param name="input">Zeichenfolge die deserialisiert werden soll.</param>
        /// <returns>Enumerbales Objekt.</returns>
        public static IEnumerable<T> ToEnumerable<T>(this string input)
        {
            var settings = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

            // Malformed JSON makes Parse throw a JsonException before any element is looked at.
            var jsonDocument = JsonDocument.Parse(input, settings);
            if (jsonDocument == null)
            {
                throw new InvalidOperationException("Das Json Dokument kann nicht gelesen werden.");
            }

            var element = jsonDocument.RootElement;

            // An untyped ArrayList lets each branch below add a value of its own boxed type; the
            // final Cast<T> unboxes them, which works for both T and its nullable form.
            var intermediate = new ArrayList();

            // Only an array root is accepted; an object or scalar root reaches the exception at
            // the end.
            if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                {
                    // T selects one branch, and it is the same branch for every element; nullable
                    // and non-nullable forms share it. Numeric and date readers add only elements
                    // that fit: for T = int, [1, 1.5, 3000000000, 2] yields 1 and 2. An element of
                    // the wrong JSON kind, such as a string where a number is expected, makes the
                    // Try method throw instead of being skipped. A T with no branch, for example
                    // byte or a class, adds nothing and gives an empty result.
                    if (typeof(T) == typeof(Guid) || typeof(T) == typeof(Guid?))
                    {
                        if (item.TryGetGuid(out Guid guid))
                        {
                            intermediate.Add(guid);
                        }
                    }
                    else if (typeof(T) == typeof(System.Int32) || typeof(T) == typeof(System.Int32?))
                    {
                        if (item.TryGetInt32(out int int32))
                        {
                            intermediate.Add(int32);
                        }
                    }
                    else if (typeof(T) == typeof(System.UInt32) || typeof(T) == typeof(System.UInt32?))
                    {
                        if (item.TryGetUInt32(out uint uint32))
                        {
                            intermediate.Add(uint32);
                        }
                    }
                    else if (typeof(T) == typeof(System.Int64) || typeof(T) == typeof(System.Int64?))
                    {
                        if (item.TryGetInt64(out long int64))
                        {
                            intermediate.Add(int64);
                        }
                    }
                    else if (typeof(T) == typeof(System.UInt64) || typeof(T) == typeof(System.UInt64?))
                    {
                        if (item.TryGetUInt64(out ulong uint64))
                        {
                            intermediate.Add(uint64);
                        }
                    }
                    else if (typeof(T) == typeof(System.Decimal) || typeof(T) == typeof(System.Decimal?))
                    {
                        if (item.TryGetDecimal(out decimal decimalValue))
                        {
                            intermediate.Add(decimalValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.Double) || typeof(T) == typeof(System.Double?))
                    {
                        if (item.TryGetDouble(out double doubleValue))
                        {
                            intermediate.Add(doubleValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.Int16) || typeof(T) == typeof(System.Int16?))
                    {
                        if (item.TryGetInt16(out short shortValue))
                        {
                            intermediate.Add(shortValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.UInt16) || typeof(T) == typeof(System.UInt16?))
                    {
                        if (item.TryGetUInt16(out ushort ushortValue))
                        {
                            intermediate.Add(ushortValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.Single) || typeof(T) == typeof(System.Single?))
                    {
                        if (item.TryGetSingle(out float floatValue))
                        {
                            intermediate.Add(floatValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.DateTime) || typeof(T) == typeof(DateTime?))
                    {
                        // TryGetDateTime only accepts ISO 8601 strings; date text in any other
                        // format is dropped.
                        if (item.TryGetDateTime(out DateTime dateTimeValue))
                        {
                            intermediate.Add(dateTimeValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.DateTimeOffset) || typeof(T) == typeof(DateTimeOffset?))
                    {
                        if (item.TryGetDateTimeOffset(out DateTimeOffset datetimeOffsetValue))
                        {
                            intermediate.Add(datetimeOffsetValue);
                        }
                    }
                    else if (typeof(T) == typeof(System.Boolean) || typeof(T) == typeof(System.Boolean?))
                    {
                        // No Try form here: any element that is not true or false throws.
                        intermediate.Add(item.GetBoolean());
                    }
                    else if (typeof(T) == typeof(System.String))
                    {
                        // A JSON null element adds null, so the result can contain null strings;
                        // non-string elements throw.
                        intermediate.Add(item.GetString());
                    }
                }
            }
            else
            {
                throw new InvalidOperationException($"Das Json Dokument hat ein ungültiges Root-Element vom Typ '{element.ValueKind}'");
            }

            // Cast is deferred, so the unboxing happens while the caller enumerates, not inside
            // this method.
            return intermediate.Cast<T>();
        }

        /// <summary>
        /// Wandelt ein Array in Textform für die Datenbank (Format: {1,2,3}) in eine Auflistung von Zeichenfolgen um.
        /// </summary>
        /// <param name="input">Array in Textform für die Datenbank.</param>
        /// <returns>Auflistung von Zeichenfolgen.</returns>
        public static IEnumerable<string> ArrayStringToEnumerableString(this string input)
        {
            // Null or empty input returns this empty list instead of throwing.
            IEnumerable<string> result = new List<string>();

            if (!string.IsNullOrEmpty(input))
            {
                // Braces and commas all act as separators and empty pieces are removed, so
                // "{a,b,,c}" gives a, b, c. Spaces are kept: "{a, b}" gives "a" and " b". A value
                // that contains a comma cannot be read back in one piece.
                var list = input.Split(new char[] { '{', ',', '}' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (list?.Count == 0)
                {
                    // Reached for text with nothing between its separators, such as "{}" or ",,".
                    return result;
                }

                result = list.ToList();
            }

            return result;
        }

        /// <summary>
        /// Wandelt ein Array in Textform für die Datenbank (Format: {1,2,3}) in eine Auflistung von Guids um.
        /// </summary>
        /// <param name="input">Array in Textform für die Datenbank.</param>
        /// <returns>Auflistung von <see cref="T:System.Guid"/>.</returns>
        public static IEnumerable<Guid> ArrayStringToEnumerableGuid(this string input)
        {
            IEnumerable<Guid> result = new List<Guid>();

            if (!string.IsNullOrEmpty(input))
            {
                var list = input.Split(new char[] { '{', ',', '}' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (list?.Count == 0)
                {
                    // Same early exit as the string variant, for input like "{}".
                    return result;
                }

                // Every piece must be Guid text; a single malformed piece makes the Guid
                // constructor throw a FormatException, and no list is returned.
                result = list.Select(e => new Guid(e)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Verwandelt eine Auflistung von Werten in eine Zeichenfolge im Format: {1,2,3}.
        /// </summary>
        /// <typeparam name="T">Typ T.</typeparam>
        /// <param name="inputValues">Auflistung von Werten.</param>
        /// <returns>Auflistung von Werten in Zeichenfolgenform im Format: {1,2,3}.</returns>
        public static string ToArrayString<T>(this IEnumerable<T> inputValues)
        {
            if (inputValues == null)
            {
                throw new System.ArgumentNullException(nameof(inputValues));
            }

            // Only string, Guid and Guid? are accepted. Any other T throws NotSupportedException,
            // even for an empty sequence, because the check uses T and not the elements.
            if (typeof(T) == typeof(string) || typeof(T) == typeof(System.Guid) || typeof(T) == typeof(System.Guid?))
            {
                // Each element is formatted with {0}, so a Guid becomes its hyphenated form and a
                // null element becomes an empty slot. For example, ["a", null, "b"] becomes
                // "{a,,b}", which ArrayStringToEnumerableString reads back as just a and b. No
                // quoting or escaping is done.
                return "{" + string.Join(",", inputValues.Select(e => string.Format("{0}", e))) + "}";
            }

            throw new NotSupportedException(string.Format("Der Typ {0} wird nicht unterstüzt.", typeof(T)));
        }


        /// <summary>
        /// Verwandelt eine Auflistung von Werten in eine Zeichenfolge im Format: 
        /// Einträge vom Typ string oder Guid werden in "" eingeschlossen:<br/>
        ///  [<br/>
        ///     0, 1, "Test"<br/>
        ///  ]<br/>
        /// </summary>
        /// <param name="inputValues">Eine Auflistung von Werten.</param>
        /// <returns>Auflistung von Werten in Zeichenfolgenform im Format: [0, 1, "2ef8cf36-2b96-47c5-8caf-4b9b506fbcdf"]</returns>
        public static string ToJsonArray(this IEnumerable inputValues)
        {
            if (inputValues == null)
            {
                throw new System.ArgumentNullException(nameof(inputValues));
            }

            // Indented writing puts each value on its own line inside the brackets.
            var jsonWriterOptions = new JsonWriterOptions() { Indented = true };

            string resultJsonString = string.Empty;
            using (var stream = new MemoryStream())
            {
                using (var jsonWriter = new Utf8JsonWriter(stream, jsonWriterOptions))
                {
                    jsonWriter.WriteStartArray();

                    // The branch is chosen by each element's runtime type, so one sequence may mix
                    // numbers, strings and booleans.
                    foreach (var value in inputValues)
                    {
                        // Null elements become JSON null instead of failing on the GetType calls
                        // below.
                        if (value == null)
                        {
                            jsonWriter.WriteNullValue();
                        }
                        else if (value.GetType() == typeof(int) || value.GetType() == typeof(int?))
                        {
                            // Each cast unboxes the exact runtime type that the preceding type
                            // test matched.
                            jsonWriter.WriteNumberValue((int)value);
                        }
                        else if (value.GetType() == typeof(double) || value.GetType() == typeof(double?))
                        {
                            jsonWriter.WriteNumberValue((double)value);
                        }
                        else if (value.GetType() == typeof(decimal) || value.GetType() == typeof(decimal?))
                        {
                            jsonWriter.WriteNumberValue((decimal)value);
                        }
                        else if (value.GetType() == typeof(Int64) || value.GetType() == typeof(Int64?))
                        {
                            jsonWriter.WriteNumberValue((Int64)value);
                        }
                        else if (value.GetType() == typeof(UInt64) || value.GetType() == typeof(UInt64?))
                        {
                            jsonWriter.WriteNumberValue((UInt64)value);
                        }
                        else if (value.GetType() == typeof(short) || value.GetType() == typeof(short?))
                        {
                            jsonWriter.WriteNumberValue((short)value);
                        }
                        else if (value.GetType() == typeof(ushort) || value.GetType() == typeof(ushort?))
                        {
                            jsonWriter.WriteNumberValue((ushort)value);
                        }
                        else if (value.GetType() == typeof(uint) || value.GetType() == typeof(uint?))
                        {
                            jsonWriter.WriteNumberValue((uint)value);
                        }
                        else if (value.GetType() == typeof(float) || value.GetType() == typeof(float?))
                        {
                            jsonWriter.WriteNumberValue((float)value);
                        }
                        else if (value.GetType() == typeof(DateTime) || value.GetType() == typeof(DateTime?))
                        {
                            // DateTime is written as an ISO 8601 string, not as a number.
                            jsonWriter.WriteStringValue((DateTime)value);
                        }
                        else if (value.GetType() == typeof(bool) || value.GetType() == typeof(bool?))
                        {
                            jsonWriter.WriteBooleanValue((bool)value);
                        }
                        else if (value.GetType() == typeof(string))
                        {
                            jsonWriter.WriteStringValue((string)value);
                        }
                        else if (value.GetType() == typeof(Guid))
                        {
                            // Guids are written as quoted strings in hyphenated form, as in the
                            // summary's example.
                            jsonWriter.WriteStringValue(((Guid)value).ToString());
                        }
                        else
                        {
                            // Any other type, for example byte, char or DateTimeOffset, aborts the
                            // whole call; values already written are discarded with the stream.
                            throw new NotSupportedException($"Der Wert '{value}' vom Typ '{value.GetType()}' kann nicht in ein Json Array serialisiert werden.");
                        }
                    }

                    jsonWriter.WriteEndArray();
                }

                // The stream is read only after the writer's using block ends, because disposing
                // the writer flushes its buffered bytes into the stream; reading earlier could
                // miss the tail of the array.
                resultJsonString = Encoding.UTF8.GetString(stream.ToArray());
            }

            return resultJsonString;
        }
    }
}
