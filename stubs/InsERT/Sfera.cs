// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP on SQL Server): connecting to a
// company and the handle that hands out managers. Data live in memory, one set per database
// name; a database not seen before starts as a new nexo company.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.Flagi;
using InsERT.Moria.Kasa;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Slowniki;
using InsERT.Moria.Waluty;
using InsERT.Mox.DatabaseAccess;
using InsERT.Mox.Product;
using InsERT.Mox.SlownikiWlasne;

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        internal string Serwer;
        internal string Baza;
        internal bool Zintegrowane;
        internal string Uzytkownik;
        internal string Haslo;

        public static DanePolaczenia Jawne(string serwer, string baza)
        {
            return Jawne(serwer, baza, true, null, null);
        }

        public static DanePolaczenia Jawne(string serwer, string baza, bool zintegrowane, string uzytkownik, string haslo)
        {
            return new DanePolaczenia { Serwer = serwer, Baza = baza, Zintegrowane = zintegrowane, Uzytkownik = uzytkownik, Haslo = haslo };
        }

        internal string ConnectionString()
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.DataSource = Serwer;
            b.InitialCatalog = Baza;
            b.IntegratedSecurity = Zintegrowane;
            if (!Zintegrowane)
            {
                b.UserID = Uzytkownik ?? "";
                b.Password = Haslo ?? "";
            }
            b.ConnectTimeout = 5;
            return b.ConnectionString;
        }
    }

    public class MenedzerPolaczen
    {
        private static readonly ConcurrentDictionary<string, Baza> bazy = new ConcurrentDictionary<string, Baza>(StringComparer.OrdinalIgnoreCase);

        public bool DostepDoUI { get; set; }

        public Uchwyt Polacz(DanePolaczenia dane, ProductId produkt)
        {
            if (dane == null || string.IsNullOrWhiteSpace(dane.Serwer) || string.IsNullOrWhiteSpace(dane.Baza))
            {
                throw new ArgumentException("Nie podano serwera lub bazy podmiotu nexo.");
            }
            // Server name, credentials, produkt and DostepDoUI are all ignored, and no SQL Server
            // is contacted. Any non-blank server and database succeed, and every handle naming the
            // same database, on any server, shares one in-memory Baza for the life of the process.
            // The real Sfera connects to the company's SQL Server database for the chosen product
            // and fails when it cannot.
            return new Uchwyt(bazy.GetOrAdd(dane.Baza, n => new Baza()), dane);
        }
    }

    public static class Sesja
    {
        public static class Polaczenia
        {
            public static DbConnectionFlags PrimaryFlags { get; set; } = DbConnectionFlags.Write;
        }
    }

    public class Uchwyt : IDisposable
    {
        private readonly Dictionary<Type, Func<object>> obiekty;
        private readonly DbConnection polaczenie;
        private bool zalogowany;
        private bool zwolniony;

        internal Uchwyt(Baza baza, DanePolaczenia dane)
        {
            Baza = baza;
            polaczenie = new SqlConnection(dane.ConnectionString());
            obiekty = new Dictionary<Type, Func<object>>
            {
                { typeof(IAsortymenty), () => new Asortymenty.Asortymenty(baza) },
                { typeof(IModele), () => new Modele(baza) },
                { typeof(IWlasciwosci), () => new Wlasciwosci(baza) },
                { typeof(ICechyAsortymentu), () => new CechyAsortymentu(baza) },
                { typeof(IGrupyAsortymentu), () => new GrupyAsortymentu(baza) },
                { typeof(IJednostkiMiar), () => new JednostkiMiar(baza) },
                { typeof(IRodzajeAsortymentu), () => new RodzajeAsortymentu(baza) },
                { typeof(ICenniki), () => new Cenniki(baza) },
                { typeof(IPozycjeCennika), () => new PozycjeCennika(baza) },
                { typeof(IStawkiVat), () => new StawkiVat(baza) },
                { typeof(IPolaWlasne), () => new PolaWlasne.PolaWlasne(baza) },
                { typeof(IZaawansowanePolaWlasne), () => new ZaawansowanePolaWlasne(baza) },
                { typeof(ISlownikiWlasne), () => new Mox.SlownikiWlasne.SlownikiWlasne(baza) },
                { typeof(IPodmioty), () => new Podmioty(baza) },
                { typeof(IPanstwa), () => new Panstwa(baza) },
                { typeof(IRodzajeKontaktu), () => new RodzajeKontaktu(baza) },
                { typeof(ITransakcjeHandlowe), () => new TransakcjeHandlowe(baza) },
                { typeof(IMagazyny), () => new Magazyny(baza) },
                { typeof(IKonfiguracje), () => new Konfiguracje(baza) },
                { typeof(IZamowieniaOdKlientow), () => new ZamowieniaOdKlientow(baza) },
                { typeof(IDokumentySprzedazy), () => new DokumentySprzedazy(baza) },
                { typeof(IStatusyDokumentow), () => new StatusyDokumentow(baza) },
                { typeof(IKategorieDokumentow), () => new KategorieDokumentow(baza) },
                { typeof(ISposobyDostaw), () => new SposobyDostaw(baza) },
                { typeof(IFabrykaFunkcjiRozdzielajacychRabatNaPozycje), () => new FabrykaFunkcjiRozdzielajacychRabatNaPozycje() },
                { typeof(IFormyPlatnosci), () => new FormyPlatnosci(baza) },
                { typeof(ITypyPlatnosci), () => new TypyPlatnosci() },
                { typeof(IFlagiWlasne), () => new FlagiWlasne(baza) },
                { typeof(IWaluty), () => new Waluty.Waluty(baza) },
                { typeof(IDbConnectionFactory), () => new FabrykaPolaczen(dane) }
            };
        }

        internal Baza Baza { get; }

        public T PodajObiektTypu<T>()
        {
            if (zwolniony)
            {
                throw new ObjectDisposedException(nameof(Uchwyt));
            }
            if (!zalogowany)
            {
                throw new InvalidOperationException("Operator nie jest zalogowany.");
            }
            Func<object> tworz;
            if (!obiekty.TryGetValue(typeof(T), out tworz))
            {
                // Only the interfaces in the table built in the constructor are served here, and
                // any other type throws NotSupportedException, whereas the real Sfera hands out
                // many more managers.
                throw new NotSupportedException("Brak obiektu typu " + typeof(T).FullName);
            }
            return (T)tworz();
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            string zapisane;
            return Baza.Operatorzy.TryGetValue(login ?? "", out zapisane) && zapisane == (haslo ?? "");
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            if (zwolniony)
            {
                throw new ObjectDisposedException(nameof(Uchwyt));
            }
            zalogowany = SprawdzHaslo(login, haslo);
            return zalogowany;
        }

        /// <summary>
        /// The connection to the company's SQL Server database; not opened.
        /// </summary>
        public DbConnection PodajPolaczenie()
        {
            return polaczenie;
        }

        public void Dispose()
        {
            zwolniony = true;
            zalogowany = false;
            polaczenie.Dispose();
        }
    }

    /// <summary>
    /// One company's data.
    /// </summary>
    internal class Baza
    {
        private readonly Dictionary<Type, int> ostatnieId = new Dictionary<Type, int>();

        internal readonly object Blokada = new object();
        internal readonly Dictionary<string, string> Operatorzy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Asortyment> Asortymenty = new List<Asortyment>();
        internal readonly List<Model> Modele = new List<Model>();
        internal readonly List<Wlasciwosc> Wlasciwosci = new List<Wlasciwosc>();
        internal readonly List<CechaAsortymentu> Cechy = new List<CechaAsortymentu>();
        internal readonly List<GrupaAsortymentu> Grupy = new List<GrupaAsortymentu>();
        internal readonly List<JednostkaMiary> JednostkiMiary = new List<JednostkaMiary>();
        internal readonly List<RodzajAsortymentu> RodzajeAsortymentu = new List<RodzajAsortymentu>();
        internal readonly List<StawkaVat> StawkiVat = new List<StawkaVat>();
        internal readonly List<Cennik> Cenniki = new List<Cennik>();
        internal readonly List<PozycjaCennika> PozycjeCennika = new List<PozycjaCennika>();
        internal readonly List<Magazyn> Magazyny = new List<Magazyn>();
        internal readonly List<Podmiot> Podmioty = new List<Podmiot>();
        internal readonly List<Panstwo> Panstwa = new List<Panstwo>();
        internal readonly List<RodzajKontaktu> RodzajeKontaktu = new List<RodzajKontaktu>();
        internal readonly List<TransakcjaHandlowa> TransakcjeHandlowe = new List<TransakcjaHandlowa>();
        internal readonly List<Waluta> Waluty = new List<Waluta>();
        internal readonly List<FormaPlatnosci> FormyPlatnosci = new List<FormaPlatnosci>();
        internal readonly List<StatusDokumentu> StatusyDokumentow = new List<StatusDokumentu>();
        internal readonly List<KategoriaDokumentu> KategorieDokumentow = new List<KategoriaDokumentu>();
        internal readonly List<SposobDostawy> SposobyDostaw = new List<SposobDostawy>();
        internal readonly List<FlagaWlasna> FlagiWlasne = new List<FlagaWlasna>();
        internal readonly List<DokumentZK> DokumentyZK = new List<DokumentZK>();
        internal readonly List<DokumentDS> DokumentySprzedazy = new List<DokumentDS>();
        internal readonly List<DefinicjaZaawansowanegoPolaWlasnego> PolaZaawansowane = new List<DefinicjaZaawansowanegoPolaWlasnego>();
        internal readonly Dictionary<string, List<WpisWSlownikuWlasnym>> SlownikiWlasne = new Dictionary<string, List<WpisWSlownikuWlasnym>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// What a new nexo company holds.
        /// </summary>
        internal Baza()
        {
            Operatorzy["Szef"] = "";

            Magazyny.Add(Nowa(new Magazyn { Symbol = "MAG", Nazwa = "Magazyn główny" }));

            Waluty.Add(Nowa(new Waluta { Symbol = "PLN", Nazwa = "złoty polski", Precyzja = 2, PrecyzjaCeny = 2 }));

            Cenniki.Add(Nowa(new Cennik { Tytul = "Cennik podstawowy", Bazowy = true, PoziomCen = Nowa(new PoziomCen()), DataUtworzenia = DateTime.Today, DataZatwierdzenia = DateTime.Today }));

            StawkiVat.Add(Nowa(new StawkaVat { Symbol = "23", Nazwa = "23%", Stawka = 0.23m }));
            StawkiVat.Add(Nowa(new StawkaVat { Symbol = "0", Nazwa = "0%", Stawka = 0m }));

            JednostkiMiary.Add(Nowa(new JednostkaMiary { Symbol = "szt.", Nazwa = "sztuka", Precyzja = 0 }));
            JednostkiMiary.Add(Nowa(new JednostkaMiary { Symbol = "kg", Nazwa = "kilogram", Precyzja = 3 }));
            JednostkiMiary.Add(Nowa(new JednostkaMiary { Symbol = "g", Nazwa = "gram", Precyzja = 0 }));
            JednostkiMiary.Add(Nowa(new JednostkaMiary { Symbol = "cm", Nazwa = "centymetr", Precyzja = 1 }));
            JednostkiMiary.Add(Nowa(new JednostkaMiary { Symbol = "m", Nazwa = "metr", Precyzja = 2 }));

            RodzajeAsortymentu.Add(Nowa(new RodzajAsortymentu { Nazwa = "Towar" }));
            RodzajeAsortymentu.Add(Nowa(new RodzajAsortymentu { Nazwa = "Usługa", Usluga = true }));

            StatusyDokumentow.Add(Nowa(new StatusDokumentu { Nazwa = "Bez rezerwacji" }));
            StatusyDokumentow.Add(Nowa(new StatusDokumentu { Nazwa = "Częściowa rezerwacja dostawy" }));
            StatusyDokumentow.Add(Nowa(new StatusDokumentu { Nazwa = "Rezerwacja dostawy" }));
            StatusyDokumentow.Add(Nowa(new StatusDokumentu { Nazwa = "Rezerwacja stanu" }));

            KategorieDokumentow.Add(Nowa(new KategoriaDokumentu { Nazwa = "Sprzedaż" }));

            FormyPlatnosci.Add(Nowa(new FormaPlatnosci { Nazwa = "Gotówka" }));
            FormyPlatnosci.Add(Nowa(new FormaPlatnosci { Nazwa = "Karta" }));
            FormyPlatnosci.Add(Nowa(new FormaPlatnosci { Nazwa = "Przelew", TypPlatnosci = new TypPlatnosci { Odroczony = true } }));

            Panstwa.Add(Nowa(new Panstwo { Nazwa = "Polska", CzlonekUE = true, KodPanstwaUE = "PL" }));

            RodzajeKontaktu.Add(Nowa(new RodzajKontaktu { Nazwa = "e-mail" }));
            RodzajeKontaktu.Add(Nowa(new RodzajKontaktu { Nazwa = "telefon" }));

            TransakcjeHandlowe.Add(Nowa(new TransakcjaHandlowa()));
            TransakcjeHandlowe.Add(Nowa(new TransakcjaHandlowa()));
            TransakcjeHandlowe.Add(Nowa(new TransakcjaHandlowa()));

            Podmiot mojaFirma = Nowa(new Podmiot { MojaFirma = true, NazwaSkrocona = "Moja firma" });
            mojaFirma.Sygnatura.PelnaSygnatura = "Moja firma";
            mojaFirma.Firma.Nazwa = "Moja firma";
            mojaFirma.AdresPodstawowy = new AdresPodmiotu { Nazwa = "Moja firma", Panstwo = Panstwa[0] };
            Podmioty.Add(mojaFirma);
        }

        internal int NoweId(Type typ)
        {
            lock (Blokada)
            {
                int id;
                ostatnieId.TryGetValue(typ, out id);
                ostatnieId[typ] = ++id;
                return id;
            }
        }

        private E Nowa<E>(E encja) where E : Encja
        {
            encja.Id = NoweId(typeof(E));
            return encja;
        }

        internal Waluta WalutaPodstawowa
        {
            get { return Waluty[0]; }
        }
    }

    /// <summary>
    /// A manager's view of the stored records; each call takes a snapshot.
    /// </summary>
    public class DaneObiektow<E>
    {
        private readonly Func<IEnumerable<E>> zrodlo;

        internal DaneObiektow(Func<IEnumerable<E>> zrodlo)
        {
            this.zrodlo = zrodlo;
        }

        public IEnumerable<E> Wszystkie()
        {
            return zrodlo().ToList();
        }
    }
}
