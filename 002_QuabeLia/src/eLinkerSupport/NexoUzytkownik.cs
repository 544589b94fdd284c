/*
 * Holds a login and a name; the parameterless constructor leaves both null until they are set.
 */
namespace QuabeLia.eLinkerSupport {
    public class NexoUzytkownik {
        public string Login { get; set; }
        public string Nazwa { get; set; }

        public NexoUzytkownik() {

        }
        public NexoUzytkownik(string login, string nazwa) {
            Login = login;
            Nazwa = nazwa; 
        }
    }
}
