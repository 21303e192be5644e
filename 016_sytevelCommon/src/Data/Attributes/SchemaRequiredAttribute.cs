/*
 * Marker attribute with no data, allowed once per property.
 */
using System;

namespace sytevel.Common.Data.Attributes
{
   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
   public sealed class SchemaRequiredAttribute : Attribute
   {
   }
}
