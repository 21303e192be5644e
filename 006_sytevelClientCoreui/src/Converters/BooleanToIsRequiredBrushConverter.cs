using System.Windows.Media;

namespace sytevel.Client.Core.ui.Converters
{
	/// <summary>
	/// This class converts Boolean values to and from <see cref="Brush"/> objects.
	/// </summary>
	public sealed class BooleanToIsRequiredBrushConverter : BooleanConverter<Brush>
	{
        /// <summary>
        /// Initializes a <see cref="BooleanToIsRequiredBrushConverter"/>.
        /// </summary>
		public BooleanToIsRequiredBrushConverter() :base(new SolidColorBrush(Color.FromRgb(255, 255, 205)), Brushes.Transparent)
		{
		}
	}
}
