using System.Windows.Media;

namespace sytevel.Client.Core.ui.Converters
{
	/// <summary>
	/// This class converts Boolean values to and from <see cref="Brush"/> objects.
	/// </summary>
	public sealed class BooleanToIsValidBrushConverter : BooleanConverter<Brush>
	{
        /// <summary>
        /// Initializes a <see cref="BooleanToIsValidBrushConverter"/>.
        /// </summary>
        public BooleanToIsValidBrushConverter() : base(Brushes.Transparent, new SolidColorBrush(Color.FromArgb(30, 255, 0, 0)) )
        {

		}
	}
}
