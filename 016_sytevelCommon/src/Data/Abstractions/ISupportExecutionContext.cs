/*
 * Exposes an object's ExecutionContext as a getter-only value for implementing types.
 */
using sytevel.Common.Data.Enumerations;

namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportExecutionContext
   {
      ExecutionContext ExecutionContext { get; }
   }
}
