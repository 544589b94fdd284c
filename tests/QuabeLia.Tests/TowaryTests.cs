/*
 * Tests the item operations of NexoHelper.Towary against a store started by Nexo.Start(). They
 * cover adding and finding items by symbol, name and barcode, updates, services, product export,
 * summed stock, modification dates, and the links to groups, attributes and custom fields. Items
 * come from Nexo.Towar or from a LinkerProductBase built by hand. They are usually checked by
 * reading them back through CzyIstnieje or PobierzLinkerProducts. The Single() calls rely on the
 * store holding only the items the test itself added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using LinkerObjects;
using QuabeLia;
using QuabeLia.eLinkerSupport;
using Xunit;

namespace QuabeLia.Tests
{
    public class TowaryTests
    {
        [Fact]
        public void Dodaj_ZnajdujePoSymboluNazwieIEan()
        {
            Nexo.Start();
            LinkerProductBase kubek = Nexo.Towar("KUB-1", "Kubek", 10m);
            kubek.BarCodes.Add("5901234123457");

            int id = NexoHelper.Towary.Dodaj(kubek);

            Assert.True(id > 0);
            // One item is found by each way of matching. The lowercase reference "kub-1" still
            // matches, so matching by reference ignores case. An unknown symbol gives -1.
            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("KUB-1"));
            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("Kubek", ERozpoznaj_TowaryWg.Nazwa));
            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("5901234123457", ERozpoznaj_TowaryWg.KodKreskowy));
            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje(new LinkerProductOnOrder { Reference = "kub-1" }));
            Assert.Equal(-1, NexoHelper.Towary.CzyIstnieje("KUB-2"));
        }

        [Fact]
        public void Dodaj_ZajetySymbolDostajeNumer()
        {
            Nexo.Start();
            NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));

            // The second item asks for a symbol that is already taken, so it is saved under
            // "KUB-1(1)".
            int id = NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek drugi", 12m));

            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("KUB-1(1)"));
        }

        [Fact]
        public void Dodaj_BezNazwyRzucaZBledemNexo()
        {
            Nexo.Start();

            // An empty name is refused when the item is saved. The exception message names the
            // "Nazwa" field, and no item is left behind under the symbol.
            Exception e = Assert.ThrowsAny<Exception>(() => NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "", 10m)));

            Assert.Contains("Nazwa", e.Message);
            Assert.Equal(-1, NexoHelper.Towary.CzyIstnieje("KUB-1"));
        }

        [Fact]
        public void Aktualizuj_ZmieniaNazweICene()
        {
            Nexo.Start();
            int id = NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            LinkerProductBase zmiana = Nexo.Towar("KUB-1", "Kubek duży", 15.5m);

            // The update finds the item by id, not by symbol, so the name and the sell price (10
            // to 15.5) both change on the same record.
            Assert.True(NexoHelper.Towary.Aktualizuj(id, zmiana));

            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("Kubek duży", ERozpoznaj_TowaryWg.Nazwa));
            LinkerProduct wNexo = NexoHelper.Towary.PobierzLinkerProducts().Single();
            Assert.Equal(15.5m, wNexo.ProductData.PriceSell);
        }

        [Fact]
        public void Aktualizuj_NieznanyTowarDajeFalse()
        {
            Nexo.Start();

            // An id with no item behind it gives false rather than throwing.
            Assert.False(NexoHelper.Towary.Aktualizuj(12345, Nexo.Towar("X", "X", 1m)));
        }

        [Fact]
        public void DodajUsluge_MaPodanySymbolIJestUsluga()
        {
            Nexo.Start();

            // The symbol is passed in as given, including the "eL:" prefix. Looking up stock for a
            // service returns -1 rather than a quantity.
            int id = NexoHelper.Towary.DodajUsluge("eL:Kurier", "Kurier", 0);

            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("Kurier", ERozpoznaj_TowaryWg.Nazwa));
            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("eL:Kurier"));
            string nazwa;
            Assert.Equal(-1m, NexoHelper.Towary.PobierzStanSumaryczny(id, new List<string> { "MAG" }, out nazwa));
        }

        [Fact]
        public void PobierzLinkerProducts_TylkoTowaryDoSklepu()
        {
            Nexo.Start();
            NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            LinkerProductBase poza = Nexo.Towar("TAL-1", "Talerz", 20m);
            // An inactive item is left out of the export, so only the mug remains.
            poza.Active = false;
            NexoHelper.Towary.Dodaj(poza);

            List<LinkerProduct> produkty = NexoHelper.Towary.PobierzLinkerProducts();

            LinkerProduct kubek = Assert.Single(produkty);
            Assert.Equal("KUB-1", kubek.ProductData.Reference);
            Assert.Equal(10m, kubek.ProductData.PriceSell);
            // The tax rate 23 and the unit "szt." are the values the exported item is expected to
            // have.
            Assert.Equal(23m, kubek.ProductData.TaxRate);
            Assert.Equal("szt.", kubek.ProductData.Unity);
        }

        [Fact]
        public void PobierzStanSumaryczny_ZRezerwacjamiIBez()
        {
            Nexo.Start();
            int id = NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            // Stock comes from nexo's own warehouse documents; here it is put on the item directly.
            Magazyn mag = NexoHelper.Sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Single();
            using (IAsortyment tw = NexoHelper.Sfera.PodajObiektTypu<IAsortymenty>().Znajdz("KUB-1"))
            {
                // Stock is 10 available, with 3 reserved by quantity and 1 reserved for delivery.
                tw.Dane.StanyMagazynowe.Add(new StanMagazynowy { Magazyn = mag, IloscDostepna = 10, IloscZarezerwowanaIlosciowo = 3, IloscZarezerwowanaDostawowo = 1 });
                Assert.True(tw.Zapisz());
            }
            // "BRAK" names no warehouse, and it must not cause an error in the sum.
            List<string> magazyny = new List<string> { "MAG", "BRAK" };
            string nazwa;

            Assert.Equal(10m, NexoHelper.Towary.PobierzStanSumaryczny(id, magazyny, out nazwa));
            // The name output is built as the item name followed by its symbol in brackets.
            Assert.Equal("Kubek (KUB-1)", nazwa);

            NexoUstawienia.Stany_UwzgledniajRezerwacje = true;
            // With reservations counted, both reserved amounts are subtracted: 10 - 3 - 1 = 6. The
            // setting is changed between the two calls, so both results come from the same stock.
            Assert.Equal(6m, NexoHelper.Towary.PobierzStanSumaryczny(id, magazyny, out nazwa));
        }

        [Fact]
        public void PobierzStanSumaryczny_NieznanyTowarRzucaBrakTowaru()
        {
            Nexo.Start();
            string nazwa;

            Exception e = Assert.ThrowsAny<Exception>(() => NexoHelper.Towary.PobierzStanSumaryczny(999, new List<string> { "MAG" }, out nazwa));
            // The shared Exceptions.BrakTowaru instance is thrown itself, not a new exception that
            // wraps it.
            Assert.Same(Exceptions.BrakTowaru, e);
        }

        [Fact]
        public void OstatniaDataModyfikacji_BezSerweraSqlDajeBiezacyCzas()
        {
            Nexo.Start();
            int id = NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            DateTime przed = DateTime.Now;

            DateTime data = NexoHelper.Towary.OstatniaDataModyfikacji(new List<int> { id });

            // The only check is that the result falls between the moments just before and just
            // after the call.
            Assert.InRange(data, przed, DateTime.Now);
        }

        [Fact]
        public void Dodaj_StawkaVatZTrzemaMiejscamiPoPrzecinku()
        {
            Nexo.Start();
            LinkerProductBase kubek = Nexo.Towar("KUB-1", "Kubek", 10m);
            // A rate written with three decimals must still match the VAT rate with symbol "23".
            kubek.TaxRate = 23.000m;

            NexoHelper.Towary.Dodaj(kubek);

            Asortyment wNexo = NexoHelper.Sfera.PodajObiektTypu<IAsortymenty>().Dane.Wszystkie().Single();
            Assert.Equal("23", wNexo.StawkaVatSprzedaz.Symbol);
        }

        [Fact]
        public void Aktualizuj_PustyKodKreskowyNieNadpisujeKodu()
        {
            Nexo.Start();
            LinkerProductBase kubek = Nexo.Towar("KUB-1", "Kubek", 10m);
            kubek.BarCodes.Add("5901234123457");
            int id = NexoHelper.Towary.Dodaj(kubek);
            LinkerProductBase zmiana = Nexo.Towar("KUB-1", "Kubek", 10m);
            // An empty barcode in the update must leave the existing barcode in place, so the item
            // can still be found by it.
            zmiana.BarCodes.Add("");

            Assert.True(NexoHelper.Towary.Aktualizuj(id, zmiana));

            Assert.Equal(id, NexoHelper.Towary.CzyIstnieje("5901234123457", ERozpoznaj_TowaryWg.KodKreskowy));
        }

        [Fact]
        public void PobierzLinkerProducts_BezObslugiPostepu()
        {
            Nexo.Start();
            // With no progress handler set, the export must still run without an exception.
            NexoHelper.Towary.OnPostepPracZOpisem = null;
            NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));

            Assert.Single(NexoHelper.Towary.PobierzLinkerProducts());
        }

        [Fact]
        public void PobierzLinkerProducts_Stare_PierwszyTowarZAtrybutamiJestWariantem()
        {
            Nexo.Start();
            int m = NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ-M", "Koszulka", 30m));
            int s = NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ-S", "Koszulka", 30m));
            NexoHelper.Towary.DodajCecheDoTowaru(m, "Rozmiar:M");
            NexoHelper.Towary.DodajCecheDoTowaru(s, "Rozmiar:S");

            // The older export groups the two same-named items into one product, and both of their
            // ids end up as combinations.
            LinkerProduct produkt = Assert.Single(NexoHelper.Towary.PobierzLinkerProducts_Stare());

            Assert.Equal(new[] { m, s }, produkt.ErpIdsOfCombinations.OrderBy(x => x));
        }

        [Fact]
        public void NajstarszaDataModyfikacji_ModelBezTowarowBierzeDateTowaru()
        {
            Nexo.Start();
            int id = NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ", "Koszulka", 30m));
            DateTime data = new DateTime(2020, 1, 1, 12, 0, 0);
            // The item gets a fixed modification time first. A model is then built for its symbol,
            // and that model has no variants.
            Assert.True(NexoHelper.Towary.AktualizujDateModyfikacji(id, data));
            Assert.True(NexoHelper.Towary.UzupelnijDaneModelu(new EltarelModel { Symbol = "KOSZ", Nazwa = "Koszulka" }) > 0);

            // With no variant items, the oldest date falls back to the date of the item under the
            // model symbol.
            Assert.Equal(data, NexoHelper.Towary.NajstarszaDataModyfikacji(new LinkerProductBase { Reference = "KOSZ" }));
        }

        [Fact]
        public void GrupyICechy_ZNazwIWyszukiwanieTowarow()
        {
            Nexo.Start();
            int kubek = NexoHelper.Towary.Dodaj(Nexo.Towar("KUB-1", "Kubek", 10m));
            int talerz = NexoHelper.Towary.Dodaj(Nexo.Towar("TAL-1", "Talerz", 20m));

            NexoHelper.GrupyTowarow_Dodaj("Naczynia");
            // Adding the same group a second time must not create a second group, because Single()
            // below expects exactly one.
            NexoHelper.GrupyTowarow_Dodaj("Naczynia");
            NexoHelper.CechyTowarow_Dodaj("Kolor;biały");
            int idGrupy = NexoHelper.Towary.PobierzNazwyGrup().Single(g => g.Nazwa == "Naczynia").ID;
            int idCechy = NexoHelper.Towary.PobierzNazwyCech().Single(c => c.Nazwa == "Kolor;biały").ID;

            Assert.Equal(idGrupy, NexoHelper.Towary.DodajGrupeDoTowaru(kubek, "Naczynia"));
            Assert.Equal(idGrupy, NexoHelper.Towary.DodajGrupeDoTowaru(talerz, "Naczynia"));
            Assert.Equal(idCechy, NexoHelper.Towary.DodajCecheDoTowaru(talerz, "Kolor;biały"));
            // Custom field 1 is set on the mug only. A result of 1 is the expected return value.
            Assert.Equal(1, NexoHelper.Towary.DodajWartoscPwTowaru(kubek, 1, "porcelana"));

            Assert.Equal(new List<int> { kubek, talerz }, NexoHelper.Towary.PobierzZGrupa(idGrupy));
            Assert.Equal(new List<int> { talerz }, NexoHelper.Towary.PobierzZCecha(idCechy));
            Assert.Equal(new List<int> { kubek }, NexoHelper.Towary.PobierzZPW(1, "porcelana"));
            // The second argument limits the group search to the items that have the attribute, so
            // only the plate is left.
            Assert.Equal(new List<int> { talerz }, NexoHelper.Towary.PobierzZGrupa(idGrupy, NexoHelper.Towary.PobierzZCecha(idCechy)));
        }
    }
}
