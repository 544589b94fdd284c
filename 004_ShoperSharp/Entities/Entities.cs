/*
 * Declares the data shapes of the shop's REST API, which KlientRest reads and writes with its JSON
 * options. Property names match the JSON fields, and @default escapes a C# keyword. Translatable
 * objects hold a dictionary of translation keyed by language, and translation.Nazwa picks a
 * display name from it. categories_tree carries only ids, while category_tree_filled has the same
 * tree shape with names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShoperSharp.Entities
{
    // Obiekty API sklepu; nazwy pól to nazwy z JSON API.

    public class languages
    {
        public int lang_id { get; set; }
        public string locale { get; set; }
    }

    /// <summary>
    /// Tłumaczenie obiektu w jednym języku (products, categories, statuses, deliveries, payments).
    /// </summary>
    public class translation
    {
        public string name { get; set; }
        public string short_description { get; set; }
        public string description { get; set; }
        public string seo_title { get; set; }
        public string seo_description { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Nullable, so an absent flag stays null instead of reading as false.
        /// </summary>
        public bool? active { get; set; }

        /// <summary>
        /// Nazwa w języku jezyk, a gdy jej brak: pierwsza dostępna.
        /// </summary>
        public static string Nazwa(Dictionary<string, translation> t, string jezyk)
        {
            // Missing or empty translations yield an empty string, never null.
            if (t == null || t.Count == 0)
                return "";
            // The exact language key is tried first; otherwise the first value the dictionary
            // enumerates is used. A null name also ends as an empty string.
            return (t.ContainsKey(jezyk) ? t[jezyk].name : t.Values.First().name) ?? "";
        }
    }

    public class categories
    {
        public int category_id { get; set; }
        public Dictionary<string, translation> translations { get; set; }
    }

    /// <summary>
    /// Węzeł odpowiedzi categories-tree (same id).
    /// </summary>
    public class categories_tree
    {
        public int id { get; set; }
        /// <summary>
        /// Starts empty, so a leaf whose JSON has no children field can be walked without a null
        /// check.
        /// </summary>
        public List<categories_tree> children { get; set; } = new List<categories_tree>();
    }

    /// <summary>
    /// Drzewko kategorii z nazwami w języku sklepu.
    /// </summary>
    public class category_tree_filled
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Starts empty for the same reason as categories_tree.children.
        /// </summary>
        public List<category_tree_filled> subCategories { get; set; } = new List<category_tree_filled>();
    }

    public class products
    {
        public int product_id { get; set; }
        /// <summary>
        /// A product has a nullable main category_id and a separate list of all its categories.
        /// </summary>
        public int? category_id { get; set; }
        public List<int> categories { get; set; } = new List<int>();
        public string code { get; set; }
        public string ean { get; set; }
        public DateTime? edit_date { get; set; }
        /// <summary>
        /// The product's embedded stock entry, using the same type as the stock list entries.
        /// </summary>
        public product_stocks stock { get; set; }
        public Dictionary<string, translation> translations { get; set; }
    }

    /// <summary>
    /// Wpis magazynowy produktu: domyślny (default = 1) albo wariant (extended = 1).
    /// </summary>
    public class product_stocks
    {
        public int stock_id { get; set; }
        public int product_id { get; set; }
        /// <summary>
        /// Kept as an int, so the bool converter in KlientRest does not apply; callers compare it
        /// with 1.
        /// </summary>
        public int @default { get; set; }
        public int extended { get; set; }
        public string code { get; set; }
        public string ean { get; set; }
        public decimal price { get; set; }
        public decimal stock { get; set; }
        public int? delivery_id { get; set; }
    }

    public class deliveries
    {
        public int delivery_id { get; set; }
        public Dictionary<string, translation> translations { get; set; }
    }

    public class statuses
    {
        public int status_id { get; set; }
        public string color { get; set; }
        public int type { get; set; }
        public Dictionary<string, translation> translations { get; set; }
    }

    public class order_address
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string company { get; set; }
        public string tax_identification_number { get; set; }
        public string street1 { get; set; }
        public string street2 { get; set; }
        public string postcode { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string phone { get; set; }
    }

    public class orders
    {
        public int order_id { get; set; }
        /// <summary>
        /// Nullable, so an order may carry no user id.
        /// </summary>
        public int? user_id { get; set; }
        public DateTime date { get; set; }
        /// <summary>
        /// A string, unlike date, so the date converter is not applied and no parsing happens when
        /// it is read.
        /// </summary>
        public string confirm_date { get; set; }
        public int status_id { get; set; }
        public decimal sum { get; set; }
        public decimal paid { get; set; }
        public int payment_id { get; set; }
        public int shipping_id { get; set; }
        public decimal shipping_cost { get; set; }
        public decimal shipping_tax_value { get; set; }
        public int currency_id { get; set; }
        public string email { get; set; }
        public string notes { get; set; }
        public order_address billing_address { get; set; }
        /// <summary>
        /// Billing and delivery addresses share one type.
        /// </summary>
        public order_address delivery_address { get; set; }
    }

    public class order_products
    {
        public int id { get; set; }
        public int order_id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// A percentage stored beside the unit price; the discounted price itself is not stored
        /// here.
        /// </summary>
        public decimal discount_perc { get; set; }
        public decimal quantity { get; set; }
        public decimal tax_value { get; set; }
    }

    public class shippings
    {
        public int shipping_id { get; set; }
        /// <summary>
        /// The name is a plain string here, with no translations dictionary.
        /// </summary>
        public string name { get; set; }
    }

    public class payments
    {
        public int payment_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Carries both a plain name and translations.
        /// </summary>
        public Dictionary<string, translation> translations { get; set; }
    }

    public class currencies
    {
        public int currency_id { get; set; }
        public string name { get; set; }
    }

    public class users
    {
        public int user_id { get; set; }
        public string email { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
    }

    public class user_addresses
    {
        public int address_book_id { get; set; }
        public int user_id { get; set; }
        /// <summary>
        /// Int flag that Customers.PobierzKlientow sorts on to put the default address first.
        /// </summary>
        public int @default { get; set; }
        public string company_name { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string street_1 { get; set; }
        public string street_2 { get; set; }
        public string zip_code { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string phone { get; set; }
        public string tax_identification_number { get; set; }
    }
}
