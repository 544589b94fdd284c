/*
 * Builds one model from several product records, each added as a variant carrying name and value
 * properties parsed from its features. After every product is added through DodajWariant,
 * Uporzadkuj picks the first variant without properties as the main product. Its symbol becomes
 * the model's symbol, and it is removed from Warianty.
 */
using InsERT.Moria.ModelDanych;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeLia.eLinkerSupport {
    public class EltarelModel {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public List<EltarelWariantModelu> Warianty { get; set; }

        public EltarelModel() {
            Warianty = new List<EltarelWariantModelu>();
        }

        public void DodajWariant(Asortyment asor) {
            // Features without the separator are dropped, so a product with none gives a variant
            // with no properties, which Uporzadkuj then treats as the main product.
            var cechy = asor.Cechy.Where(c => c.Nazwa.Contains(NexoUstawienia.Towary_SeparatorAtrybutow)).ToList();
            var wariantModelu = new EltarelWariantModelu(asor.Id);
            wariantModelu.Symbol = asor.Symbol;
            // Opis is overwritten only while it is null or empty, so the first non-empty
            // description added is kept.
            if (Opis == null || (Opis != null && Opis == ""))
                Opis = asor.Opis;

            foreach (var cecha in cechy) {
                // Each kept feature name yields the property name before the separator and the
                // value after it.
                var nazwaCechy = Funkcje.PobierzNazwePrzedSeparatorem(cecha.Nazwa, NexoUstawienia.Towary_SeparatorAtrybutow);
                var wartoscCechy = Funkcje.PobierzNazwePoSeparatorze(cecha.Nazwa, NexoUstawienia.Towary_SeparatorAtrybutow);

                wariantModelu.Wlasciwosci.Add(new EltarelWlasciwosc(nazwaCechy, wartoscCechy));
            }
            Warianty.Add(wariantModelu);
        }

        public string Uporzadkuj() {
            // Any later variants without properties stay in Warianty; when there are none, null is
            // returned and Symbol is left unchanged.
            var towarGlowny = Warianty.Where(w => w.Wlasciwosci.Count == 0).FirstOrDefault();
            if (towarGlowny != null) {
                Symbol = towarGlowny.Symbol;
                Warianty.Remove(towarGlowny);
                return towarGlowny.Symbol;
            }
            else
                return null;
        }
    }

    public class EltarelWariantModelu {
        public int IdAsortymentu { get; set; }
        public string Symbol { get; set; }
        public List<EltarelWlasciwosc> Wlasciwosci { get; set; }

        public EltarelWariantModelu() {
            Wlasciwosci = new List<EltarelWlasciwosc>();
        }

        public EltarelWariantModelu(int idAsortymentu) : this() {
            IdAsortymentu = idAsortymentu;
        }
    }

    public class EltarelWlasciwosc {
        public string NazwaWlasciwosci { get; set; }
        public string WartoscWlasciwosci { get; set; }

        public EltarelWlasciwosc() {

        }

        public EltarelWlasciwosc(string Nazwa, string Wartosc) {
            NazwaWlasciwosci = Nazwa;
            WartoscWlasciwosci = Wartosc;
        }
    }
}
