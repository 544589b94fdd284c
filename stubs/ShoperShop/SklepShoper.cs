// Stand-in of a Shoper web shop: its REST API (/webapi/rest) on a loopback address, answering
// the requests ShoperSharp sends from in-memory data that the same requests change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace ShoperShop
{
    public class SklepShoper
    {
        // Zasób REST -> pole z identyfikatorem obiektu.
        private static readonly Dictionary<string, string> KluczeZasobow = new Dictionary<string, string>
        {
            { "languages", "lang_id" }, { "categories", "category_id" }, { "products", "product_id" },
            { "product-stocks", "stock_id" }, { "deliveries", "delivery_id" }, { "orders", "order_id" },
            { "order-products", "id" }, { "statuses", "status_id" }, { "shippings", "shipping_id" },
            { "payments", "payment_id" }, { "currencies", "currency_id" }, { "users", "user_id" },
            { "user-addresses", "address_book_id" }
        };

        private readonly Dictionary<string, List<JsonObject>> zasoby = new Dictionary<string, List<JsonObject>>();
        private readonly JsonArray drzewoKategorii = new JsonArray();
        private readonly string uzytkownik;
        private readonly string haslo;
        private readonly HashSet<string> tokeny = new HashSet<string>();
        private readonly object blokada = new object();
        private WebApplication app;

        /// <summary>
        /// Dane sklepu w JSON: "uzytkownik", "haslo", "categories-tree" i listy obiektów zasobów.
        /// </summary>
        public SklepShoper(string json)
        {
            JsonObject dane = string.IsNullOrWhiteSpace(json) ? new JsonObject() : JsonNode.Parse(json).AsObject();
            uzytkownik = (string)dane["uzytkownik"] ?? "api";
            haslo = (string)dane["haslo"] ?? "api";
            foreach (string zasob in KluczeZasobow.Keys)
            {
                zasoby[zasob] = new List<JsonObject>();
                if (dane[zasob] is JsonArray lista)
                    foreach (JsonNode o in lista)
                        zasoby[zasob].Add(o.DeepClone().AsObject());
            }
            if (dane["categories-tree"] is JsonArray drzewo)
                drzewoKategorii = (JsonArray)drzewo.DeepClone();
        }

        public string Start(int port)
        {
            return Start("http://127.0.0.1:" + port);
        }

        /// <summary>
        /// Uruchamia serwer pod adresem (port 0 = wolny port); zwraca adres, na którym słucha.
        /// </summary>
        public string Start(string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            app.Map("/webapi/rest/{**sciezka}", (RequestDelegate)ObsluzHttp);
            app.StartAsync().GetAwaiter().GetResult();
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>
        /// Czeka, aż serwer dostanie Ctrl+C lub SIGTERM.
        /// </summary>
        public void CzekajNaZamkniecie()
        {
            app.WaitForShutdown();
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        private async Task ObsluzHttp(HttpContext ctx)
        {
            string tresc;
            using (StreamReader r = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                tresc = await r.ReadToEndAsync();
            string sciezka = (string)ctx.Request.RouteValues["sciezka"] + ctx.Request.QueryString.Value;
            (int, JsonNode) wynik;
            // Every authorised request is answered at once here, with no X-Shop-Api limit headers
            // and never a 429, whereas Shoper throttles API calls per shop and answers 429 once
            // the limit is exceeded.
            lock (blokada)
            {
                try
                {
                    if (sciezka == "auth" && ctx.Request.Method == "POST")
                        wynik = Zaloguj(ctx.Request.Headers.Authorization);
                    else if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Bearer ") ||
                             !tokeny.Contains(ctx.Request.Headers.Authorization.ToString().Substring(7)))
                        wynik = Blad(401, "unauthorized_client", "Brak ważnego tokenu dostępu");
                    else
                        wynik = Obsluz(ctx.Request.Method, sciezka, tresc.Length > 0 ? JsonNode.Parse(tresc) : null);
                }
                catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidOperationException)
                {
                    wynik = Blad(400, "invalid_request", ex.Message);
                }
            }
            ctx.Response.StatusCode = wynik.Item1;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(wynik.Item2 == null ? "null" : wynik.Item2.ToJsonString());
        }

        private (int, JsonNode) Zaloguj(StringValues naglowek)
        {
            string dane = naglowek.ToString().StartsWith("Basic ")
                ? Encoding.UTF8.GetString(Convert.FromBase64String(naglowek.ToString().Substring(6))) : "";
            if (dane != uzytkownik + ":" + haslo)
                return Blad(401, "unauthorized_client", "Nieprawidłowy login lub hasło użytkownika API");
            string token = Guid.NewGuid().ToString("N");
            // Tokens kept here never expire and are dropped only when the process ends: expires_in
            // is sent but not enforced. Shoper rejects a token once its lifetime has passed, and
            // the client must authenticate again.
            tokeny.Add(token);
            return (200, new JsonObject { ["expires_in"] = 2592000, ["token_type"] = "bearer", ["access_token"] = token });
        }

        private (int, JsonNode) Obsluz(string metoda, string sciezka, JsonNode body)
        {
            string query = "";
            int q = sciezka.IndexOf('?');
            if (q >= 0)
            {
                query = sciezka.Substring(q);
                sciezka = sciezka.Substring(0, q);
            }
            string[] czesci = sciezka.Trim('/').Split('/');
            string zasob = czesci[0];
            if (zasob == "bulk" && metoda == "POST")
                return Bulk(body.AsArray());
            if (zasob == "categories-tree" && metoda == "GET")
                return (200, drzewoKategorii.DeepClone());
            if (!zasoby.ContainsKey(zasob) || czesci.Length > 2)
                return Blad(404, "not_found", "Nieznany zasób: " + sciezka);
            if (czesci.Length == 1 && metoda == "GET")
                return Lista(zasob, QueryHelpers.ParseQuery(query));
            if (czesci.Length == 1 && metoda == "POST")
                return (200, Dodaj(zasob, body.AsObject()));
            if (czesci.Length == 2 && int.TryParse(czesci[1], out int id))
            {
                JsonObject obiekt = Znajdz(zasob, id);
                if (obiekt == null)
                    return Blad(404, "object_not_found", "Nie znaleziono obiektu " + zasob + "/" + id);
                if (metoda == "GET")
                    return (200, Widok(zasob, obiekt));
                if (metoda == "PUT")
                {
                    Aktualizuj(zasob, obiekt, body.AsObject());
                    return (200, 1);
                }
            }
            // DELETE is never routed, so here it always gets 405. Resources other than those in
            // KluczeZasobow, bulk and categories-tree get 404. The Shoper API also deletes objects
            // and offers further resources.
            return Blad(405, "method_not_allowed", metoda + " " + sciezka);
        }

        private (int, JsonNode) Lista(string zasob, Dictionary<string, StringValues> parametry)
        {
            int limit = parametry.ContainsKey("limit") ? int.Parse(parametry["limit"]) : 10;
            int strona = parametry.ContainsKey("page") ? int.Parse(parametry["page"]) : 1;
            if (limit < 1 || limit > 50 || strona < 1)
                return Blad(400, "invalid_request", "limit musi być od 1 do 50, page od 1");
            JsonObject filtry = parametry.ContainsKey("filters") ? JsonNode.Parse(parametry["filters"]).AsObject() : new JsonObject();
            List<JsonNode> pasujace = zasoby[zasob].Select(o => Widok(zasob, o)).Where(o => Pasuje(o, filtry)).ToList();
            JsonArray lista = new JsonArray(pasujace.Skip((strona - 1) * limit).Take(limit).ToArray());
            // Shoper podaje count jako tekst.
            return (200, new JsonObject
            {
                ["count"] = pasujace.Count.ToString(), ["pages"] = (pasujace.Count + limit - 1) / limit, ["page"] = strona, ["list"] = lista
            });
        }

        private int Dodaj(string zasob, JsonObject dane)
        {
            // Pola, których API wymaga przy dodawaniu produktu; brak jednego to 400.
            string brak = zasob != "products" ? null : new[] { "category_id", "code", "pkwiu", "stock", "translations" }
                .FirstOrDefault(p => dane[p] == null) ?? (dane["stock"]["price"] == null ? "stock.price" : null);
            if (brak != null)
                throw new InvalidOperationException("Brak wymaganego pola: " + brak);
            string klucz = KluczeZasobow[zasob];
            int id = zasoby[zasob].Select(o => (int)o[klucz]).DefaultIfEmpty(0).Max() + 1;
            JsonObject nowy = (JsonObject)dane.DeepClone();
            nowy[klucz] = id;
            if (zasob == "product-stocks" && nowy["extended"] == null)
                nowy["extended"] = 1;
            JsonNode stan = nowy["stock"];
            if (zasob == "products")
            {
                nowy.Remove("stock");
                nowy["edit_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            zasoby[zasob].Add(nowy);
            if (zasob == "products")
            {
                // Dane "stock" produktu to jego domyślny wpis w product-stocks.
                JsonObject magazyn = stan is JsonObject s ? (JsonObject)s.DeepClone() : new JsonObject();
                magazyn["product_id"] = id;
                magazyn["default"] = 1;
                magazyn["extended"] = 0;
                Dodaj("product-stocks", magazyn);
                UstawKodMagazynu(nowy);
            }
            return id;
        }

        private void Aktualizuj(string zasob, JsonObject obiekt, JsonObject zmiany)
        {
            zmiany = (JsonObject)zmiany.DeepClone();
            zmiany.Remove(KluczeZasobow[zasob]);
            if (zasob == "products")
            {
                if (zmiany["stock"] is JsonObject stan)
                    Scal(MagazynDomyslny((int)obiekt["product_id"]), stan);
                zmiany.Remove("stock");
                zmiany["edit_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            Scal(obiekt, zmiany);
            if (zasob == "products")
                UstawKodMagazynu(obiekt);
        }

        private static void Scal(JsonObject cel, JsonObject zmiany)
        {
            foreach (KeyValuePair<string, JsonNode> z in zmiany.ToList())
            {
                if (z.Value is JsonObject podobiekt && cel[z.Key] is JsonObject celPod)
                    Scal(celPod, podobiekt);
                else
                    cel[z.Key] = z.Value?.DeepClone();
            }
        }

        private (int, JsonNode) Bulk(JsonArray zadania)
        {
            if (zadania.Count > 25)
                return Blad(400, "invalid_request", "Bulk przyjmuje do 25 zapytań");
            JsonArray wyniki = new JsonArray();
            bool bledy = false;
            foreach (JsonNode z in zadania)
            {
                string sciezka = ((string)z["path"]).Replace("/webapi/rest/", "");
                (int kod, JsonNode odp) = Obsluz(((string)z["method"]).ToUpperInvariant(), sciezka, z["body"]);
                bledy |= kod >= 400;
                wyniki.Add(new JsonObject { ["code"] = kod, ["body"] = odp, ["id"] = z["id"]?.DeepClone() });
            }
            return (200, new JsonObject { ["errors"] = bledy, ["items"] = wyniki });
        }

        private JsonObject Znajdz(string zasob, int id)
        {
            return zasoby[zasob].FirstOrDefault(o => Tekst(o[KluczeZasobow[zasob]]) == id.ToString());
        }

        private JsonObject MagazynDomyslny(int idProduktu)
        {
            return zasoby["product-stocks"].First(s => Tekst(s["product_id"]) == idProduktu.ToString() && Tekst(s["default"]) == "1");
        }

        // Domyślny wpis magazynowy ma kod i EAN produktu.
        private void UstawKodMagazynu(JsonObject produkt)
        {
            JsonObject magazyn = MagazynDomyslny((int)produkt["product_id"]);
            magazyn["code"] = produkt["code"]?.DeepClone();
            magazyn["ean"] = produkt["ean"]?.DeepClone();
        }

        // Produkt pokazuje się z domyślnym wpisem magazynowym w "stock".
        private JsonNode Widok(string zasob, JsonObject obiekt)
        {
            JsonObject widok = (JsonObject)obiekt.DeepClone();
            if (zasob == "products")
                widok["stock"] = MagazynDomyslny((int)obiekt["product_id"]).DeepClone();
            // Wariant bez price_type 1 (ceny własnej) ma cenę produktu.
            if (zasob == "product-stocks" && Tekst(obiekt["extended"]) == "1" && Tekst(obiekt["price_type"]) != "1")
                widok["price"] = MagazynDomyslny((int)obiekt["product_id"])["price"]?.DeepClone();
            return widok;
        }

        private static bool Pasuje(JsonNode obiekt, JsonObject filtry)
        {
            foreach (KeyValuePair<string, JsonNode> f in filtry)
            {
                JsonNode pole = obiekt;
                foreach (string czesc in f.Key.Split('.'))
                    pole = (pole as JsonObject)?[czesc];
                if (f.Value is JsonObject operatory)
                {
                    if (!operatory.All(o => Porownaj(pole, o.Key.ToUpperInvariant(), o.Value)))
                        return false;
                }
                else if (!Porownaj(pole, "=", f.Value))
                    return false;
            }
            return true;
        }

        private static bool Porownaj(JsonNode pole, string op, JsonNode wartosc)
        {
            string a = Tekst(pole);
            if (op == "IN" || op == "NOT IN")
                return wartosc.AsArray().Any(w => Tekst(w) == a) == (op == "IN");
            string b = Tekst(wartosc);
            if (op == "LIKE" || op == "NOT LIKE")
            {
                string wzor = "^" + Regex.Escape(b ?? "").Replace("%", ".*").Replace("_", ".") + "$";
                return (a != null && Regex.IsMatch(a, wzor, RegexOptions.IgnoreCase | RegexOptions.Singleline)) == (op == "LIKE");
            }
            if (a == null || b == null)
                return (op == "!=") != (a == b);
            int wynik = decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal da) &&
                        decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal db)
                ? da.CompareTo(db) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return wynik == 0;
                case "!=": return wynik != 0;
                case ">": return wynik > 0;
                case ">=": return wynik >= 0;
                case "<": return wynik < 0;
                case "<=": return wynik <= 0;
                default: throw new FormatException("Nieznany operator filtra: " + op);
            }
        }

        private static string Tekst(JsonNode n)
        {
            if (n == null)
                return null;
            switch (n.GetValueKind())
            {
                case JsonValueKind.String: return n.GetValue<string>();
                case JsonValueKind.True: return "1";
                case JsonValueKind.False: return "0";
                default: return n.ToJsonString();
            }
        }

        private static (int, JsonNode) Blad(int kod, string blad, string opis)
        {
            return (kod, new JsonObject { ["error"] = blad, ["error_description"] = opis });
        }
    }
}
