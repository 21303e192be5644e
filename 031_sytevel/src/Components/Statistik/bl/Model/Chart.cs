/*
 * Holds a layout's chart settings as plain properties. A new instance starts as a side-by-side 2D
 * bar chart with the legend shown. Labels, both grand totals, selection-only and column-wise data
 * are switched off.
 */
using System.Xml.Serialization;

namespace sytevel.Components.Statistik.bl.Model
{
    public class Chart
    {   
        public Chart()
        {
            this.ChartType = Enumerations.ChartType.BarSideBySideSeries2D;
            this.ChartShowLabels = false;
            this.ChartShowLegend = true;
            this.ChartProvideColumnGrandTotals = false;
            this.ChartProvideRowGrandTotals = false;
            this.ChartSelectionOnly = false;
            this.ChartProvideDataByColumns = false;
        }

        public Enumerations.ChartType ChartType { get; set; }

        public bool ChartShowLabels { get; set; }

        public bool ChartShowLegend { get; set; }

        public bool ChartProvideDataByColumns { get; set; }

        public bool ChartSelectionOnly { get; set; }

        public bool ChartProvideColumnGrandTotals { get; set; }

        public bool ChartProvideRowGrandTotals { get; set; }
    }
}
