using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.Settings;

namespace sytevel.Common.Core.Xpo.Extensions
{
	/// <summary>
	/// Enthält Erweiterungen für alle Classen die <see cref="IDBDataLayer"/> implementieren.
	/// </summary>
	public static class DBDataLayerExtensions
	{
		/// <summary>
		/// Liefert das Verzeichnis der Datenquelle. Derzeit wird immer eine leere Zeichenfolge geliefert.
		/// </summary>
		internal static string GetDataSourceDirectory(this IDBDataLayer datalayer)
		{
			// Callers always get an empty string here, whatever the data layer is.
			return string.Empty;
		}
	}
}
