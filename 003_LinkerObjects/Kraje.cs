/*
 * Maps a country given by the shop, as an ISO code or an English or Polish name, to the Polish
 * name kept in the table. PrzetlumaczKraj is an extension method on string, so callers write
 * kraj.PrzetlumaczKraj(). It scans the small table linearly and falls back to the input when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ERPLinkerBL
{
    public static class Kraje
    {
        // Kod ISO, nazwa angielska, nazwa polska (jak w słowniku państw nexo).
        private static readonly string[][] kraje =
        {
            new[] { "PL", "Poland", "Polska" },
            new[] { "AT", "Austria", "Austria" },
            new[] { "BE", "Belgium", "Belgia" },
            new[] { "BG", "Bulgaria", "Bułgaria" },
            new[] { "HR", "Croatia", "Chorwacja" },
            new[] { "CY", "Cyprus", "Cypr" },
            new[] { "CZ", "Czech Republic", "Czechy" },
            new[] { "DK", "Denmark", "Dania" },
            new[] { "EE", "Estonia", "Estonia" },
            new[] { "FI", "Finland", "Finlandia" },
            new[] { "FR", "France", "Francja" },
            new[] { "GR", "Greece", "Grecja" },
            new[] { "ES", "Spain", "Hiszpania" },
            new[] { "NL", "Netherlands", "Holandia" },
            new[] { "IE", "Ireland", "Irlandia" },
            new[] { "LT", "Lithuania", "Litwa" },
            new[] { "LU", "Luxembourg", "Luksemburg" },
            new[] { "LV", "Latvia", "Łotwa" },
            new[] { "MT", "Malta", "Malta" },
            new[] { "DE", "Germany", "Niemcy" },
            new[] { "PT", "Portugal", "Portugalia" },
            new[] { "RO", "Romania", "Rumunia" },
            new[] { "SK", "Slovakia", "Słowacja" },
            new[] { "SI", "Slovenia", "Słowenia" },
            new[] { "SE", "Sweden", "Szwecja" },
            new[] { "HU", "Hungary", "Węgry" },
            new[] { "IT", "Italy", "Włochy" },
            new[] { "GB", "United Kingdom", "Wielka Brytania" },
            new[] { "NO", "Norway", "Norwegia" },
            new[] { "CH", "Switzerland", "Szwajcaria" },
            new[] { "UA", "Ukraine", "Ukraina" },
            new[] { "US", "United States", "Stany Zjednoczone" }
        };

        /// <summary>
        /// Kraj podany przez sklep (kod ISO albo nazwa) jako polska nazwa państwa w nexo;
        /// nieznany kraj zostaje bez zmian.
        /// </summary>
        public static string PrzetlumaczKraj(this string kraj)
        {
            // Null, empty and whitespace-only input is returned exactly as given, without
            // trimming.
            if (string.IsNullOrWhiteSpace(kraj))
                return kraj;
            string k = kraj.Trim();
            // Every column of a row is compared ignoring case, so "de", "germany" and "NIEMCY" all
            // select the same row; the first matching row wins.
            string[] znaleziony = kraje.FirstOrDefault(x => x.Any(n => string.Equals(n, k, StringComparison.OrdinalIgnoreCase)));
            // Column 2 holds the Polish name. An unknown country comes back trimmed, so " Kanada "
            // becomes "Kanada".
            return znaleziony != null ? znaleziony[2] : k;
        }
    }
}
