/*
 * Holds client options: whether Meldungsnummern are shown, demo mode, and GueltigAb, whose default
 * is parsed from a fixed string independent of culture.
 */
using System;
using System.Globalization;

namespace sytevel.HMR2020.GraphQL.Client.Settings
{
    public class HMR2020Settings
    {
        public bool ShowMeldungsnummern { get; set; }

        public bool UseDemoMode { get; set; }

        public DateTime GueltigAb { get; set; } = DateTime.ParseExact("2021-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
