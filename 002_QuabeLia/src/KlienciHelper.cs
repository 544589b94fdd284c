/*
 * Creates, looks up and updates customer records (Podmiot) in the InsERT Sfera from shop customers
 * (LinkerCustomer). The constructor takes a Sfera handle and fetches the customer, country and
 * contact-kind managers once, and the other methods then share them. CzyIstnieje picks one lookup
 * key per customer and returns a record Id or -1. Dodaj builds and saves a new company with
 * address, country, EU tax data and contacts, and returns its Id, calling CzyIstnieje to keep the
 * signature unique. Aktualizuj overwrites an existing record's name, tax number and address, and
 * adds contacts it lacks.
 */
using LinkerObjects;
using InsERT.Mox.Core;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.API;
using InsERT.Moria.BibliotekaDokumentow;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.SlownikiUzytkownika;

using System;
using System.Linq;

using ERPLinkerBL;


namespace QuabeLia
{
    public class KlienciHelper
    {
        /// <summary>
        /// Session handle from the constructor; Dodaj and Aktualizuj also use it later to fetch the
        /// trade transaction defaults.
        /// </summary>
        Uchwyt Sfera;

        public delegate void PostepPrac(int idx, int suma);
        public PostepPrac OnPostepPrac;

        public string erroryOperacji { get; private set; }
        public string warningiOperacji { get; private set; }

        IPodmioty podmiotyManager;
        IPanstwa managerPanstw;
        /// <summary>
        /// Default contact kinds; Dodaj takes the e-mail and phone kinds from here for new
        /// contacts.
        /// </summary>
        IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager;

        /// <summary>
        /// Each manager is fetched once here, so a helper is bound to the Sfera session it was
        /// built with.
        /// </summary>
        public KlienciHelper(Uchwyt sfera)
        {
            Sfera = sfera;
            podmiotyManager = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            managerPanstw = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPanstwa>();
            rodzajeKontaktuManager = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IRodzajeKontaktu>().DaneDomyslne;
        }

        /// <summary>
        /// Clears both texts to empty strings before a new batch of operations.
        /// </summary>
        public void ResetujWarningiErrory()
        {
            warningiOperacji = "";
            erroryOperacji = "";
        }

        /// <summary>
        /// Creates a company whose signature and short name both come from nazwa, and returns its
        /// saved data object.
        /// </summary>
        public InsERT.Moria.ModelDanych.Podmiot DodajPodmiot(string nazwa)
        {

            //dodajemy klienta
            var pod = podmiotyManager.UtworzFirme();
            // The signature keeps at most 64 characters and the short name at most 255. For
            // example, a 300-character name is cut to its first 64 characters here and its first
            // 255 on the next line.
            pod.Dane.Sygnatura.PelnaSygnatura = nazwa.Length > 64 ? nazwa.Substring(0, 64) : nazwa;
            pod.Dane.NazwaSkrocona = nazwa.Length > 255 ? nazwa.Substring(0, 255) : nazwa;
            // On a failed save the errors are printed and the object disposed before the exception
            // is thrown, so the caller gets no half-built object.
            if (!pod.Zapisz())
            {
                pod.WypiszBledy();
                pod.Dispose();
                throw new Exception(Rozszerzenia.getBledy());
            }
            // Dane is read before Dispose, so the returned data object outlives the editing
            // object.
            var newPod = pod.Dane;
            pod.Dispose();
            return newPod;
        }     


        /// <summary>
        /// The customer's signature in nexo: "eL:" and the ShopID, else the ShopRef, else the e-mail.
        /// </summary>
        private static string Sygnatura(LinkerCustomer kh)
        {
            if (kh.ShopID > 0)
                return "eL:" + kh.ShopID.ToString();
            else
                if (kh.ShopRef != "")
                    return "eL:" + kh.ShopRef;
                else
                    return "eL:" + kh.Email;
        }

