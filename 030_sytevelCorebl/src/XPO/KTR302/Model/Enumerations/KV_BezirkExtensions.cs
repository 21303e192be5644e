/*
 * Checks whether a KV_Bezirk belongs to a given Bundesland. The district's value string is read
 * through GetEnumValue, its first two characters select one state in a fixed switch, and the check
 * asks whether the requested state is in the resulting list. A prefix the switch doesn't name
 * yields an empty list, so every state is then reported incompatible.
 */
using sytevel.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Core.bl.XPO.KTR302.Model.Enumerations
{
    public static class KV_BezirkExtensions
    {
        /// <summary>
        /// Returns true only when the requested state equals the mapped one; Bundesland.None never
        /// matches because no case adds it.
        /// </summary>
        public static bool IsBundeslandCompatible(this KV_Bezirk enumeration, Bundesland Bundesland)
        {
            bool isPossible = false;
            if(GetCompatibleBundeslaender(enumeration).Contains(Bundesland))
                isPossible = true;
            return isPossible;
        }

        /// <summary>
        /// Builds a new list on each call; at most one state is ever added, because each case adds
        /// a single state and then breaks.
        /// </summary>
        static List<Bundesland> GetCompatibleBundeslaender(KV_Bezirk KV_Bezirk)
        {
            List<Bundesland> bundelaender = new List<Bundesland>();
            try
            {
                // Only the first two characters are compared, so a value starting with "38" maps
                // to Nordrhein_Westfalen whatever follows.
                var value = KV_Bezirk.GetEnumValue();
                switch (value.Left(2))
                {
                    case "01":
                        bundelaender.Add(Bundesland.Schleswig_Holstein);
                        break;

                    case "02":
                        bundelaender.Add(Bundesland.Hamburg);
                        break;

                    // Prefix codes differ from Bundesland codes: prefix 03 maps to Bremen, whose
                    // Bundesland code is 04, and prefix 17 maps to Niedersachsen, code 03.
                    case "03":
                        bundelaender.Add(Bundesland.Bremen);
                        break;

                    case "17":
                        bundelaender.Add(Bundesland.Niedersachsen);
                        break;

                    // Several prefixes can map to one state, as here and for Rheinland_Pfalz and
                    // Baden_Wuerttemberg.
                    case "20":
                    case "38":
                        bundelaender.Add(Bundesland.Nordrhein_Westfalen);
                        break;

                    case "46":
                        bundelaender.Add(Bundesland.Hessen);
                        break;

                    case "47":
                    case "48":
                    case "49":
                    case "50":
                        bundelaender.Add(Bundesland.Rheinland_Pfalz);
                        break;

                    case "55":
                    case "60":
                    case "61":
                    case "62":
                        bundelaender.Add(Bundesland.Baden_Wuerttemberg);
                        break;

                    case "71":
                        bundelaender.Add(Bundesland.Bayern);
                        break;

                    case "72":
                        bundelaender.Add(Bundesland.Berlin);
                        break;

                    case "73":
                        bundelaender.Add(Bundesland.Saarland);
                        break;

                    case "78":
                        bundelaender.Add(Bundesland.Mecklenburg_Vorpommern);
                        break;

                    case "83":
                        bundelaender.Add(Bundesland.Brandenburg);
                        break;

                    case "88":
                        bundelaender.Add(Bundesland.Sachsen_Anhalt);
                        break;

                    case "93":
                        bundelaender.Add(Bundesland.Thueringen);
                        break;

                    case "98":
                        bundelaender.Add(Bundesland.Sachsen);
                        break;
                }
            }
            catch(Exception ex)
            { throw ex; }
            return bundelaender;
        }
    }
}
