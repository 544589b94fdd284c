/*
 * Tests that items sharing a name are grouped into an EltarelModel with variants, written to the
 * store, and then read back as one LinkerProduct with combinations. The model is built with
 * PrzygotujAsorNaModele, filled in with UzupelnijDaneModelu, and then each variant is added with
 * DodajWariant; the test runs these calls in that order. A second test checks that adding a
 * variant to an unknown model throws.
 */
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using QuabeLia;
using QuabeLia.eLinkerSupport;
using Xunit;

namespace QuabeLia.Tests
{
    public class ModeleTests
    {
        /// <summary>
        /// As the model converter window does: items of one name become a model whose variants
        /// are the items with attributes.
        /// </summary>
        [Fact]
        public void TowaryNaModelZWariantami()
        {
            Nexo.Start();
            NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ", "Koszulka", 30m));
            int s = NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ-S", "Koszulka", 30m));
            int m = NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ-M", "Koszulka", 30m));
            NexoHelper.Towary.DodajCecheDoTowaru(s, "Rozmiar:S");
            NexoHelper.Towary.DodajCecheDoTowaru(m, "Rozmiar:M");

            // KOSZ has no attribute, so it becomes the model symbol. KOSZ-S and KOSZ-M have
            // attributes, so they become its variants.
            List<EltarelModel> modele = NexoHelper.Towary.PrzygotujAsorNaModele();

            EltarelModel model = Assert.Single(modele);
            Assert.Equal("KOSZ", model.Symbol);
            Assert.Equal(new[] { "KOSZ-M", "KOSZ-S" }, model.Warianty.Select(w => w.Symbol).OrderBy(x => x));
            // The model data must be written before the DodajWariant calls, because those calls
            // look the model up by its symbol.
            Assert.True(NexoHelper.Towary.UzupelnijDaneModelu(model) > 0);
            foreach (EltarelWariantModelu wariant in model.Warianty)
            {
                Assert.True(NexoHelper.Towary.DodajWariant(model.Symbol, wariant));
            }

            LinkerProduct produkt = Assert.Single(NexoHelper.Towary.PobierzLinkerProducts());
            Assert.Equal("KOSZ", produkt.ProductData.Reference);
            // The ids of the combinations are the ids that the variant items were given when they
            // were added.
            Assert.Equal(new[] { s, m }, produkt.ErpIdsOfCombinations.OrderBy(x => x));
            LinkerProductCombination kombinacja = produkt.Combinations.Single(c => c.ProductData.ErpID == s);
            // The attribute text "Rozmiar:S" is split at the colon into a feature name and a value
            // for the order.
            Assert.Contains(new ProductFeatureForOrder("Rozmiar", "S"), kombinacja.ProductData.FeaturesForOrder);
        }

        [Fact]
        public void DodajWariant_BezModeluRzuca()
        {
            Nexo.Start();
            NexoHelper.Towary.Dodaj(Nexo.Towar("KOSZ-S", "Koszulka", 30m));

            // No model with the symbol "BRAK" exists, so adding the variant has to throw.
            Assert.ThrowsAny<System.Exception>(() => NexoHelper.Towary.DodajWariant("BRAK", new EltarelWariantModelu { Symbol = "KOSZ-S" }));
        }
    }
}
