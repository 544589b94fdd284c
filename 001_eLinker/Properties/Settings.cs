/*
 * Keeps the user's settings as public properties, loaded once into Default from an XML file under
 * the user's application data folder and written back by Save. Wczytaj returns a fresh object with
 * the initializer defaults when the file is missing; otherwise XmlSerializer rebuilds it, and
 * elements absent from the file keep those defaults. Reload overwrites the existing object from a
 * new load, so code holding Default sees the file's values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace eLinker.Properties
{
    /// <summary>
    /// Ustawienia użytkownika programu (dawne Settings.settings), trzymane jako XML w folderze
    /// danych aplikacji użytkownika, obok folderu UI, którego używa Manager.
    /// </summary>
    public class Settings
    {
        private static readonly string Sciezka = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenrilor", "eLinker", "nexo_shoper", "Settings.xml");

        /// <summary>
        /// Sciezka is declared above, so it is initialized first; moving this line above it would
        /// make Wczytaj run with a null path.
        /// </summary>
        public static Settings Default { get; } = Wczytaj();

        // Co ile minut synchronizować (0 = wyłączone)
        public int auto_sync_tw_nexoSklep { get; set; }
        public int auto_sync_tw_sklepNexo { get; set; }
        public int auto_sync_stany_nexoSklep { get; set; }
        public int auto_sync_zam_sklepNexo { get; set; }
        public int auto_sync_zam_nexoSklep { get; set; }

        public long Shop_IdJezyka { get; set; } = -1;
        public bool Dostosowano { get; set; }
        public string Dostosowano_DoWersji { get; set; } = "";

        // Dane połączeń i okna z wersji sprzed Start.xml (czyta je Start.WczytajStare); domyślne jak w Start()
        public string SQL_Adres { get; set; } = "localhost\\INSERTNEXO";
        public bool SQL_Autentykacja { get; set; }
        public string SQL_User { get; set; } = "sa";
        public string SQL_Password { get; set; } = "";
        public bool SkonfigurowanoPolaczenieDb { get; set; }
        public string ShopUrl { get; set; } = "http://adres-mojego-sklepu.com";
        public string ApiUser { get; set; } = "np. admin";
        public string ApiKey { get; set; } = "";
        public bool SkonfigurowanoPolaczenieSklep { get; set; }
        public string Nexo_Podmiot { get; set; } = "";
        public string Nexo_Operator { get; set; } = "";
        public string Licencja_NIP { get; set; } = "demo";
        public string Licencja_Klucz { get; set; } = "demo";
        public double window_posX { get; set; }
        public double window_posY { get; set; }
        public double window_width { get; set; }
        public double window_height { get; set; }
        public string window_state { get; set; } = "";

        private static Settings Wczytaj()
        {
            if (!File.Exists(Sciezka))
            {
                return new Settings();
            }
            // A malformed file makes Deserialize throw, and when that happens while Default is
            // being initialized it surfaces as a TypeInitializationException.
            using (FileStream stream = new FileStream(Sciezka, FileMode.Open, FileAccess.Read))
            {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
        }

        public void Save()
        {
            // Creates every missing folder on the path, so the first Save works on a new profile.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Sciezka));
            // FileMode.Create truncates an existing file, so a shorter XML leaves no trailing
            // bytes from the old one.
            using (FileStream stream = new FileStream(Sciezka, FileMode.Create))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }

        /// <summary>
        /// Przywraca wartości zapisane w pliku.
        /// </summary>
        public void Reload()
        {
            Settings zPliku = Wczytaj();
            // Copies each public instance property, so a missing file resets this object to the
            // defaults.
            foreach (PropertyInfo p in typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                p.SetValue(this, p.GetValue(zPliku));
            }
        }

        /// <summary>
        /// Plik nie zależy od wersji programu, więc nie ma czego przenosić z poprzedniej.
        /// </summary>
        public void Upgrade()
        {
        }
    }
}
