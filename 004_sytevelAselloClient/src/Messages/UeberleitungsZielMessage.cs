/*
 * Concrete IUeberleitungsZielMessage with empty-string defaults; its long KassenId is boxed to
 * object when read through the interface.
 */
using sytevel.Asello.Client.Abstractions;

namespace sytevel.Asello.Client.Messages
{
	public sealed class UeberleitungsZielMessage : IUeberleitungsZielMessage
	{
		public long KassenId { get; set; }


		public string Kennung { get; set; } = string.Empty;
		public string Bezeichnung { get; set; } = string.Empty;

		object IUeberleitungsZielMessage.KassenId => KassenId;
	}
}
