/*
 * Internal contract that exposes the attributes a property metadata builder has collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    /// <summary>
    /// EditorBrowsable Never hides this interface from IntelliSense listings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal interface IPropertyMetadataBuilder
    {
        /// <summary>
        /// Get all attributes.
        /// </summary>
        IEnumerable<Attribute> Attributes { get; }
    }
}
