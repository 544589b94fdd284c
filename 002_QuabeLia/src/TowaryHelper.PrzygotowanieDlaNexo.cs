/*
 * Maps shop product data from the linker model onto nexo assortment objects, and makes small
 * single-field updates to assortments picked by id. DodajGrupeDoTowaru and DodajWartoscPwTowaru
 * each load an assortment, change one thing, save and dispose it, and return an id or -1.
 * PrzygotujDlaNexo copies a whole LinkerProductBase onto an IAsortyment without saving it, so the
 * caller must call Zapisz afterwards. UporzadkujZdjecia merges product and combination images into
 * one list without duplicates, and DodajZmienJM sets the base unit of measure. Problems are not
 * thrown but appended to the shared warningiOperacji and erroryOperacji strings, often with text
 * read from Rozszerzenia.getBledy() right after WypiszBledy.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.Sfera;
using InsERT.Mox.DatabaseAccess;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Assigns a group, found by name or created under that name, to the assortment with id
        /// idTw, saves it and returns the group id. It returns -1 when the assortment does not
        /// exist or the new group could not be saved. A failed group save is logged to
        /// warningiOperacji, and a failed product save to erroryOperacji.
        /// </summary>
        public int DodajGrupeDoTowaru(int idTw, string nazwaGrupy)
        {
            int GrupaId = -1;
            // Searches Wszystkie() for the id; FirstOrDefault gives null for an unknown id, which
            // leads to the -1 branch.
            Asortyment asortyment = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (asortyment != null)
            {
                IAsortyment tw = managerAsortymentow.Znajdz(asortyment);

                using (IGrupaAsortymentu grupaSzukana = managerGrup.Znajdz(nazwaGrupy))
                {
                    if (grupaSzukana != null)
                    {
                        tw.Dane.Grupa = grupaSzukana.Dane;
                        GrupaId = grupaSzukana.Dane.Id;
                    }
                    else
                    {
                        using (IGrupaAsortymentu grupaNowa = managerGrup.Utworz())
                        {
                            grupaNowa.Dane.Nazwa = nazwaGrupy;
                            // If the new group cannot be saved, the product keeps its old group,
                            // GrupaId stays -1, and the product is still saved below.
                            if (!grupaNowa.Zapisz())
                            {
                                grupaNowa.WypiszBledy();
                                warningiOperacji += Rozszerzenia.getBledy() + "\n";
                            }
                            else
                            {
                                tw.Dane.Grupa = grupaNowa.Dane;
                                GrupaId = grupaNowa.Dane.Id;
                            }
                        }
                    }
                }

                if (!tw.Zapisz())
                {
                    tw.WypiszBledy();
                    erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    tw.Dispose();
                    return GrupaId;
                }
                else
                {
                    tw.Dispose();
                    return GrupaId;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Writes wartosc into custom field nrPw (1 to 8) of assortment idTw and saves it. Any
        /// other number matches no case, so nothing changes, yet the product is still saved and the
        /// number returned: nrPw = 9 saves the product unchanged and returns 9. The result is -1
        /// for an unknown id or a failed save.
        /// </summary>
        public int DodajWartoscPwTowaru(int idTw, int nrPw, string wartosc)
        {
            Asortyment asortyment = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (asortyment != null)
            {
                IAsortyment tw = managerAsortymentow.Znajdz(asortyment);
                switch (nrPw)
                {
                    case 1:
                        tw.Dane.PolaWlasne.PoleWlasne1 = wartosc;
                        break;
                    case 2:
                        tw.Dane.PolaWlasne.PoleWlasne2 = wartosc;
                        break;
                    case 3:
                        tw.Dane.PolaWlasne.PoleWlasne3 = wartosc;
                        break;
                    case 4:
                        tw.Dane.PolaWlasne.PoleWlasne4 = wartosc;
                        break;
                    case 5:
                        tw.Dane.PolaWlasne.PoleWlasne5 = wartosc;
                        break;
                    case 6:
                        tw.Dane.PolaWlasne.PoleWlasne6 = wartosc;
                        break;
                    case 7:
                        tw.Dane.PolaWlasne.PoleWlasne7 = wartosc;
                        break;
                    case 8:
                        tw.Dane.PolaWlasne.PoleWlasne8 = wartosc;
                        break;
                }
                if (!tw.Zapisz())
                {
                    tw.WypiszBledy();
                    erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    tw.Dispose();
                    return -1;
                }
                else
                {
                    tw.Dispose();
                    return nrPw;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Builds one list of distinct images from the product and all its combinations, compares
        /// them by content with LinkFunctions.UnsafeCompare, keeps the order of first appearance,
        /// and stores the list as the product's Images. Example: product images [A, B, A] and one
        /// combination with [B, C] give result [A, B, C], because A seeds the list, B is added, the
        /// second A and the combination's B are found, and C is added.
        /// </summary>
        private void UporzadkujZdjecia(LinkerProduct preModel)
        {
            if(preModel != null)
            {
                //Sprawdzam duplikaty wśród produktu i kombinacji i wyrzucam jeśli występuje
                List<byte[]> result = new List<byte[]>();

                if (preModel.ProductData.DefaultImage != null)
                {
                    // The default image is appended to the product's own list so that it takes
                    // part in the duplicate check. If Images was empty, it also becomes the first
                    // image that seeds the result.
                    preModel.ProductData.Images.Add(preModel.ProductData.DefaultImage);
                }

                if (preModel.ProductData.Images.Count > 0 || preModel.Combinations.Count > 0)
                {
                    // Seeding with the first image means the first loop pass always finds it, so
                    // it is never added twice.
                    if(preModel.ProductData.Images.Count > 0)
                        result.Add(preModel.ProductData.Images.First());

                    for(int i=0;i< preModel.ProductData.Images.Count;i++)
                    {
                        // Progress is reported per image as position and count. The count restarts
                        // for each combination below.
                        OnPostepPracZOpisem?.Invoke(i + 1, preModel.ProductData.Images.Count, "Analiza zdjęć");
                        bool isIn = false;
                        foreach(byte[] zdjecie in result)
                        {
                            if (LinkFunctions.UnsafeCompare(zdjecie, preModel.ProductData.Images[i]))
                            {
                                isIn = true;
                                break;
                            }
                        }

                        if(isIn == false)
                        {
                            result.Add(preModel.ProductData.Images[i]);
                        }
                    }

                    for (int i = 0; i < preModel.Combinations.Count; i++)
                    {
                        if(preModel.Combinations[i].ProductData.DefaultImage != null)
                        {
                            // This mutates the combination's own image list, which keeps its
                            // images; only the product's list is replaced.
                            preModel.Combinations[i].ProductData.Images.Add(preModel.Combinations[i].ProductData.DefaultImage);
                        }

                        for (int j = 0; j < preModel.Combinations[i].ProductData.Images.Count; j++)
                        {
                            OnPostepPracZOpisem?.Invoke(j + 1, preModel.Combinations[i].ProductData.Images.Count, "Analiza zdjęć");
                            bool isIn = false;
                            foreach (byte[] zdjecie in result)
                            {
                                if (LinkFunctions.UnsafeCompare(zdjecie, preModel.Combinations[i].ProductData.Images[j]))
                                {
                                    isIn = true;
                                    break;
                                }
                            }

                            if (isIn == false)
                            {
                                result.Add(preModel.Combinations[i].ProductData.Images[j]);
                            }
                        }
                    }
                }

                // Reached even when there are no images at all; the product then gets an empty
                // list.
                preModel.ProductData.Images = result;
            }
        }

        /// <summary>
        /// Copies a LinkerProductBase onto asor in memory. Truncation protects fixed-width fields,
        /// and empty incoming text usually leaves the existing value. The manufacturer, supplier,
        /// barcode and each feature run in their own try blocks, so one failure becomes a warning
        /// and the remaining fields are still filled.
        /// </summary>
        private void PrzygotujDlaNexo(IAsortyment asor, LinkerProductBase preTowar)
        {
            // With the sync setting on, the shop flag mirrors Active. With it off, only new
            // assortments (Id < 1) are switched on, and existing ones keep their flag.
            if (NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu)
            {
                asor.Dane.SklepInternetowy = preTowar.Active;
            }
            else if (asor.Dane.Id < 1 && !NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu)
            {
                asor.Dane.SklepInternetowy = true;
            }
            asor.Dane.StronaWWW = preTowar.ShopWWW;
            // The symbol is cut to 64 characters, so a 70-character reference keeps its first 64.
            asor.Dane.Symbol = preTowar.Reference.Length > 64 ? preTowar.Reference.Substring(0, 64) : preTowar.Reference;

            // An empty name keeps the current name; longer names are cut to 255 characters.
            if (preTowar.Name != "")
            {
                asor.Dane.Nazwa = preTowar.Name.Length > 255 ? preTowar.Name.Substring(0, 255) : preTowar.Name;
            }

            //Producent i dostawca - porównywarki internetowe
            if (preTowar.ManufacturerName != null && preTowar.ManufacturerName != "")
            {
                // An existing comparison attribute of the same type is reused and its value
                // overwritten; otherwise a new one is created with that type.
                AtrybutPorownywarekInternetowych atrProd = asor.Dane.AtrybutyPorownywarekInternetowych.Where(
                    a => a.Typ == (byte)ETypAtrybutuPorownywarek.Producent).FirstOrDefault();
                if (atrProd == null)
                {
                    atrProd = new AtrybutPorownywarekInternetowych();
                    atrProd.Typ = (byte)ETypAtrybutuPorownywarek.Producent;
                }
                atrProd.Wartosc = preTowar.ManufacturerName;
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrProd);
            }
            if (preTowar.ManufacturerReference != null && preTowar.ManufacturerReference != "")
            {
                AtrybutPorownywarekInternetowych atrNrKatalogowy = asor.Dane.AtrybutyPorownywarekInternetowych.Where(
                    a => a.Typ == (byte)ETypAtrybutuPorownywarek.NrKatalogowyProducenta).FirstOrDefault();
                if (atrNrKatalogowy == null)
                {
                    atrNrKatalogowy = new AtrybutPorownywarekInternetowych();
                    atrNrKatalogowy.Typ = (byte)ETypAtrybutuPorownywarek.NrKatalogowyProducenta;
                }
                atrNrKatalogowy.Wartosc = preTowar.ManufacturerReference;
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrNrKatalogowy);
            }

            // Only the first barcode is used. Here it is stored uncut, while the unit barcode
            // below is cut to 64 characters.
            if (preTowar.BarCodes != null && preTowar.BarCodes.Count > 0 && preTowar.BarCodes[0] != "")
            {
                AtrybutPorownywarekInternetowych atrEan = asor.Dane.AtrybutyPorownywarekInternetowych.Where(
                    a => a.Typ == (byte)ETypAtrybutuPorownywarek.Ean).FirstOrDefault();
                if (atrEan == null)
                {
                    atrEan = new AtrybutPorownywarekInternetowych();
                    atrEan.Typ = (byte)ETypAtrybutuPorownywarek.Ean;
                }
                atrEan.Wartosc = preTowar.BarCodes[0];
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrEan);
            }

            if (!string.IsNullOrEmpty(preTowar.DescriptionShort))
            {
                // The short description is cut to 4000 characters; the HTML description is copied
                // in full.
                asor.Dane.Opis = preTowar.DescriptionShort.Length > 4000 ? preTowar.DescriptionShort.Substring(0, 4000) : preTowar.DescriptionShort;
            }
            if (!string.IsNullOrEmpty(preTowar.DescriptionHTML))
            {
                asor.Dane.PelnaCharakterystyka = preTowar.DescriptionHTML;
            }

            IPodmioty menadzerPodmiotow = Sfera.PodajObiektTypu<IPodmioty>();
            try
            {
                if (!string.IsNullOrEmpty(preTowar.ManufacturerName))
                {
                    // Finds the manufacturer by full signature or short name, ignoring case. When
                    // no entity matches, a new one is created from the name through
                    // NexoHelper.Klienci.DodajPodmiot.
                    Podmiot producentSzukany = menadzerPodmiotow.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == preTowar.ManufacturerName.ToLower()
                        || p.NazwaSkrocona.ToLower() == preTowar.ManufacturerName.ToLower()).FirstOrDefault();

                    if (producentSzukany == null)
                    {
                        producentSzukany = NexoHelper.Klienci.DodajPodmiot(preTowar.ManufacturerName);
                    }

                    //Dodanie producenta
                    DaneAsortymentuDlaPodmiotu producent = asor.Producent.Ustaw(producentSzukany);
                    // The manufacturer's symbol is set only when a reference is given; otherwise
                    // it stays as it was.
                    if (preTowar.ManufacturerReference != null && preTowar.ManufacturerReference != "")
                    {
                        producent.Symbol = preTowar.ManufacturerReference;
                    }
                }
            }
            catch (Exception e)
            {
                // Covers the lookup, the creation of the entity and the assignment of the
                // manufacturer.
                warningiOperacji += "Nie udało się dodać producenta " + preTowar.ManufacturerName + " do nexo: " + e.Message + "\n";
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(preTowar.SupplierName))
                {
                    Podmiot dostawcaSzukany = menadzerPodmiotow.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == preTowar.SupplierName.ToLower()
                        || p.NazwaSkrocona.ToLower() == preTowar.SupplierName.ToLower()).FirstOrDefault();

                    if (dostawcaSzukany == null)
                    {
                        dostawcaSzukany = NexoHelper.Klienci.DodajPodmiot(preTowar.SupplierName);
                    }

                    //Dodanie dostawcy
                    DaneAsortymentuDlaPodmiotu dostawca = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(d => d.Podmiot.Id == dostawcaSzukany.Id).FirstOrDefault();
                    // An existing supplier entry for the same entity, matched by Id, is reused so
                    // that the supplier is added only once.
                    if (dostawca == null)
                    {
                        dostawca = asor.Dostawcy.Dodaj(dostawcaSzukany);
                    }
                    // The supplier handled here becomes the primary one on every call, replacing
                    // any earlier primary.
                    asor.Dostawcy.Podstawowy = dostawca;
                    if (preTowar.SupplierReference != null && preTowar.SupplierReference != "")
                    {
                        dostawca.Symbol = preTowar.SupplierReference;
                    }
                }
            }
            catch (Exception e)
            {
                warningiOperacji += "Nie udało się dodać dostawcy " + preTowar.SupplierName + " do nexo: " + e.Message + "\n";
            }

            try
            {
                // Unlike the barcode attribute above, BarCodes is not null-checked here; a null
                // list throws and is caught as a warning. An empty first code, as above, changes
                // nothing.
                if (preTowar.BarCodes.Count > 0 && preTowar.BarCodes[0] != "")
                {
                    // Codes longer than 64 characters keep their first 64.
                    string kod = preTowar.BarCodes[0].Length > 64 ? preTowar.BarCodes[0].Substring(0, 64) : preTowar.BarCodes[0];
                    // The base unit is used without a null check. If there is no base unit yet,
                    // the next line throws and the barcode is reported as a warning.
                    JednostkaMiaryAsortymentu podstawa = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    // With no primary barcode, a matching code in the unit's list
                    // (case-insensitive) is promoted, or a new one is added and made primary.
                    // After that the next check is false.
                    if (podstawa.PodstawowyKodKreskowy == null)
                    {
                        KodKreskowy kodZnaleziony = podstawa.KodyKreskowe.Where(x => x.Kod.ToLower() == kod.ToLower()).FirstOrDefault();
                        if (kodZnaleziony != null)
                        {
                            podstawa.PodstawowyKodKreskowy = kodZnaleziony;
                        }
                        else
                        {
                            kodZnaleziony = new KodKreskowy();
                            kodZnaleziony.Kod = kod;
                            podstawa.KodyKreskowe.Add(kodZnaleziony);
                            podstawa.PodstawowyKodKreskowy = kodZnaleziony;
                        }
                    }
                    // An existing primary barcode is overwritten only when it differs apart from
                    // case. If the primary is "ABC", an incoming "abc" changes nothing, while
                    // "XYZ" rewrites it to "XYZ".
                    if (podstawa.PodstawowyKodKreskowy != null && podstawa.PodstawowyKodKreskowy.Kod.ToLower() != kod.ToLower())
                    {
                        podstawa.PodstawowyKodKreskowy.Kod = kod;
                    }
                }
            }
            catch (Exception e)
            {
                warningiOperacji += "Nie dodano Kodu Kreskowego: " + e.Message + "\n";
            }

            //Uwagi i Pola Wlasne
            if (!string.IsNullOrEmpty(preTowar.Notes))
            {
                // Notes, like each of PW1 to PW8 below, are written only when non-empty, so an
                // empty incoming value never clears a stored one.
                asor.Dane.Uwagi = preTowar.Notes;
            }
            if (!string.IsNullOrEmpty(preTowar.PW1))
            {
                asor.Dane.PolaWlasne.PoleWlasne1 = preTowar.PW1;
            }
            if (!string.IsNullOrEmpty(preTowar.PW2))
            {
                asor.Dane.PolaWlasne.PoleWlasne2 = preTowar.PW2;
            }
            if (!string.IsNullOrEmpty(preTowar.PW3))
            {
                asor.Dane.PolaWlasne.PoleWlasne3 = preTowar.PW3;
            }
            if (!string.IsNullOrEmpty(preTowar.PW4))
            {
                asor.Dane.PolaWlasne.PoleWlasne4 = preTowar.PW4;
            }
            if (!string.IsNullOrEmpty(preTowar.PW5))
            {
                asor.Dane.PolaWlasne.PoleWlasne5 = preTowar.PW5;
            }
            if (!string.IsNullOrEmpty(preTowar.PW6))
            {
                asor.Dane.PolaWlasne.PoleWlasne6 = preTowar.PW6;
            }
            if (!string.IsNullOrEmpty(preTowar.PW7))
            {
                asor.Dane.PolaWlasne.PoleWlasne7 = preTowar.PW7;
            }
            if (!string.IsNullOrEmpty(preTowar.PW8))
            {
                asor.Dane.PolaWlasne.PoleWlasne8 = preTowar.PW8;
            }

            // Each feature that has a value becomes a feature named Feature + separator + Value,
            // for example "Kolor" and "Czerwony" with separator S give "KolorSCzerwony". The
            // feature is found by that name or created under it. If the new feature cannot be
            // saved it is skipped and no warning is recorded.
            for (int i = 0; i < preTowar.FeaturesForDescription.Count; i++)
            {
                if (!string.IsNullOrEmpty(preTowar.FeaturesForDescription[i].Value))
                {
                    try
                    {
                        string nazwaCechy = preTowar.FeaturesForDescription[i].Feature + NexoUstawienia.Towary_SeparatorCech + preTowar.FeaturesForDescription[i].Value;
                        ICechyAsortymentu menadzerCech = Sfera.PodajObiektTypu<ICechyAsortymentu>();
                        using (ICechaAsortymentu cecha = menadzerCech.Znajdz(nazwaCechy))
                        {
                            if (cecha != null) { asor.Dane.Cechy.Add(cecha.Dane); }
                            else
                            {
                                using (ICechaAsortymentu cechaNowa = menadzerCech.Utworz())
                                {
                                    cechaNowa.Dane.Nazwa = nazwaCechy;
                                    if (cechaNowa.Zapisz())
                                    {
                                        asor.Dane.Cechy.Add(cechaNowa.Dane);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        warningiOperacji += "Nie dodano cechy: " + e.Message + "\n";
                    }
                }
            }
        }

        /// <summary>
        /// Makes the unit with symbol jm the base unit of tw, treating "" as "szt". An existing
        /// unit is set only when it differs from the current base unit or when there is none. A
        /// missing unit is created with symbol and name jm and precision 0. If that save fails, the
        /// default Sztuka unit is used instead, the errors are printed, and Rozszerzenia.bledy is
        /// cleared rather than added to the warnings.
        /// </summary>
        private void DodajZmienJM(IAsortyment tw, string jm)
        {
            if (jm == "") { jm = "szt"; }
            IJednostkaMiary jmZnaleziona = managerJM.Znajdz(jm);
            if (jmZnaleziona != null)
            {
                if (tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary() != null)
                {
                    JednostkaMiary twJM = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary().JednostkaMiary;
                    if (jmZnaleziona.Dane.Id != twJM.Id)
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmZnaleziona.Dane);
                    }
                }
                else
                {
                    tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmZnaleziona.Dane);
                }
                // The unit object is disposed here by hand because this branch has no using block;
                // its Dane is already attached to the product.
                jmZnaleziona.Dispose();
            }
            else
            {
                using (IJednostkaMiary jmNowa = managerJM.Utworz())
                {
                    jmNowa.Dane.Symbol = jm;
                    jmNowa.Dane.Nazwa = jm;
                    jmNowa.Dane.Precyzja = 0;
                    if (jmNowa.Zapisz())
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmNowa.Dane);
                    }
                    else
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(managerJM.DaneDomyslne.Sztuka);
                        jmNowa.WypiszBledy();
                        Rozszerzenia.bledy = null;
                    }
                }
            }
        }
    }
}
