/*
 * Maps a RegionKey onto ScopeKey values in three ways: a direct conversion by underlying integer,
 * an east/west split, and a state-level scope that merges several sub-regions into one state.
 * GetStateScope starts from GetScopeKey, so it relies on the two enums sharing numeric values.
 */
using System;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public static class RegionKeyExtensions
    {
        public static ScopeKey GetScopeKey(this RegionKey regionKey)
        {
            // Converts by underlying integer, so a RegionKey with value n becomes the ScopeKey
            // with value n; if ScopeKey has no member with that value, the result is an unnamed
            // ScopeKey value rather than an exception.
            return (ScopeKey)Enum.ToObject(typeof(ScopeKey), (int)regionKey);
        }

        /// <summary>
        /// Städteebezeichnung: RegionKey nach Bundesempfehlung. 
        /// Bei Berlin sind allerdings nur die Städte Berlin_Ost, Berlin_West relevant.
        /// </summary>
        public static ScopeKey GetStateLocation(this RegionKey regionKey)
        {
            // Every region not listed below, Berlin_West included, keeps this west default.
            ScopeKey scopeKey = ScopeKey.Bundeseinheitlich_West;

            if (regionKey == RegionKey.Berlin_Ost
            || regionKey == RegionKey.Brandenburg
            || regionKey == RegionKey.Sachsen
            || regionKey == RegionKey.Sachsen_Anhalt
            || regionKey == RegionKey.Mecklenburg_Vorpommern
            || regionKey == RegionKey.Thueringen)
                scopeKey = ScopeKey.Bundeseinheitlich_Ost;

            return scopeKey;
        }

        /// <summary>
        /// Städteebezeichnung: RegionKey nach Landesvertrag. 
        /// </summary>
        public static ScopeKey GetStateScope(this RegionKey regionKey)
        {
            ScopeKey scopeKey = regionKey.GetScopeKey();

            // Only these sub-regions are merged into a state; any other region keeps the
            // integer-mapped scope from GetScopeKey.
            if (regionKey == RegionKey.Nordrhein ||
                regionKey == RegionKey.Westfalen_Lippe ||
                regionKey == RegionKey.Lippe)
                scopeKey = ScopeKey.Nordrhein_Westfalen;

            else if (regionKey == RegionKey.Stuttgart_und_Karlsruhe ||
                     regionKey == RegionKey.Freiburg_und_Thuebingen)
                scopeKey = ScopeKey.Baden_Wuerttemberg;

            else if (regionKey == RegionKey.Berlin_Ost ||
                     regionKey == RegionKey.Berlin_West)
                scopeKey = ScopeKey.Berlin;

            return scopeKey;
        }
    }
}
