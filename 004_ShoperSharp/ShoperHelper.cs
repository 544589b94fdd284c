using System.Collections.Generic;
using System.Linq;
using ShoperSharp.Entities;

namespace ShoperSharp
{
    /// <summary>
    /// Połączenie z API sklepu Shoper: logowanie w konstruktorze i działy API.
    /// </summary>
    public class ShoperHelper
    {
        internal readonly KlientRest Klient;
        private List<languages> jezyki;

        public Products Products { get; }
        public Stocks Stocks { get; }
        public Orders Orders { get; }
        public Customers Customers { get; }
        public Executor Executor { get; }

        /// <summary>
        /// Loguje się do API sklepu pod adresem url; zły login lub hasło kończy się wyjątkiem.
        /// </summary>
        public ShoperHelper(string url, string apiUser, string apiPass)
        {
            Klient = new KlientRest(url, apiUser, apiPass);
            Executor = new Executor(Klient);
            Products = new Products(this);
            Stocks = new Stocks(this);
            Orders = new Orders(this);
            Customers = new Customers(this);
        }

        public List<languages> GetLanguages()
        {
            jezyki = Klient.PobierzWszystkie<languages>("languages");
            return jezyki;
        }

        /// <summary>
        /// Locale języka GlobalSettings.LangID, a gdy go nie ma: pierwszego polskiego lub pierwszego.
        /// </summary>
        internal string Jezyk()
        {
            if (jezyki == null)
                GetLanguages();
            languages jezyk = jezyki.FirstOrDefault(l => l.lang_id == GlobalSettings.LangID)
                ?? jezyki.FirstOrDefault(l => l.locale.ToLower().Contains("pl")) ?? jezyki.FirstOrDefault();
            return jezyk?.locale ?? "pl_PL";
        }
    }
}
