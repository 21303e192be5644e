using Newtonsoft.Json;

using sytevel.Asello.Client;
using sytevel.Asello.Client.Messages;
using sytevel.Asello.Client.Model;
using sytevel.Asello.Client.Properties;
using sytevel.Asello.Client.Requests;

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Emit;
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

        public class DeviceReader : MarshalByRefObject
        {
            public int Count(string apiKey) => AselloClient.GetGeraeteAsync(apiKey).Result.Count();
        }

        // Mono reads the settings from the .config of the domain's program (Assembly.GetEntryAssembly()); a test
        // domain has none, so this one first runs an empty program whose .config holds the address.
        [Fact]
        public void ApiAddress_IsReadFromTheApplicationSettingsOfTheProgramsConfig()
        {
            Post("key-1", "devices", new Device { DeviceId = Guid.NewGuid().ToString(), DeviceName = "Empfang" });
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Programm"), AssemblyBuilderAccess.Save, folder);
            var type = program.DefineDynamicModule("Programm", "Programm.exe").DefineType("Programm");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            program.SetEntryPoint(main);
            program.Save("Programm.exe");
            File.WriteAllText(Path.Combine(folder, "Programm.exe.config"), "<configuration><configSections><sectionGroup name=\"applicationSettings\"><section name=\"sytevel.Asello.Client.Properties.Settings\" "
                + "type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" /></sectionGroup></configSections>"
                + "<applicationSettings><sytevel.Asello.Client.Properties.Settings><setting name=\"ApiAddress\" serializeAs=\"String\"><value>" + Settings.Default.ApiAddress
                + "</value></setting></sytevel.Asello.Client.Properties.Settings></applicationSettings></configuration>");
            var domain = AppDomain.CreateDomain("Programm", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            domain.ExecuteAssembly(Path.Combine(folder, "Programm.exe"));

            var reader = (DeviceReader)domain.CreateInstanceAndUnwrap(typeof(DeviceReader).Assembly.FullName, typeof(DeviceReader).FullName);

            Assert.Equal(1, reader.Count("key-1"));
            AppDomain.Unload(domain);
            Directory.Delete(folder, true);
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
