/*
 * Getter-only modification timestamp and modifier Guid, both marked SchemaReadOnly, mirroring
 * ISupportCreationInfo.
 */
using System;
using sytevel.Common.Data.Attributes;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportModificationInfo
   {
      [SchemaReadOnly]
      DateTime ModifiedAt { get; }

      [SchemaReadOnly]
      Guid ModifiedBy { get; }
   }
}
