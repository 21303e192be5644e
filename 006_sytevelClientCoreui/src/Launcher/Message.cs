/*
 * Describes one message-center entry read from XML: the content file name, a semicolon-separated
 * list of domain groups and an optional date window. The dates are stored as yyyy-MM-dd text in
 * StartDate and EndDate elements, and the typed properties convert on each access.
 */
using System;
using System.Xml.Serialization;

namespace sytevel.Client.Core.ui.Launcher
{
    public class Message
    {
        public string File { get; set; }

        public string DomainGroups { get; set; }

        [XmlElement("StartDate")]
        public string StartDateAsString { get; set; }

        [XmlElement("EndDate")]
        public string EndDateAsString { get; set; }

        /// <summary>
        /// An empty or missing string means no bound; text in any other format makes ParseExact
        /// throw FormatException. Setting a value keeps only its date part, and setting null clears
        /// the string.
        /// </summary>
        [XmlIgnore]
        public DateTime? StartDate
        {
            get
            {
                if (String.IsNullOrEmpty(this.StartDateAsString))
                {
                    return null;
                }
                else
                {
                    return DateTime.ParseExact(this.StartDateAsString, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            set
            {
                if (value.HasValue)
                    this.StartDateAsString = value.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                else
                    this.StartDateAsString = null;
            }
        }

        /// <summary>
        /// Same conversion as StartDate, for the last day the message is shown.
        /// </summary>
        [XmlIgnore]
        public DateTime? EndDate
        {
            get
            {
                if (String.IsNullOrEmpty(this.EndDateAsString))
                {
                    return null;
                }
                else
                {
                    return DateTime.ParseExact(this.EndDateAsString, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            set
            {
                if (value.HasValue)
                    this.EndDateAsString = value.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                else
                    this.EndDateAsString = null;
            }
        }
    }
}
