using System.Drawing;
using System.Windows.Forms;
using BelreTo.Styles;

namespace BelreTo.Controls
{
	/// <summary>
	/// Flat button in the colours of an ITwStyle. A confirm button is filled with the highlight
	/// colour; the others are white with a highlight-coloured frame and text.
	/// </summary>
	public class TwButton : Button
	{
		private ITwStyle twStyle = new TwDefaultStyle();
		private bool confirmButtonStyle = true;

		public TwButton()
		{
			FlatStyle = FlatStyle.Flat;
			ApplyStyle();
		}

		public bool ConfirmButtonStyle
		{
			get { return confirmButtonStyle; }
			set
			{
				confirmButtonStyle = value;
				ApplyStyle();
			}
		}

		public void SetTwStyle(ITwStyle twStyle)
		{
			this.twStyle = twStyle;
			ApplyStyle();
		}

		private void ApplyStyle()
		{
			Color highlight = twStyle.GetControlHighlightColor();
			Font = new Font(twStyle.GetFontFamily(), 9);
			FlatAppearance.BorderColor = highlight;
			FlatAppearance.MouseOverBackColor = confirmButtonStyle ? twStyle.GetControlHighlightDarkColor() : twStyle.GetControlForeColor();
			BackColor = confirmButtonStyle ? highlight : Color.White;
			ForeColor = confirmButtonStyle ? Color.White : highlight;
		}
	}
}
