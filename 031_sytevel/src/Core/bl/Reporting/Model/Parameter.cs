using sytevel.Common.Core.Xml;
using System;
using System.Xml.Serialization;

namespace sytevel.Core.bl.Reporting.Model
{
    /// <summary>
    /// a <code>Parameter</code> can be given to a report template
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Der Name ist der technischen Name des Parameters
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Prompt ist die Benutzeraufforderung um einen Wert einzugeben
        /// </summary>
        public String Prompt { get; set; }

        /// <summary>
        /// Wert
        /// </summary>
        [XmlIgnore]
        public Object Value { get; set; }
    }
}
