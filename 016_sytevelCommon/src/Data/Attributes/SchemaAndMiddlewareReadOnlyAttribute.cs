/*
 * Marker attribute, allowed at most once per interface, carrying no data.
 */
using System;

namespace sytevel.Common.Data.Attributes
{
   [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
   public sealed class SchemaAndMiddlewareReadOnlyAttribute : Attribute
   {
   }
}
