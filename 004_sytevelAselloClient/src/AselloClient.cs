using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using sytevel.Asello.Client.Abstractions;
using sytevel.Asello.Client.Enums;
using sytevel.Asello.Client.Messages;
using sytevel.Asello.Client.Model;
using sytevel.Asello.Client.Properties;
using sytevel.Asello.Client.Requests;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace sytevel.Asello.Client
{
    /// <summary>
    /// HTTP client of the Asello till API (base address: Settings.ApiAddress). Every call carries the
    /// practice's API key in the "ApiKey" header; failed calls throw HttpRequestException.
    /// </summary>
    public static class AselloClient
    {
        private const string ApiKeyHeader = "ApiKey";

        /// <summary>
        /// Opens the Asello application (Settings.GuiAddress) without a device; false when none is set
        /// or it cannot be started.
        /// </summary>
        public static bool OpenTSEDocument()
        {
            var address = Settings.Default.GuiAddress;

            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            try
            {
                Process.Start(address);
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The devices currently connected to the API under this key.
        /// </summary>
        public static async Task<IEnumerable<IGeraeteResponse>> GetGeraeteAsync(string apiKey)
        {
            var devices = JsonConvert.DeserializeObject<Devices>(await GetStringAsync(apiKey, "devices").ConfigureAwait(false));

            return devices.Value;
        }

        /// <summary>
        /// The tills of the practice, as transfer targets.
        /// </summary>
        public static async Task<IEnumerable<IUeberleitungsZielMessage>> GetUeberleitungsZieleAsync(UeberleitungsZieleRequest request)
        {
            var path = "cashregisters?ik=" + Uri.EscapeDataString(request.IK ?? string.Empty) + "&registrierNr=" + Uri.EscapeDataString(request.RegistrierNr ?? string.Empty);
            var registers = JObject.Parse(await GetStringAsync(request.ApiKey, path).ConfigureAwait(false))["Value"].ToObject<List<CashRegister>>();

            return registers.Select(r => new UeberleitungsZielMessage() { KassenId = r.Id, Kennung = r.Number, Bezeichnung = r.Name }).ToList();
        }

        /// <summary>
        /// Books the request as a receipt of one line at the chosen till and returns the stored receipt.
        /// </summary>
        public static async Task<IBelegResponse> CreateBonAsync(BelegRequest request)
        {
            var receipt = new Receipt()
            {
                CashRegisterId = request.Kasse.KassenId,
                CashRegisterNumber = request.Kasse.Kennung,
                ReferenceNumber = request.UeberleitungId?.ToString() ?? string.Empty,
                InternalNote = request.Notiz ?? string.Empty,
                SumGross = request.Betrag,
            };

            receipt.Items.Add(new ReceiptItem() { Name = request.Bezeichnung ?? string.Empty, Description = request.Beschreibung ?? string.Empty, Quantity = 1, PriceGross = request.Betrag });

            using (var client = CreateClient(request.ApiKey))
            using (var response = await client.PostAsync("receipts", ToContent(receipt)).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                var stored = JsonConvert.DeserializeObject<Receipt>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                return new BelegResponse()
                {
                    BelegId = stored.Id,
                    Datum = DateTime.Parse(stored.TimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                    ExterneId = stored.ReferenceNumber,
                    IK = request.IK,
                    RegistrierNr = request.RegistrierNr,
                    Kasse = request.Kasse,
                    UeberleitungId = request.UeberleitungId,
                    Betrag = stored.SumGross,
                    Bezeichnung = request.Bezeichnung,
                    Beschreibung = request.Beschreibung,
                    Notiz = stored.InternalNote,
                };
            }
        }

        /// <summary>
        /// Tells the Asello application on the device to open the receipt; false when the API refuses
        /// (e.g. the device is no longer connected).
        /// </summary>
        public static async Task<bool> OpenAselloGUI(string apiKey, Guid deviceId, string belegId)
        {
            var command = new Command() { DeviceId = deviceId.ToString(), Key = CommandKey.OpenReceipt.ToString(), Args = belegId };

            using (var client = CreateClient(apiKey))
            using (var response = await client.PostAsync("devices/" + command.DeviceId + "/commands", ToContent(command)).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        private static async Task<string> GetStringAsync(string apiKey, string path)
        {
            using (var client = CreateClient(apiKey))
            using (var response = await client.GetAsync(path).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private static HttpClient CreateClient(string apiKey)
        {
            var client = new HttpClient() { BaseAddress = new Uri(Settings.Default.ApiAddress) };

            client.DefaultRequestHeaders.Add(ApiKeyHeader, apiKey);

            return client;
        }

        private static StringContent ToContent(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }
    }
}
