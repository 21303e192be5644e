/*
 * Defines the common contract of an entity. Its base interfaces combine session access, validation
 * error notification, descriptor support and entity server flags. On top of these it adds an
 * identity, display text and image, modification and per-property read-only checks, a deletion
 * check, and alternative property values. It also raises change and alternative-value events, and
 * ClassInfo links each entity to its XPO class metadata.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Validation;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Core.Xpo
{
    public interface IEntity : IXPSessionProvider, IXPNotifyDataErrorInfo, ISupportObjectDescriptor, ISupportIdDescriptor, ISupportSessionDescriptor, ISupportEntityServer
    {
        /// <summary>
        /// Eindeutige Objekt-ID
        /// </summary>
        string Identity { get; }

        string DisplayCaption { get; }

        /// <summary>
        /// Bildquelle für Objektsymbol
        /// </summary>
        string DisplayImageSourceString { get; }

        bool IsModified { get; }

        bool IsPropertyReadOnly(string propertyName);

        /// <summary>
        /// The caller chooses the text form through the StringFormat enum values.
        /// </summary>
        string ToString(Enumerations.StringFormat stringFormat);

        /// <summary>
        /// Gibt alternative Werte zurück
        /// </summary>
        List<object> GetAlternativePropertyValues(string propertyName);

        bool CanBeDeleted();

        event ObjectChangeEventHandler Changed;

        event EventHandler<AlternativeValuesChangedEventArgs> AlternativeValuesChanged;

        /// <summary>
        /// XPClassInfo des Objektes
        /// </summary>
        XPClassInfo ClassInfo { get; }
    }
}
