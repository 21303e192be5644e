namespace sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations
{
	using sytevel.Common.Attributes;
	/// <summary>
	/// Requeststatus.
	/// </summary>
	public enum RequestStatus
	{
		/// <summary>
		/// Default of an unset status, since an enum field starts at zero; its empty caption
		/// displays nothing. Failed is 99, not 6, so sorting or comparing by numeric value does not
		/// follow the request's progress.
		/// </summary>
		[ValueAndCaption(Caption = "")]
		None = 0,
		/// <summary>
		/// Geforderte Informationen bereitgestellt.
		/// </summary>
		[ValueAndCaption(Caption = "beantragt")]
		Requested = 1,
		/// <summary>
		/// Anfrage in Bearbeitung.
		/// </summary>
		[ValueAndCaption(Caption = "wartend")]
		Pending = 2,
		/// <summary>
		/// Zertifikat wurde ausgestellt. Ist vom Antragsteller installierbar.
		/// </summary>
		[ValueAndCaption(Caption = "ausgestellt")]
		Issued = 3,
		/// <summary>
		/// Anfrage wurde verworfen.
		/// </summary>
		[ValueAndCaption(Caption = "verweigert")]
		Denied = 4,
		/// <summary>
		/// Zertifikat wurde vom Antragsteller installiert.
		/// </summary>
		[ValueAndCaption(Caption = "installiert")]
		Installed = 5,
		/// <summary>
		/// Anfrage konnte nicht verarbeitet werden.
		/// </summary>
		[ValueAndCaption(Caption = "fehlgeschlagen")]
		Failed = 99
	}
}
