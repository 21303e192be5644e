// Stand-in for the HMR 2011 and HMR 2020 GraphQL check servers (outside services): an HTTP server on
// 127.0.0.1 that answers the operations the HMR clients send (pruefeVerordnung,
// isLangfristigerHeilmittelbedarf, pruefeBehandlungstermine, diagnosegruppeListe), computing each
// answer from the request's variables and the catalogue in hmrdaten.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace HMR.GraphQL.Server
{
    public sealed class HmrServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JsonElement _daten;

        /// <param name="prefix">e.g. http://127.0.0.1:5120/ ; endpoints are {prefix}hmr2011/graphql and {prefix}hmr2020/graphql.</param>
        public HmrServer(string prefix)
        {
            var datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hmrdaten.json");
            _daten = JsonDocument.Parse(File.ReadAllText(datei)).RootElement;
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5120;
            using (var server = new HmrServer($"http://127.0.0.1:{port}/"))
            {
                server.Start();
                Console.WriteLine($"HMR GraphQL stand-in: http://127.0.0.1:{port}/hmr2011/graphql and /hmr2020/graphql");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                if (path != "hmr2011/graphql" && path != "hmr2020/graphql")
                    response.StatusCode = 404;
                else if (context.Request.HttpMethod != "POST")
                    response.StatusCode = 405;
                else if (!IsValidBearer(context.Request.Headers["Authorization"]))
                    response.StatusCode = 401;
                else
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var answer = Answer(path.StartsWith("hmr2011"), JsonDocument.Parse(body).RootElement);
                    var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(ex);
            }
            response.Close();
        }

        /// <summary>The servers expect a JWT: a Bearer token whose exp lies in the future.</summary>
        private static bool IsValidBearer(string header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal))
                return false;
            var teile = header.Substring(7).Trim().Split('.');
            if (teile.Length != 3)
                return false;
            var payload = teile[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JsonDocument.Parse(Convert.FromBase64String(payload)).RootElement;
            return claims.TryGetProperty("exp", out var exp) && DateTimeOffset.FromUnixTimeSeconds(exp.GetInt64()) > DateTimeOffset.UtcNow;
        }

        private object Answer(bool hmr2011, JsonElement request)
        {
            var query = Str(request, "query") ?? string.Empty;
            var variables = request.TryGetProperty("variables", out var v) ? v : default;
            var root = Regex.Match(query, @"^\s*(query|mutation)\b[^{]*\{\s*(\w+)\s*(\(([^)]*)\))?");
            if (!root.Success)
                return Error("Die Anfrage enthält keine Operation.");

            // Arguments refer to variables ($name); unknown or missing variables stay undefined.
            var args = new Dictionary<string, JsonElement>();
            foreach (Match arg in Regex.Matches(root.Groups[4].Value, @"(\w+)\s*:\s*\$(\w+)"))
                if (variables.ValueKind == JsonValueKind.Object && variables.TryGetProperty(arg.Groups[2].Value, out var value))
                    args[arg.Groups[1].Value] = value;

            var field = root.Groups[2].Value;
            object result;
            args.TryGetValue("verordnung", out var verordnung);
            var show = args.TryGetValue("showMeldungsnummern", out var s) && s.ValueKind == JsonValueKind.True;
            if (field != "diagnosegruppeListe" && verordnung.ValueKind != JsonValueKind.Object)
                return Error($"{field}: das Argument 'verordnung' fehlt.");

            if (hmr2011 && field == "pruefeVerordnung")
                result = PruefeVerordnung2011(verordnung, Liste(args, "regelfall"), show);
            else if (!hmr2011 && field == "pruefeVerordnung")
                result = PruefeVerordnung2020(verordnung, Liste(args, "verordnungsfall"), show);
            else if (!hmr2011 && field == "isLangfristigerHeilmittelbedarf")
                result = IsLangfristigerHeilmittelbedarf(verordnung);
            else if (!hmr2011 && field == "pruefeBehandlungstermine")
                result = PruefeBehandlungstermine(verordnung);
            else if (!hmr2011 && field == "diagnosegruppeListe")
                result = Array("diagnosegruppen").Select(g => new
                {
                    id = PseudoGuid(Str(g, "kennung")),
                    kennung = Str(g, "kennung"),
                    bezeichnung = Str(g, "bezeichnung"),
                    buch = Str(g, "buch"),
                    isDeleted = false
                }).ToList();
            else
                return Error($"Die Operation '{field}' ist unbekannt.");

            return new Dictionary<string, object> { ["data"] = new Dictionary<string, object> { [field] = result } };
        }

        private object PruefeVerordnung2020(JsonElement verordnung, IEnumerable<JsonElement> verordnungsfall, bool show)
        {
            var e = new Ergebnis(verordnung, show);
            var kennung = Str(verordnung, "diagnosegruppe");
            var gruppe = Array("diagnosegruppen").FirstOrDefault(g => string.Equals(Str(g, "kennung"), kennung, StringComparison.OrdinalIgnoreCase));
            var art = Str(verordnung, "verordnungsart");
            var ohneHoechstmenge = art == "BESONDERER_UND_LANGFRISTIGER_BEDARF" || art == "BLANKOVERORDNUNG";

            if (gruppe.ValueKind != JsonValueKind.Object)
                e.Meldung("FEHLER", 2001, $"Die Diagnosegruppe '{kennung}' ist unbekannt.");
            else
            {
                e.Protokoll.Add($"Diagnosegruppe {Str(gruppe, "kennung")}: {Str(gruppe, "bezeichnung")}");
                if (Str(verordnung, "heilmittelbereich") != Str(gruppe, "heilmittelbereich"))
                    e.Meldung("FEHLER", 2002, $"Die Diagnosegruppe {Str(gruppe, "kennung")} gehört nicht zum Heilmittelbereich {Str(verordnung, "heilmittelbereich")}.");

                var menge = VorrangigeMenge(verordnung);
                var hoechstmenge = gruppe.GetProperty("hoechstmenge").GetInt32();
                if (menge > hoechstmenge && !ohneHoechstmenge)
                    e.Meldung("FEHLER", 2003, $"Die Verordnungsmenge {menge} übersteigt die Höchstmenge von {hoechstmenge} je Verordnung.");

                var gesamt = menge + Andere(verordnung, verordnungsfall).Sum(VorrangigeMenge);
                var orientierend = gruppe.GetProperty("orientierendeMenge").GetInt32();
                e.Protokoll.Add($"Behandlungsmenge im Verordnungsfall: {gesamt} (orientierend {orientierend})");
                if (gesamt > orientierend && !ohneHoechstmenge && Str(verordnung, "genehmigungsart") == "KEINE")
                    e.Meldung("WARNUNG", 2004, $"Die orientierende Behandlungsmenge von {orientierend} ist mit {gesamt} überschritten.");
            }

            if (Liste(verordnung, "iCD10").All(c => string.IsNullOrWhiteSpace(c.GetString())))
                e.Meldung("FEHLER", 2005, "Es ist kein ICD-10-Code angegeben.");
            if (Liste(verordnung, "positionen").Count(p => Str(p, "heilmittelart") == "VORRANGIG") > 3)
                e.Meldung("FEHLER", 2006, "Es sind mehr als drei vorrangige Heilmittel verordnet.");

            return e.Result();
        }

        private object PruefeVerordnung2011(JsonElement verordnung, IEnumerable<JsonElement> regelfall, bool show)
        {
            var e = new Ergebnis(verordnung, show);
            var schluessel = Str(verordnung, "indikation");
            var indikation = Array("indikationen2011").FirstOrDefault(i => string.Equals(Str(i, "schluessel"), schluessel, StringComparison.OrdinalIgnoreCase));

            if (indikation.ValueKind != JsonValueKind.Object)
                e.Meldung("FEHLER", 1001, $"Die Indikation '{schluessel}' ist unbekannt.");
            else
            {
                e.Protokoll.Add($"Indikation {Str(indikation, "schluessel")}");
                if (Str(verordnung, "leistungserbringergruppe") != Str(indikation, "leistungserbringergruppe"))
                    e.Meldung("FEHLER", 1002, $"Die Indikation {Str(indikation, "schluessel")} gehört nicht zur Leistungserbringergruppe {Str(verordnung, "leistungserbringergruppe")}.");

                // Outside the standard case (Regelfall) neither limit applies.
                if (Str(verordnung, "katalogstufe") != "AUSSERHALB_DES_REGELFALLS")
                {
                    var menge = VorrangigeMenge(verordnung);
                    var hoechstmenge = indikation.GetProperty("hoechstmenge").GetInt32();
                    if (menge > hoechstmenge)
                        e.Meldung("FEHLER", 1003, $"Die Verordnungsmenge {menge} übersteigt die Höchstmenge von {hoechstmenge} je Verordnung.");

                    var gesamt = menge + Andere(verordnung, regelfall).Sum(VorrangigeMenge);
                    var gesamtmenge = indikation.GetProperty("gesamtmenge").GetInt32();
                    e.Protokoll.Add($"Verordnungsmenge im Regelfall: {gesamt} von {gesamtmenge}");
                    if (gesamt > gesamtmenge && Str(verordnung, "genehmigungsart") == "KEINE")
                        e.Meldung("FEHLER", 1004, $"Die Gesamtverordnungsmenge des Regelfalls von {gesamtmenge} ist mit {gesamt} überschritten.");
                }
            }

            if (Liste(verordnung, "iCD10").All(c => string.IsNullOrWhiteSpace(c.GetString())))
                e.Meldung("FEHLER", 1005, "Es ist kein ICD-10-Code angegeben.");

            return e.Result();
        }

        /// <summary>Long-term need: approved as such, or an ICD-10 code listed for the diagnosis group.</summary>
        private bool IsLangfristigerHeilmittelbedarf(JsonElement verordnung)
        {
            if (Str(verordnung, "genehmigungsart") == "LANGFRISTIG")
                return true;
            var gruppe = Str(verordnung, "diagnosegruppe");
            return Liste(verordnung, "iCD10").Select(c => c.GetString() ?? string.Empty).Any(code =>
                Array("langfristigerBedarf").Any(l => code.StartsWith(Str(l, "icd10"), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Str(l, "diagnosegruppe"), gruppe, StringComparison.OrdinalIgnoreCase)));
        }

        private object PruefeBehandlungstermine(JsonElement verordnung)
        {
            var e = new Ergebnis(verordnung, true);
            var datum = Datum(verordnung, "datum");
            var nachweise = Liste(verordnung, "nachweise").OrderBy(n => Datum(n, "termin")).ToList();
            var frist = verordnung.TryGetProperty("isDringlicherBehandlungsbedarf", out var d) && d.ValueKind == JsonValueKind.True ? 14 : 28;

            if (nachweise.Count == 0)
                e.Meldung("FEHLER", 3001, "Es sind keine Behandlungstermine angegeben.");
            else
            {
                var beginn = Datum(nachweise[0], "termin");
                if (beginn.Date < datum.Date)
                    e.Meldung("FEHLER", 3002, "Die Behandlung beginnt vor dem Verordnungsdatum.");
                else if ((beginn.Date - datum.Date).TotalDays > frist)
                    e.Meldung("FEHLER", 3003, $"Die Behandlung beginnt nicht innerhalb von {frist} Tagen nach dem Verordnungsdatum.");

                for (var i = 1; i < nachweise.Count; i++)
                {
                    DateTime von = Datum(nachweise[i - 1], "termin"), bis = Datum(nachweise[i], "termin");
                    if ((bis.Date - von.Date).TotalDays > 14)
                        e.Meldung("FEHLER", 3004, $"Zwischen {von:dd.MM.yyyy} und {bis:dd.MM.yyyy} liegen mehr als 14 Tage.");
                }

                var anzahl = nachweise.Sum(n => Math.Max(1, n.TryGetProperty("faktor", out var f) && f.ValueKind == JsonValueKind.Number ? f.GetInt32() : 1));
                var menge = VorrangigeMenge(verordnung);
                e.Protokoll.Add($"{nachweise.Count} Behandlungstermine geprüft, {anzahl} von {menge} Behandlungen");
                if (anzahl > menge)
                    e.Meldung("FEHLER", 3005, $"Es sind {anzahl} Behandlungen nachgewiesen, verordnet sind {menge}.");
            }

            return e.Result();
        }

        private sealed class Ergebnis
        {
            private readonly string _referenzId;
            private readonly bool _show;
            private readonly List<Dictionary<string, object>> _meldungen = new List<Dictionary<string, object>>();
            public readonly List<string> Protokoll = new List<string>();

            public Ergebnis(JsonElement verordnung, bool show)
            {
                _referenzId = Guid.TryParse(Str(verordnung, "id"), out var id) ? id.ToString() : Guid.Empty.ToString();
                _show = show;
            }

            public void Meldung(string stufe, int nummer, string text) => _meldungen.Add(new Dictionary<string, object>
            {
                ["referenzId"] = _referenzId,
                ["meldungsstufe"] = stufe,
                ["nummer"] = _show ? nummer : 0,
                ["text"] = text
            });

            public object Result() => new
            {
                id = Guid.NewGuid().ToString(),
                isGueltig = _meldungen.All(m => (string)m["meldungsstufe"] != "FEHLER"),
                meldungen = _meldungen,
                protokoll = Protokoll
            };
        }

        private IEnumerable<JsonElement> Array(string name) => _daten.GetProperty(name).EnumerateArray();

        private static object Error(string message) => new { errors = new[] { new { message } } };

        /// <summary>The other prescriptions of the case: the checked one itself (same id) is left out.</summary>
        private static IEnumerable<JsonElement> Andere(JsonElement verordnung, IEnumerable<JsonElement> fall)
        {
            var id = Str(verordnung, "id");
            return fall.Where(f => id == null || Str(f, "id") != id);
        }

        private static int VorrangigeMenge(JsonElement verordnung) => Liste(verordnung, "positionen")
            .Where(p => Str(p, "heilmittelart") == "VORRANGIG")
            .Sum(p => p.TryGetProperty("menge", out var m) && m.ValueKind == JsonValueKind.Number ? m.GetInt32() : 0);

        private static List<JsonElement> Liste(JsonElement element, string name)
            => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToList() : new List<JsonElement>();

        private static List<JsonElement> Liste(Dictionary<string, JsonElement> args, string name)
            => args.TryGetValue(name, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToList() : new List<JsonElement>();

        private static string Str(JsonElement element, string name)
            => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private static DateTime Datum(JsonElement element, string name)
            => DateTime.Parse(Str(element, name), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);

        /// <summary>Stable id per catalogue key.</summary>
        private static string PseudoGuid(string key)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key))).ToString();
        }
    }
}
