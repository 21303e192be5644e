using sytevel.Asello.Client.Abstractions;
using sytevel.Asello.Client.Extensions;
using sytevel.Common.Data.Abstractions;

using System;

namespace sytevel.Asello.Client.Messages
{
	/// <summary>
	/// A receipt as the till stored it, together with the request it was booked from.
	/// </summary>
	public sealed class BelegResponse : IBelegResponse
	{
		public long BelegId { get; set; }
		public DateTime Datum { get; set; }
		public string ExterneId { get; set; } = string.Empty;

		public string IK { get; set; }
		public string RegistrierNr { get; set; }
		public IUeberleitungsZielMessage Kasse { get; set; }
		public Guid? UeberleitungId { get; set; }
		public decimal Betrag { get; set; }
		public string Bezeichnung { get; set; }
		public string Beschreibung { get; set; }
		public string Notiz { get; set; }

		Guid IEntity.Id => BelegId.ToString().ToPseudoGuid();
	}
}
