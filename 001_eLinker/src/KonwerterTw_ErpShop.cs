/*
 * Remaps the text fields of a LinkerProductBase in two opposite directions, driven by static
 * settings in eLinker_ParametryTowarow. Each setting is tied to one slot of the product
 * (Reference, Name, DescriptionShort, DescriptionHTML, Notes, the primary barcode, PW1 to PW8) and
 * holds an EFields value that names a partner field. KonwertujDlaERP fills each slot from its
 * partner field, and KonwertujDlaSklepu writes each slot's value back into its partner field. Both
 * build the result on a Copy of the input and read every source value from the untouched input, so
 * one assignment never feeds a later one. KonwertujDlaSklepu also disposes its input, so callers
 * must stop using that object once it returns.
 */
using QuabeLia;
using LinkerObjects;
using ShoperSharp;
using System.Collections.Generic;

namespace eLinker
{
    /// <summary>
    /// Stateless helper. The outcome of both conversions depends only on the argument and on the
    /// current values of the eLinker_ParametryTowarow settings, so changing a setting changes how
    /// every later call maps fields.
    /// </summary>
    public static class KonwerterTw_ErpShop
    {
        /// <summary>
        /// Fills each slot of a copy from the partner field its setting names. Brak yields an empty
        /// string, EAN the first barcode, Hurt Reference, Meta_description MetaDescription,
        /// Meta_title MetaTitle, Nazwa Name, Opis_HTML DescriptionHTML, and Opis_krotki
        /// DescriptionShort. If a setting holds a value outside these eight, its slot keeps
        /// whatever the copy already held. Worked example: NEXO_TW_Symbol = Nazwa and NEXO_TW_Nazwa
        /// = Hurt on a product with Reference "R1" and Name "Chair" give Reference "Chair" and Name
        /// "R1", a clean swap.
        /// </summary>
        public static LinkerProductBase KonwertujDlaERP(LinkerProductBase linkTw)
        {
            // Writes go to the copy, LinkTw, while every read below goes to the parameter, linkTw.
            // The two names differ only in the case of the first letter, so an edit that mixes
            // them up would let earlier slots feed later ones. For the Reference slot,
            // NEXO_TW_Symbol chooses the source. With EAN and BarCodes ["111", "222"], Reference
            // becomes "111". With an empty list it becomes "".
            LinkerProductBase LinkTw = linkTw.Copy();
            //wypełnienie pól

            if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Brak) { LinkTw.Reference = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.EAN) { LinkTw.Reference = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Hurt) { LinkTw.Reference = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Meta_description) { LinkTw.Reference = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Meta_title) { LinkTw.Reference = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Nazwa) { LinkTw.Reference = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Opis_HTML) { LinkTw.Reference = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Opis_krotki) { LinkTw.Reference = linkTw.DescriptionShort; }

            // The Name slot is chosen by NEXO_TW_Nazwa. The Nazwa branch assigns the input's Name,
            // so the original name is kept. Because Reference was already changed on the copy
            // only, the Hurt branch still reads the input's original Reference.
            if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Brak) { LinkTw.Name = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.EAN) { LinkTw.Name = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Hurt) { LinkTw.Name = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Meta_description) { LinkTw.Name = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Meta_title) { LinkTw.Name = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Nazwa) { LinkTw.Name = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Opis_HTML) { LinkTw.Name = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Opis_krotki) { LinkTw.Name = linkTw.DescriptionShort; }