        /// <summary>
        /// Exactly one key is tried, in this order: NIP, then e-mail, then signature. If a NIP is
        /// present but no record matches it, the method returns -1 without trying the e-mail.
        /// </summary>
        public int CzyIstnieje(LinkerCustomer preKh)
        {
            string sygnatura = Sygnatura(preKh);
            string nip = null;
            string email = null;

            // Dashes and spaces are removed, so a VatID of "123-456 78 90" is looked up as
            // "1234567890".
            if (preKh.VatID != null)
                nip = preKh.VatID?.Replace("-", "").Replace(" ", "");
            if (preKh.Email != null)
                email = preKh.Email;

            // An empty NIP or e-mail counts as absent and falls through to the next key.
            if (nip != null && nip != "")
                return CzyIstnieje(nip, ERozpoznaj_KlientowWg.NIP);
            if (email != null && email != "")
                return CzyIstnieje(email, ERozpoznaj_KlientowWg.Email);

            return CzyIstnieje(sygnatura, ERozpoznaj_KlientowWg.Symbol);
        }

        /// <summary>
        /// Scans all customer records for the first active one whose chosen field equals wartosc,
        /// ignoring case through ToLower on both sides. It returns that record's Id, or -1 when
        /// nothing matches or rozpoznajPo is a value the switch does not handle.
        /// </summary>
        public int CzyIstnieje(string wartosc, ERozpoznaj_KlientowWg rozpoznajPo)
        {
            Podmiot pod = null;

            switch (rozpoznajPo)
            {
                case ERozpoznaj_KlientowWg.Symbol:
                    pod = podmiotyManager.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() && p.Aktywny).FirstOrDefault();
                    break;
                case ERozpoznaj_KlientowWg.NIP:
                    // Only the input is stripped of dashes and spaces; it is compared with the
                    // stored formatted NIP as it stands.
                    string nip = wartosc.Replace("-", "").Replace(" ", "");
                    pod = podmiotyManager.Dane.Wszystkie().Where(p => p.NIPSformatowany.ToLower() == nip.ToLower() && p.Aktywny).FirstOrDefault();
                    break;
                // Matching by name compares against the short name (NazwaSkrocona).
                case ERozpoznaj_KlientowWg.Nazwa:
                    pod = podmiotyManager.Dane.Wszystkie().Where(p => p.NazwaSkrocona.ToLower() == wartosc.ToLower() && p.Aktywny).FirstOrDefault();
                    break;
                case ERozpoznaj_KlientowWg.Email:
                    // A record matches when any of its contacts has the kind named "e-mail" and a
                    // value equal to wartosc.
                    pod = podmiotyManager.Dane.Wszystkie().Where(p =>
                                p.Kontakty.Any(c => c.Rodzaj.Nazwa == "e-mail" && c.Wartosc.ToLower() == wartosc.ToLower())
                    && p.Aktywny).FirstOrDefault();
                    break;
            }

            if (pod != null)
            {
                return pod.Id;
            }
            return -1;
        }



