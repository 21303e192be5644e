using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Common.Core.CloudService.Enumerations;
using Xunit;

namespace sytevel.Tests.ClientCoreUi
{
    public class LauncherTests
    {
        private class Launcher : AppLauncher
        {
            public Launcher(string updateInfoUrl) : base("Test", null, null, updateInfoUrl) { }
            public override string CurrentVersion => "2.0.9";
            public override void Start(string[] args) { }
            public Task<UpdateInfo> GetUpdateInfoAsync() => GetOnlineUpdateInfoAsync();
        }

        [Fact]
        public async Task Update_info_is_read_from_the_update_address()
        {
            int port = FreePort.Get();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                var serve = server.GetContextAsync().ContinueWith(t =>
                {
                    var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><UpdateInfo><ProductName>Cloud-Service Client</ProductName>" +
                        "<Version>2.1.0</Version><Required>true</Required><DownloadUrl>http://127.0.0.1/setup.exe</DownloadUrl></UpdateInfo>");
                    t.Result.Response.ContentType = "text/xml; charset=utf-8";
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });

                var launcher = new Launcher($"http://127.0.0.1:{port}/update.xml");
                UpdateInfo updateInfo = await launcher.GetUpdateInfoAsync();
                await serve;

                Assert.Equal("Cloud-Service Client", updateInfo.ProductName);
                Assert.True(updateInfo.Required);
                Assert.True(updateInfo.IsUpdateOf(launcher.CurrentVersion));
                Assert.False(updateInfo.IsUpdateOf("2.1.0"));
            }
        }

        [Fact]
        public void Message_centre_shows_the_messages_of_today_and_in_the_test_environment_only_to_their_groups()
        {
            var today = DateTime.Today;
            var messageCenter = new MessageCenter
            {
                Messages = new List<Message>
                {
                    new Message { File = "current.html", DomainGroups = "Praxis", StartDate = today.AddDays(-1), EndDate = today.AddDays(1) },
                    new Message { File = "open.html", DomainGroups = "Admins" },
                    new Message { File = "expired.html", DomainGroups = "Praxis", EndDate = today.AddDays(-1) },
                    new Message { File = "future.html", DomainGroups = "Praxis", StartDate = today.AddDays(1) }
                }
            };

            var all = messageCenter.GetRelevantMessages(EnvironmentType.CloudService, new List<string>());
            var forGroup = messageCenter.GetRelevantMessages(EnvironmentType.Testing, new List<string> { "praxis" });

            Assert.Equal(new[] { "current.html", "open.html" }, all.ConvertAll(m => m.File));
            Assert.Equal(new[] { "current.html" }, forGroup.ConvertAll(m => m.File));
        }

        [Fact]
        public void Message_dates_keep_their_year_under_a_thai_culture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                var message = new Message { StartDate = new DateTime(2024, 5, 6), EndDate = new DateTime(2024, 6, 30) };

                Assert.Equal("2024-05-06", message.StartDateAsString);
                Assert.Equal(new DateTime(2024, 6, 30), message.EndDate);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