            // The DescriptionShort slot is chosen by NEXO_TW_Opis. Opis_krotki keeps the input's
            // short description, and Brak blanks it.
            if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Brak) { LinkTw.DescriptionShort = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.EAN) { LinkTw.DescriptionShort = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Hurt) { LinkTw.DescriptionShort = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Meta_description) { LinkTw.DescriptionShort = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Meta_title) { LinkTw.DescriptionShort = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Nazwa) { LinkTw.DescriptionShort = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Opis_HTML) { LinkTw.DescriptionShort = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.DescriptionShort; }

            // The DescriptionHTML slot is chosen by NEXO_TW_Charakterystyka. Opis_HTML keeps the
            // input's HTML description.
            if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Brak) { LinkTw.DescriptionHTML = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.EAN) { LinkTw.DescriptionHTML = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Hurt) { LinkTw.DescriptionHTML = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Meta_description) { LinkTw.DescriptionHTML = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Meta_title) { LinkTw.DescriptionHTML = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Nazwa) { LinkTw.DescriptionHTML = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Opis_krotki) { LinkTw.DescriptionHTML = linkTw.DescriptionShort; }

            // The Notes slot is chosen by NEXO_TW_Uwagi. No branch reads Notes as a source, so the
            // input's notes survive only when the setting holds none of the listed values.
            if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Brak) { LinkTw.Notes = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.EAN) { LinkTw.Notes = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Hurt) { LinkTw.Notes = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Meta_description) { LinkTw.Notes = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Meta_title) { LinkTw.Notes = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Nazwa) { LinkTw.Notes = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Opis_HTML) { LinkTw.Notes = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Opis_krotki) { LinkTw.Notes = linkTw.DescriptionShort; }

            // The copy's barcode list is replaced outright, so none of the input's barcodes pass
            // through. The result carries at most the one primary barcode picked below. Every
            // earlier EAN branch has already read linkTw.BarCodes, the input's list, before this
            // point.
            LinkTw.BarCodes = new List<string>();
            // Starting empty means that a setting outside the listed values leaves the result with
            // no barcode at all.
            string barcode = "";
            // NEXO_TW_KodKreskowyPodstawowy picks the source of the single barcode. With EAN, the
            // input's first barcode is kept. With Nazwa, the product name becomes the barcode.
            if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Brak) { barcode = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.EAN) { barcode = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Hurt) { barcode = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Meta_description) { barcode = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Meta_title) { barcode = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Nazwa) { barcode = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Opis_HTML) { barcode = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Opis_krotki) { barcode = linkTw.DescriptionShort; }
            // An empty string is never stored, so Brak, an empty source field or an empty input
            // barcode list all give an empty BarCodes list rather than a list holding "".
            if (barcode != "") { LinkTw.BarCodes.Add(barcode); }

            // PW1 to PW8 follow the same pattern, one setting per slot. Each reads from the input,
            // so the eight slots can all name the same source. For example, NEXO_TW_PW1 =
            // NEXO_TW_PW2 = Meta_title puts the title in both.
            if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Brak) { LinkTw.PW1 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.EAN) { LinkTw.PW1 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Hurt) { LinkTw.PW1 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Meta_description) { LinkTw.PW1 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Meta_title) { LinkTw.PW1 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Nazwa) { LinkTw.PW1 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Opis_HTML) { LinkTw.PW1 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Opis_krotki) { LinkTw.PW1 = linkTw.DescriptionShort; }

            // PW2 is filled from the partner named by NEXO_TW_PW2. The copy's own PW values are
            // never a source here.
            if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Brak) { LinkTw.PW2 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.EAN) { LinkTw.PW2 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Hurt) { LinkTw.PW2 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Meta_description) { LinkTw.PW2 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Meta_title) { LinkTw.PW2 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Nazwa) { LinkTw.PW2 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Opis_HTML) { LinkTw.PW2 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Opis_krotki) { LinkTw.PW2 = linkTw.DescriptionShort; }

            // PW3 follows the same mapping. Brak blanks the slot, and an unlisted value keeps the
            // copy's PW3.
            if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Brak) { LinkTw.PW3 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.EAN) { LinkTw.PW3 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Hurt) { LinkTw.PW3 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Meta_description) { LinkTw.PW3 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Meta_title) { LinkTw.PW3 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Nazwa) { LinkTw.PW3 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Opis_HTML) { LinkTw.PW3 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Opis_krotki) { LinkTw.PW3 = linkTw.DescriptionShort; }

            // PW4. Its EAN branch takes the input's first barcode even if the primary-barcode
            // block above chose something else.
            if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Brak) { LinkTw.PW4 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.EAN) { LinkTw.PW4 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Hurt) { LinkTw.PW4 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Meta_description) { LinkTw.PW4 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Meta_title) { LinkTw.PW4 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Nazwa) { LinkTw.PW4 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Opis_HTML) { LinkTw.PW4 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Opis_krotki) { LinkTw.PW4 = linkTw.DescriptionShort; }

            // PW5. This slot is filled from its partner by the same eight-way mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Brak) { LinkTw.PW5 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.EAN) { LinkTw.PW5 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Hurt) { LinkTw.PW5 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Meta_description) { LinkTw.PW5 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Meta_title) { LinkTw.PW5 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Nazwa) { LinkTw.PW5 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Opis_HTML) { LinkTw.PW5 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Opis_krotki) { LinkTw.PW5 = linkTw.DescriptionShort; }

            // PW6. This slot is filled from its partner by the same eight-way mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Brak) { LinkTw.PW6 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.EAN) { LinkTw.PW6 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Hurt) { LinkTw.PW6 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Meta_description) { LinkTw.PW6 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Meta_title) { LinkTw.PW6 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Nazwa) { LinkTw.PW6 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Opis_HTML) { LinkTw.PW6 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Opis_krotki) { LinkTw.PW6 = linkTw.DescriptionShort; }

            // PW7. This slot is filled from its partner by the same eight-way mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Brak) { LinkTw.PW7 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.EAN) { LinkTw.PW7 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Hurt) { LinkTw.PW7 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Meta_description) { LinkTw.PW7 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Meta_title) { LinkTw.PW7 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Nazwa) { LinkTw.PW7 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Opis_HTML) { LinkTw.PW7 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Opis_krotki) { LinkTw.PW7 = linkTw.DescriptionShort; }

            // PW8 is the last slot. No step after it changes the copy.
            if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Brak) { LinkTw.PW8 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.EAN) { LinkTw.PW8 = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Hurt) { LinkTw.PW8 = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Meta_description) { LinkTw.PW8 = linkTw.MetaDescription; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Meta_title) { LinkTw.PW8 = linkTw.MetaTitle; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Nazwa) { LinkTw.PW8 = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Opis_HTML) { LinkTw.PW8 = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Opis_krotki) { LinkTw.PW8 = linkTw.DescriptionShort; }


            // Only the copy is returned, and the input is left as it was. This differs from
            // KonwertujDlaSklepu, which disposes its argument.
            return LinkTw;
        }
        /// <summary>
        /// This is the inverse of KonwertujDlaERP. For each slot, the slot's value is written into
        /// the partner field its setting names, and Brak blanks the slot itself. The blocks run in
        /// a fixed order (Symbol, Nazwa, Opis, Charakterystyka, Uwagi, barcode, PW1 to PW8), and
        /// when two settings name the same partner, the later block wins. Worked example:
        /// NEXO_TW_Symbol = Hurt and NEXO_TW_Nazwa = Hurt first set Reference to the input's
        /// Reference, then to the input's Name, so Reference ends up holding the name.
        /// </summary>
        public static LinkerProductBase KonwertujDlaSklepu(LinkerProductBase linkTw)
        {
            // As in the other method, LinkTw is the copy being written and linkTw is the input
            // being read. Reading from the input lets a swap work. With NEXO_TW_Symbol = Nazwa and
            // NEXO_TW_Nazwa = Hurt, Name gets the old Reference and Reference gets the old Name.
            // For the Symbol block, the EAN case appends Reference to the copy's barcode list
            // instead of replacing anything.
            LinkerProductBase LinkTw = linkTw.Copy();
            //wypełnienie pól

            if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Brak) { LinkTw.Reference = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.Reference); }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Hurt) { LinkTw.Reference = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Nazwa) { LinkTw.Name = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.Reference; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Symbol == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.Reference; }

            // The Name slot is pushed out through NEXO_TW_Nazwa. With EAN, the name is appended to
            // BarCodes without the emptiness check used in KonwertujDlaERP, so an empty name is
            // added as well.
            if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Brak) { LinkTw.Name = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.Name); }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Hurt) { LinkTw.Reference = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Nazwa) { LinkTw.Name = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.Name; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Nazwa == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.Name; }

            // DescriptionShort is pushed out through NEXO_TW_Opis. With Nazwa, it overwrites a
            // Name written by an earlier block.
            if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Brak) { LinkTw.DescriptionShort = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.DescriptionShort); }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Hurt) { LinkTw.Reference = linkTw.DescriptionShort; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.DescriptionShort; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.DescriptionShort; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Nazwa) { LinkTw.Name = linkTw.DescriptionShort; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.DescriptionShort; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Opis == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.DescriptionShort; }

            // DescriptionHTML is pushed out through NEXO_TW_Charakterystyka. Opis_HTML writes it
            // back unchanged.
            if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Brak) { LinkTw.DescriptionHTML = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.DescriptionHTML); }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Hurt) { LinkTw.Reference = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Nazwa) { LinkTw.Name = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.DescriptionHTML; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Charakterystyka == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.DescriptionHTML; }

            // Notes is pushed out through NEXO_TW_Uwagi. Since no EFields branch targets Notes,
            // the copy's Notes changes only under Brak.
            if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Brak) { LinkTw.Notes = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.Notes); }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Hurt) { LinkTw.Reference = linkTw.Notes; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.Notes; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.Notes; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Nazwa) { LinkTw.Name = linkTw.Notes; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.Notes; }
            else if (eLinker_ParametryTowarow.NEXO_TW_Uwagi == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.Notes; }

            // The primary barcode block runs after Symbol through Uwagi. With Brak, it clears the
            // whole list, including barcodes appended by those earlier EAN branches, while later
            // PW blocks can still append. With EAN, the input's first barcode is appended to the
            // copy, and nothing is appended when the input has none. For every other target, the
            // first barcode or "" is written there. For example, Nazwa with an empty list sets
            // Name to "".
            if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Brak) { LinkTw.BarCodes.Clear(); }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.EAN) { if (linkTw.BarCodes.Count > 0) { LinkTw.BarCodes.Add(linkTw.BarCodes[0]); } }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Hurt) { LinkTw.Reference = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Nazwa) { LinkTw.Name = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.BarCodes.Count > 0 ? linkTw.BarCodes[0] : ""; }

            // PW1 is pushed into its partner field. Under EAN it is appended to BarCodes after the
            // primary barcode block, so it is not removed by that block's Clear.
            if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Brak) { LinkTw.PW1 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW1); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Hurt) { LinkTw.Reference = linkTw.PW1; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW1; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW1; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Nazwa) { LinkTw.Name = linkTw.PW1; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW1; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW1 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW1; }

            // PW2 is pushed into its partner field by the same mapping. Brak blanks PW2 on the
            // copy.
            if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Brak) { LinkTw.PW2 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW2); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Hurt) { LinkTw.Reference = linkTw.PW2; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW2; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW2; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Nazwa) { LinkTw.Name = linkTw.PW2; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW2; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW2 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW2; }

            // PW3 is pushed into its partner field by the same mapping. Brak blanks PW3 on the
            // copy.
            if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Brak) { LinkTw.PW3 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW3); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Hurt) { LinkTw.Reference = linkTw.PW3; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW3; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW3; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Nazwa) { LinkTw.Name = linkTw.PW3; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW3; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW3 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW3; }

            // PW4 is pushed into its partner field. Because it runs after the Symbol block, a Hurt
            // setting here overrides a Reference written there.
            if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Brak) { LinkTw.PW4 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW4); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Hurt) { LinkTw.Reference = linkTw.PW4; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW4; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW4; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Nazwa) { LinkTw.Name = linkTw.PW4; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW4; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW4 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW4; }

            // PW5 is pushed into its partner field by the same mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Brak) { LinkTw.PW5 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW5); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Hurt) { LinkTw.Reference = linkTw.PW5; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW5; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW5; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Nazwa) { LinkTw.Name = linkTw.PW5; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW5; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW5 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW5; }

            // PW6 is pushed into its partner field by the same mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Brak) { LinkTw.PW6 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW6); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Hurt) { LinkTw.Reference = linkTw.PW6; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW6; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW6; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Nazwa) { LinkTw.Name = linkTw.PW6; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW6; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW6 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW6; }

            // PW7 is pushed into its partner field by the same mapping.
            if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Brak) { LinkTw.PW7 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW7); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Hurt) { LinkTw.Reference = linkTw.PW7; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW7; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW7; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Nazwa) { LinkTw.Name = linkTw.PW7; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW7; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW7 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW7; }

            // PW8 is the last writer. Any partner field it targets holds the PW8 value in the
            // result, whatever earlier blocks wrote there.
            if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Brak) { LinkTw.PW8 = ""; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.EAN) { LinkTw.BarCodes.Add(linkTw.PW8); }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Hurt) { LinkTw.Reference = linkTw.PW8; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Meta_description) { LinkTw.MetaDescription = linkTw.PW8; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Meta_title) { LinkTw.MetaTitle = linkTw.PW8; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Nazwa) { LinkTw.Name = linkTw.PW8; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Opis_HTML) { LinkTw.DescriptionHTML = linkTw.PW8; }
            else if (eLinker_ParametryTowarow.NEXO_TW_PW8 == EFields.Opis_krotki) { LinkTw.DescriptionShort = linkTw.PW8; }
            // The input is disposed only after every read from it has finished. Moving this call
            // earlier, or touching the argument after the method returns, would use a disposed
            // object.
            linkTw.Dispose();
            // The caller receives the copy as the only live product object from this call.
            return LinkTw;
        }
    }
}
