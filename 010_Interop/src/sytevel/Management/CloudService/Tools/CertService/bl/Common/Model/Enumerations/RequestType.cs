/*
 * Defines the two certificate request kinds, each with a German display caption.
 */
namespace sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations
{
	using sytevel.Common.Attributes;
	/// <summary>
	/// Requesttyp.
	/// </summary>
	public enum RequestType
	{
		/// <summary>
		/// Caption reads "new application".
		/// </summary>
		[ValueAndCaption(Caption = "Neuantrag")]
		Request = 1,
		/// <summary>
		/// Caption reads "renewal".
		/// </summary>
		[ValueAndCaption(Caption = "Verlängerung")]
		Renewal = 2,
	}
}
