using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.KTR302.Model.Enumerations
{
    /// <summary>
    /// KV districts of the KTR302 localizer. The value is the four-digit district code, whose first
    /// two digits are the number of the Kassenärztliche Vereinigung (see KV_BezirkExtensions); the
    /// numeric value equals the code, so "4601" converts to Hessen. None maps to an empty string.
    /// </summary>
    public enum KV_Bezirk
    {
        [ValueAndCaption("", "")]
        None = 0,

        [ValueAndCaption("0101", "0101 - Schleswig-Holstein")]
        Schleswig_Holstein = 101,

        [ValueAndCaption("0201", "0201 - Hamburg")]
        Hamburg = 201,

        [ValueAndCaption("0301", "0301 - Bremen")]
        Bremen = 301,

        [ValueAndCaption("1701", "1701 - Niedersachsen")]
        Niedersachsen = 1701,

        [ValueAndCaption("2001", "2001 - Westfalen-Lippe")]
        Westfalen_Lippe = 2001,

        [ValueAndCaption("3801", "3801 - Nordrhein")]
        Nordrhein = 3801,

        [ValueAndCaption("4601", "4601 - Hessen")]
        Hessen = 4601,

        [ValueAndCaption("4701", "4701 - Koblenz")]
        Koblenz = 4701,

        [ValueAndCaption("4801", "4801 - Rheinhessen")]
        Rheinhessen = 4801,

        [ValueAndCaption("4901", "4901 - Pfalz")]
        Pfalz = 4901,

        [ValueAndCaption("5001", "5001 - Trier")]
        Trier = 5001,

        [ValueAndCaption("5501", "5501 - Nordbaden")]
        Nordbaden = 5501,

        [ValueAndCaption("6001", "6001 - Südbaden")]
        Suedbaden = 6001,

        [ValueAndCaption("6101", "6101 - Nordwürttemberg")]
        Nordwuerttemberg = 6101,

        [ValueAndCaption("6201", "6201 - Südwürttemberg")]
        Suedwuerttemberg = 6201,

        [ValueAndCaption("7101", "7101 - Bayern")]
        Bayern = 7101,

        [ValueAndCaption("7201", "7201 - Berlin")]
        Berlin = 7201,

        [ValueAndCaption("7301", "7301 - Saarland")]
        Saarland = 7301,

        [ValueAndCaption("7801", "7801 - Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern = 7801,

        [ValueAndCaption("8301", "8301 - Brandenburg")]
        Brandenburg = 8301,

        [ValueAndCaption("8801", "8801 - Sachsen-Anhalt")]
        Sachsen_Anhalt = 8801,

        [ValueAndCaption("9301", "9301 - Thüringen")]
        Thueringen = 9301,

        [ValueAndCaption("9801", "9801 - Sachsen")]
        Sachsen = 9801,
    }
}
