/*
 * Returns the attributes attached to a property, looked up by the property's name.
 */
using System;
using System.Collections.Generic;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    public interface IAttributesProvider
    {
        IEnumerable<Attribute> GetAttributes(string propertyName);
    }
}
