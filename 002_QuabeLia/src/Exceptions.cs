/*
 * Holds ready-made exception instances with Polish messages for the program's common failure
 * cases.
 */
using System;

namespace QuabeLia
{
    public static class Exceptions
    {
        /// <summary>
        /// One shared instance per field, created once, so every throw reuses the same object.
        /// </summary>
        public static Exception BrakSfery = new Exception("Nie można wykonać operacji, ponieważ sfera nie jest uruchomiona.");
        public static Exception BrakTowaru = new Exception("Nie znaleziono towaru o takim ID");
        public static Exception BrakMagazynu = new Exception("Brak asortymentu na wybranym magazynie lub nie ma magazynu o takim symbolu w nexo");
    }
}
