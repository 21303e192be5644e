/*
 * Exposes a read-only boolean IsAktiv flag to callers of implementing types.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportAktiv
   {
      bool IsAktiv { get; }
   }
}
