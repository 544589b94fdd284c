/*
 * Pairs an integer ID with a name; both properties stay publicly settable after construction.
 */
namespace QuabeLia.eLinkerSupport {
    public class PoziomCenowy {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public PoziomCenowy() { }

        public PoziomCenowy(int id, string nazwa) {
            ID = id;
            Nazwa = nazwa;
        }

    }
}
