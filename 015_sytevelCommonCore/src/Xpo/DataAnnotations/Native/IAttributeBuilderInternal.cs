using System;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    /// <summary>
    /// Framework internal usage only.
    /// </summary>
    public interface IAttributeBuilderInternal<TBuilder>
    {
        /// <summary>
        /// Adds the or replace attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns>TBuilder.</returns>
        TBuilder AddOrReplaceAttribute<TAttribute>(TAttribute attribute) where TAttribute : Attribute;

        /// <summary>
        /// Adds the or modify attribute.
        /// </summary>
        /// <typeparam name="TAttribute">The type of the attribute.</typeparam>
        /// <param name="setAttributeValue">The set attribute value.</param>
        /// <returns>TBuilder</returns>
        TBuilder AddOrModifyAttribute<TAttribute>(Action<TAttribute> setAttributeValue = null) where TAttribute : Attribute, new();
    }
}
