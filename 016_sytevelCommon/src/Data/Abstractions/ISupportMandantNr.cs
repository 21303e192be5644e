/*
 * Exposes a getter-only MandantNr, typed as a string rather than a number.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportMandantNr
   {
      string MandantNr { get; }
   }
}
