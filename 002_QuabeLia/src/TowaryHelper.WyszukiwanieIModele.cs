/*
 * Finds existing assortments and models in the Sfera data by symbol, name or barcode, and builds
 * EltarelModel objects that group assortments as variants of one model. Lookups return an Id, or
 * -1 when nothing matches. PrzygotujAsorNaModele groups every assortment by its formatted name and
 * then tidies each group with Uporzadkuj. DodajAktualizujModel turns a LinkerProduct and its
 * combinations into a model through UzupelnijDaneModelu, and then adds each variant with
 * DodajWariant. Progress is reported through OnPostepPracZOpisem or Worker, and erroryOperacji is
 * reset after each variant.
 */
using QuabeLia.eLinkerSupport;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>metoda czy istnieje (zwraca id) lub -1 gdy nie istnieje</summary>
        public int CzyIstnieje(string wartosc, ERozpoznaj_TowaryWg rozpoznawajWnexoPo = ERozpoznaj_TowaryWg.Symbol)
        {
            // The manager is fetched from Sfera on each call rather than taken from a field.
            var managerAsorow = this.Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment szukany = null;
            // Only the three handled criteria search anything; any other enum value leaves szukany
            // null, so the method returns -1.
            switch (rozpoznawajWnexoPo)
            {
                case ERozpoznaj_TowaryWg.Symbol:
                    // Only the symbol search goes through WyszukajPoSymbolu; the other two
                    // branches filter the full Wszystkie list in memory.
                    szukany = managerAsorow.Dane.WyszukajPoSymbolu(wartosc);
                    break;
                case ERozpoznaj_TowaryWg.Nazwa:
                    // The name must match exactly, letter case included, and unlike the barcode
                    // branch this one does not skip assortments in the recycle bin.
                    szukany = managerAsorow.Dane.Wszystkie().Where(tw => tw.Nazwa == wartosc).FirstOrDefault();
                    break;
                case ERozpoznaj_TowaryWg.KodKreskowy:
                    szukany = managerAsorow.Dane.Wszystkie().Where(tw => tw.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == wartosc && tw.IsInRecycleBin == false).FirstOrDefault();
                    break;
            }

            if (szukany != null) return szukany.Id;
            return -1;
        }

        /// <summary>
        /// Unlike CzyIstnieje, the Symbol and Nazwa searches ignore letter case on active items.
        /// When nothing active matches, they search the inactive list as well.
        /// </summary>
        public int CzyIstniejeAsor(LinkerProductBase preProduct, ERozpoznaj_TowaryWg rozpoznawajWnexoPo = ERozpoznaj_TowaryWg.Symbol)
        {
            var managerAsorow = this.Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment szukany = null;
            switch (rozpoznawajWnexoPo)
            {
                case ERozpoznaj_TowaryWg.Symbol:
                    // Both sides are lower-cased, so a Reference of "AB-1" matches a Symbol of
                    // "ab-1"; items in the recycle bin are excluded.
                    szukany = managerAsorow.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == preProduct.Reference.ToLower() && a.IsInRecycleBin == false).FirstOrDefault();
                    if (szukany == null)
                        szukany = managerAsorow.Dane.Nieaktywne().Where(a => a.Symbol == preProduct.Reference).FirstOrDefault();
                    break;
                case ERozpoznaj_TowaryWg.Nazwa:
                    szukany = managerAsorow.Dane.Wszystkie().Where(tw => tw.Nazwa.ToLower() == preProduct.Name.ToLower() && tw.IsInRecycleBin == false).FirstOrDefault();
                    if (szukany == null)
                        szukany = managerAsorow.Dane.Nieaktywne().Where(a => a.Nazwa.ToLower() == preProduct.Name.ToLower()).FirstOrDefault();
                    break;
                case ERozpoznaj_TowaryWg.KodKreskowy:
                    // Only the first barcode on the product is searched; any further barcodes are
                    // ignored.
                    if (preProduct.BarCodes.Count > 0)
                    {
                        var bCode = preProduct.BarCodes[0];
                        szukany = managerAsorow.Dane.Wszystkie().Where(tw => tw.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == bCode && tw.IsInRecycleBin == false).FirstOrDefault();
                        if (szukany == null)
                            szukany = managerAsorow.Dane.Nieaktywne().Where(a => a.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == bCode && a.IsInRecycleBin == false).FirstOrDefault();
                    }
                    else
                    {
                        // A barcode search on a product with no barcodes throws instead of
                        // returning -1, so callers must be ready to catch it.
                        throw new Exception("Nie można wyszukać po kodzie, ponieważ produkt nie posiada kodu EAN");
                    }
                    break;
            }

            if (szukany != null) return szukany.Id;
            return -1;
        }

        /// <summary>
        /// Searches the managerModeli field, which must already be set. Only Symbol and Nazwa are
        /// handled, so KodKreskowy returns -1.
        /// </summary>
        public int CzyIstniejeModel(LinkerProductBase preProduct, ERozpoznaj_TowaryWg rozpoznawajWnexoPo = ERozpoznaj_TowaryWg.Symbol)
        {
            Model znalezionyModel = null;
            switch (rozpoznawajWnexoPo)
            {
                case ERozpoznaj_TowaryWg.Symbol:
                    // The Symbol criterion is matched against the model's full signature, ignoring
                    // letter case on the first pass and exactly in the inactive fallback.
                    znalezionyModel = managerModeli.Dane.Wszystkie().Where(a => a.Sygnatura.PelnaSygnatura.ToLower() == preProduct.Reference.ToLower()).FirstOrDefault();
                    if (znalezionyModel == null)
                        znalezionyModel = managerModeli.Dane.Nieaktywne().Where(a => a.Sygnatura.PelnaSygnatura == preProduct.Reference).FirstOrDefault();
                    break;
                case ERozpoznaj_TowaryWg.Nazwa:
                    // Model names are compared exactly, letter case included, on both passes.
                    znalezionyModel = managerModeli.Dane.Wszystkie().Where(tw => tw.Nazwa == preProduct.Name).FirstOrDefault();
                    if (znalezionyModel == null)
                        znalezionyModel = managerModeli.Dane.Nieaktywne().Where(a => a.Nazwa == preProduct.Name).FirstOrDefault();
                    break;
            }
            if (znalezionyModel != null) return znalezionyModel.Id;
            return -1;

        }



        /// <summary>
        /// Returns only models that still have variants after tidying; the list is empty when there
        /// are no assortments.
        /// </summary>
        public List<EltarelModel> PrzygotujAsorNaModele()
        {
            List<EltarelModel> result = new List<EltarelModel>();

            // Sorting by name decides which assortment comes first in each group, and that one
            // supplies the model's Symbol and Opis.
            List<Asortyment> listaAsortymentow = managerAsortymentow.Dane.Wszystkie().OrderBy(a => a.Nazwa).ToList();


            if (listaAsortymentow.Count > 0)
            {
                for (int i = 0; i < listaAsortymentow.Count; i++)
                {
                    string nazwaAsor = FormatujNazweAsortymentu(listaAsortymentow[i].Nazwa);
                    try
                    {
                        // Groups are keyed by the formatted name without regard to letter case, so
                        // two assortments whose formatted names differ only in case become
                        // variants of one model.
                        var model = result.Where(m => m.Nazwa.ToLower() == nazwaAsor.ToLower()).FirstOrDefault();
                        if (model == null)
                        {
                            model = new EltarelModel();
                            model.Symbol = listaAsortymentow[i].Symbol;
                            model.Nazwa = nazwaAsor;
                            model.Opis = listaAsortymentow[i].Opis;
                            result.Add(model);
                        }

                        model.DodajWariant(listaAsortymentow[i]);


                    }
                    catch (Exception ex)
                    {
                        // The message is rebuilt with the assortment's symbol and name, so the
                        // original stack trace is lost and only ex.Message is kept.
                        throw new Exception("Bład podczas dodawania wariantu " + listaAsortymentow[i].Symbol + " " + listaAsortymentow[i].Nazwa + ": " + ex.Message);
                    }

                    // Progress runs from 1 to the count, for example 3 of 10 after the third
                    // assortment.
                    this.OnPostepPracZOpisem?.Invoke(i + 1, listaAsortymentow.Count, "Analiza: " + nazwaAsor + " (" + listaAsortymentow[i].Symbol+")");
                }

                for (int i = 0; i < result.Count; i++)
                {
                    try
                    {
                        // Uporzadkuj may return a symbol; when it does, that assortment is found
                        // and its web shop flag is cleared.
                        var sym = result[i].Uporzadkuj();
                        if (sym != null)
                        {
                            using (var towarGlowny = managerAsortymentow.Znajdz(sym))
                            {
                                try
                                {
                                    towarGlowny.Dane.SklepInternetowy = false;
                                    // Save errors on this flag are swallowed, so one failed save
                                    // does not stop the other models from being tidied.
                                    towarGlowny.Zapisz();
                                }
                                catch (Exception)
                                {

                                }

                            }
                        }


                    }
                    catch (Exception)
                    {
                        throw new Exception("Błąd podczas porządkowania modelu " + result[i].Symbol + " " + result[i].Nazwa);
                    }

                    this.OnPostepPracZOpisem?.Invoke(i + 1, result.Count, "Porządkowanie: " + result[i].Nazwa + " (" + result[i].Symbol + ")");
                }

                // Models left with no variants after Uporzadkuj are dropped from the result.
                result = result.Where(km => km.Warianty.Count > 0).ToList();
            }

            return result;
        }


        /// <summary>
        /// Dodaje asortyment (model i warianty) 
        /// </summary>
        /// <returns>zwraca id dodanego modelu lub -1 w.p.p. nieudanego dodania</returns>
        public int DodajAktualizujModel(LinkerProduct linkTw)
        {
            // The main product is looked up by ErpID over the full list; a missing id throws
            // before any model is built.
            var towarNexoApi = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == linkTw.ProductData.ErpID).FirstOrDefault();
            if (towarNexoApi == null)
            {
                throw new Exception("Nie znaleziono asortymentu o id=" + linkTw.ProductData.ErpID.ToString());
            }

            var modelAsortymentu = new EltarelModel();
            modelAsortymentu.Symbol = towarNexoApi.Symbol;
            modelAsortymentu.Nazwa = towarNexoApi.Nazwa;
            modelAsortymentu.Opis = towarNexoApi.Opis;

            for (int i = 0; i < linkTw.Combinations.Count; i++)
            {
                int idWariantu = linkTw.Combinations[i].ProductData.ErpID;
                // Combinations with an ErpID of zero or less are skipped silently, but a positive
                // id with no matching assortment throws.
                if (idWariantu > 0)
                {
                    var wariantNexoApi = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idWariantu).FirstOrDefault();
                    if (wariantNexoApi == null)
                    {
                        throw new Exception("Nie znaleziono asortymentu o id=" + idWariantu.ToString());
                    }

                    var wariantModelu = new EltarelWariantModelu(idWariantu);
                    wariantModelu.Symbol = wariantNexoApi.Symbol;

                    foreach (var featuresObj in linkTw.Combinations[i].ProductData.FeaturesForOrder)
                    {
                        // Each feature and value pair from the combination becomes one property of
                        // the variant.
                        wariantModelu.Wlasciwosci.Add(new EltarelWlasciwosc(featuresObj.Feature, featuresObj.Value));
                    }

                    modelAsortymentu.Warianty.Add(wariantModelu);

                }
            }

            int id = -1;
            try
            {

                // A failure here is rethrown with the model symbol prefixed, and no variants are
                // added.
                id = this.UzupelnijDaneModelu(modelAsortymentu);

            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas dodawania/aktualizwania modelu [" + modelAsortymentu.Symbol + "]:" + ex.Message);
            }

            if (id > 0)
            {
                for (int i = 0; i < modelAsortymentu.Warianty.Count; i++)
                {
                    // decimal.Divide keeps the fraction from becoming zero through integer
                    // division; with 3 variants the percentages are 33, 66 and 100.
                    int prc = (int)(decimal.Divide(i + 1, modelAsortymentu.Warianty.Count) * 100);

                    try
                    {
                        if (this.DodajWariant(modelAsortymentu.Symbol, modelAsortymentu.Warianty[i]))
                        {
                            this.Worker?.ReportProgress(prc, new WiadomoscLoga("Dodano wariant [" + modelAsortymentu.Warianty[i].Symbol + "] do modelu [" + modelAsortymentu.Symbol + "]", ERodzajInfo.Info));
                        }
                        else
                        {
                            // A false result is reported with the current erroryOperacji text
                            // rather than with an exception.
                            this.Worker?.ReportProgress(prc, new WiadomoscLoga("Nie udało się dodać wariantu  [" + modelAsortymentu.Warianty[i].Symbol + "] do modelu [" + modelAsortymentu.Symbol + "]: " + erroryOperacji, ERodzajInfo.Blad));
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Worker?.ReportProgress(prc, new WiadomoscLoga("Błąd podczas dodawania wariantu [" + modelAsortymentu.Warianty[i].Symbol + "] do modelu [" + modelAsortymentu.Symbol + "]: " + ex.Message, ERodzajInfo.Blad));
                    }

                    // Resetting after each variant keeps one variant's errors from showing up in
                    // the next variant's message.
                    ResetujWarningiErrory();
                }
            }
            else
            {
                // When no model id is obtained, one error is logged at 1 percent and the variants
                // are not attempted.
                this.Worker?.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać Modelu [" + modelAsortymentu.Symbol + "]: " + this.erroryOperacji, ERodzajInfo.Blad));
            }


            // The model id is returned even when some variants failed to be added, since those
            // failures are only logged.
            return id;

        }

    }
}
