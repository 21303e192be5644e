using System;
using System.Reflection.Emit;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    /// <summary>
    /// Permit to allow to convert an CILAPI.Attribute to ReflectionEmit.CustomAttributeBuilder
    /// </summary>
    public interface ICustomAttributeBuilderProvider
    {
        /// <summary>
        /// CILAPI AttributeType constructor.
        /// </summary>
        Type AttributeType { get; }

        /// <summary>
        /// Create Reflection.Emit.CustomAttributeBuilder from an Attribute instance.
        /// </summary>
        CustomAttributeBuilder CreateAttributeBuilder(Attribute attribute);
    }
}
