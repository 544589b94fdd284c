/*
 * Builds one customer order at a time from a shop LinkerOrder and saves it through the Sfera
 * handle; it also reads back data of stored orders and keeps the flag dictionary in step with shop
 * statuses. Przygotuj creates the order in the shared Zamowienie field, and every building method
 * works on that field. A typical sequence is DodajPozycje, UstawKwoteDoZaplaty,
 * DodajFormePlatnosci, DodajAdresDostawy, status and flag setters, then Zapisz, or Skasuj to drop
 * it. The lookup methods read stored orders or run SQL and leave Zamowienie alone. Progress and
 * log messages go out through the Worker and OnPostepPracZOpisem members.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelOrganizacyjny;
using System.ComponentModel;
using InsERT.Mox.DatabaseAccess;
using System.Data.Common;
using InsERT.Moria.Slowniki;
using System.Data;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.PolaWlasne;

namespace QuabeLia
{
    public partial class FsHelper
    {
        public delegate void PostepPrac(int idx, int suma);
        /// <summary>
        /// Progress callback with an optional description. ZamowieniaModyfikowanePo passes a
        /// 1-based index and ImportujFlagi a 0-based one. Both call it without a null check, so it
        /// must be assigned before either runs.
        /// </summary>
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji = null);
        /// <summary>
        /// Przygotuj and ImportujFlagi check it for null. Zapisz (when it finds a duplicate) and
        /// ZamowieniaModyfikowanePo use it directly, so those paths require it to be set.
        /// </summary>
        public BackgroundWorker Worker { get; set; }
        public PostepPrac OnPostepPrac;
        public PostepPracZOpisem OnPostepPracZOpisem;
        /// <summary>
        /// Handle from which every service here is fetched through PodajObiektTypu; it is set once
        /// by the constructor.
        /// </summary>
        private Uchwyt Sfera;
        /// <summary>
        /// Used only by Przygotuj to find, add or update the order's customer.
        /// </summary>
        private KlienciHelper Klienci;
        /// <summary>
        /// Own company data loaded in the constructor. It stays null when that lookup throws, and
        /// Przygotuj then leaves the place of issue null through its ?. chain.
        /// </summary>
        private Podmiot MojPodmiot;
        //---------------------------
        private IKonfiguracje KonfiguracjeDokumentow;
        /// <summary>
        /// The order under construction. Przygotuj replaces it, and Skasuj and Zapisz dispose it
        /// without clearing the field, so Przygotuj must run again before the next order is built.
        /// </summary>
        private IZamowienieOdKlienta Zamowienie;

        /// <summary>
        /// Sentinel date returned by OstatniaDataModyfikacji when no matching row or id exists.
        /// </summary>
        private DateTime NajstarszaData = new DateTime(1900, 1, 1);

        //-----------------------
        //konstruktor
        public FsHelper(Uchwyt sfera, KlienciHelper klienci)
        {
            Sfera = sfera;
            Klienci = klienci;
            // Default document configuration; Przygotuj takes the customer order template from it.
            KonfiguracjeDokumentow = Sfera.PodajObiektTypu<IKonfiguracje>();
            try
            {
                // Only the data entity of the own company is kept, and the wrapper is disposed
                // right after. Any exception is swallowed, so the helper is still constructed
                // without company data.
                IMojaFirma mojaFirma = sfera.PodajObiektTypu<IPodmioty>().ZnajdzMojaFirme();
                MojPodmiot = mojaFirma.Dane;
                mojaFirma.Dispose();
            }
            catch (Exception ex)
            {
                //jakiś błąd nie ma mojej firmy
            }
        }
        //----------------------- 
        /* METODY DODAJĄCE DOKUMENT DO NEXO*/
        // w przygotuj dodajmy tworzenie nowego zamówienia (obiektu)
        public void Przygotuj(LinkerOrder preZamowienie)
        {
            // A negative result is treated as "not found": the customer is added and the new id is
            // used. Otherwise the stored customer is updated with the shop data, so each import
            // refreshes it.
            var idKh = Klienci.CzyIstnieje(preZamowienie.Customer);
            Podmiot kh = null;
            if (idKh < 0)
            {   //nie istnieje
                idKh = Klienci.Dodaj(preZamowienie.Customer);
            }
            else
            {
                //aktualizuj
                Klienci.Aktualizuj(idKh, preZamowienie.Customer);
            }
            // The customer entity is loaded again by id after the add or update. If no entity
            // matches, kh is null and the order gets no customer, which later makes
            // DodajAdresDostawy skip the whole address step.
            kh = Sfera.PodajObiektTypu<IPodmioty>().Dane.Wszystkie().Where(p => p.Id == idKh).FirstOrDefault();


            // Every field set below overrides the defaults that come from the configured customer
            // order template.
            Zamowienie = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Utworz(KonfiguracjeDokumentow.DaneDomyslne.ZamowienieOdKlienta);

            // The entry date, sale date and due date all take the single shop order date.
            Zamowienie.Dane.DataWprowadzenia = preZamowienie.Date;
            Zamowienie.Dane.DataSprzedazy = preZamowienie.Date;
            Zamowienie.Dane.TerminRealizacji = preZamowienie.Date;
            Zamowienie.Dane.Podmiot = kh;

            Zamowienie.Dane.MiejsceWydaniaWystawienia = MojPodmiot?.AdresPodstawowy?.Szczegoly?.Miejscowosc;

            // Combines the shop order number and shop id, e.g. "A12" and 3 give "A12 (3)".
            // ZnajdzWgNrOryginalnego compares NumerZewnetrzny with its argument exactly, so
            // lookups must use this combined text.
            Zamowienie.Dane.NumerZewnetrzny = preZamowienie.ShopOrderNumber + " (" + preZamowienie.ShopID.ToString() + ")";
            // Remarks start with the shop note. A line with the shop order number is appended when
            // that number is not null, and a cart id line only when the id is positive.
            Zamowienie.Dane.Uwagi = preZamowienie.Note;
            if (preZamowienie.ShopOrderNumber != null)
                Zamowienie.Dane.Uwagi += Environment.NewLine + "Indeks: " + preZamowienie.ShopOrderNumber;
            if (preZamowienie.ShopCartID > 0)
                Zamowienie.Dane.Uwagi += Environment.NewLine + "ID koszyka: " + preZamowienie.ShopCartID.ToString();

            // The subtitle carries the shop id as plain digits. ZamowieniaModyfikowanePo later
            // parses it back with int.TryParse to pick out shop orders.
            Zamowienie.Dane.Podtytul = preZamowienie.ShopID.ToString();

            //nasze rozszerzenia
            Magazyn mag = Sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Where(m => m.Symbol == NexoUstawienia.Zamowienia_Magazyn).FirstOrDefault();
            // The warehouse is chosen by symbol from the settings; when no symbol matches, the
            // template's warehouse remains.
            if (mag != null)
                Zamowienie.Dane.Magazyn = mag;
            // A category setting that is null, empty or "brak" in any case clears the category. A
            // named category is set only when it is found; otherwise the template's category
            // stays.
            if (NexoUstawienia.Zamowienia_Kategoria != null && NexoUstawienia.Zamowienia_Kategoria != "" && NexoUstawienia.Zamowienia_Kategoria.ToLower() != "brak")
            {
                var kat = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IKategorieDokumentow>().Dane.Wszystkie().Where(k => k.Nazwa == NexoUstawienia.Zamowienia_Kategoria).FirstOrDefault();
                if (kat != null)
                    Zamowienie.Dane.KategoriaDokumentu = kat;
            }
            else
                Zamowienie.Dane.KategoriaDokumentu = null;
            //sprawdzanie waluty
            if (preZamowienie.Currency != null && preZamowienie.Currency != "" && preZamowienie.Currency != "PLN")
            {
                // The currency is matched case-insensitively by symbol or by name. Null, empty and
                // "PLN" skip the lookup and keep the template currency.
                var waluta = Sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == preZamowienie.Currency.ToLower() || w.Nazwa.ToLower() == preZamowienie.Currency.ToLower()).FirstOrDefault();
                if (waluta != null)
                {
                    Zamowienie.Dane.Waluta = waluta;
                }
                else
                {
                    // A missing currency only logs an error, and the order is still built in the
                    // default currency.
                    if (Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono w nexo waluty o symbolu " + preZamowienie.Currency + ". Zamówienie będzie dodane w walucie domyślnej.", ERodzajInfo.Error));
                }
            }
            // The setting picks one of two position recalculation operations, given by fixed
            // GUIDs. A failed assignment is swallowed, and the order keeps its default operation.
            if (NexoUstawienia.Zamowienia_LiczOdNetto)
            {
                try	
                {
                    Zamowienie.Dane.OperacjePrzeliczaniaPozycji = new Guid("1A2B199C-38D5-4E2D-94AC-9D9F63D2CD12");//nagłował docelowy, przelicz pozycje od netto
                }
                catch (Exception ex)
                {
                    //w starszych nekso taki operacji nie ma
                }
            }
            else
            {
                try
                {
                    Zamowienie.Dane.OperacjePrzeliczaniaPozycji = new Guid("7995085B-2B24-4020-8607-6085D018B509");//nagłował docelowy, przelicz pozycje od brutto
                }
                catch (Exception ex)
                {
                    //w starszych nekso taki operacji nie ma
                }
            }
        }

        //znajdź nr sys dla nr oryginalnego
        public string ZnajdzWgNrOryginalnego(string numerOryginalu)
        {
            IMagazyny magazyny = Sfera.PodajObiektTypu<IMagazyny>();
            // Warehouse from the same setting Przygotuj uses, so the search matches orders created
            // with that warehouse.
            Magazyn mag = magazyny.Dane.Wszystkie().Where(m => m.Symbol == NexoUstawienia.Zamowienia_Magazyn).FirstOrDefault();
            if (mag != null)
            {
                // With the warehouse found, the search is limited to orders in it; otherwise any
                // order with this external number matches. The first match's full signature is
                // returned, or null when nothing matches.
                DokumentZK zk = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Where(x => x.NumerZewnetrzny == numerOryginalu && x.MagazynId == mag.Id).FirstOrDefault();
                if (zk == null) return null;
                return zk.NumerWewnetrzny.PelnaSygnatura;
            }
            else
            {
                DokumentZK zk = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Where(x => x.NumerZewnetrzny == numerOryginalu).FirstOrDefault();
                if (zk == null) return null;
                return zk.NumerWewnetrzny.PelnaSygnatura;
            }
        }

        //dodanie formy płatności
        public void DodajFormePlatnosci(LinkerOrder preZamowienie, decimal wartoscWplacona)
        {
            var typyPlatnosci = Sfera.PodajObiektTypu<InsERT.Moria.Kasa.ITypyPlatnosci>();
            // The payment form is matched case-insensitively by name against PaymentType. The
            // remark line below is appended before the check, so it is added even when the method
            // then throws.
            var platnosc = Sfera.PodajObiektTypu<InsERT.Moria.Kasa.IFormyPlatnosci>().Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preZamowienie.PaymentType.ToLower()).FirstOrDefault();
            Zamowienie.Dane.Uwagi += "\nForma płatności: " + preZamowienie.PaymentType;
            if (platnosc == null)
            {
                // Throwing here leaves Zamowienie alive, so the caller has to call Skasuj to
                // release it.
                throw new Exception("Forma płatności o nazwie " + preZamowienie.PaymentType + " nie istnieje w nexo, należy ją dodać.");
            }
            if (platnosc != null)
            {
                // Two decimal places apply unless the payment form has its own currency, whose
                // precision then applies.
                int precyzja = 2;
                if (platnosc.Waluta != null)//ta forma ma przypisaną walutę
                {
                    precyzja = platnosc.Waluta.Precyzja;
                }
                // AwayFromZero rounding with precision 2 turns 10.005 into 10.01, not 10.00.
                wartoscWplacona = Math.Round(wartoscWplacona, precyzja, MidpointRounding.AwayFromZero);

                // The paid amount is capped at the amount due, e.g. 120 paid on 100 due becomes
                // 100. KwotaDoZaplaty must already be final, so this belongs after the positions
                // and UstawKwoteDoZaplaty.
                if (wartoscWplacona > Zamowienie.Dane.KwotaDoZaplaty)
                {//w sklepie jest nadpłata, a w nexo ma to wyglądać tak jakby się wszystko zgadzało
                    wartoscWplacona = Zamowienie.Dane.KwotaDoZaplaty;
                }
                // For a deferred payment type the paid part and the remainder are both added as
                // deferred payments. With 100 due and 30 paid, entries of 30 and 70 are added;
                // with 0 paid, a single entry of 100.
                if (platnosc.TypPlatnosci.Odroczony)
                {
                    if (wartoscWplacona > 0)
                    {//klient wpłacił część kwoty przy składaniu zamówienia
                        Zamowienie.Platnosci.DodajPlatnoscOdroczona(platnosc, wartoscWplacona, false);
                    }
                    Zamowienie.Platnosci.DodajPlatnoscOdroczona(platnosc, Zamowienie.Dane.KwotaDoZaplaty - wartoscWplacona, false);//reszta jako odroczona płatność (przelew)
                }
                else
                {
                    // A non-deferred type gets one immediate payment of the capped amount,
                    // including when that amount is 0.
                    if (wartoscWplacona > 0)
                    {
                        Zamowienie.Platnosci.DodajPlatnoscNatychmiastowa(platnosc, wartoscWplacona);//klient wpłacił przy składaniu zamówienia, ale wszystko
                    }
                    else
                    {//obawiam się że nie ma takiej formy płatności - ręczne dodanie nie zapisze formy płatności ani walut w formie
                        Zamowienie.Platnosci.DodajPlatnoscNatychmiastowa(platnosc, wartoscWplacona);
                    }
                }
            }
            // The currency is looked up again by symbol or name, and here a missing one throws,
            // while in Przygotuj a missing currency only logs and keeps the default.
            if (preZamowienie.Currency != null && preZamowienie.Currency != "" && preZamowienie.Currency != "PLN")
            {
                var waluta = Sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == preZamowienie.Currency.ToLower() || w.Nazwa.ToLower() == preZamowienie.Currency.ToLower()).FirstOrDefault();
                if (waluta != null)
                {
                    Zamowienie.Dane.Waluta = waluta;
                }
                else
                {
                    throw new Exception("W nexo nie istnieje waluta " + preZamowienie.Currency + ", należy ją dodać.");
                }
            }
        }

        //dodanie adresu dostawy
        public void DodajAdresDostawy(LinkerOrder preZamowienie)
        {
            // The country service is fetched first because both the lookup and the creation of a
            // country below use it.
            var panstwa = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPanstwa>();
            // An empty carrier stops the method before anything on the order is changed.
            if (preZamowienie.Carrier == "")
            {
                throw new Exception("Nie można dodać adresu dostawy bez zdefiniowanego sposobu dostawy");
            }
            SposobDostawy s = null;
            ISposobyDostaw SD = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.ISposobyDostaw>();
            // The delivery method is matched case-insensitively by the carrier name. When none
            // exists, a new one is created with that name and saved, and its entity is used.
            s = SD.Dane.Wszystkie().Where(sd => sd.Nazwa.ToLower() == preZamowienie.Carrier.ToLower()).FirstOrDefault();
            if (s == null)
            {
                var sposobDostawy = SD.Utworz();
                sposobDostawy.Dane.Nazwa = preZamowienie.Carrier;
                try
                {
                    sposobDostawy.Zapisz();
                    s = sposobDostawy.Dane;
                    sposobDostawy.Dispose();
                }
                catch (Exception ex)
                {
                    // A failed save is re-thrown with the carrier name and the original message.
                    throw new Exception("Bład podczas dostawania sposoby dostawy " + preZamowienie.Carrier + ": " + ex.Message);
                }
            }
            // Without a customer on the order, the whole delivery address step is skipped with no
            // error.
            if (s != null && Zamowienie.Dane.Podmiot != null)
            {

                Zamowienie.Dane.SposobDostawy = s;//podpinanie pod ZK

                //nie pobieram cen za przesyłki dlatego nie edytuję tabeli SposobyDostawKosztyWysylki

                //podpinam pod dokument
                Zamowienie.Dane.MiejsceDostawyTyp = 64;

                // A fresh address history object is attached, so each call replaces the delivery
                // address instead of editing the previous one.
                Zamowienie.Dane.MiejsceDostawy = new AdresHistoria();

                //dodanie adresu dostawy
                
                Zamowienie.Dane.MiejsceDostawy.Nazwa = preZamowienie.DeliveryAddress.City != null ? preZamowienie.DeliveryAddress.City : "";
                // Null names become empty. The line fields are built by concatenation, so missing
                // parts only leave extra spaces.
                Zamowienie.Dane.MiejsceDostawy.Linia1 = preZamowienie.DeliveryAddress.Name != null ? preZamowienie.DeliveryAddress.Name : "";
                // Joins both street lines with a space, e.g. "Main St 5" and "flat 2" give "Main
                // St 5 flat 2".
                Zamowienie.Dane.MiejsceDostawy.Linia2 = preZamowienie.DeliveryAddress.Name1Line + " " + preZamowienie.DeliveryAddress.Name2Line;
                // Postcode and city, e.g. "12-345" and "Town" give "12-345 Town".
                Zamowienie.Dane.MiejsceDostawy.Linia3 = preZamowienie.DeliveryAddress.PostCode + " " + preZamowienie.DeliveryAddress.City;

                //kraj
                var panstwo = panstwa.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preZamowienie.DeliveryAddress.Country.ToLower()).FirstOrDefault();
                // The country is matched case-insensitively by name. An unknown country is created
                // and saved; if that save fails, it is disposed and the default country from
                // DaneDomyslne is used.
                if(panstwo != null)
                {
                    Zamowienie.Dane.MiejsceDostawy.Panstwo = panstwo;
                }
                else
                {
                    //dodajmy taki
                    IPanstwo nowePanstwo = panstwa.Utworz();
                    nowePanstwo.Dane.Nazwa = preZamowienie.DeliveryAddress.Country;
                    if (nowePanstwo.Zapisz())
                    {
                        Zamowienie.Dane.MiejsceDostawy.Panstwo = nowePanstwo.Dane;
                    }
                    else
                    {
                        nowePanstwo.Dispose();
                        Zamowienie.Dane.MiejsceDostawy.Panstwo = Sfera.PodajObiektTypu<IPanstwa>().DaneDomyslne.PL;
                    }
                }
            }
        }

        //ustawiania statusu
        //uwaga tu muszę ustawić status o nazwie nazwaStatusu
        public void UstawStatusZK(string nazwaStatusu)
        {
            // Nothing happens when no order exists or no status has exactly this name, since the
            // comparison is case-sensitive.
            if (Zamowienie != null)
            {
                var status = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IStatusyDokumentow>().Dane.Wszystkie().Where(s => s.Nazwa == nazwaStatusu).FirstOrDefault();
                if (status != null)
                    Zamowienie.Dane.StatusDokumentu = status;
            }
        }

        //dodawanie pozycji - idTw to id w nexo
        public void DodajPozycje(int idTw, LinkerOrderRow pozycja)
        {

            // An order from Przygotuj is required, and the id must be positive; otherwise this
            // overload throws.
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    //pobieram obiekt towaru
                    IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
                    // The item is looked up by id; an unknown id throws.
                    Asortyment towar = asortymenty.Dane.Wszystkie().Where(a => a.Id.Equals(idTw)).FirstOrDefault();
                    if (towar == null) throw new Exception("Nie znaleziono w nexo towaru o ID=" + idTw.ToString());
                    // The position uses the shop quantity and the item's sales unit.
                    PozycjaDokumentu poz = Zamowienie.Pozycje.Dodaj(towar, pozycja.Quantity, towar.JednostkaSprzedazy);

                    // Equal net and gross prices mean no tax, so the zero VAT rate is set, e.g.
                    // net 10 and gross 10.
                    if (pozycja.UnitPriceNetto_WithDiscount == pozycja.UnitPriceBrutto_WithDiscount)
                    {
                        IStawkiVat Stawki = Sfera.PodajObiektTypu<IStawkiVat>();
                        poz.StawkaVat = Stawki.DaneDomyslne.Stawka0;//0 % na pozycji żeby nbie było że nie ma kodu vat
                    }
                    // All three prices are rounded to the price precision of the price list
                    // currency, AwayFromZero, e.g. p = 2 turns 4.125 into 4.13.
                    byte p = poz.WalutaZCennika.PrecyzjaCeny;
                    poz.Cena.NettoPrzedRabatem = decimal.Round(pozycja.UnitPriceNetto_NoDiscount, p, MidpointRounding.AwayFromZero);
                    poz.Cena.NettoPoRabacie = decimal.Round(pozycja.UnitPriceNetto_WithDiscount, p, MidpointRounding.AwayFromZero);
                    poz.Cena.BruttoPoRabacie = decimal.Round(pozycja.UnitPriceBrutto_WithDiscount, p, MidpointRounding.AwayFromZero);
                }
                else
                {
                    throw new Exception("Nie można dodać pozycji z id towaru = -1");
                }
            }
            else
            {
                throw new Exception("Nie można dodać pozycji, ponieważ zamówienie nie zostało poprawnie utworzone.");
            }
        }
        /// <summary>
        /// Sets only the discounted net and gross prices, and takes them unrounded.
        /// </summary>
        public void DodajPozycje(int idTw, int ilosc, decimal cenaNettoJm, decimal cenaBruttoJm)
        {
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    //pobieram obiekt towaru
                    IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
                    Asortyment towar = asortymenty.Dane.Wszystkie().Where(a => a.Id.Equals(idTw)).FirstOrDefault();
                    if (towar == null) throw new Exception("Nie znaleziono w nexo towaru o ID=" + idTw.ToString());
                    // Quantity comes from the int argument, and the unit is the item's sales unit.
                    PozycjaDokumentu poz = Zamowienie.Pozycje.Dodaj(towar, ilosc, towar.JednostkaSprzedazy);
                    // The same zero-rate rule as the other overload applies when the net and gross
                    // prices are equal.
                    if (cenaBruttoJm == cenaNettoJm)
                    {
                        IStawkiVat Stawki = Sfera.PodajObiektTypu<IStawkiVat>();
                        poz.StawkaVat = Stawki.DaneDomyslne.Stawka0;//0 % na pozycji żeby nbie było że nie ma kodu vat
                    }
                    poz.Cena.NettoPoRabacie = cenaNettoJm;
                    poz.Cena.BruttoPoRabacie = cenaBruttoJm;
                }
            }
            else
            {
                throw new Exception("Nie można dodać pozycji do zamówienia, ponieważ nie zostało poprawnie utworzone.");
            }


        }

        // ile mamy pozycji
        public int IlePozycji()
        {
            // Requires Zamowienie to be set; this count is read from the order's data entity.
            return Zamowienie.Dane.Pozycje.Count;

        }

        //opuszczamy (kasujemy) zamówienie i nie zapisujemy go
        public void Skasuj()
        {
            // Releases the order without saving. The field keeps its reference, so the order must
            // not be used again afterwards.
            Zamowienie.Dispose();
        }

        public void UstawKwoteDoZaplaty(decimal kwotaDoZaplaty)
        {
            // The order is recalculated first so that KwotaDoZaplaty reflects the current
            // positions before the comparison.
            Zamowienie.Przelicz();
            if (Zamowienie.Dane.KwotaDoZaplaty != kwotaDoZaplaty)
            {
                // Runs only when the totals differ, e.g. 110 against a target of 100. The split
                // algorithm, found by a fixed GUID, derives a gross discount from the order data
                // and the target, spreads it over the positions, and the order is recalculated
                // again.
                IFunkcjaRozdzielajacaRabatNaPozycje algorytmRozdzialu = Sfera.PodajObiektTypu<IFabrykaFunkcjiRozdzielajacychRabatNaPozycje>().Znajdz(new Guid("ea786a35-1868-4f9b-8b6e-d132d992b02b"));
                decimal rabatBrutto = algorytmRozdzialu.WyliczRabatBrutto(Zamowienie.Dane, kwotaDoZaplaty);
                algorytmRozdzialu.RozdzielRabatNaPozycje(Zamowienie, rabatBrutto);
                Zamowienie.Przelicz();
            }
        }

        //zapis całego dokumentu
        public int Zapisz(LinkerOrder preZam)
        {
            // Looks for an existing sales document whose internal number equals the shop's ERP
            // number in the same warehouse. When one exists, a warning is logged, the order is
            // discarded and 0 is returned to mean nothing was added.
            var exist = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IDokumentySprzedazy>().Dane.Wszystkie().Where(z => z.NumerWewnetrzny.Numer == preZam.ErpInvoiceNumber && z.MagazynId == Zamowienie.Dane.MagazynId).FirstOrDefault();
            if (exist != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Zamówienie o nr oryginalnym " + Zamowienie.Dane.NumerZewnetrzny + " i na magazynie " + Zamowienie.Dane.Magazyn.Nazwa + " już istnieje w Subiekcie pod numerem: " + exist.NumerWewnetrzny.PelnaSygnatura, ERodzajInfo.Warning));
                this.Skasuj();
                return 0;// nie dodawaliśmy niczego
            }

            // When no payment was added, a default immediate payment for the document amount is
            // created so the document has one.
            if (Zamowienie.Dane.PlatnosciDokumentow.Count == 0)
            {
                //jednak nie podano formy płatności
                Zamowienie.Platnosci.DodajDomyslnaPlatnoscNatychmiastowaNaKwoteDokumentu();
            }

            // The internal number is reserved from the shop's ERP number, the same value the
            // duplicate check above uses.
            Zamowienie.ZarezerwujNumer(preZam.ErpInvoiceNumber);


            // On success the id is read before disposal, since the order is released right after.
            // On failure the errors are written out, collected through Rozszerzenia.getBledy, the
            // order is discarded and an exception carries the error text.
            if (Zamowienie.Zapisz())
            {
                int idZamowienia = Zamowienie.Dane.Id;
                this.Skasuj();
                return idZamowienia;
            }
            else
            {

                Zamowienie.WypiszBledy();
                String bledy = Rozszerzenia.getBledy();
                this.Skasuj();
                throw new Exception("Błąd zapisu zamówienia:\n\n" + bledy);
            }
        }
        //Metody importu
        public List<LinkerOrder> ZamowieniaModyfikowanePo(DateTime dataModyfikacji)
        {
            List<LinkerOrder> ret = new List<LinkerOrder>();
            //weź dokumenty ZK z Podtytułem
            List<DokumentZK> zks = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Where(z => z.Podtytul != null && z.Podtytul != "").ToList();
            for (int i = 0; i < zks.Count; i++)
            {
                // Cancellation ends the loop early, and the orders collected so far are still
                // returned.
                if (Worker.CancellationPending)
                    break;
                OnPostepPracZOpisem(i + 1, zks.Count, "Sprawdzanie zamówień w nexo");
                int idSklep = -1;
                // Only numeric subtitles count: each becomes a LinkerOrder of shop id and order
                // id, and non-numeric ones are skipped.
                if (int.TryParse(zks[i].Podtytul, out idSklep))
                {
                    ret.Add(new LinkerOrder(idSklep, zks[i].Id));
                    
                }
            }
            return ret;
        }
        //zwracanie ostatniej daty modyfikacji zamówienia
        public DateTime OstatniaDataModyfikacji(List<int> idiki)
        {
            // On a database error the current time is returned, as the catch only prints the
            // message. An empty list matches no rows.
            if (idiki.Count == 0) return NajstarszaData;
            // Defaults to the current time and is replaced only by a row's value or the sentinel.
            DateTime zwrot = DateTime.Now;
            using (DbConnection connection = Sfera.PodajObiektTypu<IDbConnectionFactory>().CreateConnection(DbConnectionFlags.SelfUpgrade | DbConnectionFlags.IgnoreError))
            {
                List<string> nazwyParametrow = new List<string>();
                for (int i = 0; i < idiki.Count; i++)
                    nazwyParametrow.Add("@id" + i.ToString());
                // One parameter is created per id, e.g. three ids give "IN (@id0,@id1,@id2)".
                String statement = "SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Dokumenty WHERE ID IN (" + String.Join(",", nazwyParametrow) + ") ORDER BY Naglowek_Zmieniono DESC;";
                try
                {
                    using (System.Data.Common.DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        for (int i = 0; i < idiki.Count; i++)
                        {
                            DbParameter parametr = command.CreateParameter();
                            parametr.ParameterName = nazwyParametrow[i];
                            parametr.Value = idiki[i];
                            command.Parameters.Add(parametr);
                        }
                        connection.Open();
                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // The value goes through ToString and DateTime.Parse, so it is
                                    // parsed with the current culture settings.
                                    zwrot = DateTime.Parse(dr[0].ToString());
                                    break;
                                }
                            }
                            else
                            {
                                // No matching rows, e.g. ids that are not in the table, yield the
                                // sentinel date.
                                zwrot = NajstarszaData;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Wystąpił problem:\n{0}", ex.Message);
                }
            }
            return zwrot;
        }

        //zwracanie ostatniej daty modyfikacji zamówienia
        public DateTime OstatniaDataModyfikacji(int idZK)
        {
            // Single-id variant with the same flow. It returns the sentinel when the id has no row
            // and the current time when the query throws.
            DateTime zwrot = DateTime.Now;
            using (DbConnection connection = Sfera.PodajObiektTypu<IDbConnectionFactory>().CreateConnection(DbConnectionFlags.SelfUpgrade | DbConnectionFlags.IgnoreError))
            {
                String statement = "SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Dokumenty WHERE ID = @idZK ORDER BY Naglowek_Zmieniono DESC;";
                try
                {
                    using (System.Data.Common.DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        DbParameter parametr = command.CreateParameter();
                        parametr.ParameterName = "@idZK";
                        parametr.Value = idZK;
                        command.Parameters.Add(parametr);
                        connection.Open();
                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    zwrot = DateTime.Parse(dr[0].ToString());
                                    break; // odczyt 1 pola tabeli
                                }
                            }
                            else
                            {
                                zwrot = NajstarszaData;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Wystąpił problem:\n{0}", ex.Message);
                }
            }
            return zwrot;
        }


        
        //pobieranie statusu (pwadv)
        public string PobierzStatusPwAdv(int idZK, string nazwaPwAdv)
        {
            // A missing order throws. A missing custom dictionary field with this name gives null.
            // An empty field value gives "", and otherwise the dictionary entry is turned into
            // text by NexoPwAdvManager.
            var zk = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Where(z => z.Id == idZK).FirstOrDefault();
            if (zk != null)
            {
                // Only advanced fields whose base type is named "Słownik własny" and whose field
                // name matches exactly are considered; their definitions are read through
                // NexoHelper.Sfera.
                var pwAdv = NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>().PobierzZaawansowanePolaWlasne<DokumentZK>().Where(p => p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdv).FirstOrDefault();
                if (pwAdv != null)
                {
                    var wpisSlownika = zk.PobierzEncjeZaawansowanychPolWlasnych().PobierzWartoscPola(pwAdv.NazwaWlasnosciWBazie);
                    if (wpisSlownika != null)
                    {
                        return NexoPwAdvManager.PobierzWartoscSlownika(pwAdv.TypWartosci.NazwaTypu, wpisSlownika);
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return null;
                }

            }
            else
            {
                throw new Exception("Nie znaleziono w nexo ZK o ID=" + idZK.ToString());
            }

        }
        //pobieranie statusu (flaga)
        public string PobierzStatusFlaga(int idZK)
        {
            // A missing order throws; an order without a custom flag gives null.
            var zk = Sfera.PodajObiektTypu<IZamowieniaOdKlientow>().Dane.Wszystkie().Where(z => z.Id == idZK).FirstOrDefault();
            if (zk != null)
            {
                if (zk.FlagaWlasna != null)
                {
                    return zk.FlagaWlasna.Nazwa;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new Exception("Nie znaleziono w nexo ZK o ID=" + idZK.ToString());
            }
        }
        //przypisz status (pwadv)
        public void PrzypiszStatus(string nazwaPwAdv, string wartoscSlownika)
        {
            if (Zamowienie != null)
            {
                // Nothing happens without an order or without a matching dictionary field.
                // Otherwise the dictionary named by the field's type is searched for the value,
                // and the entry's data is stored in the field.
                var pwAdv = NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>().PobierzZaawansowanePolaWlasne<DokumentZK>().Where(p => p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdv).FirstOrDefault();
                if (pwAdv != null)
                {
                    var encjaPolWlasnych = Zamowienie.Dane.PobierzEncjeZaawansowanychPolWlasnych();
                    var slownik = Sfera.PodajObiektTypu<InsERT.Mox.SlownikiWlasne.ISlownikiWlasne>()[pwAdv.TypWartosci.NazwaTypu];
                    var wpisSlownika = slownik.Znajdz(wartoscSlownika);
                    encjaPolWlasnych.UstawWartoscPola(pwAdv.NazwaWlasnosciWBazie, wpisSlownika.Dane);
                }
            }
        }
        //przypisz flagę
        public void PrzypiszFlage(string nazwaStatusu)
        {
            if (Zamowienie != null)
            {
                // A null or empty name leaves the flag unchanged. A name matched
                // case-insensitively is set, and an unknown name throws.
                if (nazwaStatusu != null && nazwaStatusu != "")
                {
                    var fl = Sfera.PodajObiektTypu<InsERT.Moria.Flagi.IFlagiWlasne>().Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == nazwaStatusu.ToLower()).FirstOrDefault();
                    if (fl != null)
                    {
                        Zamowienie.Dane.FlagaWlasna = fl;
                    }
                    else
                    {
                        throw new Exception("Nie znaleziono w nexo flagi o nazwie " + nazwaStatusu);
                    }
                }
            }
        }

        //sprawdza czy istnieje flaga o nazwie nazwaStatusu i jeśli nie to ją dodaje
        public void ImportujFlagi(List<LinkerOrderState> StatusySklep)
        {
            // Existing flag colours are repaired first, before new flags are added.
            NaprawStareFlagi();
            if (StatusySklep != null)
            {
                var flagi = Sfera.PodajObiektTypu<InsERT.Moria.Flagi.IFlagiWlasne>();
                for (int i = 0; i < StatusySklep.Count; i++)
                {
                    OnPostepPracZOpisem(i, StatusySklep.Count, "Importowanie słownika statusów zamówień do flag nexo");
                    try
                    {
                        string statusName = StatusySklep[i].StateName;
                        // The flag is matched case-insensitively by status name, so existing flags
                        // are not created again.
                        var fl = flagi.Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == statusName.ToLower()).FirstOrDefault();
                        if (fl == null)
                        {
                            var nowa = flagi.Utworz();
                            nowa.Dane.Nazwa = statusName;
                            // Fixed domain and shape values are used for every new flag, and each
                            // one is marked as a quick flag.
                            nowa.Dane.Domena = 62;
                            nowa.Dane.Ksztalt = 1;
                            nowa.Dane.SzybkaFlaga = true;
                            if (StatusySklep[i].ColorCode != null && StatusySklep[i].ColorCode != "")
                            {
                                // The colour has '#' stripped, is left-padded with 'F' to 8
                                // characters, gets '#' back and is upper-cased, e.g. "#ff0000"
                                // becomes "#FFFF0000". The list item's ColorCode is overwritten
                                // with these steps.
                                if (OnlyHexInString(StatusySklep[i].ColorCode.Replace("#", "")))
                                {
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.Replace("#", "");
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.PadLeft(8, 'F');
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.Insert(0, "#");
                                    nowa.Dane.Kolor = StatusySklep[i].ColorCode.ToUpper();
                                }
                                else
                                {
                                    // A colour that OnlyHexInString rejects, or a missing colour,
                                    // gives white.
                                    nowa.Dane.Kolor = "#FFFFFFFF";//zapisuję na biało
                                }
                            }
                            else
                            {
                                nowa.Dane.Kolor = "#FFFFFFFF";//zapisuję na biało
                            }

                            // A failed save is turned into an exception with the collected errors.
                            // The loop's catch below logs it and moves on to the next status.
                            if (!nowa.Zapisz())
                            {
                                nowa.WypiszBledy();
                                nowa.Dispose();
                                throw new Exception(Rozszerzenia.getBledy());
                            }
                            nowa.Dispose();
                            if (Worker != null)
                                Worker.ReportProgress(LinkFunctions.CalcPercent(i, StatusySklep.Count), new WiadomoscLoga("Dodano flagę " + StatusySklep[i].StateName + " do nexo", ERodzajInfo.Debug));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every error is logged per status, so one bad status does not stop the
                        // rest of the import.
                        if (Worker != null)
                            Worker.ReportProgress(LinkFunctions.CalcPercent(i, StatusySklep.Count), new WiadomoscLoga("Błąd podczas dodawania flagi " + StatusySklep[i].StateName + " do nexo: " + ex.Message, ERodzajInfo.Error));
                    }
                }
            }
        }

        //poprawia starą flagę - używane do sprawdzenia przy tworzeniu słownika
        public void NaprawStareFlagi()
        {
            var flagi = Sfera.PodajObiektTypu<InsERT.Moria.Flagi.IFlagiWlasne>();
            // The flags are loaded into a list first, so the loop walks a fixed set while flags
            // are saved.
            var flagiLista = flagi.Dane.Wszystkie().ToList();
            for (int i = 0; i < flagiLista.Count; i++)
            {
                try
                {
                    // Only flags whose colour without '#' fails OnlyHexInString are rewritten. A
                    // null colour throws here and is skipped by the outer catch.
                    if (!OnlyHexInString(flagiLista.ElementAt(i).Kolor.Replace("#", "")))
                    {
                        // Znajdz returns an editable object for the entity, which is set to white
                        // and saved; a failed save is ignored.
                        var fl = flagi.Znajdz(flagiLista[i]);
                        fl.Dane.Kolor = "#FFFFFFFF";//zapisuję na biało
                        try
                        {
                            fl.Zapisz();
                        }
                        catch (Exception)
                        {

                        }
                        // The editable object is disposed whether or not the save succeeded.
                        fl.Dispose();
                    }
                }
                catch (Exception ex)
                {

                }
            }

        }
    }
}
