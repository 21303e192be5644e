/*
 * Marker attribute with no data, allowed once on an interface, property or method.
 */
using System;

namespace sytevel.Common.Data.Attributes
{
   [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Method,
      AllowMultiple = false)]
   public sealed class SchemaIgnoreAttribute : Attribute
   {
   }
}
