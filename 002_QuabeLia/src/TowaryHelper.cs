/*
 * Reads products flagged for the online shop (SklepInternetowy) from nexo through Sfera managers
 * and turns them into LinkerProduct objects, with their pictures loaded on request. The
 * constructor resolves every manager once from the given Sfera handle, and all later methods work
 * through those fields. PobierzLinkerProducts first builds one product per model, with the model's
 * shop variants as combinations, then adds the standalone shop products that are neither in a
 * model nor share a model's signature. Pobierz_Model empties the images of the product it builds,
 * and Pobierz_Zdjecia fills pictures in separately. Progress goes to OnPostepPracZOpisem, log
 * messages go to Worker, and Worker's cancellation flag ends each loop early.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Windows.Documents;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.SlownikiWlasne;
using InsERT.Moria.PolaWlasne;
using InsERT.Standard;
using InsERT.Moria.ModelDanych.DTO;
using InsERT.Mox.Core;
using System.ComponentModel;
using InsERT.Moria.CechyZSerii;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Slowniki;


namespace QuabeLia
{
    public partial class TowaryHelper
    {
        Uchwyt Sfera;

        /// <summary>
        /// Error and warning texts of an operation; ResetujWarningiErrory sets both back to empty.
        /// </summary>
        public string erroryOperacji = "";
        public string warningiOperacji = "";
        public PostepPrac? OnPostepPrac;
        public PostepPracZOpisem? OnPostepPracZOpisem;
        /// <summary>
        /// Optional: when null, log messages are dropped and no loop ever sees a cancellation.
        /// BackgroundWorker.ReportProgress throws InvalidOperationException unless
        /// WorkerReportsProgress is enabled, so a worker passed in here needs it set.
        /// </summary>
        public BackgroundWorker? Worker { get; set; }
        public List<ProductFeatureForDescription> ListaWszystkichCech = new List<ProductFeatureForDescription>();

        private IAsortymenty? managerAsortymentow;
        private IModele? managerModeli;
        private IWlasciwosci? managerWlasciwosci;
        private ICechyAsortymentu? managerCech;
        private IGrupyAsortymentu? managerGrup;
        private IPolaWlasne? managerPwStd;
        private ICenniki? managerCennikow;
        private IJednostkiMiar? managerJM;
        private IStawkiVat? managerVat;
        private IPozycjeCennika? managerPozycjiCennika;
        private IZaawansowanePolaWlasne? managerPolaWlasneAdv;

        private DateTime NajstarszaData = new DateTime(1900, 1, 1);


        /// <summary>
        /// Each manager is resolved once here, and every other method reads it through these
        /// fields.
        /// </summary>
        public TowaryHelper(Uchwyt sfera)
        {
            Sfera = sfera;
            erroryOperacji = "";
            warningiOperacji = "";

            managerAsortymentow = Sfera.PodajObiektTypu<IAsortymenty>();
            managerModeli = Sfera.PodajObiektTypu<IModele>();
            managerWlasciwosci = Sfera.PodajObiektTypu<IWlasciwosci>();
            managerCech = Sfera.PodajObiektTypu<ICechyAsortymentu>();
            managerGrup = Sfera.PodajObiektTypu<IGrupyAsortymentu>();
            managerPwStd = Sfera.PodajObiektTypu<IPolaWlasne>();
            managerCennikow = Sfera.PodajObiektTypu<ICenniki>();
            managerJM = Sfera.PodajObiektTypu<IJednostkiMiar>();
            managerVat = Sfera.PodajObiektTypu<IStawkiVat>();
            managerPozycjiCennika = Sfera.PodajObiektTypu<IPozycjeCennika>();
            managerPolaWlasneAdv = Sfera.PodajObiektTypu<IZaawansowanePolaWlasne>();
        }


        public void ResetujWarningiErrory()
        {
            warningiOperacji = "";
            erroryOperacji = "";
        }
        /// <summary>
        /// Looks the product up by Id and returns its shop flag; a product that is not found and
        /// any exception thrown during the lookup both give false.
        /// </summary>
        public bool CzyDoSklepu(int idTw)
        {
            try
            {
                Asortyment? tw = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (tw != null) return tw.SklepInternetowy; else return false;
            }
            catch (Exception)
            {
                //błąd można pominąć, towar został pewnie usunięty i nie wystepuje w bazie
            }

            return false;
        }

        public List<int> PobierzIdWszystkichDoSklepu()
        {
            // Only ids of shop-flagged rows from Wszystkie are returned; the count is logged as
            // information.
            var listaID = managerAsortymentow.Dane.Wszystkie().Where(a => a.SklepInternetowy == true).Select(a => a.Id).ToList();
            Worker?.ReportProgress(1, new WiadomoscLoga("Wczytano " + listaID.Count.ToString() + " towarów z NEXO", ERodzajInfo.Informacja));
            return listaID;
        }



        public List<LinkerProduct> PobierzLinkerProducts()
        {
            List<LinkerProduct> ret = new List<LinkerProduct>();

            // Models are built first so that the loop below can skip any product whose symbol
            // equals a model's full signature, which Pobierz_Model sets as the model's Reference.
            var modeleLink = Pobierz_ModeleDlaSklepu();
            if (modeleLink != null && modeleLink.Count > 0) ret.AddRange(modeleLink);

            // Rows from Nieaktywne are appended after the rows from Wszystkie, each part sorted by
            // name on its own, so the combined list is not one sorted sequence.
            var lista = managerAsortymentow.Dane.Wszystkie().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();
            var listaNieaktywnych = managerAsortymentow.Dane.Nieaktywne().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();
            if (listaNieaktywnych != null && listaNieaktywnych.Count > 0)
            {
                lista.AddRange(listaNieaktywnych);
            }
            for (int i = 0; i < lista.Count; i++)
            {
                // On cancellation the loop stops, but the products collected so far, models
                // included, are still returned.
                if ((Worker?.CancellationPending) == true) break;
                if (lista[i].Model == null)//towar nie jest w modelu
                {
                    // A product counts as standalone only if it has no Model and its symbol is not
                    // a model's Reference; for example a product with symbol equal to a model's
                    // full signature was already used as that model's base data.
                    if (!(modeleLink.Any(m => m.ProductData.Reference == lista[i].Symbol)))// i do tego nie jest wariantem z modelu
                    {
                        LinkerProductBase? linkTw = null;
                        linkTw = Konwertuj(lista[i].Id, false);
                        if (linkTw != null)
                        {
                            var linkP = new LinkerProduct(linkTw);
                            // The edit date is overwritten with the value
                            // NajstarszaDataModyfikacji gives for this product id.
                            linkP.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(lista[i].Id);
                            ret.Add(linkP);
                        }
                        else
                            Worker?.ReportProgress(1, new WiadomoscLoga("Nie znaleziono asortymentu w nexo o ID=" + lista[i].Id.ToString(), ERodzajInfo.Bladkrytyczny));
                    }

                }
                // Progress counts every row, including those skipped as model members.
                OnPostepPracZOpisem?.Invoke(i + 1, lista.Count, null);
            }

            return ret;
        }
        private List<LinkerProduct> Pobierz_ModeleDlaSklepu()
        {
            List<LinkerProduct> ret = new List<LinkerProduct>();

            {
                // All models are read, not only shop ones; the shop flag is checked per variant in
                // Pobierz_Model, which returns null when no variant qualifies, and such models are
                // left out.
                var modele = managerModeli.Dane.Wszystkie().ToList();
                for (int i = 0; i < modele.Count; i++)
                {
                    if (Worker?.CancellationPending == true) break;
                    {
                        // The index is reported before the model is processed, so the counter runs
                        // one behind the work done.
                        OnPostepPracZOpisem?.Invoke(i, modele.Count, "Analiza modelu " + modele[i].Nazwa);

                        try
                        {
                            LinkerProduct? linkTw = Pobierz_Model(modele[i]);
                            if (linkTw != null)
                            {
                                ret.Add(linkTw);
                            }
                        }
                        catch (Exception ex)
                        {

                            // A failing model is logged and skipped, and the loop goes on with the
                            // next one.
                            Worker?.ReportProgress(1, new WiadomoscLoga("Błąd przy pobieraniu modelu " + modele[i].Sygnatura.PelnaSygnatura + " " + modele[i].Nazwa + ": " + ex.Message, ERodzajInfo.Bladkrytyczny));
                        }

                    }
                }
            }


            return ret;
        }
        private LinkerProduct? Pobierz_Model(Model model)
        {
            // The using block disposes the opened model object on both return paths.
            using (var modelI = managerModeli.Znajdz(model))
            {
                if (modelI.Dane.Asortymenty != null && modelI.Dane.Asortymenty.Count > 0)
                {
                    LinkerProduct productLink = new LinkerProduct();

                    LinkerProductBase? productBase = null;
                    // The base product data comes from the product whose symbol equals the model's
                    // full signature, or, if none exists, from the model's first variant.
                    var wariant = managerAsortymentow.Dane.Wszystkie().Where(a => a.Symbol == modelI.Dane.Sygnatura.PelnaSygnatura).FirstOrDefault();
                    if (wariant != null)
                    {
                        productBase = Konwertuj(wariant, false);
                    }
                    else
                    {
                        productBase = Konwertuj(modelI.Dane.Asortymenty.First(), false);

                    }
                    // Reference and Name are replaced with the model's own values, whatever the
                    // converted product carried.
                    productBase.Reference = modelI.Dane.Sygnatura.PelnaSygnatura;
                    productBase.Name = modelI.Dane.Nazwa;
                    // The else belongs to the inner if; when Opis is null, DescriptionShort keeps
                    // the value from Konwertuj.
                    if (modelI.Dane.Opis != null)
                        if (NexoUstawienia.Towary_ZnacznikNowejLinii == true)
                            productBase.DescriptionShort = modelI.Dane.Opis.Replace("\n", "<br />");
                        else
                            productBase.DescriptionShort = modelI.Dane.Opis;

                    DateTime data = modelI.Dane.Asortymenty.OrderByDescending(a => a.Naglowek.Zmieniono).First().Naglowek.Zmieniono.LocalDateTime;
                    productBase.ErpDateEdited = data > productBase.ErpDateEdited ? data : productBase.ErpDateEdited;
                    // Images are emptied so the model starts with no pictures; Pobierz_Zdjecia
                    // loads them.
                    productBase.DefaultImage = null;
                    productBase.Images.Clear();

                    productLink.ProductData = productBase;

                    for (int i = 0; i < modelI.Dane.Asortymenty.Count; i++)
                    {
                        if (Worker?.CancellationPending == true) break;
                        var asortyment = modelI.Dane.Asortymenty.ElementAt(i);
                        if (asortyment.SklepInternetowy)
                        {

                            var combinationData = Konwertuj(modelI.Dane.Asortymenty.ElementAt(i), false);
                            if (combinationData != null)
                            {
                                try
                                {
                                    // Dimensions of each shop variant are written onto the model's
                                    // base data, and a failure there is ignored so that the
                                    // variant is still converted.
                                    PobierzWymiary(productLink.ProductData, modelI.Dane.Asortymenty.ElementAt(i));
                                }
                                catch (Exception)
                                {

                                }

                                LinkerProductCombination productCombination = new LinkerProductCombination(combinationData);
                                // Links the combination to the model by the model's Id.
                                productCombination.ERP_BaseProductID = modelI.Dane.Id;


                                var wlasciwosciAsortymentu = modelI.Dane.Asortymenty.ElementAt(i).WlasciwosciAsortymentu.ToList();
                                for (int j = 0; j < wlasciwosciAsortymentu.Count; j++)
                                {
                                    if (Worker?.CancellationPending == true) break;
                                    var nazwaWlasciwosci = wlasciwosciAsortymentu[j].Wlasciwosc.Nazwa;
                                    // The value is the name of the first feature of this property,
                                    // or empty when the property has no feature.
                                    var wartoscCechy = wlasciwosciAsortymentu[j].CechyAsortymentu.Count > 0 ? wlasciwosciAsortymentu[j].CechyAsortymentu.First().Nazwa : "";
                                    // A property/value pair is added only when both parts are
                                    // non-empty and the pair is not already present, compared
                                    // case-insensitively; e.g. Kolor/Czerwony and kolor/CZERWONY
                                    // count as one pair.
                                    if (productCombination.ProductData.FeaturesForOrder.Where(f => f.Feature.ToLower() == nazwaWlasciwosci.ToLower() && f.Value.ToLower() == wartoscCechy.ToLower()).FirstOrDefault() == null
                                    && nazwaWlasciwosci != null && nazwaWlasciwosci != "" && wartoscCechy != null && wartoscCechy != "")
                                    {
                                        nazwaWlasciwosci = nazwaWlasciwosci.Trim();
                                        nazwaWlasciwosci = nazwaWlasciwosci.StartsWith(" ") ? nazwaWlasciwosci.Substring(1) : nazwaWlasciwosci;
                                        wartoscCechy = wartoscCechy.Trim();
                                        wartoscCechy = wartoscCechy.StartsWith(" ") ? wartoscCechy.Substring(1) : wartoscCechy;
                                        productCombination.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder(nazwaWlasciwosci, wartoscCechy, 1, 1));
                                    }
                                }
                                // Inactive combinations are dropped, and ErpIdsOfCombinations
                                // receives an id only for each combination actually added, so it
                                // matches Combinations one to one.
                                if (productCombination.ProductData.Active == true)
                                {
                                    productLink.ErpIdsOfCombinations.Add(productCombination.ProductData.ErpID);
                                    productLink.Combinations.Add(productCombination);
                                }
                            }
                        }
                        OnPostepPracZOpisem?.Invoke(i + 1, modelI.Dane.Asortymenty.Count, "Pobieranie wariantów modelu");
                    }


                    // The description features of all kept combinations are merged into the
                    // model's base data, skipping pairs already present in any letter case.
                    for (int i = 0; i < productLink.Combinations.Count; i++)
                    {
                        if (Worker?.CancellationPending == true) break;
                        var featForD = productLink.Combinations[i].ProductData.FeaturesForDescription.ToList();
                        foreach (var featForDesc in featForD)
                        {
                            if (!productLink.ProductData.FeaturesForDescription.Any(x => x.Feature.ToLower() == featForDesc.Feature.ToLower() && x.Value.ToLower() == featForDesc.Value.ToLower()))
                            {
                                productLink.ProductData.FeaturesForDescription.Add(featForDesc);
                            }
                        }

                        // featForD is a separate list made by ToList, so clearing it leaves the
                        // combination's own features intact.
                        featForD.Clear();
                    }
                    // A model with no active shop combination yields null, so it never reaches the
                    // product list.
                    if (productLink.Combinations.Count == 0)
                        productLink = null;

                    return productLink;
                }
            }

            return null;
        }

        public void Pobierz_Zdjecia(LinkerProduct linkTw)

        {
            try
            {
                // A product with combinations is handled as a model; otherwise its pictures come
                // from its single product record.
                if (linkTw.Combinations.Count > 0)
                {
                    Pobierz_ZdjeciaModelu(linkTw);
                }
                else
                {
                    Pobierz_ZdjeciaAsortymentu(linkTw.ProductData);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so linkTw may leave with only part of its
                // pictures.
                Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas pobierania zdjęć z nexo: " + ex.Message, ERodzajInfo.Bladkrytyczny));
            }


            return;
        }

        private void Pobierz_ZdjeciaAsortymentu(LinkerProductBase linkTw)
        {
            // The product is found by symbol, compared case-insensitively, first among Wszystkie,
            // then among Nieaktywne, and finally by ErpID.
            var tw = managerAsortymentow.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            if (tw == null) tw = managerAsortymentow.Dane.Nieaktywne().Where(a => a.Symbol.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            if (tw == null) tw = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == linkTw.ErpID).FirstOrDefault();

            IAsortyment? nexTw = null;
            try
            {
                // An exception from opening by the record is swallowed, and the code then tries
                // again by symbol.
                nexTw = managerAsortymentow.Znajdz(tw);
            }
            catch (Exception)
            {

            }

            if (nexTw == null)
            {
                nexTw = managerAsortymentow.Znajdz(tw.Symbol);
            }

            // With Towary_ZDJECIA_MAX at 0 or less no pictures are read, though the object is
            // still disposed.
            if (NexoUstawienia.Towary_ZDJECIA_MAX > 0)
            {
                for (int i = 0; i < nexTw.Dane.MediaDokumenty.Count; i++)
                {
                    if (Worker?.CancellationPending == true) break;
                    // Stops once the limit is reached and a main picture is set; e.g. with a limit
                    // of 2 and media a, b (main), c, d: a is added, b becomes DefaultImage, c is
                    // added, and the loop ends before d.
                    if (linkTw.Images.Count >= NexoUstawienia.Towary_ZDJECIA_MAX && linkTw.DefaultImage != null) break;

                    var mediaElement = nexTw.Dane.MediaDokumenty.ElementAt(i);
                    if (mediaElement.MediaDokument != null && mediaElement.MediaDokument.DokumentZawartosc != null && mediaElement.MediaDokument.DokumentZawartosc.Dane != null)
                    {
                        // The main picture does not count toward the limit, and a later main
                        // picture replaces an earlier one.
                        if (nexTw.Dane.MediaDokumenty.ElementAt(i).ZdjecieGlowne)
                        {
                            linkTw.DefaultImage = mediaElement.MediaDokument.DokumentZawartosc.Dane;
                        }
                        else
                        {
                            if (linkTw.Images.Count < NexoUstawienia.Towary_ZDJECIA_MAX)
                                linkTw.Images.Add(mediaElement.MediaDokument.DokumentZawartosc.Dane);
                        }
                    }
                    OnPostepPracZOpisem?.Invoke(i + 1, nexTw.Dane.MediaDokumenty.Count, "Pobieranie zdjęć modelu");
                }
            }
            // Releases the object opened by Znajdz.
            nexTw.Dispose();

            return;
        }

    }
}
