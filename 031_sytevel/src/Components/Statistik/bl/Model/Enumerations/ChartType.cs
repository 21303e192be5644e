/*
 * Four 2D chart series kinds numbered 0 to 3; side-by-side bars is the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Components.Statistik.bl.Model.Enumerations
{
    public enum ChartType
    {
        BarSideBySideSeries2D = 0,
        LineSeries2D = 1,
        AreaSeries2D = 2,
        PieSeries2D = 3,
    }
}
