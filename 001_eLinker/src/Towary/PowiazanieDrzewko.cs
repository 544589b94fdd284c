/*
 * Holds one binding shown in a tree: its kind, its value, the kind's id, an optional tree category
 * id and a colour string that the constructors pick from the kind.
 */
namespace eLinker.Towary
{
    public class PowiazanieDrzewko
    {
        public RodzajWiazaniaNexo Rodzaj { get; set; }
        public string Wartosc { get; set; }

        public int IdRodzaju { get; set; }
        public int IdKategoriiDrzewka { get; set; }

        public string Kolor { get; set; }

        /// <summary>
        /// Kolor depends only on Rodzaj: Grupa and Kategoria each get their own string, and every
        /// other kind shares the third one.
        /// </summary>
        public PowiazanieDrzewko(RodzajWiazaniaNexo rodzaj, string wartosc, int idRodzaju)
        {
            Rodzaj = rodzaj;
            Wartosc = wartosc;
            IdRodzaju = idRodzaju;

            if (Rodzaj == RodzajWiazaniaNexo.Grupa)
                Kolor = "#129C2D14";

            else if (Rodzaj == RodzajWiazaniaNexo.Kategoria)
                Kolor = "#12C8D11F";

            else
                Kolor = "#123C8BEA";
        }
        /// <summary>
        /// Same as the first constructor, but also sets IdKategoriiDrzewka, which otherwise stays
        /// 0.
        /// </summary>
        public PowiazanieDrzewko(RodzajWiazaniaNexo rodzaj, string wartosc, int idRodzaju, int idKat)
        {
            Rodzaj = rodzaj;
            Wartosc = wartosc;
            IdRodzaju = idRodzaju;
            IdKategoriiDrzewka = idKat;

            if (Rodzaj == RodzajWiazaniaNexo.Grupa)
                Kolor = "#129C2D14";

            else if (Rodzaj == RodzajWiazaniaNexo.Kategoria)
                Kolor = "#12C8D11F";

            else
                Kolor = "#123C8BEA";
        }
    }
}
