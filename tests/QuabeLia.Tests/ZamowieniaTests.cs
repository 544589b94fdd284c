/*
 * Tests that a shop order is imported into nexo documents and then found again, mostly through
 * Importuj. Importuj runs NexoHelper.Zamowienia in a fixed order: prepare a document, add rows,
 * add the carrier service, set flag, delivery, payment and status, and save last. The shared
 * Start() adds the KUB-1 item and the "W realizacji" flag, and the tests need both. Other tests
 * cover duplicate orders, unknown items, importing flags, a sales document without a currency, and
 * an unknown flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.Flagi;
using InsERT.Moria.ModelDanych;
using LinkerObjects;
using QuabeLia;
using Xunit;

namespace QuabeLia.Tests
{
    public class ZamowieniaTests
    {
        private static LinkerOrder Zamowienie()
        {
            // The amounts fit together: 3 items at 12.3 gross plus 12.3 gross carriage give the
            // 49.2 paid.
            LinkerOrder z = new LinkerOrder { ShopID = 501, Note = "Szybko", Date = new DateTime(2026, 12, 1), PaymentType = "Przelew", Carrier = "Kurier", CarrierCostsNetto = 10m, CarrierCostsBrutto = 12.3m, TotalPaidBrutto = 49.2m };
            z.Customer.ShopID = 7;
            z.Customer.Email = "jan@example.com";
            z.Customer.Address = new LinkerAddress { Name = "Jan Kowalski", Name1Line = "Długa", StreetNumber = "1", City = "Kraków", PostCode = "30-001", Country = "PL", Phone = "123456789" };
            z.DeliveryAddress = new LinkerAddress { Name = "Jan Kowalski", Name1Line = "Długa 1", City = "Kraków", PostCode = "30-001", Country = "Polska" };
            z.Products.Add(new LinkerOrderRow { Product = new LinkerProductOnOrder { Reference = "KUB-1", Name = "Kubek" }, Quantity = 3, UnitPriceNetto_NoDiscount = 10m, UnitPriceNetto_WithDiscount = 10m, UnitPriceBrutto_WithDiscount = 12.3m });
            return z;
        }

        /// <summary>
        /// The steps the order tab takes for one shop order.
        /// </summary>
        private static int Importuj(LinkerOrder z)
        {
            // Przygotuj has to come first, because the later calls all work on the document it
            // prepares.
            NexoHelper.Zamowienia.Przygotuj(z, ERodzajDokumentu.ZamowienieOdbiorcy);
            foreach (LinkerOrderRow w in z.Products)
            {
                int idTw = NexoHelper.Towary.CzyIstnieje(w.Product);
                // Rows whose item is not found (id -1) are skipped, since DodajPozycje throws for
                // an unknown item.
                if (idTw > 0)
                {
                    NexoHelper.Zamowienia.DodajPozycje(idTw, w);
                }
            }
            // With no rows added, the draft is thrown away and 0 is returned, so no empty document
            // is saved.
            if (NexoHelper.Zamowienia.IlePozycji() == 0)
            {
                NexoHelper.Zamowienia.Skasuj();
                return 0;
            }
            int idUslugi = NexoHelper.Towary.CzyIstnieje(z.Carrier, ERozpoznaj_TowaryWg.Nazwa);
            // The carrier is looked up by name first. A new service with an "eL:" symbol is
            // created only if the lookup gives -1.
            if (idUslugi < 0)
            {
                idUslugi = NexoHelper.Towary.DodajUsluge("eL:" + z.Carrier, z.Carrier, 0);
            }
            NexoHelper.Zamowienia.DodajPozycje(idUslugi, 1, z.CarrierCostsNetto, z.CarrierCostsBrutto);
            NexoHelper.Zamowienia.PrzypiszFlage("W realizacji");
            NexoHelper.Zamowienia.DodajAdresDostawy(z);
            NexoHelper.Zamowienia.UstawKwoteDoZaplaty(z.TotalPaidBrutto);
            // The payment is split into the 20 passed here and the rest of the amount due: 49.2 -
            // 20 = 29.2.
            NexoHelper.Zamowienia.DodajFormePlatnosci(z, 20m);
            NexoHelper.Zamowienia.UstawStatusZK("Rezerwacja stanu");
            // Zapisz returns the id of the new document, or 0 when it is refused.
            return NexoHelper.Zamowienia.Zapisz(z);
        }

        private static void Start()
        {
            Nexo.Start();
            NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            // The flag has to exist before Importuj assigns it, because an unknown flag makes
            // PrzypiszFlage throw.
            NexoHelper.Zamowienia.ImportujFlagi(new List<LinkerOrderState> { new LinkerOrderState { StateName = "W realizacji", ColorCode = "#1A2B3C" } });
        }

        [Fact]
        public void Zapisz_ZkZKlientemPozycjamiDostawaPlatnosciaStatusemIFlaga()
        {
            Start();

            int id = Importuj(Zamowienie());

            Assert.True(id > 0);
            DokumentZK zk = NexoHelper.Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Single();
            Assert.Equal(id, zk.Id);
            Assert.Equal("Jan Kowalski", zk.Podmiot.NazwaSkrocona);
            // There are two rows: the product row and the carrier service row.
            Assert.Equal(2, zk.Pozycje.Count);
            Assert.Equal(49.2m, zk.KwotaDoZaplaty);
            Assert.Equal("Kurier", zk.SposobDostawy.Nazwa);
            // The delivery address has no street number, so the second address line ends with the
            // space that was meant to come before it.
            Assert.Equal("Długa 1 ", zk.MiejsceDostawy.Linia2);
            Assert.Equal("Polska", zk.MiejsceDostawy.Panstwo.Nazwa);
            Assert.Equal(new[] { 20m, 29.2m }, zk.PlatnosciDokumentow.Select(p => p.KwotaPlatnosci));
            Assert.Equal("Rezerwacja stanu", zk.StatusDokumentu.Nazwa);
            // Sklep nie podaje indeksu zamówienia, więc w uwagach nie ma pustej linii "Indeks: ".
            Assert.Equal("Szybko\nForma płatności: Przelew", zk.Uwagi);

            // Looking the order up by its shop id returns the full internal number of the saved
            // document.
            Assert.Equal(zk.NumerWewnetrzny.PelnaSygnatura, NexoHelper.Zamowienia.CzyIstnieje("501"));
            LinkerOrder znalezione = Assert.Single(NexoHelper.Zamowienia.ZamowieniaModyfikowanePo(DateTime.MinValue));
            Assert.Equal(501, znalezione.ShopID);
            Assert.Equal(id, znalezione.ErpID);
            Assert.Equal("W realizacji", NexoHelper.Zamowienia.PobierzStatusFlaga(id));
        }

        [Fact]
        public void Zapisz_DrugiRazToSamoZamowienieOdrzucone()
        {
            Start();
            Importuj(Zamowienie());

            // The second import of the same ShopID is refused. It returns 0, saves no second
            // document and writes a log entry saying the order exists.
            int id = Importuj(Zamowienie());

            Assert.Equal(0, id);
            Assert.Single(NexoHelper.Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie());
            Assert.Contains(Nexo.Logi, l => l.Wiadomosc.Contains("już istnieje"));
        }

        [Fact]
        public void Pozycja_TowaruBrakWNexo()
        {
            Start();
            LinkerOrder z = Zamowienie();
            z.Products[0].Product.Reference = "BRAK-1";

            Assert.Equal(-1, NexoHelper.Towary.CzyIstnieje(z.Products[0].Product));
            NexoHelper.Zamowienia.Przygotuj(z);
            // Adding a row with id -1 throws. Through Importuj, the same order ends with nothing
            // saved.
            Assert.ThrowsAny<Exception>(() => NexoHelper.Zamowienia.DodajPozycje(-1, z.Products[0]));
            Assert.Equal(0, Importuj(z));
            Assert.Empty(NexoHelper.Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie());
        }

        [Fact]
        public void ImportujFlagi_KoloryIPomijanieIstniejacych()
        {
            Start();

            // "w REALIZACJI" matches the existing flag despite the case, so it is skipped and
            // keeps its first color. "Wysłane" is new.
            NexoHelper.Zamowienia.ImportujFlagi(new List<LinkerOrderState>
            {
                new LinkerOrderState { StateName = "w REALIZACJI", ColorCode = "#000000" },
                new LinkerOrderState { StateName = "Wysłane", ColorCode = "zielony" }
            });

            List<FlagaWlasna> flagi = NexoHelper.Sfera.PodajObiektTypu<IFlagiWlasne>().Dane.Wszystkie().ToList();
            Assert.Equal(2, flagi.Count);
            // A six-digit color gets a full alpha "FF" in front, so "#1A2B3C" is stored as
            // "#FF1A2B3C".
            Assert.Equal("#FF1A2B3C", flagi.Single(f => f.Nazwa == "W realizacji").Kolor);
            // A color text that cannot be read as hex is stored as opaque white.
            Assert.Equal("#FFFFFFFF", flagi.Single(f => f.Nazwa == "Wysłane").Kolor);
        }

        [Fact]
        public void DokumentySprzedazy_ZamowienieBezWaluty()
        {
            Start();
            LinkerOrder z = Zamowienie();
            // Without a currency, the sales document must still save and return an id above 0.
            z.Currency = null;
            z.ErpInvoiceNumber = 12;
            NexoHelper.DokumentySprzedazy.Przygotuj(z);
            NexoHelper.DokumentySprzedazy.DodajPozycje(NexoHelper.Towary.CzyIstnieje(z.Products[0].Product), z.Products[0]);

            NexoHelper.DokumentySprzedazy.DodajFormePlatnosci(z, 0m);

            Assert.True(NexoHelper.DokumentySprzedazy.Zapisz(z) > 0);
        }

        [Fact]
        public void PrzypiszFlage_NieznanaFlagaRzuca()
        {
            Start();
            NexoHelper.Zamowienia.Przygotuj(Zamowienie());

            // A flag name that was never imported makes PrzypiszFlage throw.
            Assert.ThrowsAny<Exception>(() => NexoHelper.Zamowienia.PrzypiszFlage("Nieznana"));
        }
    }
}
