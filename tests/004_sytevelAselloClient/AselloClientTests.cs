using Newtonsoft.Json;

using sytevel.Asello.Client;
using sytevel.Asello.Client.Messages;
using sytevel.Asello.Client.Model;
using sytevel.Asello.Client.Properties;
using sytevel.Asello.Client.Requests;

using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Xunit;

namespace sytevel.Tests.Asello
{
    // Job 9: the calls Invoice.Kassieren makes, against the API stand-in on this machine.
    public class AselloClientTests : IDisposable
    {
        private readonly AselloServer.AselloApiServer server;

        public AselloClientTests()
        {
            var port = FreePort.Get();

            server = new AselloServer.AselloApiServer(port);
            server.Start();
            Settings.Default.ApiAddress = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose() => server.Dispose();

        // What the Asello application and the till administration send to the API.
        private static void Post(string apiKey, string path, object body)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("ApiKey", apiKey);
                client.PostAsync(Settings.Default.ApiAddress + path, new StringContent(JsonConvert.SerializeObject(body))).Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public async Task GetGeraete_ListsTheDevicesConnectedUnderTheKey()
        {
            var id = Guid.NewGuid();
            Post("key-1", "devices", new Device { DeviceId = id.ToString(), DeviceName = "Empfang", ClientName = "PC-EMPFANG", SessionId = "2", DeviceNumber = 7 });
            Post("key-2", "devices", new Device { DeviceId = Guid.NewGuid().ToString(), DeviceName = "Andere Praxis" });

            var geraet = (await AselloClient.GetGeraeteAsync("key-1")).Single();

            Assert.Equal(id, geraet.Id);
            Assert.Equal("PC-EMPFANG#2", geraet.ClientName);
            Assert.Equal("Empfang", geraet.Bezeichnung);
        }

        [Fact]
        public async Task GetUeberleitungsZiele_ListsTheTills()
        {
            Post("key-1", "cashregisters", new CashRegister { Id = 3, Number = "K3", Name = "Kasse Empfang" });

            var ziel = (await AselloClient.GetUeberleitungsZieleAsync(new UeberleitungsZieleRequest { ApiKey = "key-1", IK = "123456789", RegistrierNr = "R1" })).Single();

            Assert.Equal(3L, ziel.KassenId);
            Assert.Equal("K3", ziel.Kennung);
            Assert.Equal("Kasse Empfang", ziel.Bezeichnung);
        }

        [Fact]
        public async Task CreateBon_BooksTheReceiptAtTheChosenTill()
        {
            Post("key-1", "cashregisters", new CashRegister { Id = 3, Number = "K3", Name = "Kasse Empfang" });
            var ueberleitungId = Guid.NewGuid();
            var request = new BelegRequest
            {
                ApiKey = "key-1",
                Kasse = new UeberleitungsZielMessage { KassenId = 3, Kennung = "K3" },
                UeberleitungId = ueberleitungId,
                Betrag = -49.90m,
                Bezeichnung = "Storno: Rechnung 4711",
                Notiz = "(MK) / Storno: Rechnung 4711",
            };

            var beleg = await AselloClient.CreateBonAsync(request);

            Assert.True(beleg.BelegId > 0);
            Assert.Equal(-49.90m, beleg.Betrag);
            Assert.Equal(ueberleitungId.ToString(), beleg.ExterneId);
            Assert.Equal("(MK) / Storno: Rechnung 4711", beleg.Notiz);
        }
    }
}
