/*
 * Writes a product model and its variants into the nexo data through managerModeli and
 * managerAsortymentow. UzupelnijDaneModelu creates or updates the model found by case-insensitive
 * full signature, detaches the variants currently linked to it, copies distinct photos from the
 * source assortments up to a limit, saves, and returns the model Id or -1. DodajWariant needs the
 * model to exist already; it links one assortment to the model and sets its property features,
 * using Dodaj_WlasciwoscModelu to make sure each property is on the model first. Progress and
 * problems go to Worker, OnPostepPracZOpisem and erroryOperacji; UzupelnijDaneModelu logs its
 * failures, while DodajWariant and the helper throw them.
 */
using QuabeLia.eLinkerSupport;
using InsERT;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using System;
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Returns the saved model's Id, or -1 when anything in the try block throws, including a
        /// failed save; errors are logged through Worker rather than rethrown, so callers must
        /// check for -1.
        /// </summary>
        public int UzupelnijDaneModelu(EltarelModel preModel)
        {
            // Stays -1 unless execution reaches the end of the try block.
            int zwrotModel = -1;
            IModel nowyModel = null;
            // sprawdź czy model istnieje
            try
            {
                // pobierz
                InsERT.Moria.ModelDanych.Model modelZnaleziony = managerModeli.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == preModel.Symbol.ToLower()).FirstOrDefault();
                // The lookup compares the lower-cased signature with the lower-cased symbol, so
                // "AB-1" and "ab-1" hit the same model; a miss creates a new one, which later
                // selects the "Dodano" rather than the "Zaktualizowano" log message.
                if (modelZnaleziony == null)
                {
                    nowyModel = managerModeli.Utworz();
                }
                else
                {
                    nowyModel = managerModeli.Znajdz(modelZnaleziony);
                }

                // The signature is overwritten with preModel.Symbol as given, so a model found
                // through a case-insensitive match takes on the incoming casing.
                nowyModel.Dane.Sygnatura.PelnaSygnatura = preModel.Symbol;
                nowyModel.Dane.Nazwa = preModel.Nazwa;
                nowyModel.Dane.Opis = preModel.Opis;
                
                // Variants currently linked to the model are detached and stripped of their
                // property values before DodajWariant attaches the new set; a variant whose save
                // fails is logged and skipped, so it keeps its link.
                for (int i = 0; i < nowyModel.Dane.Asortymenty.Count; i++)
                {
                    IAsortyment zmieniany = managerAsortymentow.Znajdz(nowyModel.Dane.Asortymenty.ElementAt(i));
                    zmieniany.Dane.Model = null;
                    zmieniany.Dane.WlasciwosciAsortymentu.Clear();

                    // Percent of variants handled so far, computed in decimal so the division is
                    // not truncated to zero: with 4 variants, i=0 gives 1/4*100 = 25 and the last
                    // one gives 100.
                    int procent = (int) Decimal.Multiply(Decimal.Divide(i+1, nowyModel.Dane.Asortymenty.Count), 100);
                    InsERT.Moria.ModelDanych.Asortyment asor = nowyModel.Dane.Asortymenty.ElementAt(i);

                    if (!zmieniany.Zapisz())
                    {
                        zmieniany.WypiszBledy();
                        Worker?.ReportProgress(procent, new WiadomoscLoga("Błąd usuwania wariantu [" + asor.Symbol + "] z modelu [" + preModel.Symbol + "]: " + Rozszerzenia.getBledy(), ERodzajInfo.Error));
                        zmieniany.Dispose();
                        continue;
                    }
                    Worker?.ReportProgress(procent, new WiadomoscLoga("Usunięto wariant [" + asor.Symbol + "] z modelu [" + preModel.Symbol + "]", ERodzajInfo.OK));
                    zmieniany.Dispose();
                }
                
                
                // usun zdjecia jesli opcja zaznaczona
                if (NexoUstawienia.Towary_UsunZdjecia)
                {
                    // Clearing happens before copying, so with the option on, the model ends up
                    // holding only photos taken from the current source assortments.
                    nowyModel.Dane.MediaDokumenty.Clear();
                }

                // pobierz zdjęcia z asortymentów
                List<int> asorIds = new List<int>();
                // The assortment whose symbol equals the model symbol, when one exists (Id above
                // 0), goes first, so its photos are taken before the limit can be reached.
                int idAsorPoSymbolu = CzyIstnieje(preModel.Symbol, ERozpoznaj_TowaryWg.Symbol);
                if (idAsorPoSymbolu > 0)
                    asorIds.Add(idAsorPoSymbolu);
                // Variant assortments follow in the order of preModel.Warianty.
                asorIds.AddRange(preModel.Warianty.Select(w => w.IdAsortymentu).ToList());

                // Each source assortment is handled in its own try block, so a missing or failing
                // one is logged and the loop moves on to the next.
                for (int i = 0; i < asorIds.Count; i++)
                {   // sprawdz czy skasować wątek
                    IAsortyment asorZrodlowy = null;
                    try
                    {
                        // Cancellation and the photo limit end the whole collection, not just the
                        // current source.
                        if (Worker?.CancellationPending ?? false)
                            break;

                        // sprawdź zdjęcia warianta
                        if (nowyModel.Dane.MediaDokumenty.Count >= NexoUstawienia.Towary_ZDJECIA_MAX)
                            break;

                        int idAsor = asorIds[i];
                        // znajdz asortyment bazodanowy o ID asorIds[i]
                        InsERT.Moria.ModelDanych.Asortyment asorBaza = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idAsor).FirstOrDefault();
                        if (asorBaza == null)
                        {
                            // This exception is caught by the per-source catch below, logged, and
                            // the loop continues.
                            throw new Exception("Nie znaleziono asorytmentu o id=" + asorIds[i] + " mimo, że przed analizą istniał w nexo");
                        }

                        asorZrodlowy = managerAsortymentow.Znajdz(asorBaza);
                        if (asorZrodlowy.MediaDokumenty() != null)
                        {
                            int ileZdjec = asorZrodlowy.MediaDokumenty().Count;
                            bool powtarza;

                            for (int ii = 0; ii < ileZdjec; ii++)
                            {
                                // sprawdz czy skasować wątek; the photo limit holds for the model as a whole
                                if ((Worker?.CancellationPending ?? false) || nowyModel.Dane.MediaDokumenty.Count >= NexoUstawienia.Towary_ZDJECIA_MAX)
                                    break;
                                // A photo is added only when its bytes differ from every photo
                                // already on the model, so a picture shared by several variants,
                                // or one kept from before, is copied once.
                                powtarza = false;
                                // Entries without content or data bytes are skipped, yet still
                                // counted in the progress event below.
                                if (asorZrodlowy.MediaDokumenty().ElementAt(ii) != null && asorZrodlowy.MediaDokumenty().ElementAt(ii).DokumentZawartosc != null && asorZrodlowy.MediaDokumenty().ElementAt(ii).DokumentZawartosc.Dane != null)
                                {
                                    try
                                    {
                                        byte[] dana = asorZrodlowy.MediaDokumenty().ElementAt(ii).DokumentZawartosc.Dane;
                                        foreach (MediaDokument zdjNowego in nowyModel.MediaDokumenty())
                                        {
                                            // LinkFunctions.UnsafeCompare is given the two raw
                                            // byte arrays; a match marks the photo as a duplicate
                                            // and ends the scan.
                                            if (LinkFunctions.UnsafeCompare(zdjNowego.DokumentZawartosc.Dane, dana))
                                            {
                                                powtarza = true;
                                                break;
                                            }
                                        }
                                        if (!powtarza)
                                            nowyModel.MediaDokumenty().Add(asorZrodlowy.MediaDokumenty().ElementAt(ii));
                                    }
                                    catch (Exception exc)
                                    {
                                        // A failure on one photo is logged and the next photo is
                                        // still tried.
                                        Worker?.ReportProgress(1, new WiadomoscLoga("Bład podczas dodawania zdjęcia do modelu " + preModel.Symbol + ": " + exc.Message, ERodzajInfo.Error));
                                    }
                                }
                                // Reports photo ii+1 of ileZdjec for the current source
                                // assortment.
                                OnPostepPracZOpisem?.Invoke(ii + 1, ileZdjec, "Dodawanie zdjęć wariantu " + asorZrodlowy.Dane.Symbol + " do modelu " + preModel.Nazwa);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Worker?.ReportProgress(1, new WiadomoscLoga("Bład podczas dodawania zdjęć do modelu " + preModel.Symbol + ": " + exc.Message, ERodzajInfo.Error));
                    }
                    finally
                    {
                        try
                        {
                            // Disposal errors are swallowed so they cannot replace the error
                            // already logged or end the loop.
                            asorZrodlowy?.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // A failed save throws into the outer catch, so the caller receives -1 and the log
                // carries the errors collected by Rozszerzenia.getBledy.
                if (!nowyModel.Zapisz())
                {
                    nowyModel.WypiszBledy();
                    nowyModel.Dispose();
                    throw new Exception("Nie można dodać modelu [" + preModel.Symbol + "]: " + Rozszerzenia.getBledy());
                }
                else
                {
                    // modelZnaleziony is null only when the model was created in this call.
                    if (modelZnaleziony == null)
                    {
                        Worker?.ReportProgress(1, new WiadomoscLoga("Dodano model [" + preModel.Symbol + "]", ERodzajInfo.HEADER));
                    }
                    else
                    {
                        Worker?.ReportProgress(1, new WiadomoscLoga("Zaktualizowano model [" + preModel.Symbol + "]", ERodzajInfo.HEADER));
                    }
                }

                // The Id is read after the save, so a newly created model yields its stored Id.
                zwrotModel = nowyModel.Dane.Id;

            }
            catch (Exception exc)
            {
                // Logged at progress 1; the result stays -1.
                Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas uzupełniania danych modelu [" + preModel.Symbol + "]: " + exc.Message, ERodzajInfo.Error));
            }
            finally
            {
                if (nowyModel != null)
                {
                    try
                    {
                        // Disposal runs on every path, and any exception it raises is ignored.
                        nowyModel.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                }

            }
            return zwrotModel;
        }
        /// <summary>
        /// Links the assortment with symbol preWariant.Symbol to the model whose full signature
        /// matches symbolModelu case-insensitively, sets one feature per named property, and saves
        /// it. Returns true on success; every failure is thrown, so false is never returned.
        /// </summary>
        public bool DodajWariant(string symbolModelu, EltarelWariantModelu preWariant)
        {
            InsERT.Moria.ModelDanych.Model modelBaza = managerModeli.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
            if (modelBaza == null)
            {
                // The model must already be stored, which is why this follows UzupelnijDaneModelu
                // for a new model.
                throw new Exception("Nie znaleziono modelu o symbolu " + symbolModelu + " mimo, że istniał przed rozpoczęciem operacji.");
            }
            IAsortyment asor = managerAsortymentow.Znajdz(preWariant.Symbol);
            asor.Dane.Model = modelBaza;

            Worker?.ReportProgress(1, new WiadomoscLoga("Ustalanie właściwości dla modelu [" + symbolModelu + "] i wariantu [" + preWariant.Symbol + "]", ERodzajInfo.HEADER));

            // Properties with a blank name or value are skipped but still counted in the progress
            // event.
            for (int i = 0; i < preWariant.Wlasciwosci.Count; i++)
            {
                string nazwaWlasciwosci = preWariant.Wlasciwosci[i].NazwaWlasciwosci;
                string wartoscWlasciwosci = preWariant.Wlasciwosci[i].WartoscWlasciwosci;

                if (!String.IsNullOrWhiteSpace(nazwaWlasciwosci) && !String.IsNullOrWhiteSpace(wartoscWlasciwosci))
                {
                    try
                    {
                        // Uzupełnij wlasciwosc asortymentu
                        InsERT.Moria.ModelDanych.WlasciwoscModelu wlasciwoscModelu = null;
                        try
                        {
                            // The helper may save the model to add the property before the variant
                            // refers to it.
                            wlasciwoscModelu = Dodaj_WlasciwoscModelu(modelBaza.Id, preWariant.Wlasciwosci[i]);
                        }
                        catch (Exception ewm)
                        {
                            // A failure to add the property to the model is recorded in
                            // erroryOperacji and aborts the variant with its own message.
                            erroryOperacji += "Błąd podczas ustalania właściwości " + nazwaWlasciwosci + ": " + ewm.Message;
                            // The rethrow reaches the outer catch, which disposes asor and wraps
                            // the message once more.
                            throw;
                        }
                        if (wlasciwoscModelu == null)
                            throw new Exception("Nie ustalono właściwości " + nazwaWlasciwosci + " w modelu " + symbolModelu);

                        // The variant's entry is matched by property Id; a missing entry is
                        // created with Wymagana and Unikalna copied from the model's property.
                        InsERT.Moria.ModelDanych.WlasciwoscAsortymentu wlasciwosc = asor.Dane.WlasciwosciAsortymentu.FirstOrDefault(x => x.Wlasciwosc.Id == wlasciwoscModelu.Wlasciwosc.Id);
                        if (wlasciwosc == null)
                        {
                            wlasciwosc = new InsERT.Moria.ModelDanych.WlasciwoscAsortymentu();
                            asor.Dane.WlasciwosciAsortymentu.Add(wlasciwosc);
                            wlasciwosc.Wlasciwosc = wlasciwoscModelu.Wlasciwosc;
                            wlasciwosc.Wymagana = wlasciwoscModelu.Wymagana;
                            wlasciwosc.Unikalna = wlasciwoscModelu.Unikalna;
                        }
                        if (wlasciwosc != null)
                        {
                            // More than one feature on a property is cleared, so the check below
                            // sees at most one.
                            if (wlasciwosc.CechyAsortymentu.Count > 1)
                            {
                                wlasciwosc.CechyAsortymentu.Clear();
                            }

                            // The stored feature name is trimmed and lower-cased but the incoming
                            // value only lower-cased: feature "Red " matches value "red", while
                            // value " red" never matches and forces a replacement.
                            if (wlasciwosc.CechyAsortymentu.FirstOrDefault(x => x.Nazwa.ToLower().Trim() == wartoscWlasciwosci.ToLower()) == null)
                            {
                                wlasciwosc.CechyAsortymentu.Clear();
                                // The feature is looked up among those defined for the property;
                                // without a match the property's default is used and a note goes
                                // to erroryOperacji.
                                InsERT.Moria.ModelDanych.CechaAsortymentu cechaA = wlasciwoscModelu.Wlasciwosc.CechyAsortymentu.Where(c => c.Nazwa.ToLower().Trim() == wartoscWlasciwosci.ToLower()).FirstOrDefault();
                                if (cechaA != null)
                                    wlasciwosc.CechyAsortymentu.Add(cechaA);
                                else
                                {
                                    wlasciwosc.CechyAsortymentu.Add(wlasciwoscModelu.DomyslnaCechaAsortymentu);
                                    erroryOperacji += "Nie znaleziono Cechy " + wartoscWlasciwosci + " dla Wariantu modelu, więc przypisany domyślną";
                                }

                                // Name and description are regenerated only when the feature was
                                // replaced.
                                asor.WygenerujOpisWariantu();
                                asor.WygenerujNazweWariantu();
                            }
                        }
                    }
                    catch (Exception ewa)
                    {
                        // Any failure disposes asor and throws with the property name and value,
                        // so nothing about this variant is saved.
                        asor.Dispose();
                        throw new Exception("Nie dodano Cechy [" + nazwaWlasciwosci + "]:[" + wartoscWlasciwosci + "] do Wariantu modelu:" + ewa.Message);
                    }
                }
                // Progress counts properties, not features, and carries no description.
                OnPostepPracZOpisem?.Invoke(i + 1, preWariant.Wlasciwosci.Count, null);
            }

            // Save errors are thrown with the text from Rozszerzenia.getBledy after the object is
            // disposed.
            if (!asor.Zapisz())
            {
                asor.WypiszBledy();
                asor.Dispose();
                throw new Exception(Rozszerzenia.getBledy());
            }
            asor.Dispose();
            return true;
        }

        /// <summary>
        /// Metoda dodaje właściwość do modelu w NEXO. Jeśli używasz segregatora preferuj obiekt pobrany z managerModeli.Znajdz()
        /// </summary>
        private InsERT.Moria.ModelDanych.WlasciwoscModelu Dodaj_WlasciwoscModelu(int idModelu, EltarelWlasciwosc preWlasciwosc)
        {
            // The model is read again by Id and opened as a business object, independent of any
            // object the caller holds.
            InsERT.Moria.ModelDanych.Model modelZnaleziony = managerModeli.Dane.Wszystkie().Where(m => m.Id == idModelu).FirstOrDefault();
            InsERT.Moria.Asortymenty.IModel modelKeszowany = managerModeli.Znajdz(modelZnaleziony);
            InsERT.Moria.ModelDanych.Wlasciwosc wlasciwosc = null;
            try
            {
                // On failure the opened model is disposed and the message wrapped.
                wlasciwosc = Uzupelnij_Wlasciwosc(preWlasciwosc); // dodaj lub zwróć istniejącą
            }
            catch (Exception exw)
            {
                modelKeszowany.Dispose();
                throw new Exception("Błąd przy uzupełnianiu właściwości modelu: " + exw.Message);
            }


            try
            {
                if (wlasciwosc != null)
                {
                    // An existing model property is matched by property symbol, ignoring case, and
                    // returned as is without saving.
                    InsERT.Moria.ModelDanych.WlasciwoscModelu wlasciwoscModelu = modelKeszowany.Dane.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwosc.Symbol.ToLower()).FirstOrDefault();
                    if (wlasciwoscModelu == null)
                    {
                        wlasciwoscModelu = new InsERT.Moria.ModelDanych.WlasciwoscModelu();
                        modelKeszowany.Dane.WlasciwosciModelu.Add(wlasciwoscModelu);
                        // New model properties are added as neither required nor unique;
                        // DodajWariant copies these flags onto the variant.
                        wlasciwoscModelu.Wymagana = false;
                        wlasciwoscModelu.Unikalna = false;
                        wlasciwoscModelu.Wlasciwosc = wlasciwosc;
                        // Saved at once so the property exists on the stored model before the
                        // variant refers to it.
                        if (!modelKeszowany.Zapisz())
                        {
                            modelKeszowany.WypiszBledy();
                            modelKeszowany.Dispose();
                            throw new Exception(Rozszerzenia.getBledy());
                        }

                        modelKeszowany.Dispose();

                        // After disposal the model is read again by Id and the property looked up
                        // anew, so the returned entity comes from the stored data rather than the
                        // disposed object.
                        modelZnaleziony = managerModeli.Dane.Wszystkie().Where(m => m.Id == idModelu).FirstOrDefault();
                        wlasciwoscModelu = modelZnaleziony.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwosc.Symbol.ToLower()).FirstOrDefault();
                    }
                    return wlasciwoscModelu;
                }
                // null when Uzupelnij_Wlasciwosc gave no property; DodajWariant turns this into an
                // exception.
                modelKeszowany.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                // Every exception from this block, including the save errors thrown above, gets
                // this prefix.
                throw new Exception("Nie dodano Właściwości do Modelu: " + ex.Message);
            }
        }
    }
}
