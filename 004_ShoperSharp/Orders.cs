/*
 * Reads orders from the shop's REST API through sklep.Klient, turns each one into a LinkerOrder,
 * and reads and looks up order statuses. Orders is the entry point and holds an OrdersManager,
 * which gets and updates single orders, and a StatusesManager, which caches the status list.
 * PobierzZamowienia lists orders by id, reporting each page through OnPostepPrac and stopping when
 * Worker asks for cancellation. PobierzZamowienie then maps one order at a time: it loads the
 * payment, shipping and currency name tables on its first call and fetches the order's rows on
 * every call. All status lookups by id or name read the list through StatusesManager.Statusy and
 * use names in the shop language from sklep.Jezyk().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LinkerObjects;
using ShoperSharp.Entities;

namespace ShoperSharp
{
    /// <summary>
    /// Zamówienia sklepu i ich statusy.
    /// </summary>
    public class Orders
    {
        /// <summary>
        /// Optional. The page callback returns false once CancellationPending is set, and a null
        /// Worker never cancels.
        /// </summary>
        public BackgroundWorker Worker { get; set; }
        /// <summary>
        /// Raised once per downloaded page with the page number, the page count and a fixed
        /// message.
        /// </summary>
        public event PostepPracHandler OnPostepPrac;
        public OrdersManager OrdersManager { get; }
        public StatusesManager StatusesManager { get; }

        /// <summary>
        /// The same helper is passed to both managers, so every request uses one client and one
        /// shop language.
        /// </summary>
        private readonly ShoperHelper sklep;
        // Nazwy form płatności, dostaw i walut wg id, czytane raz.
        private Dictionary<int, string> platnosci;
        /// <summary>
        /// Filled in the same block as platnosci on the first PobierzZamowienie call, and never
        /// reloaded during the object's lifetime.
        /// </summary>
        private Dictionary<int, string> dostawy;
        private Dictionary<int, string> waluty;

        internal Orders(ShoperHelper sklep)
        {
            this.sklep = sklep;
            OrdersManager = new OrdersManager(sklep);
            StatusesManager = new StatusesManager(sklep);
        }

        /// <summary>
        /// Zamówienia o id od odId wzwyż, rosnąco.
        /// </summary>
        public List<orders> PobierzZamowienia(int odId)
        {
            // The value of order_id is itself a dictionary holding an operator and an operand. For
            // example, odId 100 asks for orders with id 100 and above, so odId itself is included.
            Dictionary<string, object> filtry = new Dictionary<string, object>
            {
                { "order_id", new Dictionary<string, int> { { ">=", odId } } }
            };
            // The result is sorted by order_id on the client side, so it comes out ascending
            // whatever order the pages arrive in.
            return sklep.Klient.PobierzWszystkie<orders>("orders", filtry, (strona, stron) =>
            {
                OnPostepPrac?.Invoke(strona, stron, "Pobieranie zamówień ze sklepu");
                return Worker?.CancellationPending != true;
            }).OrderBy(o => o.order_id).ToList();
        }

        /// <summary>
        /// Zamówienie z klientem, adresem dostawy, pozycjami, dostawą i jej kosztem oraz zapłatą.
        /// </summary>
        public LinkerOrder PobierzZamowienie(orders z)
        {
            // A null platnosci marks that the three name tables have not been loaded yet; all
            // three are loaded together in this block.
            if (platnosci == null)
            {
                // Nazwa płatności dla klienta to tytuł w języku sklepu (name to nazwa modułu).
                string jezyk = sklep.Jezyk();
                // A payment with no translations, no entry for the shop language, or a null title
                // maps to "". ToDictionary throws if two payments share an id.
                platnosci = sklep.Klient.PobierzWszystkie<payments>("payments").ToDictionary(p => p.payment_id,
                    p => p.translations != null && p.translations.TryGetValue(jezyk, out translation t) ? t.title ?? "" : "");
                dostawy = sklep.Klient.PobierzWszystkie<shippings>("shippings").ToDictionary(s => s.shipping_id, s => s.name);
                waluty = sklep.Klient.PobierzWszystkie<currencies>("currencies").ToDictionary(c => c.currency_id, c => c.name);
            }
            LinkerOrder zam = new LinkerOrder(z.order_id, 0);
            zam.Date = z.date;
            zam.Note = z.notes ?? "";
            // An id that is missing from its table gives "" instead of throwing.
            zam.PaymentType = platnosci.TryGetValue(z.payment_id, out string platnosc) ? platnosc : "";
            zam.Carrier = dostawy.TryGetValue(z.shipping_id, out string dostawa) ? dostawa : "";
            zam.Currency = waluty.TryGetValue(z.currency_id, out string waluta) ? waluta : "";
            zam.CarrierCostsBrutto = z.shipping_cost;
            // For example, a shipping_cost of 12.30 with a shipping_tax_value of 23 gives 12.30 ×
            // 100 / 123 = 10.00 net.
            zam.CarrierCostsNetto = Netto(z.shipping_cost, z.shipping_tax_value);
            zam.TotalPaidBrutto = z.sum;
            zam.Customer = new LinkerCustomer
            {
                ShopID = z.user_id ?? 0,
                Email = z.email ?? "",
                VatID = z.billing_address?.tax_identification_number ?? "",
                Address = Adres(z.billing_address)
            };
            zam.DeliveryAddress = Adres(z.delivery_address);

            // One extra request per order, filtered by this order's id, fetches its rows.
            List<order_products> pozycje = sklep.Klient.PobierzWszystkie<order_products>("order-products",
                new Dictionary<string, object> { { "order_id", z.order_id } });
            foreach (order_products p in pozycje)
            {
                // The discount is a percentage of the gross unit price. For example, a price of
                // 100.00 with discount_perc 15 gives 85.00. Math.Round on decimal rounds half to
                // even.
                decimal bruttoZRabatem = Math.Round(p.price * (100 - p.discount_perc) / 100, 2);
                zam.Products.Add(new LinkerOrderRow
                {
                    Product = new LinkerProductOnOrder { Reference = p.code ?? "", Name = p.name ?? "" },
                    Quantity = p.quantity,
                    UnitPriceNetto_NoDiscount = Netto(p.price, p.tax_value),
                    UnitPriceNetto_WithDiscount = Netto(bruttoZRabatem, p.tax_value),
                    UnitPriceBrutto_WithDiscount = bruttoZRabatem
                });
            }
            return zam;
        }

        /// <summary>
        /// Removes VAT at a percentage rate from a gross amount and rounds to 2 decimal places. For
        /// example, 123.00 at rate 23 gives 100.00, and any amount at rate 0 comes back unchanged
        /// apart from rounding.
        /// </summary>
        private static decimal Netto(decimal brutto, decimal stawkaVat)
        {
            return Math.Round(brutto * 100 / (100 + stawkaVat), 2);
        }

        /// <summary>
        /// A null address gives an empty LinkerAddress. Name is the company when one is present;
        /// otherwise it is "firstname lastname" trimmed, so a missing first name leaves only the
        /// last name.
        /// </summary>
        private static LinkerAddress Adres(order_address a)
        {
            if (a == null)
                return new LinkerAddress();
            return new LinkerAddress
            {
                Name = string.IsNullOrWhiteSpace(a.company) ? (a.firstname + " " + a.lastname).Trim() : a.company,
                Name1Line = a.street1 ?? "",
                Name2Line = a.street2 ?? "",
                City = a.city ?? "",
                PostCode = a.postcode ?? "",
                Country = a.country ?? "",
                Phone = a.phone ?? ""
            };
        }

        /// <summary>
        /// Statusy sklepu jako LinkerOrderState (nazwa w języku sklepu i kolor).
        /// </summary>
        public List<LinkerOrderState> PobierzLinkerStatusyZamowien()
        {
            string jezyk = sklep.Jezyk();
            // Each status gets its name in the shop language through translation.Nazwa; a null
            // color becomes "".
            return StatusesManager.Statusy().Select(s => new LinkerOrderState
            {
                StateName = translation.Nazwa(s.translations, jezyk), ColorCode = s.color ?? ""
            }).ToList();
        }

        /// <summary>
        /// Wczytuje statusy zamówień sklepu na nowo (nazwy daje PobierzNazweStatusu).
        /// </summary>
        public List<statuses> PobierzStatusyZamowien()
        {
            // Downloads the statuses again and replaces the cache that the other lookups read.
            return StatusesManager.GetAll();
        }

        /// <summary>
        /// Nazwa statusu o tym id albo "" (z wczytanych statusów).
        /// </summary>
        public string PobierzNazweStatusu(int idStatusu)
        {
            // An unknown id gives "" rather than null.
            statuses s = StatusesManager.Statusy().FirstOrDefault(x => x.status_id == idStatusu);
            return s == null ? "" : translation.Nazwa(s.translations, sklep.Jezyk());
        }

        /// <summary>
        /// Status o tej nazwie (bez względu na wielkość liter) albo null.
        /// </summary>
        public statuses ZnajdzStatus(string nazwa)
        {
            string jezyk = sklep.Jezyk();
            // The comparison ignores case, and when two statuses share a name the first in the
            // list wins.
            return StatusesManager.Statusy().FirstOrDefault(s => string.Equals(translation.Nazwa(s.translations, jezyk), nazwa, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class OrdersManager
    {
        private readonly ShoperHelper sklep;

        internal OrdersManager(ShoperHelper sklep)
        {
            this.sklep = sklep;
        }

        public orders Get(int id)
        {
            // Fetches a single order from the path "orders/{id}".
            return sklep.Klient.Pobierz<orders>("orders/" + id);
        }

        /// <summary>
        /// Zapisuje w sklepie status, zapłatę i uwagi zamówienia.
        /// </summary>
        public void Update(orders zamowienie)
        {
            // Only status_id, paid and notes are sent; any other change made to the orders object
            // is not written to the shop.
            sklep.Klient.Aktualizuj("orders", zamowienie.order_id, new Dictionary<string, object>
            {
                { "status_id", zamowienie.status_id }, { "paid", zamowienie.paid }, { "notes", zamowienie.notes }
            });
        }
    }

    public class StatusesManager
    {
        private readonly ShoperHelper sklep;
        /// <summary>
        /// Stays null until the first GetAll call, which either Statusy or PobierzStatusyZamowien
        /// can trigger.
        /// </summary>
        private List<statuses> statusy;

        internal StatusesManager(ShoperHelper sklep)
        {
            this.sklep = sklep;
        }

        /// <summary>
        /// Wczytuje wszystkie statusy zamówień sklepu.
        /// </summary>
        public List<statuses> GetAll()
        {
            statusy = sklep.Klient.PobierzWszystkie<statuses>("statuses");
            return statusy;
        }

        // Wczytane statusy; pierwszy raz z API.
        internal List<statuses> Statusy()
        {
            // Only the first call goes to the API. After that the cached list is returned, even if
            // the shop has changed, until GetAll is called again.
            return statusy ?? GetAll();
        }
    }
}
