/*
 * Wraps the shop's REST API. The constructor logs in once and keeps a bearer token, and every
 * later call goes through Wyslij, which sends the request, retries on rate limiting and turns
 * error responses into ShoperException. Typed helpers sit on top: Pobierz deserializes one
 * response, PobierzWszystkie walks a paged list, and Dodaj, Aktualizuj and Bulk write data. All
 * calls are synchronous and share one HttpClient and the static Json options, whose converters
 * handle the shop's date and flag formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using ShoperSharp.Responses;

namespace ShoperSharp
{
    /// <summary>
    /// Błąd zwrócony przez API sklepu, z kodem HTTP.
    /// </summary>
    internal class ShoperException : Exception
    {
        /// <summary>
        /// HTTP status code of the failed response, so callers can react to a code such as 404
        /// without parsing the message.
        /// </summary>
        public int Kod { get; }

        public ShoperException(int kod, string wiadomosc) : base(wiadomosc)
        {
            Kod = kod;
        }
    }

    /// <summary>
    /// Wywołania REST: logowanie (token), GET/POST/PUT i listy stronicowane.
    /// </summary>
    internal class KlientRest
    {
        /// <summary>
        /// Shared by all serialization. Numbers may arrive as JSON strings such as "12.50", and
        /// null properties are left out when writing, so request bodies carry only the fields that
        /// are set. The two converters below handle dates and flags.
        /// </summary>
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new DataKonwerter(), new BoolKonwerter() }
        };

        /// <summary>
        /// One client per KlientRest, reused for every request; Wyslij builds a new request message
        /// each time.
        /// </summary>
        private readonly HttpClient http = new HttpClient();
        private readonly string adresApi;
        /// <summary>
        /// Set once by the login in the constructor and sent as a Bearer header on every later
        /// call.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// Loguje użytkownika API (POST auth z Basic) i zapamiętuje token.
        /// </summary>
        public KlientRest(string url, string uzytkownik, string haslo)
        {
            url = (url ?? "").Trim().TrimEnd('/');
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "https://" + url;
            adresApi = url + "/webapi/rest/";
            // Basic credentials are user:password encoded as UTF-8 and then Base64.
            string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(uzytkownik + ":" + haslo));
            // The login is a network call made inside the constructor, so an unreachable address
            // or rejected credentials throw from new KlientRest. The explicit Basic header is
            // passed because token is still null at this point.
            token = JsonSerializer.Deserialize<AuthResponse>(Wyslij(HttpMethod.Post, "auth", null, new AuthenticationHeaderValue("Basic", basic)), Json).access_token;
        }

        public T Pobierz<T>(string sciezka)
        {
            return JsonSerializer.Deserialize<T>(Wyslij(HttpMethod.Get, sciezka, null), Json);
        }

        /// <summary>
        /// Wszystkie strony listy (po 50); dalej(strona, stron) == false przerywa pobieranie.
        /// </summary>
        public List<T> PobierzWszystkie<T>(string zasob, object filtry = null, Func<int, int, bool> dalej = null)
        {
            List<T> wynik = new List<T>();
            // Filters are sent as a URL-escaped JSON object in the query string; without filters
            // the parameter is left out.
            string filtr = filtry == null ? "" : "&filters=" + Uri.EscapeDataString(JsonSerializer.Serialize(filtry, Json));
            int strona = 1;
            int stron;
            // A do-while, so the first page is always requested. With pages = 3, pages 1, 2 and 3
            // are read; with pages = 0 the loop stops after page 1.
            do
            {
                ListResponse<T> odp = Pobierz<ListResponse<T>>(zasob + "?limit=50&page=" + strona + filtr);
                wynik.AddRange(odp.list);
                stron = odp.pages;
                // dalej receives the page just read and the total, after that page's items have
                // been added; returning false keeps those items and stops.
                if (dalej != null && !dalej(strona, stron))
                    break;
                strona++;
            }
            while (strona <= stron);
            return wynik;
        }

        /// <summary>
        /// POST: dodaje obiekt, zwraca jego id.
        /// </summary>
        public int Dodaj(string zasob, object dane)
        {
            // The response body is expected to be a bare integer id.
            return JsonSerializer.Deserialize<int>(Wyslij(HttpMethod.Post, zasob, dane), Json);
        }

        public void Aktualizuj(string zasob, int id, object dane)
        {
            // The response body is discarded; failures still throw from Wyslij.
            Wyslij(HttpMethod.Put, zasob + "/" + id, dane);
        }

        public BulkResponse Bulk(object zadania)
        {
            return JsonSerializer.Deserialize<BulkResponse>(Wyslij(HttpMethod.Post, "bulk", zadania), Json);
        }

        private string Wyslij(HttpMethod metoda, string sciezka, object dane, AuthenticationHeaderValue autoryzacja = null)
        {
            // Up to five attempts: a 429 on attempts 1 to 4 sleeps and retries, while a 429 on the
            // fifth falls through to the error below.
            for (int proba = 1; ; proba++)
            {
                // A new request message is built for each attempt, because HttpClient does not
                // send the same message twice.
                HttpRequestMessage zadanie = new HttpRequestMessage(metoda, adresApi + sciezka);
                // An explicit header replaces the bearer token; only the login passes one.
                zadanie.Headers.Authorization = autoryzacja ?? new AuthenticationHeaderValue("Bearer", token);
                if (dane != null)
                    zadanie.Content = new StringContent(JsonSerializer.Serialize(dane, Json), Encoding.UTF8, "application/json");
                HttpResponseMessage odp = http.Send(zadanie);
                // The body is read before the status check so that an error response can be
                // described.
                string tresc = odp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // Limit zapytań sklepu: czekamy, ile sklep każe, i ponawiamy.
                if (odp.StatusCode == HttpStatusCode.TooManyRequests && proba < 5)
                {
                    // A Retry-After given as a delay is honoured. When the header is missing or
                    // given as a date, Delta is null and one second is used.
                    Thread.Sleep(odp.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(1));
                    continue;
                }
                if (!odp.IsSuccessStatusCode)
                    throw new ShoperException((int)odp.StatusCode, "Shoper API " + metoda + " " + sciezka + ": "
                        + (int)odp.StatusCode + " " + odp.StatusCode + " - " + OpisBledu(tresc));
                return tresc;
            }
        }

        private static string OpisBledu(string tresc)
        {
            try
            {
                ErrorResponse blad = JsonSerializer.Deserialize<ErrorResponse>(tresc, Json);
                // The most specific field wins: error_description, then error, then the raw body.
                return blad.error_description ?? blad.error ?? tresc;
            }
            catch (JsonException)
            {
                // A body that is not JSON, such as an HTML error page, is returned as is.
                return tresc;
            }
        }

        /// <summary>
        /// Daty sklepu mają postać "yyyy-MM-dd HH:mm:ss"; pusta data to DateTime.MinValue.
        /// </summary>
        private class DataKonwerter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                string s = reader.GetString();
                // An empty string becomes DateTime.MinValue. Other text is parsed with the
                // invariant culture, so the machine's regional settings do not change the result.
                return string.IsNullOrEmpty(s) ? DateTime.MinValue : DateTime.Parse(s, CultureInfo.InvariantCulture);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                // Written with the invariant culture, so a date read from the shop goes back in
                // the same form whatever the machine's settings are.
                writer.WriteStringValue(value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Flagi przychodzą jako true/false, 1/0 albo "1"/"0".
        /// </summary>
        private class BoolKonwerter : JsonConverter<bool>
        {
            public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.True: return true;
                    case JsonTokenType.False: return false;
                    // Any non-zero integer counts as true; GetInt32 throws on a fractional number.
                    case JsonTokenType.Number: return reader.GetInt32() != 0;
                    // A string token is true only for "1" or lower-case "true"; "0", "false" and
                    // any other text give false.
                    default: return reader.GetString() == "1" || reader.GetString() == "true";
                }
            }

            public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
            {
                // Writes a real JSON boolean, not 1 or 0.
                writer.WriteBooleanValue(value);
            }
        }
    }
}
