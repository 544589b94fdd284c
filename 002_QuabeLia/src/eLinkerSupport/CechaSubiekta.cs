/*
 * Pairs an integer ID with a name; both are set only through the constructor.
 */
namespace QuabeLia.eLinkerSupport {
    public class CechaSubiekta {
        public int ID { get; private set; }
        public string Nazwa { get; private set; }

        public CechaSubiekta() { }

        public CechaSubiekta(int id, string nazwa) {
            ID = id;
            Nazwa = nazwa;
        }
    }
}
