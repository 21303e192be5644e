using System.Windows.Forms;

namespace BelreTo.Controls
{
	public enum TALBEVANOrientation
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// A divider line: a control filled with its BackColor, Thickness px across and Length px
	/// along its orientation.
	/// </summary>
	public class TwDevider : Control
	{
		private TALBEVANOrientation orientation = TALBEVANOrientation.Horizontal;
		private int thickness = 1;
		private int length = 100;

		public TwDevider()
		{
			UpdateSize();
		}

		public TALBEVANOrientation Orientation
		{
			get { return orientation; }
			set { orientation = value; UpdateSize(); }
		}

		public int Thickness
		{
			get { return thickness; }
			set { thickness = value; UpdateSize(); }
		}

		public int Length
		{
			get { return length; }
			set { length = value; UpdateSize(); }
		}

		private void UpdateSize()
		{
			Size = orientation == TALBEVANOrientation.Vertical ? new System.Drawing.Size(thickness, length) : new System.Drawing.Size(length, thickness);
		}
	}
}
