// Stand-in for the Asello till API (an outside service). Keeps, per API key (header "ApiKey"), the
// devices, tills, receipts and device commands it is sent and answers from them:
//   GET/POST devices, GET/POST devices/{id}/commands, GET/POST cashregisters, POST receipts.
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace AselloServer
{
    public sealed class AselloApiServer : IDisposable
    {
        private sealed class Tenant
        {
            public readonly Dictionary<string, JObject> Devices = new Dictionary<string, JObject>();
            public readonly Dictionary<string, List<JObject>> Commands = new Dictionary<string, List<JObject>>();
            public readonly Dictionary<long, JObject> CashRegisters = new Dictionary<long, JObject>();
            public readonly List<JObject> Receipts = new List<JObject>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Tenant> tenants = new Dictionary<string, Tenant>();
        private long lastReceiptId;

        public AselloApiServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, new JObject { ["Message"] = ex.Message });
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var apiKey = context.Request.Headers["ApiKey"];

            if (string.IsNullOrEmpty(apiKey))
            {
                Reply(context, 401, new JObject { ["Message"] = "ApiKey missing" });
                return;
            }

            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var method = context.Request.HttpMethod;

            lock (tenants)
            {
                if (!tenants.TryGetValue(apiKey, out var tenant))
                {
                    tenants[apiKey] = tenant = new Tenant();
                }

                if (path.Length == 1 && path[0] == "devices" && method == "GET")
                {
                    Reply(context, 200, List(tenant.Devices.Values));
                }
                else if (path.Length == 1 && path[0] == "devices" && method == "POST")
                {
                    var device = ReadBody(context);
                    tenant.Devices[DeviceKey((string)device["DeviceId"])] = device;
                    Reply(context, 201, device);
                }
                else if (path.Length == 3 && path[0] == "devices" && path[2] == "commands")
                {
                    var key = DeviceKey(path[1]);

                    if (!tenant.Devices.ContainsKey(key))
                    {
                        Reply(context, 404, new JObject { ["Message"] = "device not connected: " + path[1] });
                    }
                    else if (method == "POST")
                    {
                        var command = ReadBody(context);
                        (tenant.Commands.TryGetValue(key, out var queue) ? queue : tenant.Commands[key] = new List<JObject>()).Add(command);
                        Reply(context, 202, command);
                    }
                    else
                    {
                        // The device fetches its commands; each is handed out once.
                        Reply(context, 200, List(tenant.Commands.TryGetValue(key, out var queue) ? queue : new List<JObject>()));
                        tenant.Commands.Remove(key);
                    }
                }
                else if (path.Length == 1 && path[0] == "cashregisters" && method == "GET")
                {
                    Reply(context, 200, List(tenant.CashRegisters.Values));
                }
                else if (path.Length == 1 && path[0] == "cashregisters" && method == "POST")
                {
                    var register = ReadBody(context);
                    tenant.CashRegisters[(long)register["Id"]] = register;
                    Reply(context, 201, register);
                }
                else if (path.Length == 1 && path[0] == "receipts" && method == "POST")
                {
                    CreateReceipt(context, tenant, ReadBody(context));
                }
                else
                {
                    Reply(context, 404, new JObject { ["Message"] = method + " " + context.Request.Url.AbsolutePath + " unknown" });
                }
            }
        }

        private void CreateReceipt(HttpListenerContext context, Tenant tenant, JObject receipt)
        {
            var items = (JArray)receipt["Items"] ?? new JArray();
            var sum = items.Sum(i => (decimal)i["Quantity"] * (decimal)i["PriceGross"]);

            if (!tenant.CashRegisters.ContainsKey((long)receipt["CashRegisterId"]))
            {
                Reply(context, 400, new JObject { ["Message"] = "unknown cash register " + receipt["CashRegisterId"] });
            }
            else if (items.Count == 0 || sum != (decimal)receipt["SumGross"])
            {
                Reply(context, 400, new JObject { ["Message"] = "SumGross " + receipt["SumGross"] + " does not match the items (" + sum + ")" });
            }
            else
            {
                receipt["Id"] = ++lastReceiptId;
                receipt["TimeStamp"] = DateTime.Now.ToString("o");
                tenant.Receipts.Add(receipt);
                Reply(context, 201, receipt);
            }
        }

        private static string DeviceKey(string deviceId)
        {
            return Guid.TryParse(deviceId, out var id) ? id.ToString() : deviceId;
        }

        private static JObject List(IEnumerable<JObject> values)
        {
            return new JObject { ["Value"] = new JArray(values) };
        }

        private static JObject ReadBody(HttpListenerContext context)
        {
            using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());

            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
