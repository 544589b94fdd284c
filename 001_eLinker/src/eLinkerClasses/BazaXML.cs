/*
 * A container with four lists, shaped for System.Xml.Serialization by its public parameterless
 * constructor and settable list properties.
 */
using eLinker.Towary;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace eLinker.eLinkerClasses
{
    public class BazaXML
    {
        public List<Powiazanie> Powiazania { get; set; }
        public List<PowiazanieUstawienie> UstawieniaPowiazan { get; set; }
        public List<Ustawienie> Ustawienia { get; set; }
        public List<Zamowienie> Zamowienia { get; set; }

        /// <summary>
        /// Leaves every list null until it is set or deserialized.
        /// </summary>
        public BazaXML()
        {

        }
    }
}
