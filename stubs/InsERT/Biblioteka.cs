// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): pictures and other media kept with
// items and models, price lists and VAT rates, over in-memory data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe
{
    internal interface IZMediami
    {
        ICollection<MediaDokumentElement> Media { get; }
    }

    public interface IMediaDokument
    {
        MediaDokument Dane { get; }
    }

    internal class ObiektMediaDokumentu : IMediaDokument
    {
        public ObiektMediaDokumentu(MediaDokument dane)
        {
            Dane = dane;
        }

        public MediaDokument Dane { get; }
    }

    /// <summary>
    /// The media of one item or model, seen as documents; changes go to its MediaDokumenty.
    /// </summary>
    public class MediaDokumentyObiektu : IEnumerable<MediaDokument>
    {
        private readonly ICollection<MediaDokumentElement> elementy;

        internal MediaDokumentyObiektu(ICollection<MediaDokumentElement> elementy)
        {
            this.elementy = elementy;
        }

        public int Count
        {
            get { return elementy.Count; }
        }

        public void Add(MediaDokument dokument)
        {
            if (!elementy.Any(e => ReferenceEquals(e.MediaDokument, dokument)))
            {
                elementy.Add(new MediaDokumentElement { MediaDokument = dokument });
            }
        }

        public void UstawZdjecieGlowne(MediaDokument dokument)
        {
            Add(dokument);
            foreach (MediaDokumentElement e in elementy)
            {
                e.ZdjecieGlowne = ReferenceEquals(e.MediaDokument, dokument);
            }
        }

        public IMediaDokument ImportujMediaDokument(byte[] dane, string nazwa, string kategoria)
        {
            if (dane == null || dane.Length == 0)
            {
                throw new ArgumentException("Brak danych dokumentu " + nazwa);
            }
            MediaDokument dokument = new MediaDokument { DokumentZawartosc = new DokumentZawartosc { Dane = dane } };
            Add(dokument);
            return new ObiektMediaDokumentu(dokument);
        }

        public IEnumerator<MediaDokument> GetEnumerator()
        {
            return elementy.Select(e => e.MediaDokument).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class RozszerzeniaMediow
    {
        /// <summary>
        /// Null for an object that keeps no media.
        /// </summary>
        public static MediaDokumentyObiektu MediaDokumenty(this IObiektBiznesowy obiekt)
        {
            IZMediami zMediami = obiekt as IZMediami;
            return zMediami != null ? new MediaDokumentyObiektu(zMediami.Media) : null;
        }
    }
}

namespace InsERT.Moria.CennikiICeny
{
    public interface ICenniki
    {
        DaneObiektow<Cennik> Dane { get; }
    }

    internal class Cenniki : ICenniki
    {
        private readonly Baza baza;

        public Cenniki(Baza baza)
        {
            this.baza = baza;
        }

        public DaneObiektow<Cennik> Dane
        {
            get { return new DaneObiektow<Cennik>(() => baza.Cenniki); }
        }
    }

    public interface IPozycjeCennika
    {
        IPozycjaCennika Znajdz(PozycjaCennika pozycja);
    }

    public interface IPozycjaCennika : IObiektBiznesowy
    {
        PozycjaCennika Dane { get; }
    }

    internal class PozycjeCennika : IPozycjeCennika
    {
        private readonly Baza baza;

        public PozycjeCennika(Baza baza)
        {
            this.baza = baza;
        }

        public IPozycjaCennika Znajdz(PozycjaCennika pozycja)
        {
            return pozycja != null && baza.PozycjeCennika.Contains(pozycja) ? new ObiektPozycjiCennika(baza, pozycja) : null;
        }
    }

    internal class ObiektPozycjiCennika : ObiektBiznesowy<PozycjaCennika>, IPozycjaCennika
    {
        public ObiektPozycjiCennika(Baza baza, PozycjaCennika dane) : base(baza, baza.PozycjeCennika, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            if (Dane.CenaNetto < 0)
            {
                bledy.Add(new BladDanych("CenaNetto", "Cena nie może być ujemna."));
            }
        }
    }
}

namespace InsERT.Moria.Slowniki
{
    public interface IStawkiVat
    {
        DaneDomyslneStawekVat DaneDomyslne { get; }

        IStawkaVat Utworz();

        IStawkaVat Znajdz(string symbol);
    }

    public interface IStawkaVat : IObiektBiznesowy
    {
        StawkaVat Dane { get; }
    }

    public class DaneDomyslneStawekVat
    {
        private readonly Baza baza;

        internal DaneDomyslneStawekVat(Baza baza)
        {
            this.baza = baza;
        }

        public StawkaVat Stawka23
        {
            get { return baza.StawkiVat.First(s => s.Symbol == "23"); }
        }

        public StawkaVat Stawka0
        {
            get { return baza.StawkiVat.First(s => s.Symbol == "0"); }
        }
    }

    internal class StawkiVat : IStawkiVat
    {
        private readonly Baza baza;

        public StawkiVat(Baza baza)
        {
            this.baza = baza;
        }

        public DaneDomyslneStawekVat DaneDomyslne
        {
            get { return new DaneDomyslneStawekVat(baza); }
        }

        public IStawkaVat Utworz()
        {
            return new ObiektStawkiVat(baza, new StawkaVat());
        }

        public IStawkaVat Znajdz(string symbol)
        {
            StawkaVat s = baza.StawkiVat.FirstOrDefault(x => string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            return s != null ? new ObiektStawkiVat(baza, s) : null;
        }
    }

    internal class ObiektStawkiVat : ObiektBiznesowy<StawkaVat>, IStawkaVat
    {
        public ObiektStawkiVat(Baza baza, StawkaVat dane) : base(baza, baza.StawkiVat, dane)
        {
        }

        protected override void Waliduj(List<BladDanych> bledy)
        {
            Wymagane(bledy, "Symbol", Dane.Symbol);
            Unikalne(bledy, "Symbol", s => s.Symbol);
            if (Dane.Stawka < 0 || Dane.Stawka >= 1)
            {
                bledy.Add(new BladDanych("Stawka", "Stawka VAT poza zakresem."));
            }
        }
    }
}
