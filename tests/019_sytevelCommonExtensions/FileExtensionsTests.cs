using System;
using System.IO;
using System.Text;
using sytevel.Common.Extensions;
using Xunit;

namespace sytevel.Tests.Extensions
{
    public class FileExtensionsTests : IDisposable
    {
        private readonly DirectoryInfo _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        public void Dispose() => _root.Delete(true);

        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(_root.FullName, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Directory_copy_is_recursive_and_file_search_climbs_upward()
        {
            Write(Path.Combine("src", "a.txt"), "a");
            Write(Path.Combine("src", "sub", "b.txt"), "b");
            new DirectoryInfo(Path.Combine(_root.FullName, "src")).Copy(Path.Combine(_root.FullName, "dst"), true);
            Assert.Equal("b", File.ReadAllText(Path.Combine(_root.FullName, "dst", "sub", "b.txt")));

            var found = new DirectoryInfo(Path.Combine(_root.FullName, "dst", "sub")).GetFilesFromParent("a.txt");
            Assert.Equal(Path.Combine(_root.FullName, "dst", "a.txt"), Assert.Single(found).FullName);
        }

        [Fact]
        public void Copy_and_move_do_not_overwrite_but_number_the_name()
        {
            var source = new FileInfo(Write("report.pdf", "new"));
            var target = Write(Path.Combine("out", "report.pdf"), "old");

            source.Copy(target);
            source.Copy(target);
            source.Move(target);

            Assert.Equal("old", File.ReadAllText(target));
            Assert.Equal("new", File.ReadAllText(Path.Combine(_root.FullName, "out", "report-(1).pdf")));
            Assert.True(File.Exists(Path.Combine(_root.FullName, "out", "report-(3).pdf")));
            Assert.False(source.Exists && File.Exists(source.FullName));
        }

        [Fact]
        public void Locked_file_is_reported()
        {
            var file = new FileInfo(Write("locked.txt", "x"));
            Assert.False(file.IsFileLocked());
            using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(file.IsFileLocked());
            }
        }

        [Fact]
        public void Encoding_is_detected()
        {
            var utf8 = Write("utf8.txt", "Grüße");
            var latin1 = Path.Combine(_root.FullName, "latin1.txt");
            File.WriteAllBytes(latin1, Encoding.GetEncoding("iso-8859-1").GetBytes("Grüße"));

            Assert.Equal(Encoding.UTF8, new FileInfo(utf8).GetEncoding());
            Assert.Equal(Encoding.Default, new FileInfo(latin1).GetEncoding());
        }
    }
}
