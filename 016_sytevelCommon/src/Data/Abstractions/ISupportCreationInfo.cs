/*
 * Getter-only creation timestamp and creator Guid, both marked with SchemaReadOnly.
 */
using System;
using sytevel.Common.Data.Attributes;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportCreationInfo
   {
      [SchemaReadOnly]
      DateTime CreatedAt { get; }

      [SchemaReadOnly]
      Guid CreatedBy { get; }
   }
}
