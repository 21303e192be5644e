using System;
using System.Data;
using sytevel.Common.Core.Enumerations;
using sytevel.Components.Statistik.bl.Model;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class StatisticTests
    {
        [Theory]
        [InlineData("Umsatz|{Data|c2|Sum}", typeof(decimal), DataFieldType.Data, "c2", "Sum", "fldUmsatz")]
        [InlineData("Netto-Umsatz 2", typeof(decimal), DataFieldType.Column, "", "", "fldNettoUmsatz2")]
        [InlineData("Datum", typeof(DateTime), DataFieldType.Row, "", "", "fldDatum")]
        public void Column_name_gives_the_statistic_field_its_area_format_and_expression(string columnName, Type type, DataFieldType fieldType, string format, string expression, string name)
        {
            var field = new DataField();
            field.Parse(new DataColumn(columnName, type));

            Assert.Equal(fieldType, field.FieldType);
            Assert.Equal(format, field.CellFormat);
            Assert.Equal(expression, field.Expression);
            Assert.Equal(name, field.Name);
        }

        [Theory]
        [InlineData("Umsatz|Data")]
        [InlineData("Umsatz|{Unbekannt}")]
        public void Column_name_with_a_broken_description_is_refused(string columnName)
        {
            Assert.Throws<Exception>(() => new DataField().Parse(new DataColumn(columnName, typeof(string))));
        }
    }
}
