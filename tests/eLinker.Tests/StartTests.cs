using eLinker.UI_UserSettings;
using Xunit;

namespace eLinker.Tests
{
    public class StartTests
    {
        [Fact]
        public void WczytajStarePrzejmujeWersjeDostosowana()
        {
            string bylo = eLinker.Properties.Settings.Default.Dostosowano_DoWersji;
            try
            {
                eLinker.Properties.Settings.Default.Dostosowano_DoWersji = "40.2.1";
                Start start = new Start();
                start.WczytajStare();
                Assert.Equal("40.2.1", start.ERP_DostosowanoDoWersji);
            }
            finally
            {
                eLinker.Properties.Settings.Default.Dostosowano_DoWersji = bylo;
            }
        }

        [Fact]
        public void WczytajBezPlikuDajeDomyslneStanyIZamowienia()
        {
            Assert.IsType<eLinker.UI_UserSettings.Stany>(Manager.Wczytaj(typeof(eLinker.UI_UserSettings.Stany)));
            Assert.IsType<eLinker.UI_UserSettings.Zamowienia>(Manager.Wczytaj(typeof(eLinker.UI_UserSettings.Zamowienia)));
        }
    }
}
