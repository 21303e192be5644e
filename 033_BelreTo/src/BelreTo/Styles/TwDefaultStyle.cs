using System.Drawing;

namespace BelreTo.Styles
{
	public class TwDefaultStyle : ITwStyle
	{
		public Color GetControlHighlightColor()
		{
			return Color.FromArgb(0, 122, 204);
		}

		public Color GetControlHighlightDarkColor()
		{
			return Color.FromArgb(0, 84, 153);
		}

		public Color GetControlForeColor()
		{
			return Color.FromArgb(240, 240, 240);
		}

		public FontFamily GetFontFamily()
		{
			return FontFamily.GenericSansSerif;
		}
	}
}
