/*
 * Exposes two read-only strings, Kennung and Bezeichnung, for implementing types.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportBezeichnung
   {
      string Kennung { get; }

      string Bezeichnung { get; }
   }
}
