/*
 * Persists per-screen UI settings as XML, with one fixed file for each settings class under the
 * user's roaming application-data folder. Zapisz serializes any UI_Setting by its runtime type to
 * that class's Path and creates the folder if needed. Wczytaj creates a default instance for a
 * recognized type and replaces it with the file's content when the file exists. For Start only,
 * when there is no file, it takes the application's older Properties.Settings values instead. Each
 * class supplies its own Path, which is not stored in the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using eLinker.Towary;
using System.Windows.Forms;
using QuabeLia;
using ShoperSharp;

namespace eLinker.UI_UserSettings
{
    public static class Manager
    {       
        public static void Zapisz(UI_Setting setting)
        {
            // Using the runtime type rather than UI_Setting makes the subclass's own properties
            // part of the XML.
            XmlSerializer serializer = new XmlSerializer(setting.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(setting.Path));
            // FileMode.Create overwrites an existing file, so each save replaces the whole file.
            using (FileStream stream = new FileStream(setting.Path, FileMode.Create))
            {
                serializer.Serialize(stream, setting);
            }
        }

        /// <summary>
        /// typ must be one of the listed classes; for any other type, result stays null and reading
        /// its Path throws. dynamic lets Path and GetType resolve on whichever class was created.
        /// </summary>
        public static object Wczytaj(Type typ)
        {
            dynamic result = null;

            if (typ == typeof(eLinker.UI_UserSettings.Start)) 
                result = new Start();
            else if (typ == typeof(eLinker.UI_UserSettings.Towary)) 
                result = new Towary();
            else if (typ == typeof(eLinker.UI_UserSettings.Stany)) 
                result = new Stany();
            else if (typ == typeof(eLinker.UI_UserSettings.Zamowienia)) 
                result = new Zamowienia();
            else if (typ == typeof(eLinker.UI_UserSettings.Profile)) 
                result = new Profile();

            if (File.Exists(result.Path))
            {
                XmlSerializer deserializer = new XmlSerializer(result.GetType());
                // Deserialize runs the class's parameterless constructor first, so settings
                // missing from the file keep the defaults set there.
                using (FileStream uiStream = new FileStream(result.Path, FileMode.Open))
                {
                    result = deserializer.Deserialize(uiStream);
                }
            }
            else if (typ == typeof(eLinker.UI_UserSettings.Start))
            {
                ((eLinker.UI_UserSettings.Start)result).WczytajStare();
            }


            // Returned as object, so the caller must cast it to the requested type.
            return result;
        }
    }

    public class Stany : UI_Setting
    {
        private readonly string _Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\UI\\Stany.xml";
        /// <summary>
        /// Path has only a getter, so XmlSerializer leaves it out of the file and each instance
        /// recomputes it for the current user.
        /// </summary>
        public override string Path
        {
            get { return _Path; }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when loading.
        /// </summary>
        public Stany() { }
        
    }

    public class Start : UI_Setting
    {
        private readonly string _Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\UI\\Start.xml";
        public override string Path
        {
            get { return _Path; }
        }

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
        public bool ERP_Dostosowano { get; set; }
        public string ERP_DostosowanoDoWersji { get; set; }

        public string Licencja_NIP { get; set; }
        public string Licencja_Klucz { get; set; }

        public double Window_posY { get; set; }
        public double Window_posX { get; set; }
        public double Window_width { get; set; }
        public double Window_height { get; set; }
        public bool Window_StateMaxim { get; set; }

        /// <summary>
        /// These defaults apply to a fresh instance and to any property missing from a loaded file.
        /// </summary>
        public Start()
        {
            MSSQL_Adres = "localhost\\INSERTNEXO";
            MSSQL_Autentykacja = false;
            MSSQL_User = "sa";
            MSSQL_Password = "";

            SHOP_WWW = "http://adres-mojego-sklepu.com";
            SHOP_ApiUser = "np. admin";

            ERP_Podmiot = "";
            ERP_Operator = "";
            ERP_DostosowanoDoWersji = "";

            Licencja_NIP = "demo";
            Licencja_Klucz = "demo";
        }

        /// <summary>
        /// Copies each value from the older application settings into the matching property,
        /// replacing the constructor defaults.
        /// </summary>
        public void WczytajStare()
        {
            MSSQL_Adres = eLinker.Properties.Settings.Default.SQL_Adres;
            MSSQL_Autentykacja = eLinker.Properties.Settings.Default.SQL_Autentykacja;
            MSSQL_User = eLinker.Properties.Settings.Default.SQL_User;
            MSSQL_Password = eLinker.Properties.Settings.Default.SQL_Password;
            MSSQL_SkonfigurowanoPolaczenie = eLinker.Properties.Settings.Default.SkonfigurowanoPolaczenieDb;

            SHOP_WWW = eLinker.Properties.Settings.Default.ShopUrl;
            SHOP_ApiUser = eLinker.Properties.Settings.Default.ApiUser;
            SHOP_ApiKey = eLinker.Properties.Settings.Default.ApiKey;
            SHOP_SkonfigurowanoPolaczenie = eLinker.Properties.Settings.Default.SkonfigurowanoPolaczenieSklep;

            ERP_Podmiot = eLinker.Properties.Settings.Default.Nexo_Podmiot;
            ERP_Operator = eLinker.Properties.Settings.Default.Nexo_Operator;
            ERP_Dostosowano = eLinker.Properties.Settings.Default.Dostosowano;
            ERP_DostosowanoDoWersji = eLinker.Properties.Settings.Default.Dostosowano_DoWersji;

            Licencja_NIP = eLinker.Properties.Settings.Default.Licencja_NIP;
            Licencja_Klucz = eLinker.Properties.Settings.Default.Licencja_Klucz;

            Window_posY = eLinker.Properties.Settings.Default.window_posY;
            Window_posX = eLinker.Properties.Settings.Default.window_posX;
            Window_width = eLinker.Properties.Settings.Default.window_width;
            Window_height = eLinker.Properties.Settings.Default.window_height;
            // Only the exact value "normal" gives false; any other value, such as "maximized",
            // counts as maximized.
            Window_StateMaxim = (eLinker.Properties.Settings.Default.window_state == "normal") ? false : true;

        }

       
    }

    /// <summary>
    /// Adds only its file location and relies on the implicit parameterless constructor for
    /// XmlSerializer.
    /// </summary>
    public class Towary : UI_Setting
    {
        private readonly string _Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\UI\\Towary.xml";
        public override string Path
        {
            get { return _Path; }
        }
       
    }

    public class Zamowienia : UI_Setting
    {
        private readonly string _Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\UI\\Zamowienia.xml";
        public override string Path
        {
            get { return _Path; }
        }

        public Zamowienia() { }
        
    }


}