        /// <summary>
        /// Builds a new company from the shop customer, saves it and returns its Id. It throws when
        /// the save fails, while a failure in any single contact is ignored.
        /// </summary>
        public int Dodaj(LinkerCustomer preKontrahent)
        {
            warningiOperacji = null;
            IPodmiot khNew = null;

            khNew = podmiotyManager.UtworzFirme();

            // Adres
            AdresPodmiotu adres = khNew.DodajAdres(null);
            adres.Nazwa = preKontrahent.Address.Name;

            // The street line joins the street name, building number and local number with spaces,
            // then Name2Line if it is not blank. For example, "Main", "5", "2" and "Bldg B" give
            // "Main 5 2 Bldg B".
            adres.Szczegoly.Ulica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetNumber + " " + preKontrahent.Address.LocalNumber;
            if (!string.IsNullOrWhiteSpace(preKontrahent.Address.Name2Line))
                adres.Szczegoly.Ulica += " " + preKontrahent.Address.Name2Line;

            if (!string.IsNullOrEmpty(preKontrahent.Address.City))
                adres.Szczegoly.Miejscowosc = preKontrahent.Address.City;
            // Post codes longer than 10 characters keep only their first 10.
            if (!string.IsNullOrEmpty(preKontrahent.Address.PostCode))
                adres.Szczegoly.KodPocztowy = preKontrahent.Address.PostCode?.Length > 10 ? preKontrahent.Address.PostCode.Substring(0, 10) : preKontrahent.Address.PostCode;
            // Kraj
            if (!string.IsNullOrEmpty(preKontrahent.Address?.Country))
            {
                // The country name is translated and written back into the caller's
                // LinkerCustomer, and any name containing "Polish" becomes "Polska", so the lookup
                // below finds the Polish country record.
                preKontrahent.Address.Country = preKontrahent.Address.Country.PrzetlumaczKraj();
                if (preKontrahent.Address.Country.Contains("Polish"))
                    preKontrahent.Address.Country = "Polska";
            }
            // A null Country is matched as an empty name, so the address keeps no country.
            var panstwo = managerPanstw.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == (preKontrahent.Address.Country ?? "").ToLower()).FirstOrDefault();
            if (panstwo != null)
            {
                adres.Panstwo = panstwo;
                // A non-Polish EU country with a VatID gets the EU tax number as the country's EU
                // code followed by the VatID; for example, "DE" and "123456789" give
                // "DE123456789". The default sale and purchase transactions are set to
                // intra-community supply and acquisition.
                if (panstwo.Nazwa.ToLower() != "polska" && panstwo.CzlonekUE && !string.IsNullOrWhiteSpace(preKontrahent.VatID))
                {
                    var transakcjeManager = Sfera.PodajObiektTypu<ITransakcjeHandlowe>();
                    khNew.Dane.NIPUE = panstwo.KodPanstwaUE + preKontrahent.VatID;
                    khNew.Dane.PodatnikUE = true;
                    khNew.Dane.DomyslnaTransakcjaHandlowaSprzedaz = transakcjeManager.DaneDomyslne.WewnatrzwspolnotowaDostawaTowarow;
                    khNew.Dane.DomyslnaTransakcjaHandlowaZakup = transakcjeManager.DaneDomyslne.WewnatrzwspolnotoweNabycieTowarow;
                }
            }
            else
            {
                // An unknown country name is created as a new country record. If that save fails,
                // the object is disposed and the address keeps no country.
                var nowePanstwo = managerPanstw.Utworz();
                nowePanstwo.Dane.Nazwa = preKontrahent.Address.Country;
                if (nowePanstwo.Zapisz())
                    adres.Panstwo = nowePanstwo.Dane;
                else
                    nowePanstwo.Dispose();

            }

            string sygnatura = Sygnatura(preKontrahent);
            khNew.Dane.Sygnatura.PelnaSygnatura = sygnatura;
            int retry = 2;
            // Appends a counter until the signature is free. If "eL:42" is taken, "eL:42_2" is
            // tried, then "eL:42_3", and so on.
            while (CzyIstnieje(khNew.Dane.Sygnatura.PelnaSygnatura, ERozpoznaj_KlientowWg.Symbol) > 0)
            {
                khNew.Dane.Sygnatura.PelnaSygnatura = sygnatura + "_" + retry.ToString();
                retry++;
            }
            if (!string.IsNullOrWhiteSpace(preKontrahent.VatID))
                khNew.Dane.NIP = preKontrahent.VatID;

            // The address name becomes both the short name and the company name.
            khNew.Dane.NazwaSkrocona = preKontrahent.Address.Name;
            khNew.Dane.Firma.Nazwa = preKontrahent.Address.Name;

