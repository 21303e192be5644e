/*
 * Turns an appointment's colours and times into display strings: a font colour readable on its
 * background, a #-prefixed background colour and an HH:mm time span.
 */
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using System.Drawing;

namespace sytevel.Common.SYREVAN.Daten.Extensions
{
    public static class ITerminExtensions
    {
        /// <summary>
        /// Font is white unless the background's HSL brightness exceeds 0.5: #FFFFFF (brightness
        /// 1.0) gives #000000, while #000080 (about 0.25) keeps #FFFFFF. An empty BackgroundColor
        /// is judged by a fixed colour instead.
        /// </summary>
        public static string GetFontColor(
            this ITermin termin)
        {
            var fontColor = "#FFFFFF";
            var converter = new ColorConverter();
            Color backgroundColor = (Color)converter.ConvertFromString(string.IsNullOrEmpty(termin.BackgroundColor) ? "#FFFFFF" : termin.BackgroundColor);

            if (string.IsNullOrEmpty(termin.BackgroundColor))
            {
                backgroundColor = (Color)converter.ConvertFromString("#0096881A");
            }

            if (backgroundColor.GetBrightness() > 0.5)
            {
                fontColor = "#000000";
            }

            return fontColor;
        }

        /// <summary>
        /// Primary wins unless null or empty, and a non-empty pick gets a leading #, so an empty
        /// primary with FF0000 returns #FF0000.
        /// </summary>
        public static string GetBackgroundColor(
            this ITermin termin,
            string primaryBackgroundColor,
            string alternativeBackgroundColor)
        {
            var backgroundColor = string.Empty;

            backgroundColor = primaryBackgroundColor;
            if (string.IsNullOrEmpty(backgroundColor))
            {
                backgroundColor = alternativeBackgroundColor;
            }

            if (!string.IsNullOrEmpty(backgroundColor))
            {
                backgroundColor = $"#{backgroundColor}";
            }

            return backgroundColor;
        }

        public static string GetDisplayZeitraum(
            this ITermin termin)
        {
            // A missing time prints as nothing: 08:00 to 09:15 gives 08:00-09:15, and no end gives
            // 08:00-.
            return string.Format("{0}-{1}", termin.StartDateTime?.ToString("HH:mm"), termin.EndDateTime?.ToString("HH:mm"));
        }

    }
}
