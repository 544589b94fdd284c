using System.Collections.Generic;
using LinkerObjects;
using ShoperSharp;
using Xunit;

namespace eLinker.Tests
{
    public class KonwerterTw_ErpShopTests
    {
        private static LinkerProductBase Towar()
        {
            LinkerProductBase tw = new LinkerProductBase();
            tw.Reference = "SYM-1";
            tw.Name = "Kubek";
            tw.DescriptionShort = "krótki";
            tw.DescriptionHTML = "<p>pełny</p>";
            tw.MetaTitle = "tytuł";
            tw.MetaDescription = "meta opis";
            tw.Notes = "uwagi";
            tw.PW1 = "pole 1";
            tw.BarCodes = new List<string> { "5901234123457", "5901234123464" };
            return tw;
        }

        [Fact]
        public void DomyslneUstawieniaPrzenosząPolaWObieStrony()
        {
            LinkerProductBase dlaErp = KonwerterTw_ErpShop.KonwertujDlaERP(Towar());
            LinkerProductBase dlaSklepu = KonwerterTw_ErpShop.KonwertujDlaSklepu(Towar());

            foreach (LinkerProductBase tw in new[] { dlaErp, dlaSklepu })
            {
                Assert.Equal("SYM-1", tw.Reference);
                Assert.Equal("Kubek", tw.Name);
                Assert.Equal("krótki", tw.DescriptionShort);
                Assert.Equal("<p>pełny</p>", tw.DescriptionHTML);
                Assert.Equal("tytuł", tw.MetaTitle);
                // Brak czyści uwagi, kody kreskowe i pola własne
                Assert.Equal("", tw.Notes);
                Assert.Empty(tw.BarCodes);
                Assert.Equal("", tw.PW1);
            }
        }

        [Fact]
        public void UwagiPowiazaneZMetaOpisemIdaWObieStrony()
        {
            EFields bylo = eLinker_ParametryTowarow.NEXO_TW_Uwagi;
            try
            {
                eLinker_ParametryTowarow.NEXO_TW_Uwagi = EFields.Meta_description;

                LinkerProductBase dlaErp = KonwerterTw_ErpShop.KonwertujDlaERP(Towar());
                Assert.Equal("meta opis", dlaErp.Notes);
                Assert.Equal("meta opis", dlaErp.MetaDescription);

                LinkerProductBase dlaSklepu = KonwerterTw_ErpShop.KonwertujDlaSklepu(Towar());
                Assert.Equal("uwagi", dlaSklepu.MetaDescription);
                Assert.Equal("uwagi", dlaSklepu.Notes);
            }
            finally
            {
                eLinker_ParametryTowarow.NEXO_TW_Uwagi = bylo;
            }
        }
    }
}
