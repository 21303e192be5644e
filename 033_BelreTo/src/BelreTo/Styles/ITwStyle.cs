using System.Drawing;

namespace BelreTo.Styles
{
	/// <summary>
	/// Colours and font of the Tw controls.
	/// </summary>
	public interface ITwStyle
	{
		/// <summary>Header, selection frame and confirm buttons.</summary>
		Color GetControlHighlightColor();

		/// <summary>Sub header strip behind the status text.</summary>
		Color GetControlHighlightDarkColor();

		/// <summary>Footer background.</summary>
		Color GetControlForeColor();

		FontFamily GetFontFamily();
	}
}
