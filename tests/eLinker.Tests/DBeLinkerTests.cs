using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using eLinker;
using Xunit;

namespace eLinker.Tests
{
    public class DBeLinkerTests
    {
        // Napis połączenia tej samej postaci co w UstawieniaGlobalne.UstawEFeLinkera; nic się nie łączy.
        private static DBeLinker Utworz()
        {
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder();
            sql.DataSource = "127.0.0.1";
            sql.IntegratedSecurity = false;
            sql.UserID = "sa";
            sql.Password = "x";
            sql.InitialCatalog = "eLinker_test";
            EntityConnectionStringBuilder entity = new EntityConnectionStringBuilder();
            entity.Provider = "System.Data.SqlClient";
            entity.ProviderConnectionString = sql.ConnectionString;
            entity.Metadata = "res://*/DbModel.csdl|res://*/DbModel.ssdl|res://*/DbModel.msl";
            return new DBeLinker(entity.ConnectionString);
        }

        [Fact]
        public void ZapytaniaKazdegoZbioruDajaSqlNaTabeleZeSkryptu()
        {
            using (DBeLinker db = Utworz())
            {
                string powUst = db.PowiazaniaUstawienia.Where(p => p.Rodzaj == "Cecha" && p.ID_KatSklep == 5).ToString();
                string pow = db.Powiazania.Where(p => p.ID_TW_ERP == 7 && (p.ID_Kat_Powinno == 3 || p.ID_Kat_Powinno == -1)).ToString();
                string ust = db.Ustawienia.Where(u => u.Nazwa == "ZAM_STATUS").ToString();
                string prof = db.ProfileSerwera.Where(p => p.Parametr == "a").ToString();
                string zam = db.Zamowienia.Where(z => z.SyncSdoE_Status == false).OrderByDescending(z => z.SyncSdoE_Data).ToString();

                Assert.Contains("FROM [dbo].[PowiazaniaUstawienia]", powUst);
                Assert.Contains("[Wartosc_Nazwa]", powUst);
                Assert.Contains("[OstatniaZmiana]", powUst);
                Assert.Contains("FROM [dbo].[Powiazania]", pow);
                Assert.Contains("[ID_Kat_Powinno]", pow);
                Assert.Contains("[OstatnieSyncStanowStatus]", pow);
                Assert.Contains("FROM [dbo].[Ustawienia]", ust);
                Assert.Contains("N'ZAM_STATUS'", ust);
                Assert.Contains("FROM [dbo].[ProfileSerwera]", prof);
                Assert.Contains("FROM [dbo].[Zamowienia]", zam);
                Assert.Contains("[SyncSdoE_Status]", zam);
                Assert.Contains("ORDER BY", zam);
            }
        }
    }
}
