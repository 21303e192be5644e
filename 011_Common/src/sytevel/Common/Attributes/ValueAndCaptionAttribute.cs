using System;
using System.Diagnostics.CodeAnalysis;

namespace sytevel.Common.Attributes
{
    /// <summary>
    /// Dieses Attribut ist die Grundlage für eine Schlüssel-Wert-Paar.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Attribut benötigt Suffix.")]
    public sealed class ValueAndCaptionAttribute : Attribute
    {
        #region Konstruktor
        /// <summary>
        /// Initialisiert ein <see cref="ValueAndCaptionAttribute"/>
        /// </summary>
        public ValueAndCaptionAttribute() : this(String.Empty)
        {
        }

        /// <summary>
        /// Initialisiert ein <see cref="ValueAndCaptionAttribute"/>
        /// </summary>
        /// <param name="value">Wert, welcher gesetzt werden soll.</param>
        public ValueAndCaptionAttribute(String value) :
            this(value, String.Empty)
        {
        }

        /// <summary>
        /// Initialisiert ein <see cref="ValueAndCaptionAttribute"/>
        /// </summary>
        /// <param name="value">Wert, welcher gesetzt werden soll.</param>
        /// <param name="caption">Bezeichnung, welche gesetzt werden soll.</param>
        public ValueAndCaptionAttribute(String value, String caption)
        {
            // The parameterless and one-argument constructors pass String.Empty for the missing
            // parts. A member marked this way has an empty Value, so GetEnumValue returns an empty
            // string for it instead of the member name. Its caption is also empty, so
            // GetEnumCaption returns an empty string rather than the member name. Both properties
            // are settable, so named arguments in the attribute usage can fill either one.
            Value   = value;
            Caption = caption;
        }
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Ruft eine Bezeichnung ab oder setzt sie.
        /// </summary>
        public String Caption { get; set; }

        /// <summary>
        /// Ruft einen Wert ab oder setzt ihn.
        /// </summary>
        public String Value { get; set; }
        #endregion
    }
}