            // Each contact is added in its own try block, so an exception while building one
            // contact does not stop the others or the save.
            try
            {
                if (!string.IsNullOrWhiteSpace(preKontrahent.Email))
                {

                    var emailKontakt = new Kontakt();
                    khNew.Dane.Kontakty.Add(emailKontakt);
                    emailKontakt.Rodzaj = rodzajeKontaktuManager.Email;
                    emailKontakt.Wartosc = preKontrahent.Email;
                    // The new e-mail becomes the primary one only if no e-mail contact is already
                    // marked primary.
                    if (khNew.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "e-mail" && k.Podstawowy == true).FirstOrDefault() == null)
                        emailKontakt.Podstawowy = true;
                    else
                        emailKontakt.Podstawowy = false;
                }
            }
            catch (Exception)
            {
                // ignored
            }


            try
            {
                // The mobile number is added before the landline, so when both are given the
                // mobile one is checked first for primary, and the landline is then not primary if
                // the mobile was marked.
                if (!string.IsNullOrWhiteSpace(preKontrahent.Address.PhoneMobile))
                {
                    var telefonKomorkowyKontakt = new Kontakt();
                    khNew.Dane.Kontakty.Add(telefonKomorkowyKontakt);
                    telefonKomorkowyKontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                    telefonKomorkowyKontakt.Wartosc = preKontrahent.Address.PhoneMobile;
                    if (khNew.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null)
                        telefonKomorkowyKontakt.Podstawowy = true;
                    else
                        telefonKomorkowyKontakt.Podstawowy = false;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // Telefon
            try
            {
                if (!string.IsNullOrWhiteSpace(preKontrahent.Address.Phone))
                {
                    var telefonKontakt = new Kontakt();
                    khNew.Dane.Kontakty.Add(telefonKontakt);
                    telefonKontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                    telefonKontakt.Wartosc = preKontrahent.Address.Phone;
                    if (khNew.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null)
                        telefonKontakt.Podstawowy = true;
                    else
                        telefonKontakt.Podstawowy = false;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // Every customer made here is saved with price negotiation allowed.
            khNew.Dane.MozliwoscNegocjacjiCeny = true;
            // On a failed save the errors are printed, the object is disposed and an exception
            // carries the collected error text.
            if (!khNew.Zapisz())
            {
                khNew.WypiszBledy();
                khNew.Dispose();
                throw new Exception(Rozszerzenia.getBledy());
            }
            // The Id is read before Dispose, since the editing object is not used afterwards.
            int kh = khNew.Dane.Id;
            khNew.Dispose();
            return kh;
        }

        /// <summary>
        /// Aktualizacja danych kklienta
        /// </summary>
        /// <param name="idKh">Id klienta w bazie</param>
        /// <param name="preKontrahent">Obiekt klienta</param>
        /// <returns></returns>
        public bool Aktualizuj(int idKh, LinkerCustomer preKontrahent)
        {
            // Aktualizuj returns false when the Id is not found, any step throws or Zapisz fails.
            Podmiot pod = podmiotyManager.Dane.Wszystkie().Where(p => p.Id == idKh).FirstOrDefault();
            try
            {
                if (pod != null)
                {
                    // The record found by Id is opened for editing through the manager.
                    var frm = podmiotyManager.Znajdz(pod);

                    // The short name and, when given, the NIP are overwritten; the company name
                    // and signature are left as they are.
                    frm.Dane.NazwaSkrocona = preKontrahent.Address.Name;

                    if (!string.IsNullOrWhiteSpace(preKontrahent.VatID))
                        frm.Dane.NIP = preKontrahent.VatID;

                    // The primary address is edited in place; a new address is added only when the
                    // record has none.
                    var adr = frm.Dane.AdresPodstawowy;
                    if (adr == null)
                        adr = frm.DodajAdres(null);
                    adr.Nazwa = preKontrahent.Address.Name;

                    adr.Szczegoly.Ulica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetNumber + " " + preKontrahent.Address.LocalNumber;
                    if (!string.IsNullOrWhiteSpace(preKontrahent.Address.Name2Line))
                        adr.Szczegoly.Ulica += " " + preKontrahent.Address.Name2Line;

                    if (!string.IsNullOrEmpty(preKontrahent.Address.City))
                        adr.Szczegoly.Miejscowosc = preKontrahent.Address.City;
                    // As in Dodaj, post codes are cut to their first 10 characters.
                    if (!string.IsNullOrEmpty(preKontrahent.Address.PostCode))
                        adr.Szczegoly.KodPocztowy = preKontrahent.Address.PostCode?.Length > 10 ? preKontrahent.Address.PostCode.Substring(0, 10) : preKontrahent.Address.PostCode;
                    // Unlike Dodaj, the country name is not translated first; only names
                    // containing "Polish" are mapped to "Polska".
                    if (!string.IsNullOrEmpty(preKontrahent.Address?.Country))
                        if (preKontrahent.Address.Country.Contains("Polish"))
                            preKontrahent.Address.Country = "Polska";
                    var panstwo = managerPanstw.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == (preKontrahent.Address.Country ?? "").ToLower()).FirstOrDefault();
                    if (panstwo != null)
                    {
                        adr.Panstwo = panstwo;
                        // The same EU rule as in Dodaj applies: the EU number is built from the
                        // country code and VatID, and the intra-community transactions are set.
                        if (panstwo.Nazwa.ToLower() != "polska" && panstwo.CzlonekUE && !string.IsNullOrWhiteSpace(preKontrahent.VatID))
                        {
                            var transakcjeManager = Sfera.PodajObiektTypu<ITransakcjeHandlowe>();
                            frm.Dane.NIPUE = panstwo.KodPanstwaUE + preKontrahent.VatID;
                            frm.Dane.PodatnikUE = true;
                            frm.Dane.DomyslnaTransakcjaHandlowaSprzedaz = transakcjeManager.DaneDomyslne.WewnatrzwspolnotowaDostawaTowarow;
                            frm.Dane.DomyslnaTransakcjaHandlowaZakup = transakcjeManager.DaneDomyslne.WewnatrzwspolnotoweNabycieTowarow;
                        }
                    }
                    else
                    {
                        // An unknown country is created by name; if the save fails, the address
                        // keeps its previous country.
                        var nowePanstwo = managerPanstw.Utworz();
                        nowePanstwo.Dane.Nazwa = preKontrahent.Address.Country;
                        if (nowePanstwo.Zapisz())
                            adr.Panstwo = nowePanstwo.Dane;
                        else
                            nowePanstwo.Dispose();
                    }

                    
                    // This local copy of the contact-kind defaults hides the field of the same
                    // name for the rest of the block.
                    IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager = Sfera.PodajObiektTypu<InsERT.Moria.Klienci.IRodzajeKontaktu>().DaneDomyslne;
                    try
                    {
                        // An e-mail is added only when the record has no e-mail contact with the
                        // same value, ignoring case, and the new value is not blank.
                        if (frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Email.Nazwa && k.Wartosc.ToLower()== preKontrahent.Email.ToLower()).FirstOrDefault() == null &&
                            !string.IsNullOrWhiteSpace(preKontrahent.Email))
                        {
                            var emailKontakt = new Kontakt();
                            frm.Dane.Kontakty.Add(emailKontakt);
                            emailKontakt.Rodzaj = rodzajeKontaktuManager.Email;
                            emailKontakt.Wartosc = preKontrahent.Email;
                            if (frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "e-mail" && k.Podstawowy == true).FirstOrDefault() == null)
                                emailKontakt.Podstawowy = true;
                            else
                                emailKontakt.Podstawowy = false;
                        }

                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    
                    try
                    {
                        // Mobile and landline are both checked against the phone kind, so a number
                        // already stored under either is not added again.
                        if ((frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Telefon.Nazwa && k.Wartosc.ToLower() == preKontrahent.Address.PhoneMobile.ToLower()).FirstOrDefault() == null) && 
                            !string.IsNullOrWhiteSpace(preKontrahent.Address.PhoneMobile))
                        {
                            var telefonKomorkowyKontakt = new Kontakt();
                            frm.Dane.Kontakty.Add(telefonKomorkowyKontakt);
                            telefonKomorkowyKontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                            telefonKomorkowyKontakt.Wartosc = preKontrahent.Address.PhoneMobile;
                            if (frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null)
                                telefonKomorkowyKontakt.Podstawowy = true;
                            else
                                telefonKomorkowyKontakt.Podstawowy = false;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // Telefon
                    try
                    {
                        // The landline gets the same check, so if it equals the mobile number just
                        // added it is skipped.
                        if ((frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Telefon.Nazwa && k.Wartosc.ToLower() == preKontrahent.Address.Phone.ToLower()).FirstOrDefault() == null) && 
                            !string.IsNullOrWhiteSpace(preKontrahent.Address.Phone))
                        {
                            var telefonKontakt = new Kontakt();
                            frm.Dane.Kontakty.Add(telefonKontakt);
                            telefonKontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                            telefonKontakt.Wartosc = preKontrahent.Address.Phone;
                            if (frm.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null)
                                telefonKontakt.Podstawowy = true;
                            else
                                telefonKontakt.Podstawowy = false;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // A failed save returns false; the errors are neither printed nor thrown.
                    bool zapisano = frm.Zapisz();
                    // The editing object is disposed after the save in both outcomes, and the save
                    // result is returned.
                    frm.Dispose();
                    return zapisano;
                }

                // Reached when no record has the given Id.
                return false;
            }
            catch (Exception)
            {
                // Any exception from lookup, editing or saving is turned into a false result.
                return false;
            }
        }
    }
}
