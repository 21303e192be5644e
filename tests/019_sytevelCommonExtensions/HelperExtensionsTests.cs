using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using sytevel.Common.CalendarExtensions;
using sytevel.Common.Extensions;
using Xunit;

namespace sytevel.Tests.Extensions
{
    public class HelperExtensionsTests
    {
        private enum Status { Open, InProgress }

        private enum StatusGQL { OPEN, IN_PROGRESS }

        [Fact]
        public void Enums_convert_by_name_to_and_from_the_GraphQL_form()
        {
            Assert.Equal(StatusGQL.IN_PROGRESS, Status.InProgress.ConvertToGraphQLEnum<StatusGQL>());
            Assert.Equal(Status.InProgress, StatusGQL.IN_PROGRESS.ConvertFromGraphQLEnum<Status>());
            Assert.Equal(StatusGQL.OPEN, Status.Open.ConvertToEnum<StatusGQL>());
        }

        [Fact]
        public void Enumerables_round_trip_through_json_and_db_arrays()
        {
            Assert.Equal(new[] { 1, 2 }, new object[] { 1, 2 }.ToJsonArray().ToEnumerable<int>());
            Assert.Equal(new[] { "a", "b" }, new[] { "a", "b" }.ToJsonArrayWithSerializer().ToEnumerableWithDeserializer<string>());
            Assert.Equal(new[] { "a", "b" }, new[] { "a", "b" }.ToArrayString().ArrayStringToEnumerableString());
        }

        [Fact]
        public void Lists_copy_merge_and_order_by_weight()
        {
            Assert.Equal(new[] { 1, 2, 1 }, new List<int> { 1, 2, 1 }.Copy());
            Assert.Equal(new[] { 1, 2, 3 }, new List<int> { 1, 2 }.Merge(new List<int> { 2, 3 }));
            Assert.Equal(new[] { "b", "a" }, new[] { "a", "b" }.OrderByWeight(s => s, s => s == "b" ? 0 : 1));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { new[] { 1, 2 }.AsQueryable(), new[] { 2, 3 }.AsQueryable() }.ToMergedList());
        }

        [Fact]
        public void Numbers_convert_to_base36_and_zero_padded_text()
        {
            Assert.Equal("01Z", 71.DecToStr36(36, 3));
            Assert.Equal(71, "1z".Str36ToDec(36));
            Assert.True(0.004m.IsNull());
            Assert.False(0.005m.IsNull());
            Assert.Equal(new Guid("00000000000000000000000000000042"), 42.ToPseudoGuid());
        }

        [Description("Beschreibung")]
        public async Task<int> AddAsync(int a, int b)
        {
            await Task.Yield();
            return a + b;
        }

        [Fact]
        public async Task Reflection_invokes_async_methods_and_reads_descriptions()
        {
            var method = GetType().GetMethod(nameof(AddAsync));
            Assert.True(method.IsAwaitable());
            Assert.Equal(5, await method.InvokeAsync<int>(this, 2, 3));
            Assert.Equal("Beschreibung", method.GetDescription());
        }

        [Fact]
        public async Task Stream_and_secure_string_helpers()
        {
            var source = new MemoryStream(new byte[] { 1, 2, 3 }) { Position = 2 };
            var copy = await source.CopyAsync();
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)copy).ToArray());

            var secure = "geheim".ToSecureString();
            Assert.True(secure.IsEqualTo("geheim"));
            Assert.False(secure.IsEqualTo("geheiM"));
            Assert.Equal("geheim", secure.ToUnsecureString());
        }

        [Fact]
        public void Calendar_weeks_order_by_year_then_week()
        {
            Assert.True(new CalendarWeek(2023, 52) < new CalendarWeek(2024, 1));
            Assert.Equal(new CalendarWeek(2024, 7), new CalendarWeek(2024, 7));
            Assert.Equal("2024.07", new CalendarWeek(2024, 7).ToString());
        }
    }
}
