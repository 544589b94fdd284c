/*
 * Declares the program database's entity classes as plain property bags: setting rows, links
 * between shop and ERP products with their sync timestamps and statuses, server profile
 * parameters, and order mappings. They hold no logic; the code that loads and saves them decides
 * what each value means.
 */
namespace eLinker
{
    using System;

    // Encje bazy programu (DbModel.csdl), kolumny jak w skrypcie BazaHelper.PobierzSqlInstalacjiBazy.

    public partial class PowiazanieUstawienie
    {
        public int ID { get; set; }
        public int ID_KatSklep { get; set; }
        public int Wartosc_ID { get; set; }
        public string Wartosc_Nazwa { get; set; }
        public string Rodzaj { get; set; }
        public DateTime OstatniaZmiana { get; set; }
    }

    public partial class Powiazanie
    {
        public long ID { get; set; }
        public int ID_TW_Sklep { get; set; }
        /// <summary>
        /// Nullable, so a link can exist without a combination id, while the shop and ERP product
        /// ids always carry a value.
        /// </summary>
        public Nullable<int> ID_TW_Sklep_Komb { get; set; }
        public int ID_TW_ERP { get; set; }
        public int ID_Kat_Powinno { get; set; }
        public int ID_Kat_Jest { get; set; }
        /// <summary>
        /// Each direction pairs a nullable timestamp with a non-nullable bool status, so a row with
        /// no recorded time still reports false for that status.
        /// </summary>
        public Nullable<DateTime> OstatnieSyncSdoE { get; set; }
        public Nullable<DateTime> OstatnieSyncEdoS { get; set; }
        public bool OstatnieSyncSdoE_Status { get; set; }
        public bool OstatnieSyncEdoS_Status { get; set; }
        public Nullable<DateTime> OstatnieSyncStanow { get; set; }
        public bool OstatnieSyncStanowStatus { get; set; }
    }

    public partial class Ustawienie
    {
        public short ID { get; set; }
        public string Nazwa { get; set; }
        public string Wartosc { get; set; }
    }

    public partial class ProfilSerwera
    {
        public int ID { get; set; }
        public string Parametr { get; set; }
        public string Wartosc { get; set; }
    }

    public partial class Zamowienie
    {
        public long ID { get; set; }
        public int ID_Zam_Sklep { get; set; }
        public int ID_Zam_ERP { get; set; }
        public Nullable<DateTime> SyncSdoE_Data { get; set; }
        public Nullable<DateTime> SyncEdoS_Data { get; set; }
        /// <summary>
        /// Here the statuses are nullable as well as the dates, so an order row can leave a
        /// direction's status unset rather than false.
        /// </summary>
        public Nullable<bool> SyncSdoE_Status { get; set; }
        public Nullable<bool> SyncEdoS_Status { get; set; }
    }
}
