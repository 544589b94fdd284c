/*
 * Tests NexoHelper members that are not tied to one document: the lists shown in the tabs, the
 * database-name formatting, starting and stopping the Sfera, operator login, and
 * NexoPwAdvManager's handling of a dictionary field on DokumentZK. Most tests start from
 * Nexo.Start(). The login test instead opens the Sfera itself on a fresh database.
 */
using System;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne;
using QuabeLia;
using Xunit;

namespace QuabeLia.Tests
{
    public class NexoHelperTests
    {
        [Fact]
        public void ListyZakladek()
        {
            Nexo.Start();
            NexoHelper.GrupyTowarow_Dodaj("Naczynia");
            NexoHelper.CechyTowarow_Dodaj("Kolor;biały");

            // Apart from the group and attribute added above, the expected lists are what the
            // store holds right after Nexo.Start(). The price list ends with a "---" entry.
            Assert.Equal(new[] { "MAG" }, NexoHelper.LadujMagazyny());
            Assert.Equal("MAG", Assert.Single(NexoHelper.LadujMagazynyLinkObj()).Index);
            Assert.Equal(new[] { "brak", "Sprzedaż" }, NexoHelper.LadujKategorieDokumentow());
            Assert.Equal(new[] { "Bez rezerwacji", "Częściowa rezerwacja dostawy", "Rezerwacja dostawy", "Rezerwacja stanu" }, NexoHelper.MozliweStatusyZK());
            Assert.Equal(new[] { "Cennik podstawowy", "Ewidencyjna", "---" }, NexoHelper.Towary.PobierzNazwyCen().Select(c => c.Nazwa));
            Assert.Equal(8, NexoHelper.Towary.PobierzNazwyPW().Count);
            Assert.Equal("Kolor;biały", Assert.Single(NexoHelper.Towary.PobierzNazwyCech()).Nazwa);
            Assert.Equal("Naczynia", Assert.Single(NexoHelper.Towary.PobierzNazwyGrup()).Nazwa);
        }

        [Fact]
        public void SformatujUrlDlaNazwyBazy_AdresIFirma()
        {
            // The scheme, a leading www and the trailing slash are dropped, the text is
            // lowercased, and dots become underscores. Other punctuation in a company name becomes
            // an underscore too, so "Sp." gives "sp_".
            Assert.Equal("sklep_example_pl", QuabeLia.eLinkerSupport.EltarelFunkcje.SformatujUrlDlaNazwyBazy("https://www.sklep.example.pl/"));
            Assert.Equal("moja_firma_sp__z_o_o_", QuabeLia.eLinkerSupport.EltarelFunkcje.SformatujUrlDlaNazwyBazy("Moja_Firma_Sp._z_o.o."));
        }

        [Fact]
        public void ZakonczSfere_PotemSferaNieJestUruchomiona()
        {
            Nexo.Start();
            // Ending the Sfera must leave CzySferaUruchomiona false, so a later start check sees
            // it as stopped.
            Assert.True(NexoHelper.CzySferaUruchomiona());

            NexoHelper.ZakonczSfere();

            Assert.False(NexoHelper.CzySferaUruchomiona());
        }

        [Fact]
        public void ZalogujOperatoraSfery_ZleHasloKonczySfere()
        {
            // A new database name from a Guid on each run keeps this test off any database that
            // already exists.
            NexoHelper.UruchomSfere(Nexo.Serwer(), "Nexo_" + Guid.NewGuid().ToString("N"));

            // A wrong password throws ArgumentException and also shuts the Sfera down, which the
            // next line checks.
            Assert.Throws<ArgumentException>(() => NexoHelper.ZalogujOperatoraSfery("Szef", "zle"));
            Assert.False(NexoHelper.CzySferaUruchomiona());
        }

        [Fact]
        public void NexoPwAdvManager_PoleBezStatusuPoUzupelnieniuGoMa()
        {
            Nexo.Start();
            // A dictionary custom field on DokumentZK is created, so the field exists but its
            // dictionary has no entries yet.
            NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>().DodajPoleSlownikowe<DokumentZK>("Status sklepu", "Statusy sklepu");
            var statusy = new System.Collections.Generic.List<string> { "Nowe", "Wysłane" };

            Assert.Equal(new[] { "Status sklepu" }, NexoPwAdvManager.PobierzPwAdvZK());
            Assert.False(NexoPwAdvManager.CzyPwAdvZKMaStatusyZamowien(statusy, "Status sklepu"));

            // It is called twice on purpose: the second call must add no duplicates, so the
            // dictionary still holds only two entries.
            NexoPwAdvManager.UzupelnijPwAdvZK(statusy, "Status sklepu");
            NexoPwAdvManager.UzupelnijPwAdvZK(statusy, "Status sklepu");

            // The status check ignores case, so "wysłane" and "NOWE" match the stored "Wysłane"
            // and "Nowe".
            Assert.True(NexoPwAdvManager.CzyPwAdvZKMaStatusyZamowien(new System.Collections.Generic.List<string> { "wysłane", "NOWE" }, "Status sklepu"));
            Assert.Equal(2, NexoHelper.Sfera.PodajObiektTypu<InsERT.Mox.SlownikiWlasne.ISlownikiWlasne>()["Statusy sklepu"].Dane.Wszystkie().Count());
        }

        [Fact]
        public void NexoPwAdvManager_PoleNieSlownikoweRzuca()
        {
            Nexo.Start();

            // A field name that does not exist makes the status check throw rather than return
            // false.
            Assert.ThrowsAny<Exception>(() => NexoPwAdvManager.CzyPwAdvZKMaStatusyZamowien(new System.Collections.Generic.List<string> { "Nowe" }, "Brak pola"));
        }
    }
}
