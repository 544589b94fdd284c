/*
 * Reads lists from the Sfera managers (features, groups, custom field names, price lists) and
 * turns them into simple id/name objects. It also finds products by the value in one of eight
 * custom field slots, and attaches a feature, looked up by name, to a product. The methods share
 * the manager fields of this partial class. The feature routine also adds message text to the
 * shared warningiOperacji and erroryOperacji strings. Only the feature and group methods check
 * that Sfera is set; the others call their managers directly.
 */
using QuabeLia.eLinkerSupport;
using InsERT;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        #region słowniki

        /// <summary>
        /// Builds one id/name pair for each CechaAsortymentu returned by managerCech. When Sfera is
        /// null it throws instead of returning an empty list, so an empty result means the manager
        /// simply had no features.
        /// </summary>
        public List<CechaSubiekta> PobierzNazwyCech()
        {
            var lista = new List<CechaSubiekta>();

            if (Sfera != null)
            {
                foreach (CechaAsortymentu cecha in managerCech.Dane.Wszystkie())
                {
                    lista.Add(new CechaSubiekta(cecha.Id, cecha.Nazwa));
                }
            }
            else
            {
                throw new Exception("Nie można pobrać Cech, ponieważ Sfera nie jest uruchomiona");
            }

            return lista;
        }

        /// <summary>
        /// Same pattern as PobierzNazwyCech, but reads managerGrup and builds GrupaSubiekta pairs.
        /// </summary>
        public List<GrupaSubiekta> PobierzNazwyGrup()
        {
            var lista = new List<GrupaSubiekta>();

            if (Sfera != null)
            {
                foreach (GrupaAsortymentu grupa in managerGrup.Dane.Wszystkie())
                {
                    lista.Add(new GrupaSubiekta(grupa.Id, grupa.Nazwa));
                }
            }
            else
            {
                throw new Exception("Nie można pobrać Cech, ponieważ Sfera nie jest uruchomiona");
            }

            return lista;
        }

        public List<string> PobierzNazwyPW()
        {
            // Returns NazwaPola of each simple custom field defined for Asortyment, in the order
            // the manager gives them. No Sfera check is made here.
            return managerPwStd.PobierzProstePolaWlasne<Asortyment>().Select(pw => pw.NazwaPola).ToList();
        }

        #endregion słowniki

        #region towary

        /// <summary>
        /// nrPW picks one of the slots PoleWlasne1 to PoleWlasne8. Any other number matches no case
        /// and returns the empty list. In each entry, ID is the slot number rather than a product
        /// id, and Nazwa holds the stored value. Distinct relies on PwSubiekta's own equality, so
        /// repeated values merge only if that type compares by content.
        /// </summary>
        public List<PwSubiekta> PobierzWszystkieWartosciDlaPW(int nrPW)
        {
            var lista = new List<PwSubiekta>();

            switch (nrPW)
            {
                case 1:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne1 != null).Select(tw => new PwSubiekta() { ID = 1, Nazwa = tw.PolaWlasne.PoleWlasne1 }).Distinct().ToList();
                    break;

                case 2:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne2 != null).Select(tw => new PwSubiekta() { ID = 2, Nazwa = tw.PolaWlasne.PoleWlasne2 }).Distinct().ToList();
                    break;

                case 3:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne3 != null).Select(tw => new PwSubiekta() { ID = 3, Nazwa = tw.PolaWlasne.PoleWlasne3 }).Distinct().ToList();
                    break;

                case 4:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne4 != null).Select(tw => new PwSubiekta() { ID = 4, Nazwa = tw.PolaWlasne.PoleWlasne4 }).Distinct().ToList();
                    break;

                case 5:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne5 != null).Select(tw => new PwSubiekta() { ID = 5, Nazwa = tw.PolaWlasne.PoleWlasne5 }).Distinct().ToList();
                    break;

                case 6:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne6 != null).Select(tw => new PwSubiekta() { ID = 6, Nazwa = tw.PolaWlasne.PoleWlasne6 }).Distinct().ToList();
                    break;

                case 7:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne7 != null).Select(tw => new PwSubiekta() { ID = 7, Nazwa = tw.PolaWlasne.PoleWlasne7 }).Distinct().ToList();
                    break;

                case 8:
                    lista = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne8 != null).Select(tw => new PwSubiekta() { ID = 8, Nazwa = tw.PolaWlasne.PoleWlasne8 }).Distinct().ToList();
                    break;
            }

            return lista;
        }

        /// <summary>
        /// Returns ids of products whose chosen slot equals wartoscPw. The comparison is string ==,
        /// so it is case-sensitive, and a null wartoscPw matches products whose slot is null. An
        /// nrPW outside 1 to 8 gives an empty list, even when listaPrzeslana is passed.
        /// </summary>
        public List<int> PobierzZPW(int nrPW, string wartoscPw, List<int> listaPrzeslana = null)
        {
            List<int> listaTw = new List<int>();

            switch (nrPW)
            {
                case 1:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne1 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 2:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne2 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 3:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne3 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 4:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne4 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 5:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne5 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 6:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne6 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 7:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne7 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;

                case 8:
                    listaTw = managerAsortymentow.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne8 == wartoscPw).Select(tw => tw.Id).ToList();
                    break;
            }

            // Narrows an incoming list rather than replacing it. It keeps the order and duplicates
            // of listaPrzeslana. For example, [5,3,5,9] with matches [3,5] gives [5,3,5]. Contains
            // scans listaTw each time, so the cost grows with the product of both sizes.
            if (listaPrzeslana != null)
            {
                listaTw = listaPrzeslana.Where(lp => listaTw.Contains(lp)).ToList();
            }

            return listaTw;
        }

        #endregion towary

        #region ceny

        public List<PoziomCenowy> PobierzNazwyCen()
        {
            // Each price list from managerCennikow becomes a PoziomCenowy, with its Tytul as the
            // name.
            var pomocnicza = managerCennikow.Dane.Wszystkie().Select(c => new PoziomCenowy() { ID = c.Id, Nazwa = c.Tytul }).ToList();

            // Two fixed entries are added after every real price list, with IDs 999 and -1.
            // Callers that match on ID must account for them.
            pomocnicza.Add(new PoziomCenowy() { ID = 999, Nazwa = "Ewidencyjna" });
            pomocnicza.Add(new PoziomCenowy() { ID = -1, Nazwa = "---" });

            return pomocnicza;
        }

        #endregion ceny

        #region Cechy

        /// <summary>
        /// Returns the id of the attached feature, or -1 in three cases: the product is not found,
        /// the product fails to save, or a new feature could not be saved. In the last case the
        /// product is still saved, and the caller can only tell the difference through
        /// warningiOperacji.
        /// </summary>
        public int DodajCecheDoTowaru(int idTw, string wartoscCechy)
        {
            // FirstOrDefault yields null when no product has this Id, which leads to the -1
            // branch.
            var asortyment = managerAsortymentow.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (asortyment != null)
            {
                // The product object and the feature object below are both disposed when their
                // using blocks end, after the save.
                using (var towar = managerAsortymentow.Znajdz(asortyment))
                {
                    // Looks the feature up by name. A null result means no feature with this name
                    // exists yet.
                    using (var cecha = managerCech.Znajdz(wartoscCechy))
                    {
                        // Stays -1 if the new feature fails to save, so that failure shows up in
                        // the return value.
                        int idCechy = -1;

                        if (cecha != null)
                        {
                            //gdy znaleziono już cechę o takiej nazwie to dodaj tylko cechę do towaru
                            towar.Dane.Cechy.Add(cecha.Dane);
                            idCechy = cecha.Dane.Id;
                        }
                        else
                        {
                            //gdy nie znaleziono
                            //dodajemy nazwę nowej cechy do bazy
                            using (var nowaCecha = managerCech.Utworz())
                            {
                                nowaCecha.Dane.Nazwa = wartoscCechy;
                                // The new feature is saved before being added, so it already has
                                // an Id to return. A failure here is only a warning, and the
                                // product save still runs.
                                if (!nowaCecha.Zapisz())
                                {
                                    nowaCecha.WypiszBledy();
                                    // getBledy is read right after WypiszBledy on the failed
                                    // object, so this order must stay.
                                    warningiOperacji += Rozszerzenia.getBledy() + "\n";
                                }
                                else
                                {
                                    towar.Dane.Cechy.Add(nowaCecha.Dane);
                                    idCechy = nowaCecha.Dane.Id;
                                }
                            }
                        }

                        // The product is saved in both branches. If this fails, a feature created
                        // just above stays saved but is not attached, and the messages go to
                        // erroryOperacji.
                        if (!towar.Zapisz())
                        {
                            towar.WypiszBledy();
                            erroryOperacji += Rozszerzenia.getBledy() + "\n";

                            return -1;
                        }
                        else
                        {
                            return idCechy;
                        }
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        #endregion Cechy
    }
}
