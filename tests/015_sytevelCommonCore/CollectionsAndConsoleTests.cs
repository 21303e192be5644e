using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using sytevel.Common.Core.Collections;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo.Service.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class CollectionsAndConsoleTests
    {
        private sealed class Item : IDisposable
        {
            public bool IsDisposed { get; private set; }

            public void Dispose() => IsDisposed = true;
        }

        private sealed class LastValue : IProgress<double>
        {
            public double Value { get; private set; } = -1;

            public void Report(double value) => Value = value;
        }

        [Fact]
        public void Binding_list_batches_updates_and_disposable_list_disposes_its_items()
        {
            IDataBindingList<string> list = new DataBindingList<string>();
            var changes = new List<ListChangedType>();
            list.ListChanged += (s, e) => changes.Add(e.ListChangedType);

            list.Add("a");
            list.BeginUpdate();
            list.UpdateSourceCollection(new[] { "b", "c" });
            Assert.False(list.RaiseListChangedEvents);
            list.EndUpdate();
            list.Refresh();

            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.Reset }, changes.ToArray());
            Assert.Equal(new[] { "b", "c" }, list);

            var item = new Item();
            using (var disposables = new DisposableList<Item> { item })
            {
            }

            Assert.True(item.IsDisposed);
        }

        [Theory]
        [InlineData(3, 12, 25)]
        [InlineData(5, 0, 0)]
        public void Progress_reports_percent_of_work_done(double done, double toDo, double percent)
        {
            var progress = new LastValue();

            progress.Report(done, toDo);

            Assert.Equal(percent, progress.Value);
        }

        [Fact]
        public void Console_callback_handler_prints_progress_lines_and_errors()
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var handler = new ConsoleCallbackHandler();
                handler.ProgressReport(50);
                handler.ProgressReport(100);
                handler.Progress("Import", 10);
                handler.WriteLine("{0} Dateien gelesen", 3);
                handler.WriteError("Datei fehlt");
            }
            finally
            {
                Console.SetOut(original);
            }

            var text = output.ToString();
            Assert.Contains("[" + new string('#', 25) + new string('-', 25) + "]  50%", text);
            Assert.Contains("[" + new string('#', 50) + "] 100%" + Environment.NewLine, text);
            Assert.Contains("Progress of Import: 10%", text);
            Assert.Contains("3 Dateien gelesen", text);
            Assert.Contains("Datei fehlt", text);
        }
    }
}
