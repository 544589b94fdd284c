/*
 * Maps shop products to and from LinkerProduct objects through sklep.Klient. It covers the
 * category tree with names in the shop language, search by code, EAN or name, reading a product
 * with its variants, and adding and updating products. Variants are product-stocks entries with
 * extended set to 1. On reading, each one becomes a LinkerProductCombination that starts as a copy
 * of the product's base data; on writing, combinations are matched to existing variants by code.
 * DaneDoSklepu builds the request body used by both Dodaj and Aktualizuj, and DanePodstawowe does
 * the reverse mapping. List reads report progress through Postep, which raises OnPostepPrac and
 * honours cancellation through Worker.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LinkerObjects;
using ShoperSharp.Entities;

namespace ShoperSharp
{
    /// <summary>
    /// Produkty sklepu: kategorie, wyszukiwanie, odczyt z wariantami, dodawanie i aktualizacja.
    /// </summary>
    public class Products
    {
        public BackgroundWorker Worker { get; set; }
        public event PostepPracHandler OnPostepPrac;

        /// <summary>
        /// Jezyk() gives the key used to pick and write translations.
        /// </summary>
        private readonly ShoperHelper sklep;

        internal Products(ShoperHelper sklep)
        {
            this.sklep = sklep;
        }

        /// <summary>
        /// Drzewko kategorii (categories-tree) z nazwami kategorii w języku sklepu.
        /// </summary>
        public List<category_tree_filled> PobierzDrzewkoKategorii()
        {
            string jezyk = sklep.Jezyk();
            // Two requests: the flat category list supplies names by id, and the tree from
            // categories-tree supplies the structure that Wypelnij fills with those names.
            Dictionary<int, string> nazwy = sklep.Klient.PobierzWszystkie<categories>("categories")
                .ToDictionary(c => c.category_id, c => translation.Nazwa(c.translations, jezyk));
            return sklep.Klient.Pobierz<List<categories_tree>>("categories-tree").Select(w => Wypelnij(w, nazwy)).ToList();
        }

        /// <summary>
        /// Builds a node and all its descendants recursively. An id with no name gets "". Each
        /// node's children is enumerated directly, so every node needs a list, even if it is empty.
        /// </summary>
        private static category_tree_filled Wypelnij(categories_tree wezel, Dictionary<int, string> nazwy)
        {
            return new category_tree_filled
            {
                id = wezel.id,
                name = nazwy.TryGetValue(wezel.id, out string nazwa) ? nazwa : "",
                subCategories = wezel.children.Select(w => Wypelnij(w, nazwy)).ToList()
            };
        }

        /// <summary>
        /// Produkt o tym id albo null, gdy sklep go nie ma.
        /// </summary>
        public products CzyIstnieje(int id)
        {
            try
            {
                // Only a ShoperException with code 404 is turned into null; every other error
                // propagates to the caller.
                return sklep.Klient.Pobierz<products>("products/" + id);
            }
            catch (ShoperException ex) when (ex.Kod == 404)
            {
                return null;
            }
        }

        /// <summary>
        /// Produkt jako LinkerProduct; z kombinacjami = z wariantami (wpisy magazynowe extended).
        /// </summary>
        public LinkerProduct PobierzProdukt(products p, bool zKombinacjami)
        {
            LinkerProduct produkt = new LinkerProduct(DanePodstawowe(p, sklep.Jezyk()));
            if (zKombinacjami)
            {
                foreach (product_stocks s in Warianty(p.product_id))
                {
                    // Each combination inherits everything from the product, such as name and
                    // descriptions, and then overrides only the variant id, code, EAN and price
                    // with the stock entry's values.
                    LinkerProductBase kombinacja = produkt.ProductData.Copy();
                    kombinacja.ShopAtributeID = s.stock_id;
                    kombinacja.Reference = s.code ?? "";
                    // An empty or null EAN gives an empty barcode list rather than a list holding
                    // "".
                    kombinacja.BarCodes = string.IsNullOrEmpty(s.ean) ? new List<string>() : new List<string> { s.ean };
                    kombinacja.PriceSell = s.price;
                    produkt.Combinations.Add(new LinkerProductCombination(kombinacja));
                }
            }
            return produkt;
        }

        /// <summary>
        /// Produkty, których kod, EAN lub nazwa (w języku sklepu) zawiera tekst; EAN musi być równy.
        /// </summary>
        public List<products> Wyszukaj(string tekst, EFindBy po)
        {
            // By code, the value is wrapped in %…% for LIKE, so "AB" matches "XAB1". By EAN, the
            // match must be exact. Any other value of po searches the name in the shop language
            // with LIKE.
            Dictionary<string, object> filtry = new Dictionary<string, object>();
            if (po == EFindBy.kod)
                filtry["code"] = new Dictionary<string, string> { { "LIKE", "%" + tekst + "%" } };
            else if (po == EFindBy.ean)
                filtry["ean"] = tekst;
            else
                filtry["translations." + sklep.Jezyk() + ".name"] = new Dictionary<string, string> { { "LIKE", "%" + tekst + "%" } };
            return sklep.Klient.PobierzWszystkie<products>("products", filtry, Postep);
        }

        /// <summary>
        /// Dane podstawowe produktów kategorii głównej idKategorii; 0 lub mniej = wszystkich.
        /// </summary>
        public List<LinkerProductBase> PobierzProdukty_DanePodstawowe(int idKategorii)
        {
            // A null filter, used when idKategorii is 0 or less, lists every product.
            object filtry = idKategorii > 0 ? new Dictionary<string, object> { { "category_id", idKategorii } } : null;
            string jezyk = sklep.Jezyk();
            return sklep.Klient.PobierzWszystkie<products>("products", filtry, Postep).Select(p => DanePodstawowe(p, jezyk)).ToList();
        }

        /// <summary>
        /// Produkt o dokładnie tym kodzie albo null.
        /// </summary>
        public products ZnajdzPoKodzie(string kod)
        {
            // Matches the code exactly and returns only the first hit. No progress callback is
            // passed, so this call can't be cancelled through Worker.
            return sklep.Klient.PobierzWszystkie<products>("products", new Dictionary<string, object> { { "code", kod } }).FirstOrDefault();
        }

        /// <summary>
        /// Dodaje produkt w kategorii idKategorii, z jego kombinacjami jako wariantami; zwraca id produktu.
        /// Kombinacje dostają ShopID produktu i ShopAtributeID (stock_id) swojego wariantu.
        /// </summary>
        public int Dodaj(LinkerProduct produkt, int idKategorii)
        {
            // Przy dodawaniu API wymaga też pkwiu i stock z ceną.
            Dictionary<string, object> dane = DaneDoSklepu(produkt.ProductData, idKategorii);
            // TryAdd keeps the stock that DaneDoSklepu set when PriceSell has a value; only a
            // product without a price is created with a stock price of 0.
            dane["pkwiu"] = "";
            dane.TryAdd("stock", new Dictionary<string, object> { { "price", 0m } });
            int id = sklep.Klient.Dodaj("products", dane);
            // Variants are written only after the product exists, because they need its new id.
            ZapiszWarianty(id, produkt);
            return id;
        }

        /// <summary>
        /// Aktualizuje produkt i jego warianty (wariant po kodzie; brakujący dodaje);
        /// idKategorii 0 lub mniej zostawia kategorię produktu.
        /// </summary>
        public void Aktualizuj(int idProduktu, LinkerProduct produkt, int idKategorii)
        {
            // The same body as Dodaj but without pkwiu or a default stock. A null PriceSell leaves
            // the stock out, so the shop keeps its price.
            sklep.Klient.Aktualizuj("products", idProduktu, DaneDoSklepu(produkt.ProductData, idKategorii));
            ZapiszWarianty(idProduktu, produkt);
        }

        /// <summary>
        /// Reads the product's existing variants once and then handles each combination in turn. A
        /// code that matches exactly (case-sensitive) updates that variant; otherwise a new
        /// extended variant is created for the product. Either way the combination gets back its
        /// stock_id and the product id. Shop variants with no matching combination are left
        /// untouched.
        /// </summary>
        private void ZapiszWarianty(int idProduktu, LinkerProduct produkt)
        {
            List<product_stocks> warianty = Warianty(idProduktu);
            foreach (LinkerProductCombination k in produkt.Combinations)
            {
                Dictionary<string, object> dane = new Dictionary<string, object>
                {
                    { "code", k.ProductData.Reference }, { "ean", k.ProductData.BarCodes.FirstOrDefault() ?? "" }
                };
                // Cena własna wariantu (price_type 1); bez niej sklep zostawia cenę produktu.
                if (k.ProductData.PriceSell != null)
                {
                    dane["price"] = k.ProductData.PriceSell;
                    dane["price_type"] = 1;
                }
                product_stocks wariant = warianty.FirstOrDefault(w => w.code == k.ProductData.Reference);
                if (wariant != null)
                {
                    sklep.Klient.Aktualizuj("product-stocks", wariant.stock_id, dane);
                    // The variant id is written back into the caller's LinkerProduct, as is ShopID
                    // below.
                    k.ProductData.ShopAtributeID = wariant.stock_id;
                }
                else
                {
                    dane["product_id"] = idProduktu;
                    dane["extended"] = 1;
                    // The id returned for the new stock entry becomes the combination's
                    // ShopAtributeID.
                    k.ProductData.ShopAtributeID = sklep.Klient.Dodaj("product-stocks", dane);
                }
                k.ProductData.ShopID = idProduktu;
            }
        }

        private List<product_stocks> Warianty(int idProduktu)
        {
            // The filter on extended 1 returns only variant entries for this product.
            return sklep.Klient.PobierzWszystkie<product_stocks>("product-stocks",
                new Dictionary<string, object> { { "product_id", idProduktu }, { "extended", 1 } });
        }

        private Dictionary<string, object> DaneDoSklepu(LinkerProductBase p, int idKategorii)
        {
            // Only the translation for the shop language is sent, so texts in other languages are
            // not part of the body.
            Dictionary<string, object> dane = new Dictionary<string, object>
            {
                { "code", p.Reference },
                { "ean", p.BarCodes.FirstOrDefault() ?? "" },
                { "translations", new Dictionary<string, translation>
                    {
                        { sklep.Jezyk(), new translation
                            {
                                name = p.Name, short_description = p.DescriptionShort, description = p.DescriptionHTML,
                                seo_title = p.MetaTitle, seo_description = p.MetaDescription, active = p.Active
                            }
                        }
                    }
                }
            };
            // The single id is sent both as the main category and as the only entry in the
            // categories list.
            if (idKategorii > 0)
            {
                dane["category_id"] = idKategorii;
                dane["categories"] = new List<int> { idKategorii };
            }
            if (p.PriceSell != null)
                dane["stock"] = new Dictionary<string, object> { { "price", p.PriceSell } };
            return dane;
        }

        private static LinkerProductBase DanePodstawowe(products p, string jezyk)
        {
            // A missing translation becomes an empty one, so the texts become "" and Active
            // defaults to true.
            translation t = p.translations != null && p.translations.ContainsKey(jezyk) ? p.translations[jezyk] : new translation();
            LinkerProductBase dane = new LinkerProductBase
            {
                ShopID = p.product_id,
                Reference = p.code ?? "",
                Name = translation.Nazwa(p.translations, jezyk),
                DescriptionShort = t.short_description ?? "",
                DescriptionHTML = t.description ?? "",
                MetaTitle = t.seo_title ?? "",
                MetaDescription = t.seo_description ?? "",
                Active = t.active ?? true,
                PriceSell = p.stock?.price,
                ShopDateUpdated = p.edit_date ?? System.DateTime.MinValue
            };
            // An empty or null EAN adds no barcode.
            if (!string.IsNullOrEmpty(p.ean))
                dane.BarCodes.Add(p.ean);
            return dane;
        }

        /// <summary>
        /// Returns false once cancellation is pending, which the paging call uses as the signal to
        /// stop; a null Worker always gives true.
        /// </summary>
        private bool Postep(int strona, int stron)
        {
            OnPostepPrac?.Invoke(strona, stron, "Pobieranie produktów ze sklepu");
            return Worker?.CancellationPending != true;
        }
    }
}
