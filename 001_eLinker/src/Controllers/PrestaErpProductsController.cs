/*
 * Pulls products from a PrestaShop store and adds or updates them as assortments in Nexo, then
 * saves a link record for each one in the local database. Import chooses the product ids,
 * optionally loads reference data through FillDictionaries, and decides for each product, by its
 * dates or by the sync mode, whether to send it. WyslijTowarDoNexo adds or updates the base
 * product and then each variant, applies the category-mapped settings and hands off to
 * DodajInfoOSynchronizacji_SdoE to save link records. Progress and log entries go through the
 * BackgroundWorker given to the constructor, which is also handed to the Presta and Nexo helpers,
 * while OnOpisPrac receives short status texts. The counters are static, so every instance shares
 * them.
 */
using QuabeLia;
using QuabeLia.Entities;
using LinkerObjects;
using PrestaAPI;
using PrestaAPI.Entities;
using PrestaAPI.Entities.AuxEntities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace eLinker.Controllers
{
    public class PrestaErpProductsController
    {
        /// <summary>
        /// Callback type for the status text shown while work runs; its argument defaults to an
        /// empty string.
        /// </summary>
        public delegate void OpisPrac(string opisPrac = "");
        BackgroundWorker worker;

        /// <summary>
        /// Must be assigned before Import, which invokes it with no null check.
        /// </summary>
        public OpisPrac OnOpisPrac;

        /// <summary>
        /// Inicjalizacja kontrolera
        /// </summary>
        /// <param name="shopUrl"></param>
        /// <param name="apiKey"></param>
        public PrestaErpProductsController(string shopUrl, string apiKey, BackgroundWorker prestaToErpWorker)
        {
            // PrestaHelper is configured from UstawieniaGlobalne before the worker is stored.
            PrestaHelper.UstawHelper(UstawieniaGlobalne.PrestaBaseUrl, UstawieniaGlobalne.PrestaAccount);
            // A null worker is rejected here, since every progress and log call below goes through
            // it.
            worker = prestaToErpWorker ?? throw new Exception("Worker can not be null");
            // Both helpers are handed the same worker instance as this controller.
            PrestaHelper.Produkty.Worker = worker;
            NexoHelper.Towary.Worker = worker;
        }

        /// <summary>
        /// These are static, so every instance shares them; Import resets both at its start, and
        /// productIdx also drives the demo limit below.
        /// </summary>
        static int productIdx = 0;
        static int productSum = 0;

        /// <summary>
        /// subProductIdx is reset for each product that is sent, and it counts that product's
        /// variants for the status text and the demo limit.
        /// </summary>
        static int subProductIdx = 0;
        static int subProductSum = 0;

        /// <summary>
        /// Importuje towary: dodaje/aktualizuje towary w NEXO (SDN)
        /// </summary>
        /// <param name="listaWybranychProduktow"></param>
        public void Import(List<LinkerProductBase> listaWybranychProduktow = null, bool GetDictionaries = true)
        {
            // Set before any work; the catch at the end of Import clears it again before
            // rethrowing.
            UstawieniaGlobalne.ZablokujBaze = true;
            try
            {
                OnOpisPrac.Invoke("Pobieranie danych o produktach w sklepie...");
                // When this is false, the reference data from an earlier FillDictionaries call is
                // reused.
                if (GetDictionaries)
                {
                    FillDictionaries();
                }

                List<long> ShopIDProductsIDList = new List<long>();
                // In Wybrane mode only the caller's selection is processed, keyed by shop id;
                // every other mode processes all product ids in the shop.
                if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.Wybrane)
                {
                    ShopIDProductsIDList = listaWybranychProduktow != null ? listaWybranychProduktow.Select(p => p.ShopID).ToList() : null;
                    worker.ReportProgress(1, new WiadomoscLoga("Wybrano " + ShopIDProductsIDList.Count + " produktów ze sklepu", ERodzajInfo.Serwis));
                }
                else
                {
                    ShopIDProductsIDList = PrestaHelper.Produkty.ProduktyManager.GetIds();
                    worker.ReportProgress(1, new WiadomoscLoga("Znaleziono " + ShopIDProductsIDList.Count + " produktów w sklepie", ERodzajInfo.Serwis));
                }

                productSum = ShopIDProductsIDList.Count;
                productIdx = 0;

                // Loaded once, before the loop, from the price names that Nexo reports.
                BazaHelper.PobierzSchematSyncTowarow(NexoHelper.Towary.PobierzNazwyCen());

                // In this mode the existing links are cleared first, and the date check below then
                // sends every product regardless of its dates.
                if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImportuj_Wszystkie)
                {
                    BazaHelper.Powiazania_Czysc();
                    worker.ReportProgress(1, new WiadomoscLoga("Czyszczenie istniejących powiązań", ERodzajInfo.Ostrzezenie));
                }

                // Each product has its own try, so a failure is logged and the loop moves on;
                // cancellation is checked only after a product finishes.
                foreach (long item in ShopIDProductsIDList)
                {

                    try
                    {
                        product product = PrestaHelper.Produkty.ProduktyManager.Get(item);

                        if (product != null)
                        {
                            OnOpisPrac.Invoke("Pobieranie wariantów produktu " + PrestaHelper.Produkty.PodajNazwePL(product) + "...");
                            worker.ReportProgress(1);
                            //pobranie pobieranie danych o produkcie
                            LinkerProduct lProduct = PrestaHelper.Produkty.PobierzProdukt(product, true);

                            // A date_add that fails to parse throws here and is logged by the
                            // per-product catch, which skips the product.
                            DateTime pdata = DateTime.Parse(product.date_add);
                            DateTime pdataM = pdata;
                            // If date_upd fails to parse, TryParse sets pdataM to
                            // DateTime.MinValue, so only date_add can then trigger the send.
                            DateTime.TryParse(product.date_upd, out pdataM);

                            // This stays at MinValue outside AktualizujImport_CzasNewer mode, so
                            // the test below passes for any real shop date.
                            DateTime najstMod = DateTime.MinValue; //data ostatniej modyfikacji zaktualizowanego produktu

                            if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImport_CzasNewer)
                            {
                                // A MinValue result means Nexo has no modification date for this
                                // product, and it is logged as "Brak".
                                najstMod = NexoHelper.Towary.NajstarszaDataModyfikacji(lProduct.ProductData);
                                if (najstMod.CompareTo(DateTime.MinValue) == 0)
                                {
                                    worker.ReportProgress(1, new WiadomoscLoga("Ostatnia aktualizacja/import " + PrestaHelper.Produkty.PodajNazwePL(product) + ": Brak", ERodzajInfo.Serwis));
                                }
                                else
                                {
                                    worker.ReportProgress(1, new WiadomoscLoga("Ostatnia modyfikacja " + PrestaHelper.Produkty.PodajNazwePL(product) + " na sklepie: " + pdataM + ", w nexo: " + najstMod, ERodzajInfo.Serwis));
                                }
                            }

                            // The product is sent when either shop date is more than three minutes
                            // newer than Nexo's. With Nexo at 10:00, a shop change at 10:05 passes
                            // because 10:05 > 10:03. With Nexo at 10:03, the same change fails
                            // because 10:05 is not after 10:06.
                            if (pdata > najstMod.AddMinutes(3) || pdataM > najstMod.AddMinutes(3) || eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImportuj_Wszystkie)
                            {
                                subProductIdx = 0;
                                // productIdx counts every product processed so far, skipped ones
                                // included, so demo mode stops at the first product to send once
                                // ten have been processed.
                                if (UstawieniaGlobalne.Demo && productIdx >= 10)
                                {
                                    worker.ReportProgress(1, new WiadomoscLoga("Wersja DEMO, więc zatrzymanie po 10 produktach", ERodzajInfo.Ostrzezenie));
                                    // Disposed here because the break skips the Dispose at the end
                                    // of the item.
                                    lProduct.Dispose();
                                    break;
                                }

                                try
                                {
                                    OnOpisPrac.Invoke("Import do Subiekta " + PrestaHelper.Produkty.PodajNazwePL(product));
                                    worker.ReportProgress(1);

                                    lProduct.Dispose();
                                    // Reloaded with false for the actual send, replacing the copy
                                    // used for the date check.
                                    lProduct = PrestaHelper.Produkty.PobierzProdukt(product, false);

                                    // The base product and every variant pass through the same ERP
                                    // conversion before anything is sent.
                                    lProduct.ProductData = KonwerterTw_ErpShop.KonwertujDlaERP(lProduct.ProductData);
                                    for (int i = 0; i < lProduct.Combinations.Count; i++)
                                    {
                                        lProduct.Combinations[i].ProductData = KonwerterTw_ErpShop.KonwertujDlaERP(lProduct.Combinations[i].ProductData);
                                    }

                                    if (lProduct.Combinations.Count > 0)
                                    {
                                        // When the base product's first barcode is non-empty and
                                        // equals the first barcode of some variant, the base
                                        // barcodes are cleared so that code stays only on the
                                        // variant.
                                        if (lProduct.ProductData.BarCodes.Count > 0 && lProduct.ProductData.BarCodes.First().ToString() != "")
                                        {
                                            string bKodBaza = lProduct.ProductData.BarCodes.First();
                                            if (lProduct.Combinations.Select(c => c.ProductData.BarCodes.FirstOrDefault()).ToList().Contains(bKodBaza))
                                            {
                                                lProduct.ProductData.BarCodes.Clear();
                                            }
                                        }
                                    }

                                    // The base product goes first; the returned id is -1 when an
                                    // update failed, and otherwise the id from the update or the
                                    // add.
                                    lProduct.ProductData.ErpID = WyslijTowarDoNexo(lProduct.ProductData, product);

                                    foreach (LinkerProductCombination combination in lProduct.Combinations)
                                    {
                                        // Checked before each variant, so cancellation can stop
                                        // partway through a product, and the model step below is
                                        // then skipped.
                                        if (worker.CancellationPending)
                                            break;

                                        // subProductIdx starts at 0 and is incremented in the
                                        // status text, so the demo limit allows ten variants per
                                        // product.
                                        if (UstawieniaGlobalne.Demo && subProductIdx >= 10)
                                        {
                                            worker.ReportProgress(1, new WiadomoscLoga("Wersja DEMO, więc zatrzymano po 10 produktach", ERodzajInfo.Ostrzezenie));
                                            break;
                                        }

                                        OnOpisPrac.Invoke("Import do Subiekta " + PrestaHelper.Produkty.PodajNazwePL(product) + " w wariancie " + ++subProductIdx);
                                        worker.ReportProgress(1);

                                        combination.ProductData.ErpID = WyslijTowarDoNexo(combination.ProductData, product);
                                    }

                                    if (!worker.CancellationPending && lProduct.Combinations.Count > 0)
                                    {
                                        // Runs only for products that have variants, and only if
                                        // the run was not cancelled in the meantime.
                                        NexoHelper.Towary.DodajAktualizujModel(lProduct);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Case-insensitive match on the message; such errors get a
                                    // fixed text saying the data is gone from the shop.
                                    if (e.Message.ToLower().Contains("notfound"))
                                    {
                                        worker.ReportProgress(1, new WiadomoscLoga("Błąd: wymagane dane już nie istnieją w bazie sklepu", ERodzajInfo.Blad));
                                    }
                                    else
                                    {
                                        worker.ReportProgress(1, new WiadomoscLoga("Błąd: " + e.Message, ERodzajInfo.Blad));
                                    }
                                    worker.ReportProgress(1);
                                }
                            }
                            // Disposes whichever copy lProduct holds at this point, which is the
                            // reloaded one if the product was sent.
                            if (lProduct != null) lProduct.Dispose();
                        }
                        else
                            throw new SystemException("Nie udało się pobrać towaru z presty o id: " + item);
                    }
                    catch (Exception e)
                    {
                        worker.ReportProgress(1, new WiadomoscLoga("Błąd: " + e.Message, ERodzajInfo.Blad));
                    }

                    // Counts every product, whether sent or skipped, and then checks for
                    // cancellation.
                    productIdx++;
                    worker.ReportProgress(1);
                    if (worker.CancellationPending)
                        break;
                }
            }
            catch (Exception ex)
            {
                UstawieniaGlobalne.ZablokujBaze = false;
                // Rethrown to the caller once the flag has been cleared.
                throw ex;
            }
        }

        /// <summary>
        /// Adds or updates one product or variant in Nexo and returns its assortment id, or -1 when
        /// an update failed. On success, the mapping settings for the product's categories are
        /// applied to the assortment and the link is saved.
        /// </summary>
        private int WyslijTowarDoNexo(LinkerProductBase preProduct, PrestaAPI.Entities.product p)
        {
            // A positive id means a matching assortment already exists and is updated in place;
            // otherwise a new one is added.
            int assortID = NexoHelper.Towary.CzyIstniejeAsor(preProduct);

            if (assortID > 0)
            {
                if (!AktualizujTowarNexo(assortID, preProduct))
                {
                    assortID = -1;
                }
            }
            else
            {
                assortID = DodajTowarDoNexo(preProduct);
            }

            if (assortID > -1)
            {//sprawdzenie, czy istnieją dodatkowe związki produkt-Subiekt i dodanie do nich
                List<PowiazanieUstawienie> ustawPowiazan = UstawieniaGlobalne.db.PowiazaniaUstawienia.Where(pu => pu.ID_KatSklep == p.id_category_default).ToList();//pobranie wszystkich powiązań dla kategorii produktu
                // The shop entity holds category ids as long, so they are converted to int to
                // match ID_KatSklep.
                List<int> idKategorii = new List<int>(p.associations.categories.Select(c => c.id).ToList().ConvertAll(l => (int)l));//pobranie kategorii, do których należy produkt
                // Holds the settings for every category the product belongs to, one row per
                // matching setting.
                List<PowiazanieUstawienie> po = UstawieniaGlobalne.db.PowiazaniaUstawienia.Join(idKategorii, pu => pu.ID_KatSklep, idK => idK, (pu, idK) => pu).ToList();
                List<int> idKategoriiDodane = new List<int>();
                // Rodzaj selects the call: Cecha calls DodajCecheDoTowaru, Grupa calls
                // DodajGrupeDoTowaru, and PW1 to PW8 call DodajWartoscPwTowaru with that digit.
                // Any other Rodzaj makes no call, but its category is still recorded.
                foreach (var dodacPow in po)
                {
                    if (dodacPow.Rodzaj == "Cecha") NexoHelper.Towary.DodajCecheDoTowaru(assortID, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "Grupa") NexoHelper.Towary.DodajGrupeDoTowaru(assortID, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW1") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 1, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW2") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 2, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW3") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 3, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW4") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 4, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW5") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 5, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW6") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 6, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW7") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 7, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "PW8") NexoHelper.Towary.DodajWartoscPwTowaru(assortID, 8, dodacPow.Wartosc_Nazwa);
                    // A category with several settings is added once per setting, so the link step
                    // handles it more than once.
                    idKategoriiDodane.Add(dodacPow.ID_KatSklep);
                }
                if (assortID > -1)
                {
                    // preProduct.ShopAtributeID becomes the link's variant id.
                    DodajInfoOSynchronizacji_SdoE(p, assortID, idKategoriiDodane, preProduct.ShopAtributeID);
                }
            }

            return assortID;
        }

        /// <summary>
        /// Dodaje towary do NEXO jako asortymenty
        /// </summary>
        /// <param name="preProduct"></param>
        /// <returns></returns>
        private int DodajTowarDoNexo(LinkerProductBase preProduct)
        {
            // warningiOperacji and erroryOperacji are read from NexoHelper.Towary right after this
            // call.
            int assortID = NexoHelper.Towary.Dodaj(preProduct);

            if (assortID > 0 && QuabeLia.NexoHelper.Towary.warningiOperacji == "")
            {
                worker.ReportProgress(1, new WiadomoscLoga("Dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + ")", ERodzajInfo.Serwis));
            }
            else if (assortID > 0)
            {
                worker.ReportProgress(1, new WiadomoscLoga("Dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + QuabeLia.NexoHelper.Towary.warningiOperacji, ERodzajInfo.Ostrzezenie));
            }
            else
            {
                worker.ReportProgress(1, new WiadomoscLoga("Nie dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + QuabeLia.NexoHelper.Towary.erroryOperacji, ERodzajInfo.Blad));
            }

            return assortID;
        }

        /// <summary>
        /// Works like DodajTowarDoNexo but on an existing assortment, and returns the update result
        /// so the caller can turn a failure into -1.
        /// </summary>
        private bool AktualizujTowarNexo(int idAsortymentu, LinkerProductBase preProduct)
        {
            bool wynik = NexoHelper.Towary.Aktualizuj(idAsortymentu, preProduct);

            if (wynik)
            {
                if (QuabeLia.NexoHelper.Towary.warningiOperacji == "")
                {
                    worker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano w NEXO " + preProduct.Name + "(" + preProduct.Reference + ")", ERodzajInfo.Serwis));
                }
                else
                {
                    worker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano w NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + QuabeLia.NexoHelper.Towary.warningiOperacji, ERodzajInfo.Ostrzezenie));
                }
            }
            else
            {
                worker.ReportProgress(1, new WiadomoscLoga("Błąd aktualizacji w NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + QuabeLia.NexoHelper.Towary.erroryOperacji, ERodzajInfo.Blad));
            }

            return wynik;
        }

        /// <summary>
        /// DEV: tworzy/aktualizuje informację o synchronizacji towaru (powiązanie)
        /// </summary>
        /// <param name="p"></param>
        /// <param name="idTw"></param>
        private void DodajInfoOSynchronizacji_SdoE(PrestaAPI.Entities.product p, int idTw, List<int> idKatPowinno, int idKombinacji = 0)
        {
            if (idKatPowinno.Count > 0)
            {
                for (int catIdx = 0; catIdx < idKatPowinno.Count; catIdx++)
                {
                    bool aktualizacja = true;

                    int idKat = idKatPowinno[catIdx];
                    // Lookups run in order: first the exact shop product, assortment and category,
                    // then the same assortment and category for any shop product.
                    var powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                    if (powiazanie == null)
                    {
                        powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                    }
                    if (powiazanie == null)
                    {
                        // Only a record whose category is not another target of this product
                        // is taken over.
                        powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && !idKatPowinno.Contains(pow.ID_Kat_Powinno)).FirstOrDefault();
                    }
                    if (powiazanie == null)
                    {
                        // Only a new record is added; a record that was found is overwritten field
                        // by field.
                        powiazanie = new Powiazanie();
                        aktualizacja = false;
                    }

                    // The current category is always the product's default category, while the
                    // intended category comes from the list.
                    powiazanie.ID_Kat_Jest = (int)p.id_category_default;

                    powiazanie.ID_TW_ERP = idTw;
                    powiazanie.ID_TW_Sklep = (int)p.id;
                    powiazanie.ID_TW_Sklep_Komb = idKombinacji;

                    powiazanie.ID_Kat_Powinno = idKatPowinno[catIdx];

                    // Marks the last shop-to-Nexo sync as successful, stamped with local time.
                    powiazanie.OstatnieSyncSdoE_Status = true;
                    powiazanie.OstatnieSyncSdoE = DateTime.Now;

                    if (aktualizacja)
                    {
                        // Attach plus Modified saves every column of the found record, and each
                        // category is saved on its own.
                        UstawieniaGlobalne.db.Powiazania.Attach(powiazanie);
                        UstawieniaGlobalne.db.Entry(powiazanie).State = System.Data.Entity.EntityState.Modified;
                        UstawieniaGlobalne.db.SaveChanges();
                    }
                    else
                    {
                        UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
                        UstawieniaGlobalne.db.SaveChanges();
                    }
                }
            }
            else
            {
                // With no mapped categories, the record with the default category as both
                // current and intended is updated, or added when there is none yet.
                bool aktualizacja = true;
                int idKatDomyslna = (int)p.id_category_default;
                // Matches only the exact shop product, assortment and default category, with no
                // fallback lookups.
                var powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKatDomyslna).FirstOrDefault();
                if (powiazanie == null)
                {
                    powiazanie = new Powiazanie();
                    aktualizacja = false;
                }

                powiazanie.ID_Kat_Jest = (int)p.id_category_default;

                powiazanie.ID_TW_ERP = idTw;
                powiazanie.ID_TW_Sklep = (int)p.id;
                // Unlike the loop above, a zero variant id leaves the stored value unchanged.
                if (idKombinacji > 0)
                    powiazanie.ID_TW_Sklep_Komb = idKombinacji;

                powiazanie.ID_Kat_Powinno = (int)p.id_category_default;

                powiazanie.OstatnieSyncSdoE_Status = true;
                powiazanie.OstatnieSyncSdoE = DateTime.Now;

                if (!aktualizacja) UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
                UstawieniaGlobalne.db.SaveChanges();
            }
        }

        /// <summary>
        /// Runs seven PrestaHelper.Produkty loaders in a fixed order; Import calls it before
        /// fetching ids unless GetDictionaries is false.
        /// </summary>
        public void FillDictionaries()
        {
            PrestaHelper.Produkty.PobierzProducentow();
            PrestaHelper.Produkty.PobierzDostawcow();
            PrestaHelper.Produkty.PobierzStawkiVAT();
            PrestaHelper.Produkty.PobierzCechyProduktow();
            PrestaHelper.Produkty.PobierzWartosciCechProduktow();
            PrestaHelper.Produkty.PobierzAtrybutyProduktow();
            PrestaHelper.Produkty.PobierzWartosciAtrybutowProduktow();
        }
    }
}
