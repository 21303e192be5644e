using System;
using sytevel.Common.Enumerations;

namespace sytevel.Common.Feiertage.Model
{
    /// <summary>
    /// The states that keep the holidays which are not observed nationwide (the lists follow the
    /// other holiday calendar of the suite, sytevel.Common.Core.Feiertage).
    /// </summary>
    internal sealed partial class BundeslandFeiertagskalender
    {
        private bool HasHeiligeDreiKoenige => Array.IndexOf(new Bundesland[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Sachsen_Anhalt }, Bundesland) > -1;
        private bool HasFronleinchnam => Array.IndexOf(new Bundesland[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Hessen, Bundesland.Nordrhein_Westfalen, Bundesland.Rheinland_Pfalz, Bundesland.Saarland }, Bundesland) > -1;
        private bool HasReformationstag => Array.IndexOf(new Bundesland[] { Bundesland.Brandenburg, Bundesland.Mecklenburg_Vorpommern, Bundesland.Sachsen, Bundesland.Sachsen_Anhalt, Bundesland.Thueringen, Bundesland.Niedersachsen, Bundesland.Schleswig_Holstein, Bundesland.Hamburg, Bundesland.Bremen }, Bundesland) > -1;
        private bool HasAllerheiligen => Array.IndexOf(new Bundesland[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Nordrhein_Westfalen, Bundesland.Rheinland_Pfalz, Bundesland.Saarland }, Bundesland) > -1;
    }
}
