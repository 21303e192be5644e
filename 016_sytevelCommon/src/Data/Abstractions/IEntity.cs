/*
 * Entity contract: an input that also carries a Guid identifier.
 */
using System;

namespace sytevel.Common.Data.Abstractions
{
   public interface IEntity : IInput
   {
      Guid Id { get; }
   }
}
