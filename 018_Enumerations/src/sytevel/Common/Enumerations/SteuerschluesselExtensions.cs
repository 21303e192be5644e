using System;

namespace sytevel.Common.Enumerations
{
    public static class SteuerschluesselExtensions
    {
        /// <summary>
        /// Returns the German VAT rate in percent for the key on the given date; for example voll
        /// gives 16 on 15.07.2020 and 19 on 15.01.2021.
        /// </summary>
        public static double GetSteuersatz(this Steuerschluessel steuerschluessel, DateTime datum)
        {
            // https://de.wikipedia.org/wiki/COVID-19-Pandemie_in_Deutschland/Wirtschaftshilfen#Herabsetzung_der_Mehrwertsteuers%C3%A4tze

            // Ohne die Bezugnahme gelten folgende Steuersätze für Deutschland:
            // Für Speisen: (regulärer ermäßigter Steuersatz 7 %) 5 % vom 1. Juli 2020 bis zum 31. Dezember 2020
            // Für Sonstiges (Getränke, Begrüßungsgeschenke, etc.) : (regulärer Steuersatz 19 %) 16 % vom 1. Juli 2020 bis zum 31. Dezember 2020

            DateTime sd = DateTime.ParseExact("01.07.2020", "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Both bounds are inclusive and parse to midnight, so the upper bound is compared
            // against the start of the following day to cover all of 31.12.2020.
            DateTime ed = DateTime.ParseExact("31.12.2020", "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            if (
                    datum >= sd
                    &&
                    datum < ed.AddDays(1)
                )
            {
                if (steuerschluessel == Steuerschluessel.ermaessigt)
                    return 5;
                if (steuerschluessel == Steuerschluessel.voll)
                    return 16;

                // keine, and any other key value, yields 0 in both periods.
                return 0;
            }
            else
            {
                if (steuerschluessel == Steuerschluessel.ermaessigt)
                    return 7;
                if (steuerschluessel == Steuerschluessel.voll)
                    return 19;

                return 0;
            }
        }
    }
}
