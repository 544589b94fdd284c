/*
 * Pairs an integer ID with a name, set by the constructor or assigned later.
 */
namespace QuabeLia.eLinkerSupport {
    public class PwSubiekta {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public PwSubiekta() { }

        public PwSubiekta(int id, string nazwa) {
            ID = id;
            Nazwa = nazwa;
        }
    }
}
