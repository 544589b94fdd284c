/*
 * Holds the settings of one profile as plain read-write properties: database connection, shop
 * address and API credentials, ERP login, licence data, a name and a main-profile flag. It also
 * holds a container that keeps a list of such profiles together with the fixed file location for
 * that list. The container derives from an abstract base whose only member is the read-only Path,
 * so each settings class supplies its own file location.
 */
using System.IO;
using System.Xml.Serialization;

namespace eLinker.UI_UserSettings
{
    /// <summary>
    /// Klasa zapisująca profil kontrahentów i sklepów
    /// </summary>
    public class Profil
    {
        public string MSSQL_Adres { get; set; }
        public bool MSSQL_Autentykacja { get; set; }
        public string MSSQL_User { get; set; }
        public string MSSQL_Password { get; set; }
        public bool MSSQL_SkonfigurowanoPolaczenie { get; set; }

        public string SHOP_WWW { get; set; }
        public string SHOP_ApiUser { get; set; }
        public string SHOP_ApiKey { get; set; }
        public bool SHOP_SkonfigurowanoPolaczenie { get; set; }

        public string ERP_Podmiot { get; set; }
        public string ERP_Operator { get; set; }
        public string ERP_Haslo { get; set; }
        public bool ERP_Uruchamiaj { get; set; }

        public string Licencja_NIP { get; set; }
        public string Licencja_Klucz { get; set; }

        public string Nazwa { get; set; }
        public bool Glowny { get; set; }
    }

    /// <summary>
    /// Klasa zarządza profilami kontrahentów nexo i sklepu
    /// </summary>
    public class Profile : UI_Setting
    {
        public override string Path
        {
            get
            {
                return _Path;
            }
        }
        /// <summary>
        /// Built once per instance from the user's roaming application data folder plus a fixed
        /// relative path joined with backslashes; Path returns it unchanged.
        /// </summary>
        private readonly string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\UI\\Profile.xml";
        public System.Collections.Generic.List<Profil> ProfileLista { get; set; }

        public Profile()
        {
            // Starts as an empty list rather than null, so callers can add or enumerate profiles
            // right after construction.
            ProfileLista = new System.Collections.Generic.List<Profil>();
        }
    }

    /// <summary>
    /// Bazowa klasa dla ustawienia klasy modułu ergonomii interfejsu użytkownika linkera
    /// </summary>
    public abstract class UI_Setting
    {
        public abstract string Path { get; }

        protected UI_Setting() { }
    }
}
