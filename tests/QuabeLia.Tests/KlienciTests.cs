/*
 * Integration tests for how a shop customer is turned into a Podmiot, and for how that Podmiot is
 * found and updated again through NexoHelper.Klienci. Each test calls Nexo.Start() first and then
 * builds its input from Klient(). After Dodaj, the saved Podmiot is read back by id to check its
 * signature, address, country and contacts.
 */
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using LinkerObjects;
using QuabeLia;
using Xunit;

namespace QuabeLia.Tests
{
    public class KlienciTests
    {
        /// <summary>
        /// Builds a new customer on every call, so a test can change its copy without touching the
        /// copy another call returns.
        /// </summary>
        private static LinkerCustomer Klient()
        {
            LinkerCustomer k = new LinkerCustomer { ShopID = 7, Email = "jan@example.com", VatID = "123-456-32-18" };
            k.Address = new LinkerAddress { Name = "Jan Kowalski", Name1Line = "Długa", StreetNumber = "1", City = "Kraków", PostCode = "30-001", Country = "PL", Phone = "123456789" };
            return k;
        }

        private static Podmiot Podmiot(int id)
        {
            return NexoHelper.Sfera.PodajObiektTypu<IPodmioty>().Dane.Wszystkie().Single(p => p.Id == id);
        }

        [Fact]
        public void Dodaj_KlientZAdresemKrajemIKontaktami()
        {
            Nexo.Start();

            int id = NexoHelper.Klienci.Dodaj(Klient());

            Podmiot p = Podmiot(id);
            // The full signature is "eL:" followed by ShopID, so a ShopID of 7 gives "eL:7".
            Assert.Equal("eL:7", p.Sygnatura.PelnaSygnatura);
            Assert.Equal("Kraków", p.AdresPodstawowy.Szczegoly.Miejscowosc);
            // The ISO code "PL" in the address has to come back as the country's full name.
            Assert.Equal("Polska", p.AdresPodstawowy.Panstwo.Nazwa);
            // Contacts are expected in this order: e-mail first, then phone, with no extra entry
            // for the empty mobile number.
            Assert.Equal(new[] { "e-mail", "telefon" }, p.Kontakty.Select(k => k.Rodzaj.Nazwa));
            Assert.All(p.Kontakty, k => Assert.True(k.Podstawowy));
        }

        [Fact]
        public void CzyIstnieje_RozpoznajePoNipIEmailu()
        {
            Nexo.Start();
            int id = NexoHelper.Klienci.Dodaj(Klient());

            // Matching checks three cases: with the VAT ID, then with the VAT ID empty but the
            // e-mail the same, then with both differing, which gives -1.
            Assert.Equal(id, NexoHelper.Klienci.CzyIstnieje(Klient()));
            LinkerCustomer bezNip = Klient();
            bezNip.VatID = "";
            Assert.Equal(id, NexoHelper.Klienci.CzyIstnieje(bezNip));
            bezNip.Email = "ktos@example.com";
            Assert.Equal(-1, NexoHelper.Klienci.CzyIstnieje(bezNip));
        }

        [Fact]
        public void Aktualizuj_ZmieniaAdresIDodajeNowyTelefon()
        {
            Nexo.Start();
            int id = NexoHelper.Klienci.Dodaj(Klient());
            LinkerCustomer zmiana = Klient();
            zmiana.Address.City = "Gdańsk";
            zmiana.Address.PhoneMobile = "600700800";

            // The update keeps the existing e-mail and phone and appends the new mobile number
            // after them, which the ordered check below relies on.
            Assert.True(NexoHelper.Klienci.Aktualizuj(id, zmiana));

            Podmiot p = Podmiot(id);
            Assert.Equal("Gdańsk", p.AdresPodstawowy.Szczegoly.Miejscowosc);
            Assert.Equal(new[] { "jan@example.com", "123456789", "600700800" }, p.Kontakty.Select(k => k.Wartosc));
        }

        [Fact]
        public void Aktualizuj_NieznanyKlientDajeFalse()
        {
            Nexo.Start();

            // An id that belongs to no Podmiot makes Aktualizuj return false.
            Assert.False(NexoHelper.Klienci.Aktualizuj(999, Klient()));
        }

        [Fact]
        public void Aktualizuj_NieudanyZapisDajeFalse()
        {
            Nexo.Start();
            int id = NexoHelper.Klienci.Dodaj(Klient());
            LinkerCustomer zmiana = Klient();
            // An empty name makes the save fail, and Aktualizuj has to report that as false.
            zmiana.Address.Name = "";

            Assert.False(NexoHelper.Klienci.Aktualizuj(id, zmiana));
        }

        [Fact]
        public void DodajIAktualizuj_KlientBezKraju()
        {
            Nexo.Start();
            LinkerCustomer k = Klient();
            // With no country, Dodaj leaves Panstwo null, and a later update with the same data
            // must still succeed.
            k.Address.Country = null;

            int id = NexoHelper.Klienci.Dodaj(k);

            Assert.Null(Podmiot(id).AdresPodstawowy.Panstwo);
            Assert.True(NexoHelper.Klienci.Aktualizuj(id, k));
        }

        [Fact]
        public void CzyIstnieje_KlientBezIdSklepuPoSygnaturzeZReferencji()
        {
            Nexo.Start();
            LinkerCustomer k = Klient();
            // With ShopID 0, ShopRef goes into the signature in place of the shop id, giving
            // "eL:gosc-9". CzyIstnieje must then find the customer by that signature alone, since
            // the e-mail and VAT ID are empty.
            k.ShopID = 0;
            k.ShopRef = "gosc-9";
            k.Email = "";
            k.VatID = "";
            int id = NexoHelper.Klienci.Dodaj(k);

            Assert.Equal("eL:gosc-9", Podmiot(id).Sygnatura.PelnaSygnatura);
            Assert.Equal(id, NexoHelper.Klienci.CzyIstnieje(k));
        }
    }
}
