/*
 * Contract for one deletion check: validity, its message and execution context.
 */
using sytevel.Common.Data.Enumerations;

namespace sytevel.Common.Data.Abstractions
{
   public interface IDeletionRule
   {
      bool IsValid();

      string GetMessage();

      ExecutionContext ExecutionContext { get; }
   }
}
