/*
 * Marker attribute with no data, usable once on interfaces or properties.
 */
using System;

namespace sytevel.Common.Data.Attributes
{
   [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Property, AllowMultiple = false)]
   public sealed class SchemaReadOnlyAttribute : Attribute
   {
   }
}
