/*
 * Reads product (assortment) records through managerAsortymentow and turns them into the linker's
 * shapes. It can stamp a record's modification date, convert a record into a LinkerProductBase,
 * report stock levels and find a record by symbol. The public Konwertuj overload finds a record by
 * ID and passes it to the private overload. That overload copies fields step by step and calls
 * PobierzCzasDostawy, PobierzWymiary and PobierzCene; later steps may overwrite values set by
 * earlier ones. Behaviour depends throughout on NexoUstawienia settings, and failures are reported
 * through erroryOperacji, rethrown exceptions or the Worker progress log, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.SqlSupport;
using InsERT.Mox.Core;
using LinkerObjects;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.DataAccess;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Narzedzia.PolaWlasne2;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Zapisuje nową datę modyfikacji w bazie
        /// </summary>
        /// <param name="idTw"></param>
        /// <param name="dataModyfikacji"></param>
        /// <returns></returns>
        public bool AktualizujDateModyfikacji(int idTw, DateTime dataModyfikacji)
        {
            ResetujWarningiErrory();
            IAsortyment twApi = null;
            try
            {
                // The record is searched among Wszystkie first and then among Nieaktywne, so a
                // record outside the first set can still be updated. When neither query finds it,
                // the method returns false without adding any message to erroryOperacji.
                var tw = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (tw == null)
                {
                    tw = managerAsortymentow.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();
                }
                if (tw != null)
                {
                    // The business object is disposed on both the success and the failed save
                    // path, and in the catch below when an exception is reported through
                    // erroryOperacji.
                    twApi = managerAsortymentow.Znajdz(tw);
                    // Only the header's Zmieniono value is changed before saving. The caller's
                    // DateTime is assigned as given.
                    twApi.Dane.Naglowek.Zmieniono = dataModyfikacji;
                    // When Zapisz reports failure, WypiszBledy is called first, then the text from
                    // Rozszerzenia.getBledy is appended to erroryOperacji with a newline. The
                    // object is disposed before returning false.
                    if (!twApi.Zapisz())
                    {
                        twApi.WypiszBledy();
                        erroryOperacji += Rozszerzenia.getBledy()+ "\n";
                        twApi.Dispose();
                        return false;
                    }
                    twApi.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // twApi is still null if the exception happened before Znajdz returned, so the
                // null-conditional call avoids a second exception inside the handler.
                twApi?.Dispose();
                erroryOperacji += e.Message + "\n";
                return false;
            }
        }

        /// <summary>
        /// Konwertuje asortyment na cel
        /// </summary>
        /// <param name="idTw"></param>
        /// <param name="pobierzZdjecia"></param>
        /// <returns></returns>
        public LinkerProductBase Konwertuj(int idTw, bool pobierzZdjecia = true)
        {
            ResetujWarningiErrory();
            // Same lookup order as AktualizujDateModyfikacji: active records first, then
            // Nieaktywne. Null is returned when the ID matches neither set.
            var asor = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (asor == null)
            {
                asor = managerAsortymentow.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();
            }
            if (asor != null)
            {
                return Konwertuj(asor, pobierzZdjecia);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new LinkerProductBase one field at a time, so the order matters.
        /// Comparison-site attributes overwrite the producer data and the barcode set just before
        /// them, and the price loop can overwrite the prices preset for level ID 999. Failures
        /// while reading delivery time are only logged. Failures in the dimension, image, feature
        /// or price blocks are rethrown with a Polish prefix, and the conversion stops.
        /// </summary>
        private LinkerProductBase Konwertuj(Asortyment asor, bool pobierzZdjecia = true)
        {
            if (asor != null)
            {
                LinkerProductBase tw = new LinkerProductBase();

                // With the setting off, Active is never assigned and keeps whatever default
                // LinkerProductBase gives it.
                if (NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu)
                {
                    tw.Active = !asor.IsInRecycleBin;
                }

                tw.ErpID = asor.Id;

                // Converts the sales VAT rate to a percentage when it is stored as a fraction. For
                // example, 0.23 becomes 23, while a stored 23 is copied unchanged. A rate of 0
                // stays 0.
                tw.TaxRate = asor.StawkaVatSprzedaz.Stawka < 1 ? asor.StawkaVatSprzedaz.Stawka * 100 : asor.StawkaVatSprzedaz.Stawka;

                tw.Unity = asor.JednostkaSprzedazy.JednostkaMiary.Symbol;

                // The primary barcode is added only when it exists and its code is neither null
                // nor empty, so BarCodes may stay empty here.
                if (asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy != null &&
                    asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod != null &&
                    asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod != "")
                    { tw.BarCodes.Add(asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod);}


                tw.Reference = asor.Symbol;


                tw.Name = asor.Nazwa;
                // With the setting on, each CRLF pair in Opis becomes "<br />". A lone LF is left
                // as it is.
                if (NexoUstawienia.Towary_ZnacznikNowejLinii)
                { tw.DescriptionShort = asor.Opis.Replace("\r\n", "<br />"); }
                else
                { tw.DescriptionShort = asor.Opis; }


                // LocalDateTime converts the stored offset value to the machine's local time
                // before it is handed over.
                tw.ErpDateEdited = asor.Naglowek.Zmieniono.LocalDateTime;


                // Supplier data is copied only when the primary supplier entry has the Dostawca
                // role. Its symbol is copied only when it is not blank, so a blank symbol leaves
                // SupplierReference untouched.
                DaneAsortymentuDlaPodmiotu dostawca = asor.DostawcaPodstawowy();

                if (dostawca != null)
                {
                    if (dostawca.Rola == (int)ERolaPodmiotuAsortymentu.Dostawca)
                    {
                        tw.SupplierName = dostawca.Podmiot.NazwaSkrocona;
                        if (!String.IsNullOrWhiteSpace(dostawca.Symbol))
                        { tw.SupplierReference = dostawca.Symbol; }

                    }
                }

                DaneAsortymentuDlaPodmiotu producent = asor.Producent();
                if (producent != null)
                {
                    tw.ManufacturerName = producent.Podmiot.NazwaSkrocona;
                    if (!String.IsNullOrWhiteSpace(producent.Symbol))
                    { tw.ManufacturerReference = producent.Symbol; }

                }

                // Comparison-site attributes take precedence. When a Producent attribute exists,
                // its value replaces the manufacturer name taken from producent above. Only the
                // first attribute of each type is used.
                AtrybutPorownywarekInternetowych atPor_Nazwa = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (int)ETypAtrybutuPorownywarek.Producent).FirstOrDefault();
                if (atPor_Nazwa != null)
                {
                    tw.ManufacturerName = atPor_Nazwa.Wartosc;
                }

                AtrybutPorownywarekInternetowych atPor_Symbol = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (int)ETypAtrybutuPorownywarek.NrKatalogowyProducenta).FirstOrDefault();
                if (atPor_Symbol != null)
                {
                    tw.ManufacturerReference = atPor_Symbol.Wartosc;
                }

                // An EAN attribute replaces the whole barcode list, so the product then carries
                // exactly that one value instead of the primary barcode.
                AtrybutPorownywarekInternetowych atPor_Ean = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == (int)ETypAtrybutuPorownywarek.Ean).FirstOrDefault();
                if (atPor_Ean != null)
                {
                    tw.BarCodes.Clear();
                    tw.BarCodes.Add(atPor_Ean.Wartosc);
                }

                // PelnaCharakterystyka always has CRLF converted to "<br />", whatever the newline
                // setting used for DescriptionShort.
                if (asor.PelnaCharakterystyka != null)
                {
                    tw.DescriptionHTML = asor.PelnaCharakterystyka.Replace("\r\n", "<br />");
                }
                tw.Notes = asor.Uwagi;

                // The eight simple custom fields are copied one-to-one into PW1 to PW8.
                tw.PW1 = asor.PolaWlasne.PoleWlasne1; tw.PW2 = asor.PolaWlasne.PoleWlasne2;
                tw.PW3 = asor.PolaWlasne.PoleWlasne3; tw.PW4 = asor.PolaWlasne.PoleWlasne4;
                tw.PW5 = asor.PolaWlasne.PoleWlasne5; tw.PW6 = asor.PolaWlasne.PoleWlasne6;
                tw.PW7 = asor.PolaWlasne.PoleWlasne7; tw.PW8 = asor.PolaWlasne.PoleWlasne8;

                // A delivery-time failure is sent to Worker as a log message, and the product is
                // still converted without DeliveryTimeName. Nothing is logged when Worker is null.
                try
                {
                    if (asor.PolaWlasneAdv2 != null)
                    {
                        PobierzCzasDostawy(tw, asor);
                    }
                }
                catch (Exception e)
                {
                    Worker?.ReportProgress((int)ERodzajInfo.ObslugaBleduIPropozycji, new WiadomoscLoga("Błąd podczas pobierania z nexo informacji o czasie dostawy asortymentu [" + asor.Symbol + "]:" + e.Message, ERodzajInfo.ObslugaBleduIPropozycji));
                }

                try
                {
                    // Any failure here is rethrown as a new Exception that keeps only the original
                    // message, and the conversion stops.
                    PobierzWymiary(tw,asor);
                }
                catch (Exception e)
                {
                    throw new Exception("Błąd podczas pobierania wymiarów: " + e.Message);
                }

                if (pobierzZdjecia)
                {
                    try
                    {
                        // Media are taken in collection order, up to Towary_ZDJECIA_MAX entries.
                        // Entries without content still count toward the limit. For example, with
                        // a limit of 5 and the 2nd of 8 media empty, at most 4 images are copied.
                        // If several entries are marked as main, the last one read becomes
                        // DefaultImage.
                        for (int i = 0; i < NexoUstawienia.Towary_ZDJECIA_MAX && i < asor.MediaDokumenty.Count; i++)
                        {
                            var media = asor.MediaDokumenty.ElementAt(i);

                            if (media.MediaDokument?.DokumentZawartosc?.Dane != null)
                            {
                                if (media.ZdjecieGlowne)
                                {
                                    tw.DefaultImage = media.MediaDokument.DokumentZawartosc.Dane;
                                }
                                else
                                {
                                    tw.Images.Add(media.MediaDokument.DokumentZawartosc.Dane);
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Błąd podczas pobierania zdjęć: " + e.Message);
                    }
                }

                try
                {
                    // Each feature name is split twice. Splitting at Towary_SeparatorCech feeds
                    // FeaturesForDescription, and splitting at Towary_SeparatorAtrybutow feeds
                    // FeaturesForOrder. An entry is added when at least one of its two parts is
                    // non-empty, so one feature can appear in both lists.
                    foreach (var cecha in asor.Cechy)
                    {
                        string str = cecha.Nazwa;
                        var nazwaCechy = Funkcje.PobierzNazwePrzedSeparatorem(str, NexoUstawienia.Towary_SeparatorCech);
                        var wartoscCechy = Funkcje.PobierzNazwePoSeparatorze(str, NexoUstawienia.Towary_SeparatorCech);
                        if (nazwaCechy != "" || wartoscCechy != "")
                        {
                            tw.FeaturesForDescription.Add(new ProductFeatureForDescription(nazwaCechy, wartoscCechy));
                        }

                        nazwaCechy = Funkcje.PobierzNazwePrzedSeparatorem(str, NexoUstawienia.Towary_SeparatorAtrybutow);
                        wartoscCechy = Funkcje.PobierzNazwePoSeparatorze(str, NexoUstawienia.Towary_SeparatorAtrybutow);

                        if (nazwaCechy != "" || wartoscCechy != "")
                        {
                            tw.FeaturesForOrder.Add(new ProductFeatureForOrder(nazwaCechy, wartoscCechy));
                        }

                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Błąd podczas pobierania cech: " + e.Message);
                }

                try
                {
                    // A configured price level whose ID is 999 takes CenaEwidencyjna before the
                    // price-list loop. A matching price-list entry in the loop may then overwrite
                    // it.
                    if (NexoUstawienia.PoziomCenZakupu != null && NexoUstawienia.PoziomCenZakupu.ID == 999)
                    {
                        tw.PriceBuy = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenSprzedazy != null && NexoUstawienia.PoziomCenSprzedazy.ID == 999)
                    {
                        tw.PriceSell = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenHurt1 != null && NexoUstawienia.PoziomCenHurt1.ID == 999)
                    {
                        tw.PriceSell2 = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenHurt2 != null && NexoUstawienia.PoziomCenHurt2.ID == 999)
                    {
                        tw.PriceSell3 = asor.CenaEwidencyjna;
                    }


                    // Entries are matched to levels by comparing Cennik.Tytul with the level's
                    // Nazwa. One entry can feed several levels. When several entries match the
                    // same level, the last one with a non-null result wins.
                    foreach (PozycjaCennika cena in asor.PozycjeCennika)
                    {
                        //sprzedaż
                        if (NexoUstawienia.PoziomCenSprzedazy != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenSprzedazy.Nazwa)
                        {
                            // PobierzCene may return null, in which case the previous PriceSell is
                            // kept. Because PobierzCene reads tw.PriceSell, the values assigned
                            // earlier affect its result.
                            decimal? cenaDoPrzypisania = PobierzCene(cena, tw, asor);
                            if (cenaDoPrzypisania != null)
                            {
                                tw.PriceSell = (decimal)cenaDoPrzypisania;
                            }

                            //cena od ilości
                            if (cena.IloscMinAsortymentu > 0)
                            {
                                // Any entry with a positive minimum quantity becomes a quantity
                                // price. It is valid from the approval date, or the creation date
                                // when there is none. It runs to the closing date, or to
                                // DateTime.MaxValue when the list is not closed. The decimal
                                // quantity is cast to int, which truncates: 2.5 becomes 2.
                                LinkerProductSpecificPrice cenaOdIlosci = new LinkerProductSpecificPrice();
                                cenaOdIlosci.DateFrom = cena.Cennik.DataZatwierdzenia ?? cena.Cennik.DataUtworzenia;
                                cenaOdIlosci.DateTo = cena.Cennik.DataZamkniecia ?? DateTime.MaxValue;
                                cenaOdIlosci.PriceBuy = cena.CenaKalkulacyjna;
                                cenaOdIlosci.PriceFromQuantity = (int)cena.IloscMinAsortymentu;
                                cenaOdIlosci.PriceSell = cena.CenaNetto;
                                tw.SpecificPrices.Add(cenaOdIlosci);
                            }
                        }

                        //hurt1
                        if (NexoUstawienia.PoziomCenHurt1 != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenHurt1.Nazwa)
                        {
                            decimal? cenaDoPrzypisania = PobierzCene(cena, tw, asor);
                            if (cenaDoPrzypisania != null)
                            {
                                tw.PriceSell2 = (decimal)cenaDoPrzypisania;
                            }
                        }

                        //hurt2
                        if (NexoUstawienia.PoziomCenHurt2 != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenHurt2.Nazwa)
                        {
                            decimal? cenaDoPrzypisania = PobierzCene(cena, tw, asor);
                            if (cenaDoPrzypisania != null)
                            {
                                tw.PriceSell3 = (decimal)cenaDoPrzypisania;
                            }
                        }

                        //zakup
                        if (NexoUstawienia.PoziomCenZakupu != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenZakupu.Nazwa)
                        {
                            // The purchase price takes the entry's net price directly, without the
                            // base-list fallback in PobierzCene.
                            tw.PriceBuy = cena.CenaNetto;
                        }
                    }//foreach
                }//try
                catch (Exception e)
                {
                    throw new Exception("Błąd podczas pobierania cen: " + e.Message);
                }

                return tw;
            }//if != NULL
            // Reached only when asor is null. The public overload never passes null.
            return null;
        }

        /// <summary>
        /// Pobiera aktualną cenę - w zależności od indywidualnej ceny dla klienta lub zwraca bazową
        /// </summary>
        /// <param name="cena"></param>
        /// <param name="linkTw"></param>
        /// <param name="asor"></param>
        /// <returns></returns>
        private decimal? PobierzCene(PozycjaCennika cena, LinkerProductBase linkTw, Asortyment asor)
        {
            // A base price list applies only when it has no minimum quantity; for example, a base
            // entry with minimum 5 returns null. For a non-base list, the method returns the net
            // price of the base entry at the same PoziomCen, but only while linkTw.PriceSell is
            // still 0. This check uses PriceSell even when the caller is filling PriceSell2 or
            // PriceSell3. In every other case it returns null, and the caller keeps its previous
            // value.
            if (cena.Cennik.Bazowy == true && cena.IloscMinAsortymentu == 0)
            {
                return cena.CenaNetto;
            }

            if (cena.Cennik.Bazowy == false)
            {
                if (linkTw.PriceSell == 0)
                {
                    PozycjaCennika cennikBazowy = (
                        from pc in asor.PozycjeCennika where pc.Cennik.PoziomCen.Id == cena.Cennik.PoziomCen.Id
                        select pc).Where(pc => pc.Cennik.Bazowy == true).FirstOrDefault();
                    if (cennikBazowy != null)
                    {
                        return cennikBazowy.CenaNetto;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ustawia wymiary na produkcie
        /// </summary>
        /// <param name="asor"></param>
        /// <param name="linkTw"></param>
        private void PobierzWymiary(LinkerProductBase linkTw, Asortyment asor)
        {
            // Each dimension is skipped when its nullable value is null, leaving the product's
            // default. Values in the "m" unit are multiplied by 100, so 1.2 becomes 120. Any other
            // unit symbol is copied unchanged.
            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Height = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc.Value * 100;
                }
                else
                { linkTw.Height = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc.Value; }
            }

            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Width = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc.Value * 100;
                }
                else
                { linkTw.Width = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc.Value; }
            }

            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Depth = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc.Value * 100;
                }
                else
                { linkTw.Depth = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc.Value; }
            }

            if (asor.PodstawowaJednostkaMiaryAsortymentu.Masa != null)
            {
                // Mass in "g" is divided by 1000 (500 becomes 0.5), and mass in "t" is multiplied
                // by 1000 (2 becomes 2000). Any other unit is copied unchanged.
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryMasy.Symbol == "g")
                {
                    linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value / 1000;
                }
                else if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryMasy.Symbol == "t")
                {
                    linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value * 1000;
                }
                else
                { linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value; }
            }

        }


        private void PobierzCzasDostawy(LinkerProductBase linkTw, Asortyment asor)
        {
            // The advanced custom field is looked up by this exact display name.
            string fieldName = "Czas dostawy";

            var adv = Sfera.UtworzPolaWlasneAdv2Accessor(asor, true);
            IZaawansowanePoleWlasne zaawansowanePoleWlasne = null;

            // When no advanced field with this name is defined, the method returns without setting
            // DeliveryTimeName.
            bool isAdvancedCustomFieldDefined = managerPolaWlasneAdv.SprobujPobracZaawansowanePoleWlasne<Asortyment>(fieldName, 
                                                                    out zaawansowanePoleWlasne);

            if (isAdvancedCustomFieldDefined == true)
            {
                if (zaawansowanePoleWlasne.JestReferencjaDoSlownika)
                {
                    try
                    {
                        zaawansowanePoleWlasne.PobierzDefinicjeSlownika();
                        // Only the Wlasny dictionary kind is read. Other dictionary kinds leave
                        // DeliveryTimeName unset, and a null dictionary element does the same.
                        if (zaawansowanePoleWlasne.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.Wlasny)
                        {
                            ElementSlownikowegoZrodlaDanych<int> value = ((IPolaWlasneAdv2Accessor)adv).PobierzWartoscTypuSlownikWlasny(fieldName);
                            if (value != null)
                            {
                                linkTw.DeliveryTimeName = value.Wartosc;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Wraps the failure together with the field name. The caller catches it
                        // and logs it instead of stopping the conversion.
                        throw new Exception("Błąd podczas pobierania wartości z pola zaawansowanego [" + fieldName + "]: " + e.Message);
                    }
                }
                else
                {
                    //w tym przypadku wartość jest typu skalarnego
                    if (zaawansowanePoleWlasne.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.TEXT)
                    {
                        linkTw.DeliveryTimeName = ((IPolaWlasneAdv2Accessor)adv).PobierzWartoscTypuTekst(fieldName);
                    }
                    else if (zaawansowanePoleWlasne.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.LONG_TEXT)
                    {
                        linkTw.DeliveryTimeName = ((IPolaWlasneAdv2Accessor)adv).PobierzWartoscTypuTekst(fieldName);
                    }
                }
            }
        }



        /// <summary>
        /// Pobiera np. symbol, jaka ilość tego asortymentu znajduje się w określonym magazynie
        /// </summary>
        /// <param name="idTw">ID tw w bazie</param>
        /// <param name="symboleMagazynu">Magazyny wybrane do sprawdzenia</param>
        /// <returns></returns>
        /// <param name="nazwa">Symbol asortymentu</param>
        public decimal PobierzStanSumaryczny(int idTw, List<string> symboleMagazynu, out string nazwa)
        {
            try
            {
                // Unlike Konwertuj, only Wszystkie is searched, so a record found only among
                // Nieaktywne is treated as missing and Exceptions.BrakTowaru is thrown.
                Asortyment asor = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asor != null)
                {
                    // Services return decimal.MinusOne with an empty nazwa, which the caller can
                    // tell apart from a real stock of 0. For goods, nazwa has the form "Name
                    // (Symbol)".
                    if (asor.Rodzaj.CzyUsluga() == false)
                    {
                        nazwa = asor.Nazwa + " (" + asor.Symbol + ")";
                        if (asor.StanyMagazynowe.Count > 0) //nie jest pusta
                        {
                            decimal ilo = 0;

                            // Sums stock over the given warehouse symbols. A symbol with no stock
                            // row adds nothing, and a symbol listed twice is counted twice.
                            for (int i = 0; i < symboleMagazynu.Count; i++)
                            {
                                string symbolMag = symboleMagazynu[i];
                                var stan = (from m in asor.StanyMagazynowe where m.Magazyn.Symbol == symbolMag select m).FirstOrDefault();
                                if (stan != null)
                                {
                                    if (NexoUstawienia.Stany_UwzgledniajRezerwacje)
                                    {
                                        // With reservations taken into account, each warehouse
                                        // adds its available quantity minus both reserved amounts,
                                        // floored at 0 for that warehouse alone. For example, 10 −
                                        // 4 − 8 = −2 adds 0, and does not reduce another
                                        // warehouse's positive stock.
                                        if ((stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo) >= 0)
                                        {
                                            ilo += (stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo);
                                        }
                                        else
                                        { ilo += 0; }

                                    }
                                    else
                                    {
                                        ilo += stan.IloscDostepna;
                                    }
                                }

                            }

                            asor = null;
                            return ilo;
                        }
                        else //empty
                        {
                            asor = null;
                            return 0;
                        }
                    }
                    //to obsługa usługi
                    asor = null;
                    nazwa = "";
                    return decimal.MinusOne;
                }
                //brak asortymentu
                throw Exceptions.BrakTowaru;
            }
            catch (Exception e)
            {
                // Every exception, including BrakTowaru, is thrown on to the caller.
                throw e; 
            }
        }

        /// <summary>
        /// Pobiera np. symbol, jaka ilość tego asortymentu znajduje się w określonym magazynie
        /// </summary>
        /// <param name="idTw">ID tw w bazie</param>
        /// <param name="symbolMagazynu">Magazyn wybrany do sprawdzenia</param>
        /// <returns></returns>
        /// <param name="nazwa">Symbol asortymentu</param>
        public decimal PobierzStan(int idTw, string symbolMagazynu, out string nazwa)
        {
            try
            {
                // Same rules as PobierzStanSumaryczny for a single warehouse. Here nazwa holds
                // only the name, and a warehouse with no stock row returns 0.
                Asortyment asor = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asor != null)
                {
                    if (asor.Rodzaj.CzyUsluga() == false)
                    {
                        nazwa = asor.Nazwa;
                        if (asor.StanyMagazynowe.Count > 0) //nie jest pusta
                        {
                            StanMagazynowy stan = (from m in asor.StanyMagazynowe where m.Magazyn.Symbol == symbolMagazynu select m).FirstOrDefault();
                            if (stan != null)
                            {
                                if (NexoUstawienia.Stany_UwzgledniajRezerwacje)
                                {
                                    // Reserved quantities are subtracted from the available
                                    // quantity, and a negative result is returned as 0.
                                    if ((stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo) >= 0)
                                    {
                                        return (stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo);
                                    }
                                    else
                                    { return 0; }

                                }
                                else
                                {
                                    return stan.IloscDostepna;
                                }
                            }
                            else //if no match - there is no item at all in this warehouse
                            { return 0; }
                        }
                        else //empty
                        {
                            return 0;
                        }
                    }
                    //to obsługa usługi
                    nazwa = "";
                    return decimal.MinusOne;
                }
                //brak asortymentu
                throw Exceptions.BrakTowaru;
            }
            catch (Exception e)
            {
                throw e; //rzucamy go dalej
            }
        }

        /// <summary>
        /// Metoda do sprawdzania "na miękko" tylko czy służy do odszukania np. gdy istnieje, to dodajemy do koszyka wg ID; gdy nie, to wg numeru katalogowego
        /// </summary>
        /// <param name="orderProduct"></param>
        /// <returns></returns>
        public int CzyIstnieje(LinkerProductOnOrder orderProduct)
        {
            // The lookup uses an IAsortymenty object obtained from Sfera, not managerAsortymentow.
            IAsortymenty asortymenty = this.Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment tw = null;

            string wartoscZeSklepu = orderProduct.Reference;
            // Matches the shop's Reference to the record symbol, ignoring case through ToLower on
            // both sides, and skips records in the recycle bin. The first match's Id is returned;
            // when nothing matches, the method returns -1.
            tw = asortymenty.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == wartoscZeSklepu.ToLower()
               && a.IsInRecycleBin == false).FirstOrDefault();



            if (tw != null)
                {
                return tw.Id;
                }
            return -1;
            
        }
    }
}
