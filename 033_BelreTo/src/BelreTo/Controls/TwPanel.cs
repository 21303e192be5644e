using System.Windows.Forms;

namespace BelreTo.Controls
{
	/// <summary>
	/// Base panel of the Tw controls; pages, footers and the image grid are built on it.
	/// </summary>
	public class TwPanel : Panel
	{
	}
}
