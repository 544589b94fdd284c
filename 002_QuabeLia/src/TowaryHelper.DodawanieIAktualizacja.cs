/*
 * Moves product data between the nexo assortment and model managers and LinkerProduct objects in
 * both directions. In one direction it reads model images and builds a product list grouped by
 * name; in the other it creates or updates assortment records from incoming product data. Dodaj
 * and Aktualizuj write in the same order: set unit, VAT and other fields, save, take the
 * price-list positions and release the record, update prices on those positions, then reopen the
 * record, attach images and save again. Each public write method starts with ResetujWarningiErrory
 * and appends save errors to erroryOperacji. Progress goes out through OnPostepPracZOpisem or
 * Worker.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;


using InsERT;


using InsERT.Mox.Library;

using InsERT.Moria.Asortymenty;
using InsERT.Moria.API;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Waluty;

using LinkerObjects;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Fills the product's default image and its extra images from the nexo model's media,
        /// capped by Towary_ZDJECIA_MAX. It then gathers variant images and orders everything
        /// through UporzadkujZdjecia. With a cap of zero or less, nothing is read, not even variant
        /// images.
        /// </summary>
        private void Pobierz_ZdjeciaModelu(LinkerProduct linkTw)
        {
            // Model lookup falls back in three steps: a case-insensitive signature match among
            // active models, then a case-sensitive match among inactive ones, then the model of
            // the assortment whose Id equals ErpID.
            Model model = (from a in managerModeli.Dane.Wszystkie() where a.Sygnatura.PelnaSygnatura.ToLower() == linkTw.ProductData.Reference.ToLower() select a).FirstOrDefault();
            if(model==null)
                model = (from a in managerModeli.Dane.Nieaktywne() where a.Sygnatura.PelnaSygnatura == linkTw.ProductData.Reference select a).FirstOrDefault();
            if (model == null)
            {
                Asortyment tw = (from a in managerAsortymentow.Dane.Wszystkie() where a.Id == linkTw.ProductData.ErpID select a).FirstOrDefault<Asortyment>();
                if (tw != null)
                    model = tw.Model;
            }

            using (IModel mod = managerModeli.Znajdz(model))
            {


                if (NexoUstawienia.Towary_ZDJECIA_MAX > 0)
                {
                    for (int im = 0; im < mod.Dane.MediaDokumenty.Count; im++)
                    {
                        // Stops on cancellation, or once the extra images have reached the cap and
                        // a default image is already set. While the default is still missing,
                        // scanning goes on even with a full list.
                        if (Worker != null && Worker.CancellationPending||(linkTw.ProductData.Images.Count >= NexoUstawienia.Towary_ZDJECIA_MAX && linkTw.ProductData.DefaultImage != null))
                        {
                            break;
                        }

                        MediaDokumentElement media = mod.Dane.MediaDokumenty.ElementAt(im);
                        // Media without content data are skipped but still counted in the progress
                        // report.
                        if (media.MediaDokument != null && media.MediaDokument.DokumentZawartosc != null && media.MediaDokument.DokumentZawartosc.Dane != null)
                        {
                          
                            // A main-image flag overwrites DefaultImage each time, so when several
                            // media are flagged the last one wins.
                            if (mod.Dane.MediaDokumenty.ElementAt(im).ZdjecieGlowne)
                            {
                                linkTw.ProductData.DefaultImage = media.MediaDokument.DokumentZawartosc.Dane;
                            }
                            else if (linkTw.ProductData.Images.Count < NexoUstawienia.Towary_ZDJECIA_MAX)
                            {
                                linkTw.ProductData.Images.Add(media.MediaDokument.DokumentZawartosc.Dane);
                            }
                        }                        
                        // Progress counts media positions; with 4 media it reports 1/4 through 4/4
                        // unless the loop breaks early.
                        OnPostepPracZOpisem?.Invoke(im + 1, mod.Dane.MediaDokumenty.Count, "Pobieranie zdjęć modelu");
                    }

                    // sprawdzanie zdjęć wariantów:
                    for (int iWar = 0; iWar < linkTw.Combinations.Count; iWar++)
                    {
                        // Each variant fetches images from its own assortment data, independent of
                        // the model's media read above.
                        Pobierz_ZdjeciaAsortymentu(linkTw.Combinations[iWar].ProductData);
                    }

                    UporzadkujZdjecia(linkTw);
                }



            }
        }

        /// <summary>
        /// Builds the product list from assortments flagged for the online shop, sorted by name so
        /// that equal names sit next to each other. Each run of equal names becomes one product,
        /// and its later members become that product's variants. Returns null, not an empty list,
        /// when no item is flagged.
        /// </summary>
        public List<LinkerProduct> PobierzLinkerProducts_Stare()
        {
            
            List<Asortyment> asor = managerAsortymentow.Dane.Wszystkie().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();
            int ileAsortymentow = asor.Count();
            if (ileAsortymentow > 0)
            {
                List<LinkerProduct> produkty = new List<LinkerProduct>();

                LinkerProductBase pod = null;

                pod = (Konwertuj(asor[0].Id, true));
                LinkerProduct towar = new LinkerProduct(pod);
                towar.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asor[0].Id);
                produkty.Add(towar);
                // As for every later product, one with order features is its own first variant.
                if (towar.ProductData.FeaturesForOrder.Count > 0)
                {
                    LinkerProductCombination comb = new LinkerProductCombination(towar.ProductData);
                    produkty.Last().Combinations.Add(comb);
                    produkty.Last().ErpIdsOfCombinations.Add(comb.ProductData.ErpID);
                }
                for (int i = 1; i < ileAsortymentow; i++)
                {
                    pod = (Konwertuj(asor[i].Id, true));

                    // Grouping compares only with the previous item's name. For items named A, A,
                    // B, the second A becomes a variant of the first A, and B starts a new
                    // product.
                    if (asor[i].Nazwa == asor[i - 1].Nazwa)
                    {
                        LinkerProductCombination comb = new LinkerProductCombination(pod);
                        comb.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asor[i].Id);
                        // A same-name item without order features is dropped: it is added neither
                        // as a variant nor as a separate product.
                        if (comb.ProductData.FeaturesForOrder.Count > 0)
                        {
                            produkty.Last().Combinations.Add(comb);
                            produkty.Last().ErpIdsOfCombinations.Add(comb.ProductData.ErpID);
                        }
                           
                    }
                    else
                    {

                        towar = new LinkerProduct(pod);
                        towar.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asor[i].Id);
                        produkty.Add(towar);
                        if (towar.ProductData.FeaturesForOrder.Count > 0)
                        {
                            LinkerProductCombination comb = new LinkerProductCombination(towar.ProductData);
                            produkty.Last().Combinations.Add(comb);
                            produkty.Last().ErpIdsOfCombinations.Add(comb.ProductData.ErpID);
                        }
                        
                    }
                    // The first item is not reported. With 3 items the calls report 2/3 and 3/3;
                    // with a single item no progress is reported.
                    OnPostepPracZOpisem?.Invoke(i + 1, ileAsortymentow, null);
                }
                

                return produkty;
                
            }
            return null;
        }
        /// <summary>
        /// Creates a nexo assortment from product data and returns its Id, or -1 when the second
        /// save, the one after images, fails. A failed first save or any other exception ends in an
        /// exception whose message carries erroryOperacji.
        /// </summary>
        public int Dodaj(LinkerProductBase preTowar)
        {
            ResetujWarningiErrory();
            IAsortyment asor = this.managerAsortymentow.Utworz();
			
            // Virtual products become services; every other type keeps the kind given by Utworz.
            if (preTowar.Type == ProductType.VirtualProduct) 
                asor.Dane.Rodzaj = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IRodzajeAsortymentu>().DaneDomyslne.Usluga;
             


			
            try
            {

                DodajZmienJM(asor, preTowar);
                if (preTowar.TaxRate != null) DodajZmienVAT(asor, (decimal)preTowar.TaxRate);
                PrzygotujDlaNexo(asor, preTowar);
                
                // Only a null or empty symbol gets an automatic one.
                if (asor.Dane.Symbol == null || (asor.Dane.Symbol != null && asor.Dane.Symbol == "")) asor.AutoSymbol();

                int i = 1;
                string symbolBazowy = asor.Dane.Symbol;
                // Symbol uniqueness loop: while another item already has this symbol, a "(i)"
                // suffix is added to the base symbol. Example: "ABC" becomes "ABC(1)"; if "ABC(1)"
                // is also taken, it becomes "ABC(2)".
                while (managerAsortymentow.Dane.WyszukajPoSymbolu(asor.Dane.Symbol) != null)
                {
                    // The suffix is added to the base while base + "(" + digits + ")" stays within
                    // 64 characters; a 60-character base with i=1 gives 63. Otherwise the current
                    // symbol is cut first, and it may already carry an earlier suffix. A
                    // 63-character base with i=1 keeps 61 characters plus "(1)", giving 64. On i=2
                    // that 64-character symbol is cut to 61, which removes "(1)", and "(2)" is
                    // appended. From i=10000 on, nothing is cut.
                    if (symbolBazowy.Length <= 62 - Rozszerzenia.IleCyfr(i))
                    {
                        asor.Dane.Symbol = symbolBazowy + "(" + i.ToString() + ")";
                        i = i + 1;
                    }
                    else
                    {
                        if (i < 10) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 62- Rozszerzenia.IleCyfr(i));
                        else if (i < 100) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 61 - Rozszerzenia.IleCyfr(i));
                        else if (i < 1000) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 60 - Rozszerzenia.IleCyfr(i));
                        else if (i < 10000) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 59 - Rozszerzenia.IleCyfr(i));



                        asor.Dane.Symbol += "(" + i.ToString() + ")";
                        i = i + 1;
                    }


                }
                
                // The purchase price is set before the first save, with true here where Aktualizuj
                // passes false.
                DodajZmienCeneZakupu(asor, preTowar, true);

                

                if (asor.Zapisz())
                {
                    // The symbol is kept because the record is reopened by symbol after Dispose.
                    // The price positions are taken from the saved record before it is released,
                    // and DodajZmienCeny then works on them without the record open.
                    string symbol = asor.Dane.Symbol;
                    List<PozycjaCennika> ceny = asor.Dane.PozycjeCennika.ToList<PozycjaCennika>();
                    asor.Dispose();
                    DodajZmienCeny(ceny, preTowar, false);

                    // The symbol was checked as unused by the loop above, so this lookup reaches
                    // the record just saved.
                    asor = managerAsortymentow.Znajdz(symbol);
                    DodajZdjecia(asor, preTowar);
                    if (!asor.Zapisz())
                    {
                            Rozszerzenia.WypiszBledy(asor);
                            this.erroryOperacji += Rozszerzenia.getBledy() + "\n";
                            asor.Dispose();
                            return -1;
                    }
                    


                    int idAsortymentu = asor.Dane.Id;
                    asor.Dispose();
                    return idAsortymentu;
                }
                else
                {
                    Rozszerzenia.WypiszBledy(asor);
                    this.erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    asor.Dispose();
                    // This exception is caught by the catch below, which appends its message to
                    // erroryOperacji and throws again with the adding prefix.
                    throw new Exception(erroryOperacji);
                }
            }
            catch (Exception e)
            {
                // Any failure in the try disposes the record and surfaces as a new exception
                // carrying the accumulated error text.
                if(asor!=null)asor.Dispose();
                this.erroryOperacji += e.Message + "\n";
                throw new Exception("Błąd podczas dodawania asortymentu: " + erroryOperacji);
                
            }
        }


        /// <summary>
        /// Creates a service assortment with unit "szt.", no batch splitting, the given name and an
        /// evidential price that defaults to 0, and returns its Id. On success it logs an info
        /// message through Worker. A failed first save throws, while a failed second save returns
        /// -1.
        /// </summary>
        public int DodajUsluge(string symbol, string nazwa,decimal cenaEwidencyjna=0)
        {
            ResetujWarningiErrory();
            IAsortyment asor = this.managerAsortymentow.Utworz();
			
            asor.Dane.Rodzaj = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IRodzajeAsortymentu>().DaneDomyslne.Usluga;
            asor.Dane.SposobRozbiciaNaPartie = 0;
			
            DodajZmienJM(asor, "szt.");
            try
            {

                // The symbol parameter is used; only an empty one gets an automatic symbol.
                if (symbol == "") asor.AutoSymbol();
                else asor.Dane.Symbol = symbol;

                int i = 1;
                string symbolBazowy = asor.Dane.Symbol;
                // Same suffix loop as in Dodaj: a requested symbol that already exists, such as
                // "DOSTAWA", becomes "DOSTAWA(1)".
                while (managerAsortymentow.Dane.WyszukajPoSymbolu(asor.Dane.Symbol) != null)
                {
                    if (symbolBazowy.Length <= 62 - Rozszerzenia.IleCyfr(i))
                    {
                        asor.Dane.Symbol = symbolBazowy + "(" + i.ToString() + ")";
                        i = i + 1;
                    }
                    else
                    {
                        if (i < 10) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 62 - Rozszerzenia.IleCyfr(i));
                        else if (i < 100) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 61 - Rozszerzenia.IleCyfr(i));
                        else if (i < 1000) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 60 - Rozszerzenia.IleCyfr(i));
                        else if (i < 10000) asor.Dane.Symbol = asor.Dane.Symbol.Substring(0, 59 - Rozszerzenia.IleCyfr(i));



                        asor.Dane.Symbol += "(" + i.ToString() + ")";
                        i = i + 1;
                    }
                }
                asor.Dane.Nazwa = nazwa;
                asor.Dane.CenaEwidencyjna = cenaEwidencyjna;

                if (asor.Zapisz())
                {
                    // The same open record is saved a second time straight after the first
                    // successful save.
                    if (!asor.Zapisz())
                    {
                        Rozszerzenia.WypiszBledy(asor);
                        this.erroryOperacji += Rozszerzenia.getBledy() + "\n";
                        asor.Dispose();
                        return -1;
                    }

                    int idAsortymentu = asor.Dane.Id;
                    asor.Dispose();

                    Worker?.ReportProgress(1, new WiadomoscLoga("Dodano usługę dostawy w nexo: " + nazwa, ERodzajInfo.Info));
                    return idAsortymentu;
                }
                else
                {
                    Rozszerzenia.WypiszBledy(asor);
                    this.erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    asor.Dispose();
                    throw new Exception(erroryOperacji);
                }
            }
            catch (Exception e)
            {
                if (asor != null) asor.Dispose();
                this.erroryOperacji += e.Message + "\n";
                throw new Exception("Błąd podczas dodawania usługi: " + erroryOperacji);

            }
        }
        /// <summary>
        /// Updates the assortment with Id idTw, looking among active items first and then inactive
        /// ones. Returns true only when all three saves succeed. A missing item, a failed save or
        /// an exception inside the try returns false with the message in erroryOperacji, rather
        /// than throwing as Dodaj does.
        /// </summary>
        public bool Aktualizuj(int idTw, LinkerProductBase preTowar)
        {
            ResetujWarningiErrory();
            IAsortyment asor = null;
            try
            {
                Asortyment asorDane = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asorDane == null) asorDane = managerAsortymentow.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();

                if (asorDane != null)
                {
                    asor = managerAsortymentow.Znajdz(asorDane);
                    DodajZmienJM(asor, preTowar);
                    if (preTowar.TaxRate != null) DodajZmienVAT(asor, (decimal)preTowar.TaxRate);
                    // Unit and VAT are saved on their own before the other changes, so a failure
                    // here stops the update before anything is cleared.
                    if (!asor.Zapisz())
                    {
                        Rozszerzenia.WypiszBledy(asor);
                        erroryOperacji += Rozszerzenia.getBledy() + "\n";
                        asor.Dispose();
                        return false;
                    }

                    // Settings decide whether features, barcodes of the base unit and media are
                    // wiped, so the later steps start from empty collections instead of adding to
                    // existing ones.
                    if (NexoUstawienia.Towary_UsunCechy) asor.Dane.Cechy.Clear();
                    if (NexoUstawienia.Towary_UsunKodyKreskowe) asor.Dane.PodstawowaJednostkaMiaryAsortymentu.KodyKreskowe.Clear();
                   if (NexoUstawienia.Towary_UsunZdjecia) asor.Dane.MediaDokumenty.Clear();

                    PrzygotujDlaNexo(asor, preTowar);


                    DodajZmienCeneZakupu(asor, preTowar, false);



                    if (!asor.Zapisz())
                    {
                        Rozszerzenia.WypiszBledy(asor);
                        erroryOperacji += Rozszerzenia.getBledy() + "\n";
                        asor.Dispose();
                        return false;
                    }
                    else
                    {
                        // Same release, price edit and reopen order as in Dodaj, except that the
                        // record is reopened from the found data rather than by symbol.
                        List<PozycjaCennika> ceny = asor.Dane.PozycjeCennika.ToList<PozycjaCennika>();
                        asor.Dispose();
                        DodajZmienCeny(ceny, preTowar, false);
                        
                        asor = managerAsortymentow.Znajdz(asorDane);
                        DodajZdjecia(asor, preTowar);

                        try
                        {
                            // The modification date is set to the shop's update date. A failed
                            // assignment is swallowed so that it cannot stop the update.
                            asor.Dane.Naglowek.Zmieniono = preTowar.ShopDateUpdated;
                        }
                        catch (Exception) { }

                       if (!asor.Zapisz())
                        {
                            Rozszerzenia.WypiszBledy(asor);
                            erroryOperacji += Rozszerzenia.getBledy() + "\n";
                            asor.Dispose();
                            return false;
                        }


                        asor.Dispose();
                        return true;
                    }

                }
                return false;
             }
            catch (Exception e)
            {
                    asor?.Dispose();
                    this.erroryOperacji += e.Message + "\n";
                    return false;
            }
        }


    }
}
