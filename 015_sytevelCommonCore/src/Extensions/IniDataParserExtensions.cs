using System;
using System.Globalization;
using System.Linq;
using IniParser.Model;

namespace sytevel.Common.Core.Extensions
{
    /// <summary>
    /// Lookups of sections and keys ignore case. Dates are stored as yyyyMMdd, so the time of day
    /// is lost. Numbers are written and parsed with the current culture. A value written on a
    /// machine that uses a comma decimal separator may therefore read back as the default
    /// elsewhere.
    /// </summary>
    public static class IniDataParserExtensions
    {
        /// <summary>
        /// Gets the key data.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns></returns>
        public static KeyData GetKeyData(this IniData iniData, String sectionName, String valueName)
        {
            KeyData keyData = null;

            SectionData section = iniData.GetSectionData(sectionName);
            if (section != null)
            {
                keyData = section.GetKeyData(valueName);
            }

            return keyData;
        }

        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <returns></returns>
        public static SectionData GetSectionData(this IniData iniData, String sectionName)
        {
            // Returns null when no section matches. With duplicate names, the first one wins.
            return iniData.Sections.Where(section => section.SectionName.Equals(sectionName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this SectionData sectionData, String valueName, String value)
        {
            // Replaces an existing key's value in place, so the key keeps its position. Otherwise
            // the key is appended.
            KeyData kd = sectionData.GetKeyData(valueName);

            if (kd != null)
            {
                kd.Value = value;
            }
            else
            {
                sectionData.Keys.AddKey(valueName, value);
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this SectionData sectionData, String valueName, Int32 value)
        {
            KeyData kd = sectionData.GetKeyData(valueName);

            if (kd != null)
            {
                // Invariant formatting does not matter for Int32 unless the culture changes the
                // sign symbol.
                kd.Value = Convert.ToString(value);
            }
            else
            {
                sectionData.Keys.AddKey(valueName, Convert.ToString(value));
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this SectionData sectionData, String valueName, Double value)
        {
            KeyData kd = sectionData.GetKeyData(valueName);

            if (kd != null)
            {
                // Written with the current culture, for example "1,5" under de-DE. GetValue reads
                // it back with the same culture.
                kd.Value = Convert.ToString(value);
            }
            else
            {
                sectionData.Keys.AddKey(valueName, Convert.ToString(value));
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this SectionData sectionData, String valueName, Boolean value)
        {
            KeyData kd = sectionData.GetKeyData(valueName);

            if (kd != null)
            {
                // Convert.ToString writes "True" or "False", which GetValue accepts after
                // upper-casing.
                kd.Value = Convert.ToString(value);
            }
            else
            {
                sectionData.Keys.AddKey(valueName, Convert.ToString(value));
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this SectionData sectionData, String valueName, DateTime value)
        {
            KeyData kd = sectionData.GetKeyData(valueName);

            if (kd != null)
            {
                // The time part is dropped. For example, 2020-03-05 14:30 is stored as "20200305".
                kd.Value = value.ToString("yyyyMMdd");
            }
            else
            {
                sectionData.Keys.AddKey(valueName, value.ToString("yyyyMMdd"));
            }
        }

        /// <summary>
        /// Gets the key data.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns></returns>
        public static KeyData GetKeyData(this SectionData sectionData, String valueName)
        {
            // Suchen
            return sectionData.Keys.Where(key => key.KeyName.Equals(valueName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static String GetValue(this SectionData sectionData, String valueName, String defaultValue)
        {
            // A missing key returns the default. A key that is present with an empty value returns
            // the empty string, not the default.
            String value = defaultValue;

            KeyData kd = sectionData.GetKeyData(valueName);
            if (kd != null)
            {
                value = kd.Value;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Int32 GetValue(this SectionData sectionData, String valueName, Int32 defaultValue)
        {
            Int32 value = defaultValue;

            KeyData kd = sectionData.GetKeyData(valueName);
            if (kd != null)
            {
                // TryParse sets value to 0 on failure, so the default has to be restored
                // explicitly.
                if (!Int32.TryParse(kd.Value, out value))
                    value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Double GetValue(this SectionData sectionData, String valueName, Double defaultValue)
        {
            Double value = defaultValue;

            KeyData kd = sectionData.GetKeyData(valueName);
            if (kd != null)
            {
                if (!Double.TryParse(kd.Value, out value))
                    value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static DateTime GetValue(this SectionData sectionData, String valueName, DateTime defaultValue)
        {
            DateTime value = defaultValue;

            KeyData kd = sectionData.GetKeyData(valueName);
            if (kd != null)
            {
                // A null provider means the current culture. For the digits-only format yyyyMMdd
                // this makes no difference.
                if (!DateTime.TryParseExact(kd.Value, "yyyyMMdd", null, DateTimeStyles.None, out value))
                    value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Boolean GetValue(this SectionData sectionData, String valueName, Boolean defaultValue)
        {
            Boolean value = defaultValue;

            KeyData kd = sectionData.GetKeyData(valueName);
            if (kd != null)
            {
                // Accepts 0/1, TRUE/FALSE and .T./.F. in any case. Any other text, including an
                // empty one, yields the default rather than false.
                switch (kd.Value.ToUpper())
                {
                    case "0":
                        value = false;
                        break;
                    case "1":
                        value = true;
                        break;
                    case "TRUE":
                        value = true;
                        break;
                    case "FALSE":
                        value = false;
                        break;
                    case ".T.":
                        value = true;
                        break;
                    case ".F.":
                        value = false;
                        break;
                    default:
                        value = defaultValue;
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this IniData iniData, String sectionName, String valueName, String value)
        {
            // Creates the section when it is missing, then looks it up again so the key is added
            // to the instance held in the collection.
            SectionData sd = iniData.GetSectionData(sectionName);

            if (sd != null)
            {
                sd.SetValue(valueName, value);
            }
            else
            {
                // AddSection returns false and adds nothing when the name is already present. That
                // cannot happen here, because the case-insensitive lookup just found no match.
                iniData.Sections.AddSection(sectionName);

                sd = iniData.GetSectionData(sectionName);
                if (sd != null)
                {
                    sd.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this IniData iniData, String sectionName, String valueName, Int32 value)
        {
            SectionData sd = iniData.GetSectionData(sectionName);

            if (sd != null)
            {
                sd.SetValue(valueName, value);
            }
            else
            {
                iniData.Sections.AddSection(sectionName);

                sd = iniData.GetSectionData(sectionName);
                if (sd != null)
                {
                    sd.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this IniData iniData, String sectionName, String valueName, Double value)
        {
            SectionData sd = iniData.GetSectionData(sectionName);

            if (sd != null)
            {
                sd.SetValue(valueName, value);
            }
            else
            {
                iniData.Sections.AddSection(sectionName);

                sd = iniData.GetSectionData(sectionName);
                if (sd != null)
                {
                    sd.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this IniData iniData, String sectionName, String valueName, Boolean value)
        {
            SectionData sd = iniData.GetSectionData(sectionName);

            if (sd != null)
            {
                sd.SetValue(valueName, value);
            }
            else
            {
                iniData.Sections.AddSection(sectionName);

                sd = iniData.GetSectionData(sectionName);
                if (sd != null)
                {
                    sd.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(this IniData iniData, String sectionName, String valueName, DateTime value)
        {
            SectionData sd = iniData.GetSectionData(sectionName);

            if (sd != null)
            {
                sd.SetValue(valueName, value);
            }
            else
            {
                iniData.Sections.AddSection(sectionName);

                sd = iniData.GetSectionData(sectionName);
                if (sd != null)
                {
                    sd.SetValue(valueName, value);
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static String GetValue(this IniData iniData, String sectionName, String valueName, String defaultValue)
        {
            // A missing section, as well as a missing key, returns the default.
            String value = defaultValue;

            SectionData sd = iniData.GetSectionData(sectionName);
            if (sd != null)
            {
                value = sd.GetValue(valueName, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Int32 GetValue(this IniData iniData, String sectionName, String valueName, Int32 defaultValue)
        {
            Int32 value = defaultValue;

            SectionData sd = iniData.GetSectionData(sectionName);
            if (sd != null)
            {
                value = sd.GetValue(valueName, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Double GetValue(this IniData iniData, String sectionName, String valueName, Double defaultValue)
        {
            Double value = defaultValue;

            SectionData sd = iniData.GetSectionData(sectionName);
            if (sd != null)
            {
                value = sd.GetValue(valueName, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Boolean GetValue(this IniData iniData, String sectionName, String valueName, Boolean defaultValue)
        {
            Boolean value = defaultValue;

            SectionData sd = iniData.GetSectionData(sectionName);
            if (sd != null)
            {
                value = sd.GetValue(valueName, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static DateTime GetValue(this IniData iniData, String sectionName, String valueName, DateTime defaultValue)
        {
            DateTime value = defaultValue;

            SectionData sd = iniData.GetSectionData(sectionName);
            if (sd != null)
            {
                value = sd.GetValue(valueName, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static String GetValue(this IniData iniData, String valueName, String defaultValue)
        {
            // These overloads read keys that appear before the first section header, which
            // ini-parser keeps in Global.
            String value = defaultValue;

            KeyData kd = iniData.Global.GetKeyData(valueName);
            if (kd != null)
            {
                value = kd.Value;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Int32 GetValue(this IniData iniData, String valueName, Int32 defaultValue)
        {
            Int32 value = defaultValue;

            KeyData kd = iniData.Global.GetKeyData(valueName);
            if (kd != null)
            {
                if (!Int32.TryParse(kd.Value, out value))
                    value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Double GetValue(this IniData iniData, String valueName, Double defaultValue)
        {
            Double value = defaultValue;

            KeyData kd = iniData.Global.GetKeyData(valueName);
            if (kd != null)
            {
                if (!Double.TryParse(kd.Value, out value))
                    value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static Boolean GetValue(this IniData iniData, String valueName, Boolean defaultValue)
        {
            Boolean value = defaultValue;

            KeyData kd = iniData.Global.GetKeyData(valueName);
            if (kd != null)
            {
                switch (kd.Value.ToUpper())
                {
                    case "0":
                        value = false;
                        break;
                    case "1":
                        value = true;
                        break;
                    case "TRUE":
                        value = true;
                        break;
                    case "FALSE":
                        value = false;
                        break;
                    case ".T.":
                        value = true;
                        break;
                    case ".F.":
                        value = false;
                        break;
                    default:
                        value = defaultValue;
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="iniData">The ini data.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static DateTime GetValue(this IniData iniData, String valueName, DateTime defaultValue)
        {
            DateTime value = defaultValue;

            KeyData kd = iniData.Global.GetKeyData(valueName);
            if (kd != null)
            {
                if (!DateTime.TryParseExact(kd.Value, "yyyyMMdd", null, DateTimeStyles.None, out value))
                    value = defaultValue;
            }

            return value;
        }
    }
}
