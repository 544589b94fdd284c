// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): customer orders (ZK) and what they
// refer to (statuses, categories, delivery methods, payment forms, flags, currencies,
// warehouses), over in-memory data.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Dokumenty.Logistyka
{
    public class Konfiguracja
    {
        internal string Symbol;
    }

    public class DaneDomyslneKonfiguracji
    {
        public Konfiguracja ZamowienieOdKlienta { get; } = new Konfiguracja { Symbol = "ZK" };
    }

    public interface IKonfiguracje
    {
        DaneDomyslneKonfiguracji DaneDomyslne { get; }
    }

    internal class Konfiguracje : IKonfiguracje
    {
        public Konfiguracje(Baza baza)
        {
        }

        public DaneDomyslneKonfiguracji DaneDomyslne { get; } = new DaneDomyslneKonfiguracji();
    }

    public interface IZamowieniaOdKlientow
    {
        DaneObiektow<DokumentZK> Dane { get; }

        IZamowienieOdKlienta Utworz(Konfiguracja konfiguracja);
    }

    public interface IZamowienieOdKlienta : IObiektBiznesowy
    {
        DokumentZK Dane { get; }

        PozycjeZamowienia Pozycje { get; }

        PlatnosciZamowienia Platnosci { get; }

        void Przelicz();

        void ZarezerwujNumer(int numer);
    }

    internal class ZamowieniaOdKlientow : IZamowieniaOdKlientow
    {
        private readonly Baza baza;

        public ZamowieniaOdKlientow(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<DokumentZK> Dane
        {
            get { return new DaneObiektow<DokumentZK>(() => baza.DokumentyZK); }
        }

        /// <summary>
        /// A new order is in the main warehouse and the base currency, with no reservation.
        /// </summary>
        public IZamowienieOdKlienta Utworz(Konfiguracja konfiguracja)
        {
            if (konfiguracja == null)
            {
                throw new ArgumentNullException(nameof(konfiguracja));
            }
            DokumentZK zk = new DokumentZK
            {
                Magazyn = baza.Magazyny[0],
                Waluta = baza.WalutaPodstawowa,
                StatusDokumentu = baza.StatusyDokumentow[0]
            };
            return new ObiektZamowienia(baza, zk, konfiguracja.Symbol);
        }
    }

    internal class ObiektZamowienia : ObiektBiznesowy<DokumentZK>, IZamowienieOdKlienta
    {
        private readonly string symbol;
        private int numerZarezerwowany;

        public ObiektZamowienia(Baza baza, DokumentZK dane, string symbol) : base(baza, baza.DokumentyZK, dane)
        {
            this.symbol = symbol;
            Pozycje = new PozycjeZamowienia(baza, dane);
            Platnosci = new PlatnosciZamowienia(dane);
        }

        public PozycjeZamowienia Pozycje { get; }

        public PlatnosciZamowienia Platnosci { get; }

        public void Przelicz()
        {
            Dane.PrzeliczSume();
        }

        public void ZarezerwujNumer(int numer)
        {
            if (numer <= 0 || Baza.DokumentyZK.Any(z => z.NumerWewnetrzny.Numer == numer && z.DataWprowadzenia.Year == Dane.DataWprowadzenia.Year))
            {
                throw new InvalidOperationException("Numer " + numer + " jest zajęty.");
            }
            numerZarezerwowany = numer;
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            if (Dane.Podmiot == null)
            {
                bledy.Add(new BladDanych("Podmiot", "Zamówienie musi mieć klienta."));
            }
            if (Dane.Magazyn == null)
            {
                bledy.Add(new BladDanych("Magazyn", "Zamówienie musi mieć magazyn."));
            }
        }

        /// <summary>
        /// The next number of the year's series, unless one was reserved.
        /// </summary>
        protected override void PrzedDodaniem()
        {
            int rok = Dane.DataWprowadzenia.Year;
            int numer = numerZarezerwowany > 0 ? numerZarezerwowany : Baza.DokumentyZK.Where(z => z.DataWprowadzenia.Year == rok).Select(z => z.NumerWewnetrzny.Numer).DefaultIfEmpty(0).Max() + 1;
            Dane.NumerWewnetrzny = new NumerDokumentu { Numer = numer, PelnaSygnatura = symbol + " " + numer + "/" + rok };
        }

        protected override void PoZapisie()
        {
            Dane.PrzeliczSume();
        }
    }

    public class PozycjeZamowienia
    {
        private readonly Baza baza;
        private readonly DokumentZK dokument;

        internal PozycjeZamowienia(Baza baza, DokumentZK dokument)
        {
            this.baza = baza;
            this.dokument = dokument;
        }

        /// <summary>
        /// The row starts with the item's sales VAT rate and its base price list price.
        /// </summary>
        public PozycjaDokumentu Dodaj(Asortyment asortyment, decimal ilosc, JednostkaMiaryAsortymentu jednostka)
        {
            if (asortyment == null)
            {
                throw new ArgumentNullException(nameof(asortyment));
            }
            if (ilosc <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ilosc));
            }
            PozycjaDokumentu p = new PozycjaDokumentu { Asortyment = asortyment, Ilosc = ilosc, StawkaVat = asortyment.StawkaVatSprzedaz, WalutaZCennika = baza.WalutaPodstawowa };
            PozycjaCennika cena = asortyment.PozycjeCennika.FirstOrDefault(c => c.Cennik.Bazowy);
            p.Cena.NettoPrzedRabatem = cena?.CenaNetto ?? 0;
            p.Cena.NettoPoRabacie = p.Cena.NettoPrzedRabatem;
            dokument.Pozycje.Add(p);
            dokument.PrzeliczSume();
            return p;
        }
    }

    public class PlatnosciZamowienia
    {
        private readonly DokumentZK dokument;

        internal PlatnosciZamowienia(DokumentZK dokument)
        {
            this.dokument = dokument;
        }

        public PlatnoscDokumentu DodajPlatnoscOdroczona(FormaPlatnosci forma, decimal kwota, bool zaliczka)
        {
            return Dodaj(3, forma, kwota);
        }

        public PlatnoscDokumentu DodajPlatnoscNatychmiastowa(FormaPlatnosci forma, decimal kwota)
        {
            return Dodaj(2, forma, kwota);
        }

        public PlatnoscDokumentu DodajDomyslnaPlatnoscNatychmiastowaNaKwoteDokumentu()
        {
            return Dodaj(2, null, dokument.KwotaDoZaplaty);
        }

        private PlatnoscDokumentu Dodaj(byte rodzaj, FormaPlatnosci forma, decimal kwota)
        {
            if (kwota < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(kwota));
            }
            PlatnoscDokumentu p = new PlatnoscDokumentu { RodzajPlatnosci = rodzaj, FormaPlatnosci = forma, KwotaPlatnosci = kwota };
            dokument.PlatnosciDokumentow.Add(p);
            return p;
        }
    }

    public interface IDokumentySprzedazy
    {
        DaneObiektow<DokumentDS> Dane { get; }
    }

    internal class DokumentySprzedazy : IDokumentySprzedazy
    {
        private readonly Baza baza;

        public DokumentySprzedazy(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<DokumentDS> Dane
        {
            get { return new DaneObiektow<DokumentDS>(() => baza.DokumentySprzedazy); }
        }
    }

    public class DaneDomyslneStatusow
    {
        private readonly Baza baza;

        internal DaneDomyslneStatusow(Baza baza)
        {
            this.baza = baza;
        }

        public StatusDokumentu ZamowienieOdKlienta_BezRezerwacji
        {
            get { return baza.StatusyDokumentow[0]; }
        }

        public StatusDokumentu ZamowienieOdKlienta_CzesciowaRezerwacjaDostawy
        {
            get { return baza.StatusyDokumentow[1]; }
        }

        public StatusDokumentu ZamowienieOdKlienta_RezerwacjaDostawy
        {
            get { return baza.StatusyDokumentow[2]; }
        }

        public StatusDokumentu ZamowienieOdKlienta_RezerwacjaStanu
        {
            get { return baza.StatusyDokumentow[3]; }
        }
    }

    public interface IStatusyDokumentow
    {
        DaneObiektow<StatusDokumentu> Dane { get; }

        DaneDomyslneStatusow DaneDomyslne { get; }
    }

    internal class StatusyDokumentow : IStatusyDokumentow
    {
        private readonly Baza baza;

        public StatusyDokumentow(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<StatusDokumentu> Dane
        {
            get { return new DaneObiektow<StatusDokumentu>(() => baza.StatusyDokumentow); }
        }

        public DaneDomyslneStatusow DaneDomyslne
        {
            get { return new DaneDomyslneStatusow(baza); }
        }
    }

    public interface IKategorieDokumentow
    {
        DaneObiektow<KategoriaDokumentu> Dane { get; }
    }

    internal class KategorieDokumentow : IKategorieDokumentow
    {
        private readonly Baza baza;

        public KategorieDokumentow(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<KategoriaDokumentu> Dane
        {
            get { return new DaneObiektow<KategoriaDokumentu>(() => baza.KategorieDokumentow); }
        }
    }

    public interface ISposobyDostaw
    {
        DaneObiektow<SposobDostawy> Dane { get; }

        ISposobDostawy Utworz();
    }

    public interface ISposobDostawy : IObiektBiznesowy
    {
        SposobDostawy Dane { get; }
    }

    internal class SposobyDostaw : ISposobyDostaw
    {
        private readonly Baza baza;

        public SposobyDostaw(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<SposobDostawy> Dane
        {
            get { return new DaneObiektow<SposobDostawy>(() => baza.SposobyDostaw); }
        }

        public ISposobDostawy Utworz()
        {
            return new ObiektSposobuDostawy(baza, new SposobDostawy());
        }
    }

    internal class ObiektSposobuDostawy : ObiektBiznesowy<SposobDostawy>, ISposobDostawy
    {
        public ObiektSposobuDostawy(Baza baza, SposobDostawy dane) : base(baza, baza.SposobyDostaw, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", s => s.Nazwa);
        }
    }

    public interface IFunkcjaRozdzielajacaRabatNaPozycje
    {
        decimal WyliczRabatBrutto(DokumentZK dokument, decimal kwotaDocelowa);

        void RozdzielRabatNaPozycje(IZamowienieOdKlienta zamowienie, decimal rabatBrutto);
    }

    public interface IFabrykaFunkcjiRozdzielajacychRabatNaPozycje
    {
        /// <summary>
        /// Null for an unknown function.
        /// </summary>
        IFunkcjaRozdzielajacaRabatNaPozycje Znajdz(Guid id);
    }

    internal class FabrykaFunkcjiRozdzielajacychRabatNaPozycje : IFabrykaFunkcjiRozdzielajacychRabatNaPozycje
    {
        private static readonly Guid Proporcjonalnie = new Guid("EA786A35-1868-4F9B-8B6E-D132D992B02B");

        public IFunkcjaRozdzielajacaRabatNaPozycje Znajdz(Guid id)
        {
            return id == Proporcjonalnie ? new RabatProporcjonalny() : null;
        }
    }

    /// <summary>
    /// Spreads a gross discount over the rows in proportion to their gross value; the last row
    /// takes what rounding leaves.
    /// </summary>
    internal class RabatProporcjonalny : IFunkcjaRozdzielajacaRabatNaPozycje
    {
        public decimal WyliczRabatBrutto(DokumentZK dokument, decimal kwotaDocelowa)
        {
            dokument.PrzeliczSume();
            return dokument.KwotaDoZaplaty - kwotaDocelowa;
        }

        public void RozdzielRabatNaPozycje(IZamowienieOdKlienta zamowienie, decimal rabatBrutto)
        {
            List<PozycjaDokumentu> pozycje = zamowienie.Dane.Pozycje.ToList();
            decimal suma = pozycje.Sum(p => p.Ilosc * p.Cena.BruttoPoRabacie);
            if (pozycje.Count == 0 || suma == 0)
            {
                return;
            }
            decimal rozdzielono = 0;
            for (int i = 0; i < pozycje.Count; i++)
            {
                PozycjaDokumentu p = pozycje[i];
                decimal wartosc = p.Ilosc * p.Cena.BruttoPoRabacie;
                decimal udzial = i < pozycje.Count - 1 ? Math.Round(rabatBrutto * wartosc / suma, 2, MidpointRounding.AwayFromZero) : rabatBrutto - rozdzielono;
                rozdzielono += udzial;
                p.Cena.BruttoPoRabacie = Math.Round((wartosc - udzial) / p.Ilosc, 2, MidpointRounding.AwayFromZero);
            }
            zamowienie.Dane.PrzeliczSume();
        }
    }
}

namespace InsERT.Moria.Kasa
{
    public interface IFormyPlatnosci
    {
        DaneObiektow<FormaPlatnosci> Dane { get; }
    }

    internal class FormyPlatnosci : IFormyPlatnosci
    {
        private readonly Baza baza;

        public FormyPlatnosci(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<FormaPlatnosci> Dane
        {
            get { return new DaneObiektow<FormaPlatnosci>(() => baza.FormyPlatnosci); }
        }
    }

    public interface ITypyPlatnosci
    {
    }

    internal class TypyPlatnosci : ITypyPlatnosci
    {
    }
}

namespace InsERT.Moria.Flagi
{
    public interface IFlagiWlasne
    {
        DaneObiektow<FlagaWlasna> Dane { get; }

        IFlagaWlasna Utworz();

        IFlagaWlasna Znajdz(FlagaWlasna flaga);
    }

    public interface IFlagaWlasna : IObiektBiznesowy
    {
        FlagaWlasna Dane { get; }
    }

    internal class FlagiWlasne : IFlagiWlasne
    {
        private readonly Baza baza;

        public FlagiWlasne(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<FlagaWlasna> Dane
        {
            get { return new DaneObiektow<FlagaWlasna>(() => baza.FlagiWlasne); }
        }

        public IFlagaWlasna Utworz()
        {
            return new ObiektFlagi(baza, new FlagaWlasna());
        }

        public IFlagaWlasna Znajdz(FlagaWlasna flaga)
        {
            return flaga != null && baza.FlagiWlasne.Contains(flaga) ? new ObiektFlagi(baza, flaga) : null;
        }
    }

    internal class ObiektFlagi : ObiektBiznesowy<FlagaWlasna>, IFlagaWlasna
    {
        public ObiektFlagi(Baza baza, FlagaWlasna dane) : base(baza, baza.FlagiWlasne, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", f => f.Nazwa);
        }
    }
}

namespace InsERT.Moria.Waluty
{
    public interface IWaluty
    {
        DaneObiektow<Waluta> Dane { get; }
    }

    internal class Waluty : IWaluty
    {
        private readonly Baza baza;

        public Waluty(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<Waluta> Dane
        {
            get { return new DaneObiektow<Waluta>(() => baza.Waluty); }
        }
    }
}

namespace InsERT.Moria.ModelOrganizacyjny
{
    public interface IMagazyny
    {
        DaneObiektow<Magazyn> Dane { get; }
    }

    internal class Magazyny : IMagazyny
    {
        private readonly Baza baza;

        public Magazyny(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<Magazyn> Dane
        {
            get { return new DaneObiektow<Magazyn>(() => baza.Magazyny); }
        }
    }
}
