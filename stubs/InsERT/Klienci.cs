// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): customers and other parties,
// countries, contact kinds and trade transactions, over in-memory data.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Klienci
{
    public interface IPodmioty
    {
        DanePodmiotow Dane { get; }

        IPodmiot UtworzFirme();

        IPodmiot Znajdz(Podmiot podmiot);

        /// <summary>
        /// Null when the company has no own-company record.
        /// </summary>
        IMojaFirma ZnajdzMojaFirme();
    }

    public interface IPodmiot : IObiektBiznesowy
    {
        Podmiot Dane { get; }

        /// <summary>
        /// Null asks for the basic address, which a party without one gets as its main address.
        /// </summary>
        AdresPodmiotu DodajAdres(object rodzajAdresu);
    }

    public interface IMojaFirma : IObiektBiznesowy
    {
        Podmiot Dane { get; }
    }

    public class DanePodmiotow : DaneObiektow<Podmiot>
    {
        private readonly Baza baza;

        internal DanePodmiotow(Baza baza) : base(() => baza.Podmioty)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Compares numbers without separators.
        /// </summary>
        public IEnumerable<Podmiot> WyszukajWgNIP(string nip)
        {
            string szukany = new string((nip ?? "").Where(char.IsLetterOrDigit).ToArray());
            return baza.Podmioty.Where(p => szukany != "" && string.Equals(p.NIPSformatowany, szukany, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    internal class Podmioty : IPodmioty
    {
        private readonly Baza baza;

        public Podmioty(Baza baza)
        {
            this.baza = baza;
        }

        public DanePodmiotow Dane
        {
            get { return new DanePodmiotow(baza); }
        }

        public IPodmiot UtworzFirme()
        {
            return new ObiektPodmiotu(baza, new Podmiot { DomyslnaTransakcjaHandlowaSprzedaz = baza.TransakcjeHandlowe[0], DomyslnaTransakcjaHandlowaZakup = baza.TransakcjeHandlowe[0] });
        }

        public IPodmiot Znajdz(Podmiot podmiot)
        {
            return podmiot != null && baza.Podmioty.Contains(podmiot) ? new ObiektPodmiotu(baza, podmiot) : null;
        }

        public IMojaFirma ZnajdzMojaFirme()
        {
            Podmiot p = baza.Podmioty.FirstOrDefault(x => x.JestMojaFirma());
            return p != null ? new ObiektPodmiotu(baza, p) : null;
        }
    }

    internal class ObiektPodmiotu : ObiektBiznesowy<Podmiot>, IPodmiot, IMojaFirma
    {
        public ObiektPodmiotu(Baza baza, Podmiot dane) : base(baza, baza.Podmioty, dane)
        {
        }

        public AdresPodmiotu DodajAdres(object rodzajAdresu)
        {
            AdresPodmiotu adres = new AdresPodmiotu();
            if (Dane.AdresPodstawowy == null)
            {
                Dane.AdresPodstawowy = adres;
            }
            return adres;
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Sygnatura", Dane.Sygnatura?.PelnaSygnatura);
            Unikalne(bledy, "Sygnatura", p => p.Sygnatura?.PelnaSygnatura);
            Wymagane(bledy, "NazwaSkrocona", Dane.NazwaSkrocona);
            if (Dane.Kontakty.Any(k => k.Rodzaj == null))
            {
                bledy.Add(new BladDanych("Kontakty", "Kontakt bez rodzaju."));
            }
        }
    }

    public interface IPanstwa
    {
        DaneObiektow<Panstwo> Dane { get; }

        DaneDomyslnePanstw DaneDomyslne { get; }

        IPanstwo Utworz();
    }

    public interface IPanstwo : IObiektBiznesowy
    {
        Panstwo Dane { get; }
    }

    public class DaneDomyslnePanstw
    {
        private readonly Baza baza;

        internal DaneDomyslnePanstw(Baza baza)
        {
            this.baza = baza;
        }

        public Panstwo PL
        {
            get { return baza.Panstwa.First(p => p.KodPanstwaUE == "PL"); }
        }
    }

    internal class Panstwa : IPanstwa
    {
        private readonly Baza baza;

        public Panstwa(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<Panstwo> Dane
        {
            get { return new DaneObiektow<Panstwo>(() => baza.Panstwa); }
        }

        public DaneDomyslnePanstw DaneDomyslne
        {
            get { return new DaneDomyslnePanstw(baza); }
        }

        public IPanstwo Utworz()
        {
            return new ObiektPanstwa(baza, new Panstwo());
        }
    }

    internal class ObiektPanstwa : ObiektBiznesowy<Panstwo>, IPanstwo
    {
        public ObiektPanstwa(Baza baza, Panstwo dane) : base(baza, baza.Panstwa, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Nazwa", Dane.Nazwa);
            Unikalne(bledy, "Nazwa", p => p.Nazwa);
        }
    }

    public interface IRodzajeKontaktuDaneDomyslne
    {
        RodzajKontaktu Email { get; }

        RodzajKontaktu Telefon { get; }
    }

    public interface IRodzajeKontaktu
    {
        IRodzajeKontaktuDaneDomyslne DaneDomyslne { get; }
    }

    internal class RodzajeKontaktu : IRodzajeKontaktu, IRodzajeKontaktuDaneDomyslne
    {
        private readonly Baza baza;

        public RodzajeKontaktu(Baza baza)
        {
            this.baza = baza;
        }

        public IRodzajeKontaktuDaneDomyslne DaneDomyslne
        {
            get { return this; }
        }

        public RodzajKontaktu Email
        {
            get { return baza.RodzajeKontaktu.First(r => r.Nazwa == "e-mail"); }
        }

        public RodzajKontaktu Telefon
        {
            get { return baza.RodzajeKontaktu.First(r => r.Nazwa == "telefon"); }
        }
    }

    public interface ITransakcjeHandlowe
    {
        DaneDomyslneTransakcji DaneDomyslne { get; }
    }

    /// <summary>
    /// The first stored transaction is the domestic one.
    /// </summary>
    public class DaneDomyslneTransakcji
    {
        private readonly Baza baza;

        internal DaneDomyslneTransakcji(Baza baza)
        {
            this.baza = baza;
        }

        public TransakcjaHandlowa WewnatrzwspolnotowaDostawaTowarow
        {
            get { return baza.TransakcjeHandlowe[1]; }
        }

        public TransakcjaHandlowa WewnatrzwspolnotoweNabycieTowarow
        {
            get { return baza.TransakcjeHandlowe[2]; }
        }
    }

    internal class TransakcjeHandlowe : ITransakcjeHandlowe
    {
        private readonly Baza baza;

        public TransakcjeHandlowe(Baza baza)
        {
            this.baza = baza;
        }

        public DaneDomyslneTransakcji DaneDomyslne
        {
            get { return new DaneDomyslneTransakcji(baza); }
        }
    }
}
