/*
 * Builds customer orders through the InsERT Sfera API from shop order objects, and reads back the
 * state of saved orders for synchronisation. A caller first runs Przygotuj, which creates or
 * updates the customer and opens a new order in the Zamowienie field. Later calls to add items,
 * address, payment, amount, flag and status all change that same open order, and Zapisz or
 * ZapiszFS saves it and disposes it. The managers fetched once in the constructor serve every
 * lookup by name or id. Other methods query saved orders by id or read header change times
 * directly from the database, and flag import mirrors shop order states into custom flags.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Sfera;
using InsERT.Moria.Sfera.Interfaces;
using InsERT.Moria.API;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Klienci;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Kasa;
using InsERT.Moria.Rozszerzanie;
using InsERT.Moria.Waluty;
using InsERT.Moria.PolaWlasne;
using System.Drawing;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Mox.Core;
using InsERT.Moria.SlownikiWlasne;
using Color = System.Drawing.Color;
using System.Data.Common;

namespace QuabeLia
{
    public partial class ZamowieniaHelper
    {
        /// <summary>
        /// Handle passed to the constructor; besides the managers, it supplies services fetched on
        /// demand: the discount-splitting function, the database connection factory, custom
        /// dictionaries and the default country.
        /// </summary>
        InsERT.Moria.Sfera.Uchwyt Sfera;

        public delegate void PostepPrac(int idx, int suma);
        public PostepPrac OnPostepPrac;
        /// <summary>
        /// ZamowieniaModyfikowanePo and ImportujFlagi invoke this callback without a null check, so
        /// a caller must assign it before using either method.
        /// </summary>
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji = null);
        public PostepPracZOpisem OnPostepPracZOpisem;

        private KlienciHelper Klienci;

        /// <summary>
        /// Receives log messages through ReportProgress. Przygotuj and ImportujFlagi check it for
        /// null, but Zapisz, ZapiszFS and ZamowieniaModyfikowanePo call it directly, so it must be
        /// set before those run.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        /// <summary>
        /// Data of the own company, loaded in the constructor. It stays null if that lookup throws;
        /// Przygotuj reads its city with null-conditional access.
        /// </summary>
        InsERT.Moria.ModelDanych.Podmiot MojPodmiot;

        IKonfiguracje KonfiguracjeDokumentow;
        /// <summary>
        /// The one order under construction. Every builder method works on it, so a helper handles
        /// one order at a time. Each Przygotuj replaces it, and Zapisz, ZapiszFS and Skasuj dispose
        /// it.
        /// </summary>
        IZamowienieOdKlienta Zamowienie;

        IZamowieniaOdKlientow managerZK;
        IDokumentySprzedazy managerFS;
        InsERT.Moria.Kasa.IFormyPlatnosci managerFormPlatnosci;
        InsERT.Moria.Kasa.ITypyPlatnosci typyPlatnosciManager;
        InsERT.Moria.Klienci.IPanstwa managerPanstw;
        InsERT.Moria.Dokumenty.Logistyka.IStatusyDokumentow managerStatusowDok;
        InsERT.Moria.Asortymenty.IAsortymenty managerAsor;
        InsERT.Moria.Slowniki.IStawkiVat managerStawkiVat;
        InsERT.Moria.Flagi.IFlagiWlasne managerFlagi;
        InsERT.Moria.Klienci.IPodmioty managerPodmiot;
        InsERT.Moria.Waluty.IWaluty walutyManager;
        InsERT.Moria.Dokumenty.Logistyka.IKategorieDokumentow katManager;
        InsERT.Moria.ModelOrganizacyjny.IMagazyny magManager;
        InsERT.Moria.Dokumenty.Logistyka.ISposobyDostaw sposobyDostawyManager;

        /// <summary>
        /// Value returned by OstatniaDataModyfikacji when there are no ids or the query returns no
        /// rows.
        /// </summary>
        DateTime NajstarszaData = new DateTime(1900, 01, 01);

        /// <summary>
        /// Fetches all managers once so the other methods can share them. Any exception from the
        /// own-company lookup is swallowed, and MojPodmiot is then left null.
        /// </summary>
        public ZamowieniaHelper(InsERT.Moria.Sfera.Uchwyt sfera, KlienciHelper klienci)
        {
            Sfera = sfera;
            Klienci = klienci;
            KonfiguracjeDokumentow = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IKonfiguracje>();
            managerZK = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IZamowieniaOdKlientow>();
            managerFS = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IDokumentySprzedazy>();
            managerFormPlatnosci = Sfera.PodajObiektTypu<InsERT.Moria.Kasa.IFormyPlatnosci>();
            typyPlatnosciManager = Sfera.PodajObiektTypu<InsERT.Moria.Kasa.ITypyPlatnosci>();
            managerPanstw = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPanstwa>();
            managerStatusowDok = Sfera.PodajObiektTypu<IStatusyDokumentow>();
            managerAsor = Sfera.PodajObiektTypu<IAsortymenty>();
            managerStawkiVat = Sfera.PodajObiektTypu<InsERT.Moria.Slowniki.IStawkiVat>();
            managerFlagi = Sfera.PodajObiektTypu<InsERT.Moria.Flagi.IFlagiWlasne>();
            managerPodmiot = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            walutyManager = Sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>();
            magManager = Sfera.PodajObiektTypu<IMagazyny>();
            katManager = Sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IKategorieDokumentow>();
            sposobyDostawyManager = Sfera.PodajObiektTypu<ISposobyDostaw>();

            //pobranie danych "naszej firmy"
            try
            {
                // Only the Dane entity is kept; the wrapper object is disposed straight after it
                // is read.
                var mojaFirma = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>().ZnajdzMojaFirme();
                MojPodmiot = mojaFirma.Dane;
                mojaFirma.Dispose();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Must run before any other builder method, because it creates Zamowienie.
        /// Klienci.CzyIstnieje returns a negative id when the customer is unknown. In that case
        /// Dodaj creates the customer and returns the new id; otherwise Aktualizuj refreshes the
        /// existing record.
        /// </summary>
        public void Przygotuj(LinkerObjects.LinkerOrder preZamowienie, ERodzajDokumentu rodzajDok = ERodzajDokumentu.ZK)
        {
            int idKh = Klienci.CzyIstnieje(preZamowienie.Customer);
            InsERT.Moria.ModelDanych.Podmiot klient = null;
            if (idKh < 0)
            {
                idKh = Klienci.Dodaj(preZamowienie.Customer);
            }
            else {
                Klienci.Aktualizuj(idKh, preZamowienie.Customer);
            }
            // Reloads the customer entity by id so the order points at the stored record. If no
            // row has that id, the order's Podmiot is null, and DodajAdresDostawy then does
            // nothing.
            klient = managerPodmiot.Dane.Wszystkie().Where(p => p.Id == idKh).FirstOrDefault();

            Zamowienie = managerZK.Utworz(KonfiguracjeDokumentow.DaneDomyslne.ZamowienieOdKlienta);
            Zamowienie.Dane.DataWprowadzenia = preZamowienie.Date;
            Zamowienie.Dane.TerminRealizacji = preZamowienie.Date;
            Zamowienie.Dane.Podmiot = klient;
            Zamowienie.Dane.MiejsceWydaniaWystawienia = MojPodmiot?.AdresPodstawowy?.Szczegoly?.Miejscowosc;
            // ShopID is written both here and to Podtytul. CzyIstnieje and Zapisz match duplicates
            // on NumerZewnetrzny, and ZamowieniaModyfikowanePo parses Podtytul back to an int.
            Zamowienie.Dane.NumerZewnetrzny = preZamowienie.ShopID.ToString();
            Zamowienie.Dane.Uwagi = preZamowienie.Note;
            
            // Notes are extended line by line. For example, Note "Call first", ShopOrderNumber
            // "A12" and ShopCartID 55 give "Call first", then "Indeks: A12", then "ID koszyka:
            // 55". A cart id of 0 or less adds nothing.
            if (preZamowienie.ShopOrderNumber != null)
            {
                Zamowienie.Dane.Uwagi += System.Environment.NewLine + "Indeks: " + preZamowienie.ShopOrderNumber;
            }
            if (preZamowienie.ShopCartID > 0)
            {
                Zamowienie.Dane.Uwagi += System.Environment.NewLine + "ID koszyka: " + preZamowienie.ShopCartID;
            }

            Zamowienie.Dane.Podtytul = preZamowienie.ShopID.ToString();
            // The warehouse is matched by exact symbol from settings. If none matches, the order
            // keeps the warehouse from its default configuration.
            Magazyn magazyn = magManager.Dane.Wszystkie().Where(m => m.Symbol == NexoUstawienia.Zamowienia_Magazyn).FirstOrDefault();
            if (magazyn != null)
            {
                Zamowienie.Dane.Magazyn = magazyn;
            }

            // A null, empty or "brak" setting (in any case) clears the category. Any other value
            // sets the category only when a category has exactly that name; otherwise the default
            // stays.
            if (NexoUstawienia.Zamowienia_Kategoria != null && NexoUstawienia.Zamowienia_Kategoria != "" && NexoUstawienia.Zamowienia_Kategoria.ToLower() != "brak")
            {
                KategoriaDokumentu kat = katManager.Dane.Wszystkie().Where(k => k.Nazwa == NexoUstawienia.Zamowienia_Kategoria).FirstOrDefault();
                if (kat != null)
                {
                    Zamowienie.Dane.KategoriaDokumentu = kat;
                }
            }
            else
            {
                Zamowienie.Dane.KategoriaDokumentu = null;
            }
            //waluta
            if(preZamowienie.Currency != null && preZamowienie.Currency != "" && preZamowienie.Currency != "PLN")
            {
                // Null, empty or exactly "PLN" skips this block. Other values are compared
                // case-insensitively with both the symbol and the name of each currency. When
                // nothing matches, a message is logged and the default currency stays.
                var waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == preZamowienie.Currency.ToLower() || w.Nazwa.ToLower() == preZamowienie.Currency.ToLower()).FirstOrDefault();
                if(waluta != null)
                {
                    Zamowienie.Dane.Waluta = waluta;
                }else
                {
                    if(Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono w nexo waluty o symbolu " + preZamowienie.Currency + ". Zamówienie będzie dodane w walucie domyślnej.", ERodzajInfo.Blad));
                }
            }

            // Assigns OperacjePrzeliczaniaPozycji one of two fixed GUIDs depending on
            // Zamowienia_LiczOdNetto. Exceptions from either assignment are swallowed, so the
            // order keeps its prior value.
            if (NexoUstawienia.Zamowienia_LiczOdNetto)
            {
                try
                {
                    Zamowienie.Dane.OperacjePrzeliczaniaPozycji = new Guid("1A2B199C-38D5-4E2D-94AC-9D9F63D2CD12");
                }
                catch (Exception e)
                {
                }
            }else
            {
                try
                {
                    Zamowienie.Dane.OperacjePrzeliczaniaPozycji = new Guid("7995085B-2B24-4020-8607-6085D018B509");
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Returns the full signature of the first saved order whose external number equals
        /// numerOryg and whose warehouse symbol equals the configured one. Blank input, no match,
        /// or an order without an internal number all give null. Przygotuj stores ShopID.ToString()
        /// as the external number, so that string finds duplicates.
        /// </summary>
        public string CzyIstnieje(string numerOryg)
        {
            if (!String.IsNullOrWhiteSpace(numerOryg))
            {
                var zk = managerZK.Dane.Wszystkie().Where(x => x.NumerZewnetrzny == numerOryg && x.Magazyn.Symbol==NexoUstawienia.Zamowienia_Magazyn).FirstOrDefault();
                if(zk != null)
                {
                    if (zk.NumerWewnetrzny != null)
                    {
                        return zk.NumerWewnetrzny.PelnaSygnatura; // zwróć sygnaturę znalezionego zamówienia
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads KwotaDoZaplaty, so items and any amount correction must already be in place. The
        /// payment form is matched by name case-insensitively. The note line is appended before the
        /// existence check, so it is added even when the method then throws.
        /// </summary>
        public void DodajFormePlatnosci(LinkerObjects.LinkerOrder preZamowienie, decimal wartoscWplacona)
        {
            var fp = managerFormPlatnosci.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preZamowienie.PaymentType.ToLower()).FirstOrDefault();
            Zamowienie.Dane.Uwagi += "\nForma płatności: " + preZamowienie.PaymentType;
            if (fp == null)
            {
                throw new Exception("Forma płatności o nazwie " + preZamowienie.PaymentType + " nie istnieje w nexo, należy ją dodać.");
            }
            if (fp != null)
            {
                // The amount is rounded to the form's currency precision, or 2 places without a
                // currency, away from zero (10.005 becomes 10.01). It is then capped at the amount
                // due.
                int precision = 2;
                if (fp.Waluta != null) { 
                    precision = fp.Waluta.Precyzja;
                }
                wartoscWplacona = Math.Round(wartoscWplacona, precision, MidpointRounding.AwayFromZero);
                if(wartoscWplacona > Zamowienie.Dane.KwotaDoZaplaty)
                {
                    wartoscWplacona = Zamowienie.Dane.KwotaDoZaplaty;
                }

                // For a deferred form with 100 due and 30 paid, two deferred payments of 30 and 70
                // are added. With 0 paid, only one payment of 100 is added.
                if (fp.TypPlatnosci.Odroczony)
                {
                    if (wartoscWplacona > 0)
                    {
                        Zamowienie.Platnosci.DodajPlatnoscOdroczona(fp, wartoscWplacona, false);
                    }
                    Zamowienie.Platnosci.DodajPlatnoscOdroczona(fp, Zamowienie.Dane.KwotaDoZaplaty - wartoscWplacona, false);
                }
                else
                {
                    // For an immediate form with 100 due and 30 paid, a single immediate payment
                    // of 30 is added. When nothing was paid, the whole 100 is added.
                    if (wartoscWplacona > 0)
                    {
                        Zamowienie.Platnosci.DodajPlatnoscNatychmiastowa(fp, wartoscWplacona);
                    }
                    else
                    {
                        Zamowienie.Platnosci.DodajPlatnoscNatychmiastowa(fp, Zamowienie.Dane.KwotaDoZaplaty);
                    }
                }

            }
            // Writes each payment to the console, with its kind mapped from codes 1, 2 and 3, its
            // form name or "(domyślna)", and its amount.
            foreach (var p in Zamowienie.Dane.PlatnosciDokumentow)
            {
                System.Console.WriteLine(string.Format("{0} {1}, kwota: {2}", p.RodzajPlatnosci == 1 ? "przedpłata" : p.RodzajPlatnosci == 2 ? "natychmiastowa" : p.RodzajPlatnosci == 3 ? "odroczona" : "nieznana", p.FormaPlatnosci == null ? "(domyślna)" : p.FormaPlatnosci.Nazwa, p.KwotaPlatnosci));
            }
            //jeżeli zamówienie ze sklepu jest w walucie innej niż PLN, to zamówienie w nexo ustawiamy na tę walutę
            if(preZamowienie.Currency != null && preZamowienie.Currency != "" && preZamowienie.Currency != "PLN")
            {
                // Same lookup as in Przygotuj, but here an unknown currency throws instead of only
                // being logged.
                var waluta = walutyManager.Dane.Wszystkie().Where(w => w.Symbol.ToLower() == preZamowienie.Currency.ToLower() || w.Nazwa.ToLower() == preZamowienie.Currency.ToLower()).FirstOrDefault();
                if(waluta != null)
                {
                    Zamowienie.Dane.Waluta = waluta;
                }else
                {
                    throw new Exception("W nexo nie istnieje waluta " + preZamowienie.Currency + ", należy ją dodać.");
                }
            }
        }

        /// <summary>
        /// An empty Carrier throws. The delivery method is matched by name case-insensitively; if
        /// it is missing, one is created with that name. A save failure is rethrown with the
        /// carrier and the inner message.
        /// </summary>
        public void DodajAdresDostawy(LinkerObjects.LinkerOrder preZamowienie)
        {
            if (preZamowienie.Carrier == "")
                throw new Exception("Nie można dodać adresu dostawy bez zdefiniowanego sposobu dostawy");

            var sposobDostawy = sposobyDostawyManager.Dane.Wszystkie().Where(s => s.Nazwa.ToLower() == preZamowienie.Carrier.ToLower()).FirstOrDefault();
            
            if(sposobDostawy == null)
            {
                var nowySposobDostawy = sposobyDostawyManager.Utworz();
                nowySposobDostawy.Dane.Nazwa = preZamowienie.Carrier;
                try
                {
                    nowySposobDostawy.Zapisz();
                    sposobDostawy = nowySposobDostawy.Dane;
                    nowySposobDostawy.Dispose();
                }
                catch (Exception e)
                {
                    throw new Exception("Bład podczas dostawania sposoby dostawy " + preZamowienie.Carrier+": "+e.Message);
                }
            }
            // Nothing is set unless Przygotuj resolved a customer, since Podmiot is required here.
            if (sposobDostawy != null && Zamowienie.Dane.Podmiot != null) { 
                Zamowienie.Dane.SposobDostawy = sposobDostawy;
                Zamowienie.Dane.MiejsceDostawyTyp = 0b01000000;
                Zamowienie.Dane.MiejsceDostawy = new AdresHistoria();
                // Address mapping: Nazwa gets the city, Linia1 the name, Linia2 the two name lines
                // joined by a space, and Linia3 the post code and city, as in "00-950 Warszawa".
                Zamowienie.Dane.MiejsceDostawy.Nazwa = preZamowienie.DeliveryAddress.City;
                Zamowienie.Dane.MiejsceDostawy.Linia1 = preZamowienie.DeliveryAddress.Name;
                Zamowienie.Dane.MiejsceDostawy.Linia2 = preZamowienie.DeliveryAddress.Name1Line + " " + preZamowienie.DeliveryAddress.Name2Line;
                Zamowienie.Dane.MiejsceDostawy.Linia3 = preZamowienie.DeliveryAddress.PostCode + " " + preZamowienie.DeliveryAddress.City;

                // The country is matched by name case-insensitively. If it is missing, a new
                // country is created. If saving it succeeds, the new one is used and the method
                // returns early; otherwise the wrapper is disposed and the default PL country is
                // assigned.
                var panstwo = managerPanstw.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preZamowienie.DeliveryAddress.Country.ToLower()).FirstOrDefault();
                if (panstwo != null)
                {
                    Zamowienie.Dane.MiejsceDostawy.Panstwo = panstwo;
                }
                else
                {
                    var nowePanstwo = managerPanstw.Utworz();
                    nowePanstwo.Dane.Nazwa = preZamowienie.DeliveryAddress.Country;
                    if(nowePanstwo.Zapisz()){
                        Zamowienie.Dane.MiejsceDostawy.Panstwo = nowePanstwo.Dane;
                        return;
                    }else
                        nowePanstwo.Dispose();

                    Zamowienie.Dane.MiejsceDostawy.Panstwo =  Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPanstwa>().DaneDomyslne.PL;
                }
            }
        }

        /// <summary>
        /// Matches the status by exact name. With an unknown name or no open order, the status is
        /// left unchanged and no error is raised.
        /// </summary>
        public void UstawStatusZK(string nazwaStatusu)
        {
            if (Zamowienie != null) { 
                StatusDokumentu statusDokumentuZK = managerStatusowDok.Dane.Wszystkie().Where(s => s.Nazwa == nazwaStatusu).FirstOrDefault();
                if (statusDokumentuZK != null)
                {
                    Zamowienie.Dane.StatusDokumentu = statusDokumentuZK;
                }
            }
        }

        /// <summary>
        /// Needs an open order and a positive item id; otherwise it throws. The quantity is added
        /// in the item's sales unit. Equal net and gross discounted unit prices are taken as
        /// untaxed, and the zero VAT rate is applied.
        /// </summary>
        public void DodajPozycje(int idTw, LinkerOrderRow pozycja)
        {            
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    InsERT.Moria.ModelDanych.Asortyment asortyment = managerAsor.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                    if (asortyment == null)
                        throw new Exception("Nie znaleziono w nexo towaru o ID=" + idTw);
                    InsERT.Moria.ModelDanych.PozycjaDokumentu poz = Zamowienie.Pozycje.Dodaj(asortyment, pozycja.Quantity, asortyment.JednostkaSprzedazy);
                    if (pozycja.UnitPriceNetto_WithDiscount == pozycja.UnitPriceBrutto_WithDiscount)
                    {
                        poz.StawkaVat = managerStawkiVat.DaneDomyslne.Stawka0;
                    }

                    // Price precision comes from the price-list currency, or 2 when it is missing.
                    // For example, 12.3456 is stored as 12.35.
                    int precisionNetto = ((poz.WalutaZCennika == null || poz.WalutaZCennika.PrecyzjaCeny == null) ? 2 : poz.WalutaZCennika.PrecyzjaCeny);

                    poz.Cena.NettoPrzedRabatem = Decimal.Round(pozycja.UnitPriceNetto_NoDiscount, precisionNetto, MidpointRounding.AwayFromZero);
                    poz.Cena.NettoPoRabacie = Decimal.Round(pozycja.UnitPriceNetto_WithDiscount, precisionNetto, MidpointRounding.AwayFromZero);
                    poz.Cena.BruttoPoRabacie = Decimal.Round(pozycja.UnitPriceBrutto_WithDiscount, precisionNetto, MidpointRounding.AwayFromZero);
                }
                else
                {
                    throw new Exception("Nie można dodać pozycji z id towaru = -1");
                }
            }else
            throw new Exception("Nie można dodać pozycji, ponieważ zamówienie nie zostało poprawnie utworzone.");
        }

        /// <summary>
        /// Unlike the row overload, a non-positive id adds nothing and does not throw. The same net
        /// price is written before and after discount, so no discount is recorded. Because a null
        /// gross price never equals the net one, the zero VAT rate is applied only when a gross
        /// price is given and matches.
        /// </summary>
        public void DodajPozycje(int idTw, int ilosc, decimal cenaNettoJm, decimal? cenaBruttoJm)
        {            
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    Asortyment asortyment = managerAsor.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                    if (asortyment == null)
                        throw new Exception("Nie znaleziono w nexo towaru o ID=" + idTw);
                    PozycjaDokumentu poz = Zamowienie.Pozycje.Dodaj(asortyment, ilosc, asortyment.JednostkaSprzedazy);
                    if (cenaBruttoJm == cenaNettoJm)
                    {
                        poz.StawkaVat = managerStawkiVat.DaneDomyslne.Stawka0;
                    }

                    int precisionNetto = ((poz.WalutaZCennika == null || poz.WalutaZCennika.PrecyzjaCeny == null) ? 2 : poz.WalutaZCennika.PrecyzjaCeny);

                    poz.Cena.NettoPrzedRabatem = Decimal.Round(cenaNettoJm, precisionNetto, MidpointRounding.AwayFromZero);
                    poz.Cena.NettoPoRabacie = Decimal.Round(cenaNettoJm, precisionNetto, MidpointRounding.AwayFromZero);
                    if (cenaBruttoJm != null)
                    {
                        poz.Cena.BruttoPrzedRabatem = Decimal.Round(cenaBruttoJm.Value, precisionNetto, MidpointRounding.AwayFromZero);
                        poz.Cena.BruttoPoRabacie = Decimal.Round(cenaBruttoJm.Value, precisionNetto, MidpointRounding.AwayFromZero);
                    }
                }
            }else
                throw new Exception("Nie można dodać pozycji do zamówienia, ponieważ nie zostało poprawnie utworzone.");
        }

        /// <summary>
        /// Counts items on the open order; Przygotuj must have run first.
        /// </summary>
        public int IlePozycji()
        {
            return Zamowienie.Dane.Pozycje.Count;
        }

        /// <summary>
        /// Discards the open order without saving; the field still refers to the disposed object
        /// afterwards.
        /// </summary>
        public void Skasuj()
        {
            Zamowienie.Dispose();
        }

        /// <summary>
        /// Recalculates first so the current total is compared. If it differs from the target, a
        /// discount-splitting function fixed by GUID computes the gross discount needed from the
        /// order data and the target. It spreads that discount over the items, and a second
        /// recalculation updates the totals. Call it before DodajFormePlatnosci, which reads the
        /// amount due.
        /// </summary>
        public void UstawKwoteDoZaplaty(decimal kwotaDoZaplaty)
        {
            Zamowienie.Przelicz();
            if (Zamowienie.Dane.KwotaDoZaplaty != kwotaDoZaplaty)
            {
                var funkcja = Sfera.PodajObiektTypu<IFabrykaFunkcjiRozdzielajacychRabatNaPozycje>().Znajdz(Guid.Parse("EA786A35-1868-4F9B-8B6E-D132D992B02B"));
                var rabatBrutto = funkcja.WyliczRabatBrutto(Zamowienie.Dane, kwotaDoZaplaty);

                funkcja.RozdzielRabatNaPozycje(Zamowienie, rabatBrutto);
                Zamowienie.Przelicz();
            }
        }

        /// <summary>
        /// A saved order with the same external number and warehouse id counts as a duplicate: its
        /// signature is logged, the open order is discarded, and 0 is returned. A failed save
        /// gathers the errors into the exception text, disposes the order and throws. On success
        /// the new id is returned.
        /// </summary>
        public int Zapisz(LinkerObjects.LinkerOrder preZam)
        {
            //sprawdź czy taki dokument istnieje
            var zk = managerZK.Dane.Wszystkie().Where(z => z.NumerZewnetrzny == Zamowienie.Dane.NumerZewnetrzny && z.MagazynId == Zamowienie.Dane.MagazynId).FirstOrDefault();
            if (zk != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Zamówienie o nr oryginalnym " + Zamowienie.Dane.NumerZewnetrzny + " i na magazynie " + Zamowienie.Dane.Magazyn.Nazwa +" już istnieje w Subiekcie pod numerem: "+zk.NumerWewnetrzny.PelnaSygnatura, ERodzajInfo.Info));
                Skasuj();
                return 0;
            }

            if (!Zamowienie.Zapisz()){
                Rozszerzenia.WypiszBledy(Zamowienie);
                string e = "Błąd zapisu zamówienia:\n\n" + Rozszerzenia.getBledy();
                Zamowienie.Dispose();
                throw new Exception(e);
            }
            int id = Zamowienie.Dane.Id;
            Zamowienie.Dispose();
            return id;
        }

        /// <summary>
        /// The duplicate check here looks for sales documents whose internal number equals
        /// ErpInvoiceNumber in the same warehouse. The return values and error handling follow
        /// Zapisz.
        /// </summary>
        public int ZapiszFS(LinkerObjects.LinkerOrder preZam)
        {
            //sprawdź czy taka FS istnieje
            var fs = managerFS.Dane.Wszystkie().Where(z => z.NumerWewnetrzny.Numer == preZam.ErpInvoiceNumber && z.MagazynId == Zamowienie.Dane.MagazynId).FirstOrDefault();
            if (fs != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Zamówienie o nr oryginalnym " + Zamowienie.Dane.NumerZewnetrzny + " i na magazynie " + Zamowienie.Dane.Magazyn.Nazwa + " już istnieje w Subiekcie pod numerem: " + fs.NumerWewnetrzny.PelnaSygnatura, ERodzajInfo.Info));
                Skasuj();
                return 0;
            }


            //ustawiamy ręczne numery dok
            Zamowienie.ZarezerwujNumer(preZam.ErpInvoiceNumber);


            if (!Zamowienie.Zapisz())
            {
                Rozszerzenia.WypiszBledy(Zamowienie);
                string e = "Błąd zapisu zamówienia:\n\n" + Rozszerzenia.getBledy();
                Zamowienie.Dispose();
                throw new Exception(e);
            }
            int id = Zamowienie.Dane.Id;
            Zamowienie.Dispose();
            return id;
        }

        public List<LinkerOrder> ZamowieniaModyfikowanePo(DateTime dataModyfikacji)
        {
            List<LinkerOrder> zwrot = new List<LinkerOrder>();

            // Loads every order with a non-empty subtitle. Each one whose subtitle parses as an
            // int is returned as a pair of shop id and document id. Cancellation stops the loop
            // and returns the pairs gathered so far; progress is reported 1-based.
            var zamowieniaZmienione = managerZK.Dane.Wszystkie().Where(z => z.Podtytul != "" && z.Podtytul!=null).ToList();
            for (int i = 0; i < zamowieniaZmienione.Count; i++)
            {
                if (Worker.CancellationPending)
                    break;
                OnPostepPracZOpisem(i + 1, zamowieniaZmienione.Count, "Sprawdzanie zamówień w nexo");
                int idSklep = -1;
                //pominąć zamówienia bez numeru idSklep!

                if (int.TryParse(zamowieniaZmienione[i].Podtytul, out idSklep))
                {
                    zwrot.Add(new LinkerOrder(idSklep, zamowieniaZmienione[i].Id));
                }
            }
            return zwrot;
        }
        /// <summary>
        /// Returns the newest header change time among the given documents. Because the sort is
        /// descending, the first row is the newest. With no rows (or no ids) the result is
        /// 1900-01-01. If the query fails, the current time is returned.
        /// </summary>
        public DateTime OstatniaDataModyfikacji(List<int> idiki)
        {
            if (idiki.Count == 0)
                return NajstarszaData;
            DateTime zwrot = DateTime.Now;

            using (DbConnection connection = Sfera.PodajObiektTypu<InsERT.Mox.DatabaseAccess.IDbConnectionFactory>().CreateConnection(InsERT.Moria.Sfera.Sesja.Polaczenia.PrimaryFlags))
            {
                // The ids are joined into the IN list, so [5, 9] gives "IN (5,9)".
                string sql = @"SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Dokumenty WHERE ID IN (" + string.Join(",", idiki) + ") ORDER BY Naglowek_Zmieniono DESC;";
                try
                {
                    using (DbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        connection.Open();
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Only the first row is read, which is the newest because of
                                    // the DESC order. The text is parsed with the current culture.
                                    zwrot = DateTime.Parse(reader[0].ToString());
                                    break;
                                }
                            }else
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

        /// <summary>
        /// Single-id variant with a bound parameter. No matching row gives NajstarszaData, and any
        /// exception leaves the DateTime.Now set beforehand.
        /// </summary>
        public DateTime OstatniaDataModyfikacji(int idZK)
        {
            DateTime zwrot = DateTime.Now;

            using (DbConnection connection = Sfera.PodajObiektTypu<InsERT.Mox.DatabaseAccess.IDbConnectionFactory>().CreateConnection(InsERT.Moria.Sfera.Sesja.Polaczenia.PrimaryFlags))
            {
                string sql = @"SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Dokumenty WHERE ID = @idZK ORDER BY Naglowek_Zmieniono DESC;";
                try
                {
                    using (DbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        DbParameter parametr = cmd.CreateParameter();
                        parametr.ParameterName = "@idZK";
                        parametr.Value = idZK;
                        cmd.Parameters.Add(parametr);
                        connection.Open();
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    zwrot = DateTime.Parse(reader[0].ToString());
                                    break;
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

        /// <summary>
        /// Throws when no order has this id. The field is looked up through NexoHelper.Sfera as an
        /// advanced custom field of the order type, based on "Słownik własny" and named nazwaPwAdv.
        /// It returns null when no such field exists, "" when the field is empty on the order, and
        /// otherwise the dictionary text from NexoPwAdvManager.
        /// </summary>
        public string PobierzStatusPwAdv(int idZK, string nazwaPwAdv)
        {
            var zk = managerZK.Dane.Wszystkie().Where(z => z.Id == idZK).FirstOrDefault();
            if (zk != null) { 
                var pwAdv = NexoHelper.Sfera.PodajObiektTypu<InsERT.Moria.PolaWlasne.IPolaWlasne>().PobierzZaawansowanePolaWlasne<InsERT.Moria.ModelDanych.DokumentZK>().FirstOrDefault(p => p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdv);
                if (pwAdv != null) {
                        object wpisSlownika = zk.PobierzEncjeZaawansowanychPolWlasnych().PobierzWartoscPola(pwAdv.NazwaWlasnosciWBazie);
                    if (wpisSlownika != null)
                    {
                        return NexoPwAdvManager.PobierzWartoscSlownika(pwAdv.TypWartosci.NazwaTypu, wpisSlownika);
                    }else
                        return "";
                }else
                        return null;
                }
            else
            {
                throw new Exception("Nie znaleziono w nexo ZK o ID="+idZK);
            }

        }

        /// <summary>
        /// Returns the custom flag's name, or null when the order has none; throws when no order
        /// has this id.
        /// </summary>
        public string PobierzStatusFlaga(int idZK)
        {
            var zk = managerZK.Dane.Wszystkie().Where(z => z.Id == idZK).FirstOrDefault();
            if (zk != null)
            {
                
                if (zk.FlagaWlasna != null)
                {
                    return zk.FlagaWlasna.Nazwa;
                }
                else
                    return null;
            }
            else
            {
                throw new Exception("Nie znaleziono w nexo ZK o ID=" + idZK);
            }

        }


        /// <summary>
        /// Sets the dictionary-based custom field on the open order to the dictionary entry found
        /// by wartoscSlownika. With no open order or no such field, nothing changes.
        /// </summary>
        public void PrzypiszStatus(string nazwaPwAdv, string wartoscSlownika)
        {
            if (Zamowienie != null) { 
                var pwAdv = NexoHelper.Sfera.PodajObiektTypu<InsERT.Moria.PolaWlasne.IPolaWlasne>().PobierzZaawansowanePolaWlasne<InsERT.Moria.ModelDanych.DokumentZK>().FirstOrDefault(p => p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdv);
                if(pwAdv!=null){
                    var encjaPolWlasnych = Zamowienie.Dane.PobierzEncjeZaawansowanychPolWlasnych();
                    var wpis = Sfera.PodajObiektTypu<InsERT.Mox.SlownikiWlasne.ISlownikiWlasne>()[pwAdv.TypWartosci.NazwaTypu].Znajdz(wartoscSlownika).Dane;

                    encjaPolWlasnych.UstawWartoscPola(pwAdv.NazwaWlasnosciWBazie, wpis);
                }
            }
        }

        /// <summary>
        /// Matches the flag by name case-insensitively. A null or empty name, or no open order,
        /// does nothing, and an unknown name throws.
        /// </summary>
        public void PrzypiszFlage(string nazwaStatusu)
        {            
            if(Zamowienie!=null&&nazwaStatusu != null && nazwaStatusu != "")
            {
                var flaga = managerFlagi.Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == nazwaStatusu.ToLower()).FirstOrDefault();
                if(flaga != null)
                {
                    Zamowienie.Dane.FlagaWlasna = flaga;
                }
                else
                {
                    throw new Exception("Nie znaleziono w nexo flagi o nazwie "+nazwaStatusu);
                }
            }
        }

        public void ImportujFlagi(List<LinkerOrderState> StatusySklep)
        {
            // Repairs existing colours first, so lookups below run over flags with valid colours.
            NaprawStareFlagi();
            if (StatusySklep != null)
            {
                for (int i = 0; i < StatusySklep.Count; i++)
                {
                    OnPostepPracZOpisem(i, StatusySklep.Count, "Importowanie słownika statusów zamówień do flag nexo");
                    try
                    {
                        string statusName = StatusySklep[i].StateName;
                        // A flag is created only when no flag with this name exists in any letter
                        // case. An error for one state is logged, and the loop goes on with the
                        // next.
                        var flaga = managerFlagi.Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == statusName.ToLower()).FirstOrDefault();
                        if (flaga == null)
                        {
                            //stworz flage
                            var nowaFlaga = managerFlagi.Utworz();
                            nowaFlaga.Dane.Nazwa = statusName;
                            nowaFlaga.Dane.Domena = 0b00111110;
                            nowaFlaga.Dane.Ksztalt = 0b0000001;
                            nowaFlaga.Dane.SzybkaFlaga = true;
                            if (StatusySklep[i].ColorCode != null && StatusySklep[i].ColorCode != "")
                            {
                                // Colour normalisation: "#1a2b3c" loses its "#", is padded on the
                                // left with F to "FF1a2b3c", gets "#" back and is upper-cased to
                                // "#FF1A2B3C". An eight-digit value is left unpadded, and empty or
                                // non-hex input becomes white. The caller's ColorCode is
                                // overwritten in place.
                                if (OnlyHexInString(StatusySklep[i].ColorCode.Replace("#", "")))
                                {
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.Replace("#", "");
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.PadLeft(8, 'F');
                                    StatusySklep[i].ColorCode = StatusySklep[i].ColorCode.Insert(0, "#");
                                    nowaFlaga.Dane.Kolor = StatusySklep[i].ColorCode.ToUpper();
                                }else
                                    nowaFlaga.Dane.Kolor = "#FFFFFFFF";//biały
                            }else
                                nowaFlaga.Dane.Kolor = "#FFFFFFFF";//biały

                            // After a failed save the wrapper is disposed and the errors are
                            // thrown. The catch below logs them, so the import continues.
                            if (!nowaFlaga.Zapisz())
                            {
                                Rozszerzenia.WypiszBledy(nowaFlaga);
                                nowaFlaga.Dispose();
                                throw new Exception(Rozszerzenia.getBledy());
                            }else
                            {
                                nowaFlaga.Dispose();
                                if (Worker != null)
                                    Worker.ReportProgress(LinkFunctions.CalcPercent(i, StatusySklep.Count), new WiadomoscLoga("Dodano flagę " + StatusySklep[i].StateName + " do nexo", ERodzajInfo.Sukces));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Worker != null)
                            Worker.ReportProgress(LinkFunctions.CalcPercent(i, StatusySklep.Count), new WiadomoscLoga("Błąd podczas dodawania flagi " + StatusySklep[i].StateName + " do nexo: " + ex.Message, ERodzajInfo.Blad));
                    }
                }

            }
        }

        /// <summary>
        /// Opens each existing flag whose colour, stripped of "#", fails OnlyHexInString, and sets
        /// it to white. Save errors are ignored, and the finally block always disposes the wrapper.
        /// Errors for one flag do not stop the loop.
        /// </summary>
        public void NaprawStareFlagi()
        {
            List<FlagaWlasna> flagi = managerFlagi.Dane.Wszystkie().ToList();
            for (int i = 0; i < flagi.Count; i++)
            {
                try
                {
                    if (!OnlyHexInString(flagi.ElementAt(i).Kolor.Replace("#", "")))
                    {
                        //mamy problem z tą flagą
                        var f = managerFlagi.Znajdz(flagi[i]);
                        f.Dane.Kolor = "#FFFFFFFF";
                        try
                        {
                            f.Zapisz();
                        }
                        catch (Exception e)
                        {
                        }
                        finally
                        {
                            f.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

    }

}
