/*
 * Counts the days from vonDatum to bisDatum: for WeekDays the plain whole-day difference,
 * otherwise the company's working-day count for that span.
 */
namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    using System;

    public static class DayCalculatorExtensions
    {
        public static int Calculate(this DayCalculator dayCalculator, DI.Company company, DateTime vonDatum, DateTime bisDatum)
        {
            return dayCalculator == DayCalculator.WeekDays ? (bisDatum - vonDatum).Days : company.GetAnzahlArbeitsTageByZeitraum(vonDatum, bisDatum);
        }
    }
}
