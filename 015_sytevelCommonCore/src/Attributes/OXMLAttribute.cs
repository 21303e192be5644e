/*
 * Two attribute types carry string metadata: OXMLClassAttribute for classes (Name, Operation, Key)
 * and OXMLPropertyAttribute for properties (Name, Type, Reference). Both are marked Obsolete, so
 * any use of them draws a compiler warning.
 */
namespace sytevel.Common.Core.Attributes
{
    using System;

    [Obsolete("Legacy Code")]
    public class OXMLClassAttribute : Attribute
    {
        /// <summary>
        /// All three strings start empty, so a property not set as a named argument reads as ""
        /// rather than null.
        /// </summary>
        public OXMLClassAttribute()
        {
            Name = string.Empty;
            Operation = string.Empty;
            Key = string.Empty;
        }

        public string Name { get; set; }

        public string Operation { get; set; }

        public string Key { get; set; }
    }

    [Obsolete("Legacy Code")]
    public class OXMLPropertyAttribute : Attribute
    {
        /// <summary>
        /// These strings also start empty, so an unset property reads as "" rather than null.
        /// </summary>
        public OXMLPropertyAttribute()
        {
            Name = string.Empty;
            Type = string.Empty;
            Reference = string.Empty;
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Reference { get; set; }
    }
}
