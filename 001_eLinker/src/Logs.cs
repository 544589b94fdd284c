using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace eLinker
{
    /// <summary>
    /// Archiwum logów synchronizacji: każdy rodzaj ma własny plik na dzień, w folderze Logi obok
    /// folderu UI z ustawieniami użytkownika.
    /// </summary>
    public static class Logs
    {
        public static readonly string Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenrilor\\eLinker\\nexo_shoper\\Logi";

        private static readonly object blokada = new object();

        public static void SprawdzFolderLogow()
        {
            Directory.CreateDirectory(Path);
        }

        public static Task Zapisz_Prod_ShopToErp(ItemCollection elementy)
        {
            return Zapisz("Towary_SklepNexo", elementy);
        }

        public static Task Zapisz_Prod_ErpToShop(ItemCollection elementy)
        {
            return Zapisz("Towary_NexoSklep", elementy);
        }

        public static Task Zapisz_Stock_ErpToShop(ItemCollection elementy)
        {
            return Zapisz("Stany_NexoSklep", elementy);
        }

        public static Task Zapisz_Orders_ShopToErp(ItemCollection elementy)
        {
            return Zapisz("Zamowienia_SklepNexo", elementy);
        }

        public static Task Zapisz_Orders_ErpToShop(ItemCollection elementy)
        {
            return Zapisz("Zamowienia_NexoSklep", elementy);
        }

        /// <summary>
        /// Linie są kopiowane od razu w wątku wywołującym, bo wywołujący czyści listę zaraz po
        /// wywołaniu; dopisywanie do pliku idzie w tle.
        /// </summary>
        private static Task Zapisz(string rodzaj, ItemCollection elementy)
        {
            List<string> linie = new List<string>();
            foreach (object element in elementy)
            {
                ListBoxItem item = element as ListBoxItem;
                linie.Add(Convert.ToString(item != null ? item.Content : element));
            }
            string plik = Path + "\\" + rodzaj + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            return Task.Run(() =>
            {
                lock (blokada)
                {
                    SprawdzFolderLogow();
                    File.AppendAllLines(plik, linie);
                }
            });
        }
    }
}
