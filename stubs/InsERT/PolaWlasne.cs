// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): custom fields (simple and advanced)
// and custom dictionaries, over in-memory data.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.PolaWlasne
{
    public class ProstePoleWlasne
    {
        public string NazwaPola { get; internal set; }
    }

    public class TypWartosciPola
    {
        public string NazwaTypu { get; internal set; }

        public TypWartosciPola TypBazowy { get; internal set; }
    }

    public interface IPolaWlasne
    {
        IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<T>();

        IEnumerable<DefinicjaZaawansowanegoPolaWlasnego> PobierzZaawansowanePolaWlasne<T>();

        /// <summary>
        /// What a nexo user does in the configuration: adds an advanced custom field of type T
        /// whose values come from the named custom dictionary (made when missing).
        /// </summary>
        void DodajPoleSlownikowe<T>(string nazwaPola, string nazwaSlownika);
    }

    internal class PolaWlasne : IPolaWlasne
    {
        private readonly Baza baza;

        public PolaWlasne(Baza baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Items have eight simple custom fields.
        /// </summary>
        public IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<T>()
        {
            if (typeof(T) != typeof(Asortyment))
            {
                return new ProstePoleWlasne[0];
            }
            return Enumerable.Range(1, 8).Select(i => new ProstePoleWlasne { NazwaPola = "Pole własne " + i }).ToList();
        }

        public IEnumerable<DefinicjaZaawansowanegoPolaWlasnego> PobierzZaawansowanePolaWlasne<T>()
        {
            return baza.PolaZaawansowane.Where(p => p.Encja == typeof(T)).ToList();
        }

        public void DodajPoleSlownikowe<T>(string nazwaPola, string nazwaSlownika)
        {
            if (string.IsNullOrWhiteSpace(nazwaPola) || string.IsNullOrWhiteSpace(nazwaSlownika))
            {
                throw new ArgumentException("Brak nazwy pola lub słownika.");
            }
            if (baza.PolaZaawansowane.Any(p => p.Encja == typeof(T) && p.NazwaPola == nazwaPola))
            {
                throw new InvalidOperationException("Pole " + nazwaPola + " już istnieje.");
            }
            if (!baza.SlownikiWlasne.ContainsKey(nazwaSlownika))
            {
                baza.SlownikiWlasne[nazwaSlownika] = new List<WpisWSlownikuWlasnym>();
            }
            baza.PolaZaawansowane.Add(new DefinicjaZaawansowanegoPolaWlasnego
            {
                Encja = typeof(T),
                NazwaPola = nazwaPola,
                NazwaWlasnosciWBazie = "PoleAdv" + (baza.PolaZaawansowane.Count + 1),
                TypWartosci = new TypWartosciPola { NazwaTypu = nazwaSlownika, TypBazowy = new TypWartosciPola { NazwaTypu = "Słownik własny" } }
            });
        }
    }

    public class DefinicjaZaawansowanegoPolaWlasnego : IZaawansowanePoleWlasne
    {
        internal Type Encja;

        public string NazwaPola { get; internal set; }

        public string NazwaWlasnosciWBazie { get; internal set; }

        public TypWartosciPola TypWartosci { get; internal set; }

        public bool JestReferencjaDoSlownika
        {
            get { return TypWartosci.TypBazowy != null; }
        }

        public RodzajSlownikowegoZrodlaDanych RodzajSlownika
        {
            get { return RodzajSlownikowegoZrodlaDanych.Wlasny; }
        }

        /// <summary>
        /// RodzajSlownika and Typ are fixed for every field in this stub, whatever its definition,
        /// whereas the real SDK reports them from how the field was set up.
        /// </summary>
        public TypSkalarnyZaawansowanegoPolaWlasnego Typ
        {
            get { return TypSkalarnyZaawansowanegoPolaWlasnego.TEXT; }
        }

        public string PobierzDefinicjeSlownika()
        {
            return TypWartosci.NazwaTypu;
        }
    }
}

namespace InsERT.Moria.PolaWlasne2
{
    public enum RodzajSlownikowegoZrodlaDanych
    {
        Wlasny
    }

    public enum TypSkalarnyZaawansowanegoPolaWlasnego
    {
        TEXT,
        LONG_TEXT
    }

    public interface IZaawansowanePoleWlasne
    {
        bool JestReferencjaDoSlownika { get; }

        RodzajSlownikowegoZrodlaDanych RodzajSlownika { get; }

        TypSkalarnyZaawansowanegoPolaWlasnego Typ { get; }

        string PobierzDefinicjeSlownika();
    }

    public interface IZaawansowanePolaWlasne
    {
        bool SprobujPobracZaawansowanePoleWlasne<T>(string nazwaPola, out IZaawansowanePoleWlasne pole);
    }

    internal class ZaawansowanePolaWlasne : IZaawansowanePolaWlasne
    {
        private readonly Baza baza;

        public ZaawansowanePolaWlasne(Baza baza)
        {
            this.baza = baza;
        }

        public bool SprobujPobracZaawansowanePoleWlasne<T>(string nazwaPola, out IZaawansowanePoleWlasne pole)
        {
            pole = baza.PolaZaawansowane.FirstOrDefault(p => p.Encja == typeof(T) && p.NazwaPola == nazwaPola);
            return pole != null;
        }
    }
}

namespace InsERT.Moria.Narzedzia.PolaWlasne2
{
    public class ElementSlownikowegoZrodlaDanych<T>
    {
        public T Id { get; internal set; }

        public string Wartosc { get; internal set; }
    }

    public interface IPolaWlasneAdv2Accessor
    {
        ElementSlownikowegoZrodlaDanych<int> PobierzWartoscTypuSlownikWlasny(string nazwaPola);

        string PobierzWartoscTypuTekst(string nazwaPola);
    }

    /// <summary>
    /// Reads an item's advanced custom field values by the field's name.
    /// </summary>
    internal class DostepDoPolWlasnychAdv2 : IPolaWlasneAdv2Accessor
    {
        private readonly Baza baza;
        private readonly Asortyment asortyment;

        public DostepDoPolWlasnychAdv2(Baza baza, Asortyment asortyment)
        {
            this.baza = baza;
            this.asortyment = asortyment;
        }

        private object Wartosc(string nazwaPola)
        {
            PolaWlasne.DefinicjaZaawansowanegoPolaWlasnego pole = baza.PolaZaawansowane.FirstOrDefault(p => p.Encja == typeof(Asortyment) && p.NazwaPola == nazwaPola);
            if (pole == null)
            {
                throw new ArgumentException("Brak pola " + nazwaPola);
            }
            object w;
            return asortyment.PolaZaawansowane.TryGetValue(pole.NazwaWlasnosciWBazie, out w) ? w : null;
        }

        public ElementSlownikowegoZrodlaDanych<int> PobierzWartoscTypuSlownikWlasny(string nazwaPola)
        {
            WpisWSlownikuWlasnym wpis = Wartosc(nazwaPola) as WpisWSlownikuWlasnym;
            return wpis != null ? new ElementSlownikowegoZrodlaDanych<int> { Id = wpis.Id, Wartosc = wpis.Nazwa } : null;
        }

        public string PobierzWartoscTypuTekst(string nazwaPola)
        {
            return Wartosc(nazwaPola) as string;
        }
    }

    public static class RozszerzeniaUchwytu
    {
        public static object UtworzPolaWlasneAdv2Accessor(this Uchwyt sfera, Asortyment asortyment, bool tylkoOdczyt)
        {
            return new DostepDoPolWlasnychAdv2(sfera.Baza, asortyment);
        }
    }
}

namespace InsERT.Mox.SlownikiWlasne
{
    public interface ISlownikiWlasne
    {
        /// <summary>
        /// Null when no custom dictionary has the name.
        /// </summary>
        ISlownikWlasny this[string nazwaSlownika] { get; }
    }

    public interface ISlownikWlasny
    {
        DaneObiektow<WpisWSlownikuWlasnym> Dane { get; }

        IWpisSlownikaWlasnego Utworz();

        IWpisSlownikaWlasnego Znajdz(WpisWSlownikuWlasnym wpis);

        IWpisSlownikaWlasnego Znajdz(string nazwa);
    }

    public interface IWpisSlownikaWlasnego : IObiektBiznesowy
    {
        WpisWSlownikuWlasnym Dane { get; }
    }

    internal class SlownikiWlasne : ISlownikiWlasne
    {
        private readonly Baza baza;

        public SlownikiWlasne(Baza baza)
        {
            this.baza = baza;
        }

        public ISlownikWlasny this[string nazwaSlownika]
        {
            get
            {
                List<WpisWSlownikuWlasnym> wpisy;
                return baza.SlownikiWlasne.TryGetValue(nazwaSlownika, out wpisy) ? new SlownikWlasny(baza, wpisy) : null;
            }
        }
    }

    internal class SlownikWlasny : ISlownikWlasny
    {
        private readonly Baza baza;
        private readonly List<WpisWSlownikuWlasnym> wpisy;

        public SlownikWlasny(Baza baza, List<WpisWSlownikuWlasnym> wpisy)
        {
            this.baza = baza;
            this.wpisy = wpisy;
        }

        public DaneObiektow<WpisWSlownikuWlasnym> Dane
        {
            get { return new DaneObiektow<WpisWSlownikuWlasnym>(() => wpisy); }
        }

        public IWpisSlownikaWlasnego Utworz()
        {
            return new ObiektWpisu(baza, wpisy, new WpisWSlownikuWlasnym());
        }

        public IWpisSlownikaWlasnego Znajdz(WpisWSlownikuWlasnym wpis)
        {
            return wpis != null && wpisy.Contains(wpis) ? new ObiektWpisu(baza, wpisy, wpis) : null;
        }

        public IWpisSlownikaWlasnego Znajdz(string nazwa)
        {
            return Znajdz(wpisy.FirstOrDefault(w => string.Equals(w.Nazwa, nazwa, StringComparison.OrdinalIgnoreCase)));
        }
    }

    internal class ObiektWpisu : ObiektBiznesowy<WpisWSlownikuWlasnym>, IWpisSlownikaWlasnego
    {
        public ObiektWpisu(Baza baza, List<WpisWSlownikuWlasnym> wpisy, WpisWSlownikuWlasnym dane) : base(baza, wpisy, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", w => w.Nazwa);
        }
    }
}
