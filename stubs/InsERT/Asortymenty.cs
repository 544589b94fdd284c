// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): items, models, properties,
// features, groups, units and item kinds, over in-memory data.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Asortymenty
{
    /// <summary>
    /// Imitates the item side of the Sfera SDK over lists held in Baza: items, models, properties,
    /// features, groups and units each have a collection class whose Dane reads Baza's list anew on
    /// each get, whose Utworz wraps a new entity, and whose Znajdz wraps an existing one only when
    /// it is already in that list, giving null otherwise. Wrappers derive from ObiektBiznesowy with
    /// their Baza list and override Waliduj with required and unique field checks; items add a row
    /// to each price list before they are added and set the change time after a save that left it
    /// untouched. Items in the recycle bin are left out of Dane but still found by symbol. Default
    /// units and the service kind are looked up with First, so a symbol or kind missing from Baza
    /// throws InvalidOperationException.
    /// </summary>
    public interface IAsortymenty
    {
        DaneAsortymentow Dane { get; }

        IAsortyment Utworz();

        IAsortyment Znajdz(Asortyment asortyment);

        IAsortyment Znajdz(string symbol);
    }

    public interface IAsortyment : IObiektBiznesowy
    {
        Asortyment Dane { get; }

        JednostkiMiaryAsortymentu JednostkiMiary { get; }

        ProducentAsortymentu Producent { get; }

        DostawcyAsortymentu Dostawcy { get; }

        void AutoSymbol();

        void WygenerujOpisWariantu();

        void WygenerujNazweWariantu();
    }

    public class DaneAsortymentow : DaneObiektow<Asortyment>
    {
        private readonly Baza baza;

        internal DaneAsortymentow(Baza baza) : base(() => baza.Asortymenty.Where(a => !a.IsInRecycleBin))
        {
            this.baza = baza;
        }

        public IEnumerable<Asortyment> Nieaktywne()
        {
            return baza.Asortymenty.Where(a => a.IsInRecycleBin).ToList();
        }

        /// <summary>
        /// Null when no item, active or not, has the symbol.
        /// </summary>
        public Asortyment WyszukajPoSymbolu(string symbol)
        {
            return baza.Asortymenty.FirstOrDefault(a => string.Equals(a.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class Asortymenty : IAsortymenty
    {
        private readonly Baza baza;

        public Asortymenty(Baza baza)
        {
            this.baza = baza;
        }

        public DaneAsortymentow Dane
        {
            get { return new DaneAsortymentow(baza); }
        }

        public IAsortyment Utworz()
        {
            Asortyment a = new Asortyment();
            a.Rodzaj = baza.RodzajeAsortymentu.First(r => !r.CzyUsluga());
            a.StawkaVatSprzedaz = baza.StawkiVat[0];
            a.StawkaVatKupno = baza.StawkiVat[0];
            return new ObiektAsortymentu(baza, a);
        }

        public IAsortyment Znajdz(Asortyment asortyment)
        {
            return asortyment != null && baza.Asortymenty.Contains(asortyment) ? new ObiektAsortymentu(baza, asortyment) : null;
        }

        public IAsortyment Znajdz(string symbol)
        {
            Asortyment a = Dane.WyszukajPoSymbolu(symbol);
            return a != null ? new ObiektAsortymentu(baza, a) : null;
        }
    }

    internal class ObiektAsortymentu : ObiektBiznesowy<Asortyment>, IAsortyment, IZMediami
    {
        private readonly DateTimeOffset zmienionoPrzyOtwarciu;

        public ObiektAsortymentu(Baza baza, Asortyment dane) : base(baza, baza.Asortymenty, dane)
        {
            zmienionoPrzyOtwarciu = dane.Naglowek.Zmieniono;
            JednostkiMiary = new JednostkiMiaryAsortymentu(dane);
            Producent = new ProducentAsortymentu(dane);
            Dostawcy = new DostawcyAsortymentu(dane);
        }

        public JednostkiMiaryAsortymentu JednostkiMiary { get; }

        public ProducentAsortymentu Producent { get; }

        public DostawcyAsortymentu Dostawcy { get; }

        public ICollection<MediaDokumentElement> Media
        {
            get { return Dane.MediaDokumenty; }
        }

        public void AutoSymbol()
        {
            int n = Baza.Asortymenty.Count + 1;
            while (Baza.Asortymenty.Any(a => a.Symbol == n.ToString()))
            {
                n++;
            }
            Dane.Symbol = n.ToString();
        }

        public void WygenerujOpisWariantu()
        {
            Dane.Opis = string.Join(", ", Dane.WlasciwosciAsortymentu.Select(w => w.Wlasciwosc?.Nazwa + ": " + w.CechyAsortymentu.FirstOrDefault()?.Nazwa));
        }

        public void WygenerujNazweWariantu()
        {
            string baza = Dane.Model != null ? Dane.Model.Nazwa : Dane.Nazwa;
            Dane.Nazwa = (baza + " " + string.Join(" ", Dane.WlasciwosciAsortymentu.Select(w => w.CechyAsortymentu.FirstOrDefault()?.Nazwa))).Trim();
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Symbol", Dane.Symbol);
            Unikalne(bledy, "Symbol", a => a.Symbol);
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            if (Dane.PodstawowaJednostkaMiaryAsortymentu == null)
            {
                bledy.Add(new Mox.ObiektyBiznesowe.BladDanych("PodstawowaJednostkaMiaryAsortymentu", "Asortyment musi mieć podstawową jednostkę miary."));
            }
        }

        /// <summary>
        /// A new item gets a row in every price list.
        /// </summary>
        protected override void PrzedDodaniem()
        {
            foreach (Cennik c in Baza.Cenniki)
            {
                PozycjaCennika p = new PozycjaCennika { Cennik = c, WalutaCenyBazowej = Baza.WalutaPodstawowa };
                p.Id = Baza.NoweId(typeof(PozycjaCennika));
                Baza.PozycjeCennika.Add(p);
                Dane.PozycjeCennika.Add(p);
            }
        }

        protected override void PoZapisie()
        {
            if (Dane.Naglowek.Zmieniono == zmienionoPrzyOtwarciu)
            {
                Dane.Naglowek.Zmieniono = DateTimeOffset.Now;
            }
        }
    }

    public class JednostkiMiaryAsortymentu
    {
        private readonly Asortyment asortyment;

        internal JednostkiMiaryAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        public JednostkaMiaryAsortymentu PobierzPodstawowaJednostkaMiary()
        {
            return asortyment.PodstawowaJednostkaMiaryAsortymentu;
        }

        public JednostkaMiaryAsortymentu DodajPodstawowaJednostkeMiary(JednostkaMiary jednostka)
        {
            return UstawPodstawowaJednostkeMiary(jednostka);
        }

        /// <summary>
        /// Makes the unit the base and sales unit, adding it to the item when it is not there yet.
        /// </summary>
        public JednostkaMiaryAsortymentu UstawPodstawowaJednostkeMiary(JednostkaMiary jednostka)
        {
            if (jednostka == null)
            {
                throw new ArgumentNullException(nameof(jednostka));
            }
            JednostkaMiaryAsortymentu jma = asortyment.JednostkiMiary.FirstOrDefault(j => ReferenceEquals(j.JednostkaMiary, jednostka));
            if (jma == null)
            {
                jma = new JednostkaMiaryAsortymentu { JednostkaMiary = jednostka };
                asortyment.JednostkiMiary.Add(jma);
            }
            asortyment.PodstawowaJednostkaMiaryAsortymentu = jma;
            asortyment.JednostkaSprzedazy = jma;
            return jma;
        }
    }

    public class ProducentAsortymentu
    {
        private readonly Asortyment asortyment;

        internal ProducentAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        public DaneAsortymentuDlaPodmiotu Ustaw(Podmiot podmiot)
        {
            DaneAsortymentuDlaPodmiotu d = asortyment.Producent();
            if (d == null)
            {
                d = new DaneAsortymentuDlaPodmiotu { Rola = (int)ERolaPodmiotuAsortymentu.Producent };
                asortyment.DaneAsortymentuDlaPodmiotow.Add(d);
            }
            d.Podmiot = podmiot;
            return d;
        }
    }

    public class DostawcyAsortymentu
    {
        private readonly Asortyment asortyment;

        internal DostawcyAsortymentu(Asortyment asortyment)
        {
            this.asortyment = asortyment;
        }

        public DaneAsortymentuDlaPodmiotu Dodaj(Podmiot podmiot)
        {
            DaneAsortymentuDlaPodmiotu d = new DaneAsortymentuDlaPodmiotu { Rola = (int)ERolaPodmiotuAsortymentu.Dostawca, Podmiot = podmiot };
            asortyment.DaneAsortymentuDlaPodmiotow.Add(d);
            return d;
        }

        public DaneAsortymentuDlaPodmiotu Podstawowy
        {
            get { return asortyment.DostawcaPodstawowy(); }
            set
            {
                foreach (DaneAsortymentuDlaPodmiotu d in asortyment.DaneAsortymentuDlaPodmiotow)
                {
                    d.Podstawowy = ReferenceEquals(d, value);
                }
            }
        }
    }

    // ---------- modele ----------

    public interface IModele
    {
        DaneModeli Dane { get; }

        IModel Utworz();

        IModel Znajdz(Model model);
    }

    public interface IModel : IObiektBiznesowy
    {
        Model Dane { get; }
    }

    public class DaneModeli : DaneObiektow<Model>
    {
        internal DaneModeli(Baza baza) : base(() => baza.Modele)
        {
        }

        /// <summary>
        /// Models are taken out of use only in nexo's own screens, so none is here.
        /// </summary>
        public IEnumerable<Model> Nieaktywne()
        {
            return new List<Model>();
        }
    }

    internal class Modele : IModele
    {
        private readonly Baza baza;

        public Modele(Baza baza)
        {
            this.baza = baza;
        }

        public DaneModeli Dane
        {
            get { return new DaneModeli(baza); }
        }

        public IModel Utworz()
        {
            return new ObiektModelu(baza, new Model());
        }

        public IModel Znajdz(Model model)
        {
            return model != null && baza.Modele.Contains(model) ? new ObiektModelu(baza, model) : null;
        }
    }

    internal class ObiektModelu : ObiektBiznesowy<Model>, IModel, IZMediami
    {
        public ObiektModelu(Baza baza, Model dane) : base(baza, baza.Modele, dane)
        {
        }

        public ICollection<MediaDokumentElement> Media
        {
            get { return Dane.MediaDokumenty; }
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Sygnatura", Dane.Sygnatura?.PelnaSygnatura);
            Unikalne(bledy, "Sygnatura", m => m.Sygnatura?.PelnaSygnatura);
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
        }
    }

    // ---------- właściwości, cechy, grupy ----------

    public interface IWlasciwosci
    {
        DaneObiektow<Wlasciwosc> Dane { get; }

        IWlasciwosc Utworz();

        IWlasciwosc Znajdz(Wlasciwosc wlasciwosc);
    }

    public interface IWlasciwosc : IObiektBiznesowy
    {
        Wlasciwosc Dane { get; }
    }

    internal class Wlasciwosci : IWlasciwosci
    {
        private readonly Baza baza;

        public Wlasciwosci(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<Wlasciwosc> Dane
        {
            get { return new DaneObiektow<Wlasciwosc>(() => baza.Wlasciwosci); }
        }

        public IWlasciwosc Utworz()
        {
            return new ObiektWlasciwosci(baza, new Wlasciwosc());
        }

        public IWlasciwosc Znajdz(Wlasciwosc wlasciwosc)
        {
            return wlasciwosc != null && baza.Wlasciwosci.Contains(wlasciwosc) ? new ObiektWlasciwosci(baza, wlasciwosc) : null;
        }
    }

    internal class ObiektWlasciwosci : ObiektBiznesowy<Wlasciwosc>, IWlasciwosc
    {
        public ObiektWlasciwosci(Baza baza, Wlasciwosc dane) : base(baza, baza.Wlasciwosci, dane)
        {
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Wymagane(bledy, "Symbol", Dane.Symbol);
            Unikalne(bledy, "Symbol", w => w.Symbol);
        }
    }

    public interface ICechyAsortymentu
    {
        DaneObiektow<CechaAsortymentu> Dane { get; }

        ICechaAsortymentu Utworz();

        ICechaAsortymentu Znajdz(string nazwa);

        ICechaAsortymentu Znajdz(CechaAsortymentu cecha);
    }

    public interface ICechaAsortymentu : IObiektBiznesowy
    {
        CechaAsortymentu Dane { get; }
    }

    internal class CechyAsortymentu : ICechyAsortymentu
    {
        private readonly Baza baza;

        public CechyAsortymentu(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<CechaAsortymentu> Dane
        {
            get { return new DaneObiektow<CechaAsortymentu>(() => baza.Cechy); }
        }

        public ICechaAsortymentu Utworz()
        {
            return new ObiektCechy(baza, new CechaAsortymentu());
        }

        public ICechaAsortymentu Znajdz(string nazwa)
        {
            return Znajdz(baza.Cechy.FirstOrDefault(c => string.Equals(c.Nazwa, nazwa, StringComparison.OrdinalIgnoreCase)));
        }

        public ICechaAsortymentu Znajdz(CechaAsortymentu cecha)
        {
            return cecha != null && baza.Cechy.Contains(cecha) ? new ObiektCechy(baza, cecha) : null;
        }
    }

    internal class ObiektCechy : ObiektBiznesowy<CechaAsortymentu>, ICechaAsortymentu
    {
        public ObiektCechy(Baza baza, CechaAsortymentu dane) : base(baza, baza.Cechy, dane)
        {
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", c => c.Nazwa);
        }
    }

    public interface IGrupyAsortymentu
    {
        DaneObiektow<GrupaAsortymentu> Dane { get; }

        IGrupaAsortymentu Utworz();

        IGrupaAsortymentu Znajdz(string nazwa);
    }

    public interface IGrupaAsortymentu : IObiektBiznesowy
    {
        GrupaAsortymentu Dane { get; }
    }

    internal class GrupyAsortymentu : IGrupyAsortymentu
    {
        private readonly Baza baza;

        public GrupyAsortymentu(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<GrupaAsortymentu> Dane
        {
            get { return new DaneObiektow<GrupaAsortymentu>(() => baza.Grupy); }
        }

        public IGrupaAsortymentu Utworz()
        {
            return new ObiektGrupy(baza, new GrupaAsortymentu());
        }

        public IGrupaAsortymentu Znajdz(string nazwa)
        {
            GrupaAsortymentu g = baza.Grupy.FirstOrDefault(x => string.Equals(x.Nazwa, nazwa, StringComparison.OrdinalIgnoreCase));
            return g != null ? new ObiektGrupy(baza, g) : null;
        }
    }

    internal class ObiektGrupy : ObiektBiznesowy<GrupaAsortymentu>, IGrupaAsortymentu
    {
        public ObiektGrupy(Baza baza, GrupaAsortymentu dane) : base(baza, baza.Grupy, dane)
        {
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", g => g.Nazwa);
        }
    }

    // ---------- jednostki miary, rodzaje ----------

    public interface IJednostkiMiar
    {
        DaneDomyslneJednostekMiar DaneDomyslne { get; }

        IJednostkaMiary Utworz();

        IJednostkaMiary Znajdz(string symbol);
    }

    public interface IJednostkaMiary : IObiektBiznesowy
    {
        JednostkaMiary Dane { get; }
    }

    public class DaneDomyslneJednostekMiar
    {
        private readonly Baza baza;

        internal DaneDomyslneJednostekMiar(Baza baza)
        {
            this.baza = baza;
        }

        public JednostkaMiary Sztuka
        {
            get { return baza.JednostkiMiary.First(j => j.Symbol == "szt."); }
        }

        public JednostkaMiary Kilogram
        {
            get { return baza.JednostkiMiary.First(j => j.Symbol == "kg"); }
        }

        public JednostkaMiary Centymetr
        {
            get { return baza.JednostkiMiary.First(j => j.Symbol == "cm"); }
        }
    }

    internal class JednostkiMiar : IJednostkiMiar
    {
        private readonly Baza baza;

        public JednostkiMiar(Baza baza)
        {
            this.baza = baza;
        }

        public DaneDomyslneJednostekMiar DaneDomyslne
        {
            get { return new DaneDomyslneJednostekMiar(baza); }
        }

        public IJednostkaMiary Utworz()
        {
            return new ObiektJednostkiMiary(baza, new JednostkaMiary());
        }

        public IJednostkaMiary Znajdz(string symbol)
        {
            JednostkaMiary j = baza.JednostkiMiary.FirstOrDefault(x => string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            return j != null ? new ObiektJednostkiMiary(baza, j) : null;
        }
    }

    internal class ObiektJednostkiMiary : ObiektBiznesowy<JednostkaMiary>, IJednostkaMiary
    {
        public ObiektJednostkiMiary(Baza baza, JednostkaMiary dane) : base(baza, baza.JednostkiMiary, dane)
        {
        }

        protected override void Waliduj(List<Mox.ObiektyBiznesowe.BladDanych> bledy)
        {
            Wymagane(bledy, "Symbol", Dane.Symbol);
            Unikalne(bledy, "Symbol", j => j.Symbol);
        }
    }

    public interface IRodzajeAsortymentu
    {
        DaneDomyslneRodzajowAsortymentu DaneDomyslne { get; }
    }

    public class DaneDomyslneRodzajowAsortymentu
    {
        private readonly Baza baza;

        internal DaneDomyslneRodzajowAsortymentu(Baza baza)
        {
            this.baza = baza;
        }

        public RodzajAsortymentu Usluga
        {
            get { return baza.RodzajeAsortymentu.First(r => r.CzyUsluga()); }
        }
    }

    internal class RodzajeAsortymentu : IRodzajeAsortymentu
    {
        private readonly Baza baza;

        public RodzajeAsortymentu(Baza baza)
        {
            this.baza = baza;
        }

        public DaneDomyslneRodzajowAsortymentu DaneDomyslne
        {
            get { return new DaneDomyslneRodzajowAsortymentu(baza); }
        }
    }
}
