using DevExpress.Xpo;
using sytevel.Common.SYREVAN.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Patient file entries keep their text as RTF; PlainText reads and writes it as text, AddText
    /// puts text before or after what the entry already holds.
    /// </summary>
    public class RtfTextTests
    {
        [Fact]
        public void Entry_text_is_read_from_and_added_to_its_rtf()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Entry>("000100000501", ("Content", @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Befund: R\'fccken {\b frei}\par}"));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var entry = unitOfWork.GetObjectByKey<Entry>("000100000501");
                    Assert.Equal("Befund: Rücken frei", entry.PlainText);

                    entry.AddText(" - Kontrolle", AppendMode.AppendAfter);
                    entry.AddText("12.03.: ", AppendMode.AppendBefore);

                    Assert.StartsWith(@"{\rtf1", entry.Content);
                    Assert.Equal("12.03.: Befund: Rücken frei - Kontrolle", entry.PlainText);
                }
            }
        }

        [Fact]
        public void Plain_text_written_to_an_entry_reads_back_unchanged()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Entry>("000100000502");

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var entry = unitOfWork.GetObjectByKey<Entry>("000100000502");

                    entry.PlainText = "Zeile 1 {a}\r\nZeile 2 \\ Ende";

                    Assert.Equal("Zeile 1 {a}\r\nZeile 2 \\ Ende", entry.PlainText);
                }
            }
        }
    }
}
