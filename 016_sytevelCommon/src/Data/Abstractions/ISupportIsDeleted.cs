/*
 * Exposes a read-only boolean IsDeleted flag on implementing types.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportIsDeleted
   {
      bool IsDeleted { get; }
   }
}
