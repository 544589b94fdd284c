using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LinkerObjects;
using ShoperSharp.Entities;

namespace ShoperSharp
{
    /// <summary>
    /// Stany magazynowe sklepu: odczyt, kolejka zmian i wysyłka paczkami.
    /// </summary>
    public class Stocks
    {
        public BackgroundWorker Worker { get; set; }
        public event PostepPracHandler OnPostepPrac;

        private readonly ShoperHelper sklep;
        private List<product_stocks> stany = new List<product_stocks>();
        private Dictionary<string, int> czasyDostawy = new Dictionary<string, int>();
        private readonly List<ZadanieBulk> doWyslania = new List<ZadanieBulk>();

        internal Stocks(ShoperHelper sklep)
        {
            this.sklep = sklep;
        }

        /// <summary>
        /// Wczytuje wszystkie wpisy magazynowe sklepu (produkty i warianty).
        /// </summary>
        public List<product_stocks> PobierzStany()
        {
            stany = sklep.Klient.PobierzWszystkie<product_stocks>("product-stocks", null, (strona, stron) =>
            {
                OnPostepPrac?.Invoke(strona, stron, "Pobieranie stanów ze sklepu");
                return Worker?.CancellationPending != true;
            });
            return stany;
        }

        /// <summary>
        /// Wczytuje czasy dostawy sklepu: nazwa -> delivery_id.
        /// </summary>
        public Dictionary<string, int> PobierzSlownikCzasowDostawy()
        {
            string jezyk = sklep.Jezyk();
            czasyDostawy = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (deliveries d in sklep.Klient.PobierzWszystkie<deliveries>("deliveries"))
                czasyDostawy[translation.Nazwa(d.translations, jezyk)] = d.delivery_id;
            return czasyDostawy;
        }

        /// <summary>
        /// Dodaje do kolejki stan produktu (kombinacja == null) albo wariantu, szukanego w stanach
        /// z PobierzStany po kodzie; czas dostawy wg DeliveryTimeName, gdy sklep ma taki.
        /// Stan i czas dostawy bez zmian nie trafiają do kolejki.
        /// </summary>
        public void DodajDoWyslania(decimal stan, LinkerProductBase produkt, LinkerProductBase kombinacja)
        {
            LinkerProductBase szukany = kombinacja ?? produkt;
            product_stocks wpis = stany.FirstOrDefault(s => s.code == szukany.Reference && (s.@default == 1) == (kombinacja == null))
                ?? stany.FirstOrDefault(s => s.code == szukany.Reference);
            if (wpis == null)
                throw new Exception("W sklepie nie ma produktu o kodzie " + szukany.Reference);

            Dictionary<string, object> dane = new Dictionary<string, object>();
            if (wpis.stock != stan)
                dane["stock"] = stan;
            if (!string.IsNullOrEmpty(szukany.DeliveryTimeName) && czasyDostawy.TryGetValue(szukany.DeliveryTimeName, out int idDostawy)
                && wpis.delivery_id != idDostawy)
                dane["delivery_id"] = idDostawy;
            if (dane.Count > 0)
                doWyslania.Add(new ZadanieBulk { id = szukany.Reference, path = "/webapi/rest/product-stocks/" + wpis.stock_id, method = "PUT", body = dane });
        }

        /// <summary>
        /// Wysyła kolejkę przez Executor; odrzucone zapytania kończą się wyjątkiem z ich listą.
        /// </summary>
        public void WyslijStany()
        {
            List<string> bledy = sklep.Executor.Wykonaj(doWyslania);
            doWyslania.Clear();
            if (bledy.Count > 0)
                throw new Exception("Sklep odrzucił " + bledy.Count + " zmian stanów:\n" + string.Join("\n", bledy));
        }

        public void CzyscPamiec()
        {
            stany = new List<product_stocks>();
            czasyDostawy = new Dictionary<string, int>();
            doWyslania.Clear();
        }
    }
}
