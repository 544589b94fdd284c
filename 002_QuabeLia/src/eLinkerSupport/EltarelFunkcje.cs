using System.Linq;

namespace QuabeLia.eLinkerSupport {
    public static class EltarelFunkcje {
        /// <summary>
        /// Part of a database name from a shop address or a company name: no scheme, no "www.",
        /// no trailing slash, and every character other than a letter, digit or '_' becomes '_';
        /// "https://www.sklep.pl/" gives "sklep_pl".
        /// </summary>
        public static string SformatujUrlDlaNazwyBazy(string url) {
            string nazwa = (url ?? "").Trim().ToLowerInvariant();
            if (nazwa.StartsWith("https://"))
                nazwa = nazwa.Substring(8);
            else if (nazwa.StartsWith("http://"))
                nazwa = nazwa.Substring(7);
            if (nazwa.StartsWith("www."))
                nazwa = nazwa.Substring(4);
            nazwa = nazwa.TrimEnd('/');
            return new string(nazwa.Select(z => char.IsLetterOrDigit(z) || z == '_' ? z : '_').ToArray());
        }
    }
}
