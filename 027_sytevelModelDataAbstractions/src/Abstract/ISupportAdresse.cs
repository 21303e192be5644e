/*
 * Exposes read-only address and contact strings: Strasse, PLZ, Ort and Land plus phone numbers,
 * fax and email.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportAdresse
	{
		string Strasse { get; }

		string PLZ { get; }

		string Ort { get; }

		string Land { get; }

		string Telefon { get; }

		string Telefax { get; }

		string Mobiltelefon { get; }

		string TelefonGeschaeftlich { get; }

		string Email { get; }
	}
}
