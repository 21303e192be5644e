using System.Windows.Media;

namespace sytevel.Client.Core.ui.Converters
{
	/// <summary>
	/// This class converts Boolean values to and from <see cref="Brush"/> objects.
	/// </summary>
	public sealed class BooleanToBrushConverter : BooleanConverter<Brush>
	{
        /// <summary>
        /// Initializes a <see cref="BooleanToBrushConverter"/>.
        /// </summary>
		public BooleanToBrushConverter() : base(Brushes.White, Brushes.Black)
		{
        }
	}

}
