/*
 * Owner and three Guid access lists, each getter-only and marked SchemaReadOnly; the interface
 * offers TakeOwnership and GiveOwnership as its ways to change ownership.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Attributes;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportAclPolicy
   {
      [SchemaReadOnly]
      Guid Owner { get; }

      [SchemaReadOnly]
      IEnumerable<Guid> AclRead { get; }

      [SchemaReadOnly]
      IEnumerable<Guid> AclWrite { get; }

      [SchemaReadOnly]
      IEnumerable<Guid> AclTakeOwnership { get; }

      void TakeOwnership();

      void GiveOwnership(Guid newOwner);
   }
}
