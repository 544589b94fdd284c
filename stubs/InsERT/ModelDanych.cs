// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): the data model's entities, held in
// memory. Navigations that have two sides keep both sides in step.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InsERT.Moria.ModelDanych
{
    public abstract class Encja
    {
        public int Id { get; internal set; }

        /// <summary>
        /// Values of advanced custom fields, by the field's name in the database.
        /// </summary>
        internal readonly Dictionary<string, object> PolaZaawansowane = new Dictionary<string, object>();
    }

    /// <summary>
    /// A collection that tells the other side of a navigation when an item comes or goes; an item
    /// is held once.
    /// </summary>
    internal class Kolekcja<T> : Collection<T>
    {
        private readonly Action<T> dodano;
        private readonly Action<T> usunieto;

        public Kolekcja(Action<T> dodano = null, Action<T> usunieto = null)
        {
            this.dodano = dodano;
            this.usunieto = usunieto;
        }

        protected override void InsertItem(int index, T item)
        {
            // Unlike Collection<T>, which stores duplicates, an item already held is dropped here
            // without calling dodano. This is what ends the two-sided updates: for example,
            // Asortyment.Cechy.Add(c) calls c.Asortymenty.Add(this), which calls Cechy.Add(c)
            // again, and that call stops here.
            if (Contains(item))
            {
                return;
            }
            base.InsertItem(index, item);
            dodano?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            T stary = this[index];
            base.SetItem(index, item);
            usunieto?.Invoke(stary);
            dodano?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            T stary = this[index];
            base.RemoveItem(index);
            usunieto?.Invoke(stary);
        }

        protected override void ClearItems()
        {
            List<T> stare = this.ToList();
            base.ClearItems();
            foreach (T s in stare)
            {
                usunieto?.Invoke(s);
            }
        }
    }

    public class Sygnatura
    {
        public string PelnaSygnatura { get; set; } = "";
    }

    public class Naglowek
    {
        public DateTimeOffset Zmieniono { get; set; } = DateTimeOffset.Now;
    }

    // ---------- asortyment ----------

    public class RodzajAsortymentu : Encja
    {
        internal bool Usluga;

        public string Nazwa { get; set; } = "";

        public bool CzyUsluga()
        {
            return Usluga;
        }
    }

    public class PolaWlasneAsortymentu
    {
        public string PoleWlasne1 { get; set; }
        public string PoleWlasne2 { get; set; }
        public string PoleWlasne3 { get; set; }
        public string PoleWlasne4 { get; set; }
        public string PoleWlasne5 { get; set; }
        public string PoleWlasne6 { get; set; }
        public string PoleWlasne7 { get; set; }
        public string PoleWlasne8 { get; set; }
    }

    public class Asortyment : Encja
    {
        private Model model;
        private GrupaAsortymentu grupa;

        public Asortyment()
        {
            Cechy = new Kolekcja<CechaAsortymentu>(c => c.Asortymenty.Add(this), c => c.Asortymenty.Remove(this));
        }

        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string Opis { get; set; } = "";
        public string PelnaCharakterystyka { get; set; } = "";
        public string Uwagi { get; set; } = "";
        public string StronaWWW { get; set; } = "";
        public bool SklepInternetowy { get; set; }
        public bool IsInRecycleBin { get; set; }
        public RodzajAsortymentu Rodzaj { get; set; }
        public Naglowek Naglowek { get; set; } = new Naglowek();
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public StawkaVat StawkaVatKupno { get; set; }
        public decimal CenaEwidencyjna { get; set; }
        public byte SposobRozbiciaNaPartie { get; set; }
        public JednostkaMiaryAsortymentu JednostkaSprzedazy { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; set; }
        public PolaWlasneAsortymentu PolaWlasne { get; set; } = new PolaWlasneAsortymentu();

        /// <summary>
        /// Null while the item holds no advanced custom field value.
        /// </summary>
        public object PolaWlasneAdv2
        {
            get { return PolaZaawansowane.Count > 0 ? PolaZaawansowane : null; }
        }

        public Model Model
        {
            get { return model; }
            set
            {
                if (ReferenceEquals(model, value))
                {
                    return;
                }
                Model stary = model;
                model = value;
                stary?.Asortymenty.Remove(this);
                value?.Asortymenty.Add(this);
            }
        }

        public GrupaAsortymentu Grupa
        {
            get { return grupa; }
            set
            {
                if (ReferenceEquals(grupa, value))
                {
                    return;
                }
                GrupaAsortymentu stara = grupa;
                grupa = value;
                stara?.Asortymenty.Remove(this);
                value?.Asortymenty.Add(this);
            }
        }

        public ICollection<AtrybutPorownywarekInternetowych> AtrybutyPorownywarekInternetowych { get; } = new Kolekcja<AtrybutPorownywarekInternetowych>();
        public ICollection<MediaDokumentElement> MediaDokumenty { get; } = new Kolekcja<MediaDokumentElement>();
        public ICollection<CechaAsortymentu> Cechy { get; }
        public ICollection<PozycjaCennika> PozycjeCennika { get; } = new Kolekcja<PozycjaCennika>();
        public ICollection<StanMagazynowy> StanyMagazynowe { get; } = new Kolekcja<StanMagazynowy>();
        public ICollection<WlasciwoscAsortymentu> WlasciwosciAsortymentu { get; } = new Kolekcja<WlasciwoscAsortymentu>();
        public ICollection<DaneAsortymentuDlaPodmiotu> DaneAsortymentuDlaPodmiotow { get; } = new Kolekcja<DaneAsortymentuDlaPodmiotu>();

        /// <summary>
        /// Every unit the item is kept in; the base unit is one of them.
        /// </summary>
        internal readonly List<JednostkaMiaryAsortymentu> JednostkiMiary = new List<JednostkaMiaryAsortymentu>();

        public DaneAsortymentuDlaPodmiotu DostawcaPodstawowy()
        {
            List<DaneAsortymentuDlaPodmiotu> dostawcy = DaneAsortymentuDlaPodmiotow.Where(d => d.Rola == (int)ERolaPodmiotuAsortymentu.Dostawca).ToList();
            return dostawcy.FirstOrDefault(d => d.Podstawowy) ?? dostawcy.FirstOrDefault();
        }

        public DaneAsortymentuDlaPodmiotu Producent()
        {
            return DaneAsortymentuDlaPodmiotow.FirstOrDefault(d => d.Rola == (int)ERolaPodmiotuAsortymentu.Producent);
        }
    }

    public enum ERolaPodmiotuAsortymentu
    {
        Dostawca = 1,
        Producent = 2
    }

    public class DaneAsortymentuDlaPodmiotu
    {
        internal bool Podstawowy;

        public int Rola { get; set; }
        public Podmiot Podmiot { get; set; }
        public string Symbol { get; set; } = "";
    }

    public enum ETypAtrybutuPorownywarek
    {
        Producent = 0,
        NrKatalogowyProducenta = 1,
        Ean = 2
    }

    public class AtrybutPorownywarekInternetowych
    {
        public byte Typ { get; set; }
        public string Wartosc { get; set; } = "";
    }

    public class Model : Encja
    {
        public Model()
        {
            Asortymenty = new Kolekcja<Asortyment>(a => a.Model = this, a =>
            {
                if (ReferenceEquals(a.Model, this))
                {
                    a.Model = null;
                }
            });
        }

        public string Nazwa { get; set; } = "";
        public string Opis { get; set; } = "";
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();
        public ICollection<Asortyment> Asortymenty { get; }
        public ICollection<MediaDokumentElement> MediaDokumenty { get; } = new Kolekcja<MediaDokumentElement>();
        public ICollection<WlasciwoscModelu> WlasciwosciModelu { get; } = new Kolekcja<WlasciwoscModelu>();
    }

    public class Wlasciwosc : Encja
    {
        public Wlasciwosc()
        {
            CechyAsortymentu = new Kolekcja<CechaAsortymentu>(c => c.Wlasciwosci.Add(this), c => c.Wlasciwosci.Remove(this));
        }

        public string Nazwa { get; set; } = "";
        public string Symbol { get; set; } = "";
        public ICollection<CechaAsortymentu> CechyAsortymentu { get; }
    }

    public class WlasciwoscModelu
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
        public CechaAsortymentu DomyslnaCechaAsortymentu { get; set; }
    }

    public class WlasciwoscAsortymentu
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public ICollection<CechaAsortymentu> CechyAsortymentu { get; } = new Kolekcja<CechaAsortymentu>();
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
    }

    public class CechaAsortymentu : Encja
    {
        public CechaAsortymentu()
        {
            Asortymenty = new Kolekcja<Asortyment>(a => a.Cechy.Add(this), a => a.Cechy.Remove(this));
            Wlasciwosci = new Kolekcja<Wlasciwosc>(w => w.CechyAsortymentu.Add(this), w => w.CechyAsortymentu.Remove(this));
        }

        public string Nazwa { get; set; } = "";
        public ICollection<Asortyment> Asortymenty { get; }
        public ICollection<Wlasciwosc> Wlasciwosci { get; }
    }

    public class GrupaAsortymentu : Encja
    {
        public GrupaAsortymentu()
        {
            Asortymenty = new Kolekcja<Asortyment>(a => a.Grupa = this, a =>
            {
                if (ReferenceEquals(a.Grupa, this))
                {
                    a.Grupa = null;
                }
            });
        }

        public string Nazwa { get; set; } = "";
        public ICollection<Asortyment> Asortymenty { get; }
    }

    // ---------- jednostki, kody, media ----------

    public class JednostkaMiary : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public byte? Precyzja { get; set; }
    }

    public class JednostkaMiaryAsortymentu
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        public JednostkaMiary JednostkaMiaryRozmiaru { get; set; }
        public JednostkaMiary JednostkaMiaryMasy { get; set; }
        public KodKreskowy PodstawowyKodKreskowy { get; set; }
        public ICollection<KodKreskowy> KodyKreskowe { get; } = new Kolekcja<KodKreskowy>();
        public decimal? RozmiarWysokosc { get; set; }
        public decimal? RozmiarSzerokosc { get; set; }
        public decimal? RozmiarDlugosc { get; set; }
        public decimal? Masa { get; set; }
    }

    public class KodKreskowy
    {
        public string Kod { get; set; } = "";
    }

    public class DokumentZawartosc
    {
        public byte[] Dane { get; set; }
    }

    public class DokumentDane
    {
        public DokumentZawartosc DokumentZawartosc { get; set; }
    }

    public class MediaDokument : DokumentDane
    {
    }

    public class MediaDokumentElement
    {
        public MediaDokument MediaDokument { get; set; }
        public bool ZdjecieGlowne { get; set; }
    }

    // ---------- ceny, VAT, stany ----------

    public class StawkaVat : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public decimal Stawka { get; set; }
    }

    public class PoziomCen : Encja
    {
    }

    public class Cennik : Encja
    {
        public string Tytul { get; set; } = "";
        public bool Bazowy { get; set; }
        public PoziomCen PoziomCen { get; set; }
        public DateTime? DataZatwierdzenia { get; set; }
        public DateTime DataUtworzenia { get; set; }
        public DateTime? DataZamkniecia { get; set; }
    }

    public class PozycjaCennika : Encja
    {
        public Cennik Cennik { get; set; }
        public decimal IloscMinAsortymentu { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal CenaKalkulacyjna { get; set; }
        public Waluta WalutaCenyBazowej { get; set; }
    }

    public class Magazyn : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
    }

    public class StanMagazynowy
    {
        public Magazyn Magazyn { get; set; }
        public decimal IloscDostepna { get; set; }
        public decimal IloscZarezerwowanaIlosciowo { get; set; }
        public decimal IloscZarezerwowanaDostawowo { get; set; }
    }

    // ---------- podmioty ----------

    public class Firma
    {
        public string Nazwa { get; set; } = "";
    }

    public class SzczegolyAdresu
    {
        public string Ulica { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
        public string KodPocztowy { get; set; } = "";
    }

    public class AdresPodmiotu
    {
        public string Nazwa { get; set; } = "";
        public SzczegolyAdresu Szczegoly { get; set; } = new SzczegolyAdresu();
        public Panstwo Panstwo { get; set; }
    }

    public class Panstwo : Encja
    {
        public string Nazwa { get; set; } = "";
        public bool CzlonekUE { get; set; }
        public string KodPanstwaUE { get; set; } = "";
    }

    public class RodzajKontaktu : Encja
    {
        public string Nazwa { get; set; } = "";
    }

    public class Kontakt
    {
        public RodzajKontaktu Rodzaj { get; set; }
        public string Wartosc { get; set; } = "";
        public bool Podstawowy { get; set; }
    }

    public class TransakcjaHandlowa : Encja
    {
    }

    public class Podmiot : Encja
    {
        private string nip = "";
        internal bool MojaFirma;

        public Sygnatura Sygnatura { get; set; } = new Sygnatura();
        public string NazwaSkrocona { get; set; } = "";

        /// <summary>
        /// As entered; NIPSformatowany holds the same number with separators dropped.
        /// </summary>
        public string NIP
        {
            get { return nip; }
            set { nip = value ?? ""; }
        }

        public string NIPSformatowany
        {
            get { return new string(nip.Where(char.IsLetterOrDigit).ToArray()); }
        }

        public string NIPUE { get; set; } = "";
        public bool PodatnikUE { get; set; }
        public bool Aktywny { get; set; } = true;
        public bool MozliwoscNegocjacjiCeny { get; set; }
        public Firma Firma { get; set; } = new Firma();
        public ICollection<Kontakt> Kontakty { get; } = new Kolekcja<Kontakt>();
        public AdresPodmiotu AdresPodstawowy { get; set; }
        public TransakcjaHandlowa DomyslnaTransakcjaHandlowaSprzedaz { get; set; }
        public TransakcjaHandlowa DomyslnaTransakcjaHandlowaZakup { get; set; }

        public bool JestMojaFirma()
        {
            return MojaFirma;
        }
    }

    public class AdresHistoria
    {
        public string Nazwa { get; set; } = "";
        public string Linia1 { get; set; } = "";
        public string Linia2 { get; set; } = "";
        public string Linia3 { get; set; } = "";
        public Panstwo Panstwo { get; set; }
    }

    // ---------- dokumenty ----------

    public class NumerDokumentu
    {
        public int Numer { get; set; }
        public string PelnaSygnatura { get; set; } = "";
    }

    public class Waluta : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public byte Precyzja { get; set; }
        public byte PrecyzjaCeny { get; set; }
    }

    public class TypPlatnosci
    {
        public bool Odroczony { get; set; }
    }

    public class FormaPlatnosci : Encja
    {
        public string Nazwa { get; set; } = "";
        public Waluta Waluta { get; set; }
        public TypPlatnosci TypPlatnosci { get; set; } = new TypPlatnosci();
    }

    public class PlatnoscDokumentu
    {
        /// <summary>
        /// 1 prepayment, 2 immediate, 3 deferred.
        /// </summary>
        public byte RodzajPlatnosci { get; set; }
        public FormaPlatnosci FormaPlatnosci { get; set; }
        public decimal KwotaPlatnosci { get; set; }
    }

    public class KategoriaDokumentu : Encja
    {
        public string Nazwa { get; set; } = "";
    }

    public class StatusDokumentu : Encja
    {
        public string Nazwa { get; set; } = "";
    }

    public class SposobDostawy : Encja
    {
        public string Nazwa { get; set; } = "";
    }

    public class FlagaWlasna : Encja
    {
        public string Nazwa { get; set; } = "";
        public string Kolor { get; set; } = "";
        public byte Domena { get; set; }
        public byte Ksztalt { get; set; }
        public bool SzybkaFlaga { get; set; }
    }

    /// <summary>
    /// Setting a net price sets the gross one from the row's VAT rate and the other way round, as
    /// nexo does when a price is typed in.
    /// </summary>
    public class CenaPozycji
    {
        private readonly PozycjaDokumentu pozycja;
        private decimal nettoPrzed;
        private decimal bruttoPrzed;
        private decimal nettoPo;
        private decimal bruttoPo;

        internal CenaPozycji(PozycjaDokumentu pozycja)
        {
            this.pozycja = pozycja;
        }

        private decimal Mnoznik
        {
            get { return 1 + (pozycja.StawkaVat?.Stawka ?? 0); }
        }

        public decimal NettoPrzedRabatem
        {
            get { return nettoPrzed; }
            set { nettoPrzed = value; bruttoPrzed = Math.Round(value * Mnoznik, 2, MidpointRounding.AwayFromZero); }
        }

        public decimal BruttoPrzedRabatem
        {
            get { return bruttoPrzed; }
            set { bruttoPrzed = value; nettoPrzed = Math.Round(value / Mnoznik, 2, MidpointRounding.AwayFromZero); }
        }

        public decimal NettoPoRabacie
        {
            get { return nettoPo; }
            set { nettoPo = value; bruttoPo = Math.Round(value * Mnoznik, 2, MidpointRounding.AwayFromZero); }
        }

        public decimal BruttoPoRabacie
        {
            get { return bruttoPo; }
            set { bruttoPo = value; nettoPo = Math.Round(value / Mnoznik, 2, MidpointRounding.AwayFromZero); }
        }
    }

    public class PozycjaDokumentu
    {
        internal Asortyment Asortyment;
        internal decimal Ilosc;

        public PozycjaDokumentu()
        {
            Cena = new CenaPozycji(this);
        }

        public StawkaVat StawkaVat { get; set; }
        public Waluta WalutaZCennika { get; set; }
        public CenaPozycji Cena { get; }
    }

    /// <summary>
    /// Values of a document's advanced custom fields.
    /// </summary>
    public class EncjaZaawansowanychPolWlasnych
    {
        private readonly Encja encja;

        internal EncjaZaawansowanychPolWlasnych(Encja encja)
        {
            this.encja = encja;
        }

        public object PobierzWartoscPola(string nazwaWlasnosciWBazie)
        {
            object wartosc;
            return encja.PolaZaawansowane.TryGetValue(nazwaWlasnosciWBazie, out wartosc) ? wartosc : null;
        }

        public void UstawWartoscPola(string nazwaWlasnosciWBazie, object wartosc)
        {
            encja.PolaZaawansowane[nazwaWlasnosciWBazie] = wartosc;
        }
    }

    public class DokumentZK : Encja
    {
        /// <summary>
        /// "Przelicz pozycje od brutto".
        /// </summary>
        internal static readonly Guid PrzeliczOdBrutto = new Guid("7995085B-2B24-4020-8607-6085D018B509");

        public NumerDokumentu NumerWewnetrzny { get; set; }
        public string NumerZewnetrzny { get; set; } = "";
        public string Podtytul { get; set; } = "";
        public string Uwagi { get; set; } = "";
        public string MiejsceWydaniaWystawienia { get; set; } = "";
        public DateTime DataWprowadzenia { get; set; } = DateTime.Now;
        public DateTime? TerminRealizacji { get; set; }
        public DateTime? DataSprzedazy { get; set; }
        public Podmiot Podmiot { get; set; }
        public Magazyn Magazyn { get; set; }

        public int MagazynId
        {
            get { return Magazyn?.Id ?? 0; }
        }

        public KategoriaDokumentu KategoriaDokumentu { get; set; }
        public StatusDokumentu StatusDokumentu { get; set; }
        public FlagaWlasna FlagaWlasna { get; set; }
        public Waluta Waluta { get; set; }
        public Guid OperacjePrzeliczaniaPozycji { get; set; } = PrzeliczOdBrutto;
        public decimal KwotaDoZaplaty { get; internal set; }
        public ICollection<PlatnoscDokumentu> PlatnosciDokumentow { get; } = new Kolekcja<PlatnoscDokumentu>();
        public SposobDostawy SposobDostawy { get; set; }
        public byte MiejsceDostawyTyp { get; set; }
        public AdresHistoria MiejsceDostawy { get; set; }
        public ICollection<PozycjaDokumentu> Pozycje { get; } = new Kolekcja<PozycjaDokumentu>();

        public EncjaZaawansowanychPolWlasnych PobierzEncjeZaawansowanychPolWlasnych()
        {
            return new EncjaZaawansowanychPolWlasnych(this);
        }

        /// <summary>
        /// Gross total of the rows: from gross prices, or from net ones when the document is
        /// counted from net.
        /// </summary>
        internal void PrzeliczSume()
        {
            decimal suma = 0;
            foreach (PozycjaDokumentu p in Pozycje)
            {
                if (OperacjePrzeliczaniaPozycji == PrzeliczOdBrutto)
                {
                    suma += Math.Round(p.Ilosc * p.Cena.BruttoPoRabacie, 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    decimal netto = Math.Round(p.Ilosc * p.Cena.NettoPoRabacie, 2, MidpointRounding.AwayFromZero);
                    suma += Math.Round(netto * (1 + (p.StawkaVat?.Stawka ?? 0)), 2, MidpointRounding.AwayFromZero);
                }
            }
            KwotaDoZaplaty = suma;
        }
    }

    public class DokumentDS : Encja
    {
        public NumerDokumentu NumerWewnetrzny { get; set; } = new NumerDokumentu();
        public int MagazynId { get; set; }
    }

    public class WpisWSlownikuWlasnym : Encja
    {
        public string Nazwa { get; set; } = "";
    }
}
