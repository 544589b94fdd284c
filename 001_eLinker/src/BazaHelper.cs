/*
 * Manages the program's own SQL Server database and the settings rows kept in it. UstawDaneSQL
 * must be called first: it stores the shared connection-string builder. The check, drop, rename
 * and install methods build their connections from that builder, with its catalog cleared.
 * Instaluj creates the database, runs the table script and then seeds the Ustawienia table. The
 * remaining methods work through the shared Entity Framework context UstawieniaGlobalne.db. They
 * copy stored settings into static parameter classes, read sync dates, and rebuild the links
 * between ERP items and shop categories. Long steps report progress through OnPostepPrac.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using QuabeLia;
using QuabeLia.eLinkerSupport;
using ShoperSharp;

namespace eLinker
{
    /// <summary>
    /// Every member is static. The connection builder and the progress callback live in static
    /// fields, so all callers share one configuration and one progress listener.
    /// </summary>
    public static class BazaHelper
    {
        /// <summary>
        /// idx is the current step and suma is the total. Some methods here start idx at 0 and
        /// others at 1, so a listener should not assume idx ever equals suma.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma);
        /// <summary>
        /// Null means nobody is listening. Each call site checks for null or uses ?.Invoke before
        /// calling, so leaving it unset is allowed.
        /// </summary>
        public static PostepPrac OnPostepPrac;

        /// <summary>
        /// A single shared exception instance, created once when the class is first used, that
        /// carries a fixed message about the missing program database connection.
        /// </summary>
        private static Exception brakDb = new Exception("Brak połączenia z bazą danych programu");
        /// <summary>
        /// Stays null until UstawDaneSQL runs. Any database method called before that fails with a
        /// NullReferenceException when it first touches the builder.
        /// </summary>
        static SqlConnectionStringBuilder SqlConnString = null;

        /// <summary>
        /// Keeps the caller's builder object itself, not a copy. When the methods below clear
        /// InitialCatalog, the caller sees that change on its own builder too.
        /// </summary>
        public static void UstawDaneSQL(SqlConnectionStringBuilder sqlConnString)
        {
            SqlConnString = sqlConnString;
        }

        /// <summary>
        /// Doubles every occurrence of the closing delimiter so a name cannot end the quoted
        /// identifier early, and turns null into an empty name. Example: with znak "]", the name
        /// a]b becomes a]]b, which inside brackets gives [a]]b].
        /// </summary>
        private static string EscapujNazwe(string nazwa, string znak)
        {
            return (nazwa ?? "").Replace(znak, znak + znak);
        }

        /// <summary>
        /// Lists every database on the server and reports whether the given name is among them.
        /// Connection and schema errors are not handled here: the connection is closed if it is
        /// open, and the exception goes back to the caller.
        /// </summary>
        public static bool CzyIstniejeJuzBaza(string nazwaBazy = "eLinker")
        {
            SqlConnection connection = new SqlConnection();

            try
            {
                // Clears the catalog so the connection does not name the database being checked,
                // which may not exist yet. The change stays on the shared builder after the method
                // returns.
                SqlConnString.InitialCatalog = "";
                connection.ConnectionString = SqlConnString.ConnectionString;
                connection.Open();

                // The SqlClient "Databases" schema collection returns one row per database, with
                // the name in the database_name column.
                var databases = connection.GetSchema("Databases");
                var list = new List<string>();

                foreach (var row in databases.Rows)
                {
                    list.Add(((DataRow)row).Field<string>("database_name"));
                }

                if (connection.State == ConnectionState.Open) { connection.Close(); }

                // List.Contains compares strings exactly, case included. Asking for "ELINKER" when
                // the server lists "eLinker" returns false.
                if (list.Contains(nazwaBazy)) { return true; }

                return false;
            }
            catch (Exception Exc)
            {
                // Closes the connection only when it reached the Open state. A failure before or
                // during Open leaves nothing to close.
                if (connection.State == ConnectionState.Open) { connection.Close(); }
                throw Exc;
            }
        }

        /// <summary>
        /// Drops the named database through a connection that does not select it. The shared
        /// context and pooled connections are released first.
        /// </summary>
        public static void UsunBaze(string nazwaBazy = "eLinker")
        {
            SqlConnection connection = new SqlConnection();

            try
            {
                SqlConnString.InitialCatalog = "";
                connection.ConnectionString = SqlConnString.ConnectionString;
                connection.Open();

                // Disposes the shared context so its own connection to the database is released
                // before the drop.
                if (UstawieniaGlobalne.db != null) { UstawieniaGlobalne.db.Dispose(); }
                // Pooled connections that still point at the target database would keep it in use,
                // and SQL Server refuses to drop a database that is in use. Clearing every pool
                // discards those idle connections.
                SqlConnection.ClearAllPools();

                // The name goes in as a double-quoted identifier, so embedded double quotes are
                // doubled. Example: a"b becomes "a""b".
                string strSQL =  String.Format("DROP DATABASE \"{0}\"", EscapujNazwe(nazwaBazy, "\""));

                SqlCommand cmd1 = new SqlCommand(strSQL, connection);

                cmd1.ExecuteNonQuery();

                connection.Close();
            }
            catch (Exception Exc)
            {
                if (connection.State == ConnectionState.Open) { connection.Close(); }
                throw Exc;
            }
        }

        /// <summary>
        /// Renames the database named eLinker to nowaNazwa. The source name is fixed in the
        /// statement, so this only works while the database still carries that name.
        /// </summary>
        public static void ZmienNazweBazy(string nowaNazwa)
        {
            SqlConnection connection = new SqlConnection();

            try
            {
                SqlConnString.InitialCatalog = "";
                connection.ConnectionString = SqlConnString.ConnectionString;
                connection.Open();

                if (UstawieniaGlobalne.db != null) { UstawieniaGlobalne.db.Dispose(); }
                SqlConnection.ClearAllPools();

                // The new name goes in brackets, so any closing bracket in it is doubled. Example:
                // new]name becomes [new]]name].
                string strSQL = String.Format("ALTER DATABASE eLinker MODIFY Name = [{0}]", EscapujNazwe(nowaNazwa, "]"));

                SqlCommand cmd1 = new SqlCommand(strSQL, connection);

                cmd1.ExecuteNonQuery();

                connection.Close();
            }
            catch (Exception Exc)
            {
                if (connection.State == ConnectionState.Open) { connection.Close(); }
                throw Exc;
            }
        }

        /// <summary>
        /// Creates the database, runs the table script against it, and then seeds the default
        /// settings. The seeding call sits outside the try block, so its failures reach the caller
        /// directly, and by then the database and its tables already exist.
        /// </summary>
        public static void Instaluj(string nazwaBazy = "eLinker")
        {
            SqlConnection connection = new SqlConnection();

            try
            {
                SqlConnString.InitialCatalog = "";
                connection.ConnectionString = SqlConnString.ConnectionString;
                connection.Open();

                // Only builds the script text here. The script starts with a USE statement for the
                // same escaped name, so it must run after CREATE DATABASE on this connection.
                string bazaSQL = PobierzSqlInstalacjiBazy(nazwaBazy);

                string strSQL = String.Format("CREATE DATABASE \"{0}\"", EscapujNazwe(nazwaBazy, "\""));

                SqlCommand cmd1 = new SqlCommand(strSQL, connection);
                SqlCommand cmd2 = new SqlCommand(bazaSQL, connection);

                // CREATE DATABASE must succeed before the script runs, because the script's USE
                // would fail on a database that does not exist. The whole script is sent as one
                // batch, since it contains no GO separators.
                cmd1.ExecuteNonQuery();
                cmd2.ExecuteNonQuery();

                connection.Close();
            }
            catch (Exception Exc)
            {
                if (connection.State == ConnectionState.Open) { connection.Close(); }
                throw Exc;
            }

            // Runs with czyWykasowacIstniejace set to true. The table was just created empty, so
            // this normally takes the seeding branch straight away.
            BudujTabeleUstawienia(true, nazwaBazy);
        }

        /// <summary>
        /// Fills Ustawienia with default name/value rows when the table is empty. When it is not
        /// empty and czyWykasowacIstniejace is true, it deletes every row and calls itself once
        /// with false to reseed. When it is not empty and the flag is false, it throws.
        /// </summary>
        private static void BudujTabeleUstawienia(bool czyWykasowacIstniejace, string nazwaBazy)
        {
            // Must run before the first use of UstawieniaGlobalne.db below, because it receives
            // the builder and the database name that the context is expected to use.
            UstawieniaGlobalne.UstawEFeLinkera(SqlConnString, nazwaBazy);

            // ToList loads every row just to count them. An empty table is the only case that
            // leads to seeding.
            if (UstawieniaGlobalne.db.Ustawienia.ToList().Count < 1)
            {
                // licznik counts progress calls from 0. ilosc is a fixed total passed unchanged to
                // every call, so the listener's percentage depends on that constant and not on a
                // count of the rows.
                int licznik = 0;
                int ilosc = 60;

                Ustawienie ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_Symbol";
                // The enum member's name is stored as text. PobierzSchematSyncTowarow reads it
                // back with Enum.TryParse, so renaming an EFields member breaks rows saved under
                // the old name.
                ustawienie.Wartosc = EFields.Hurt.ToString();
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_Nazwa";
                ustawienie.Wartosc = EFields.Nazwa.ToString();
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_Opis";
                ustawienie.Wartosc = EFields.Opis_krotki.ToString();
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_Charakterystyka";
                ustawienie.Wartosc = EFields.Opis_HTML.ToString();
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_SymbolDostawcy";
                // Values like this one are later read by Enum.TryParse. A value TryParse cannot
                // read leaves the matching eLinker_ParametryTowarow field at whatever it held
                // before.
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_Uwagi";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_KodKreskowy";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW1";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW2";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW3";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW4";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW5";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW6";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW7";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "NEXO_TW_PW8";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "SKLEP_TW_CENA_SP";
                // Price-level settings store a level's name. PobierzSchematSyncTowarow looks that
                // name up in the caller's list of levels and falls back to the level with ID -1
                // when no name matches.
                ustawienie.Wartosc = "Podstawowy";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "SKLEP_TW_CENA_HURT";
                ustawienie.Wartosc = "Ewidencyjna";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "SKLEP_TW_CENA_SP_HURT1";
                // This value is matched against price-level names like the others. If no level
                // carries this exact text, the ID -1 fallback is used for the wholesale level.
                ustawienie.Wartosc = "---";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "SKLEP_TW_CENA_SP_HURT2";
                ustawienie.Wartosc = "---";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_SEPARATOR";
                // Stored as a string and copied verbatim into
                // NexoUstawienia.Towary_SeparatorAtrybutow, so it may hold more than one
                // character.
                ustawienie.Wartosc = ";";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_DODAWAJ_KOMBINACJE";
                // Boolean settings use "1" for true. Readers compare against "1" exactly, so any
                // other text, including "true", counts as false.
                ustawienie.Wartosc = "1";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE1";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE2";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE3";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE4";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE5";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE6";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE7";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE8";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE9";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ATRYBUTY_POLE10";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_SEPARATOR";
                // The feature separator defaults to a different character from the attribute
                // separator, which is ";".
                ustawienie.Wartosc = ":";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE1";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE2";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE3";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE4";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE5";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE6";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE7";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE8";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE9";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "CECHY_POLE10";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZDJECIA_SKLEP_SZER";
                ustawienie.Wartosc = "800";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZDJECIA_SKLEP_WYS";
                ustawienie.Wartosc = "600";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZDJECIA_SKLEP_ILOSC";
                // Read with int.Parse, which throws on text that is not a whole number. Only
                // digits are safe to store here.
                ustawienie.Wartosc = "999";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_MAGAZYN";
                // Warehouse symbol copied unchanged into eLinker_ParametryZamowien.Magazyn.
                ustawienie.Wartosc = "MAG";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_KATEGORIA";
                ustawienie.Wartosc = "brak";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_BEZ_R_STATUS";
                ustawienie.Wartosc = "---";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_R_STATUS";
                ustawienie.Wartosc = "---";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_ZREAL_STATUS";
                ustawienie.Wartosc = "---";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_AUTO_DOD_TW";
                ustawienie.Wartosc = "1";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_ROZP_KH_ZAM";
                ustawienie.Wartosc = "Symbol";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_POMIN_BLEDNE";
                ustawienie.Wartosc = "0";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "STANY_MAGAZYN";
                // May hold several warehouse symbols joined by ";". The reader splits on that
                // character, so "MAG;MAG2" becomes the two-entry list MAG, MAG2.
                ustawienie.Wartosc = "MAG";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "STANY_POMNIEJSZ";
                // Parsed as an int. A value that does not parse becomes 0 rather than raising an
                // error.
                ustawienie.Wartosc = "0";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "STANY_DEAKTYWUJ_GDY_ZERO";
                ustawienie.Wartosc = "0";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "STANY_UWZGLEDNIAJ_REZERWACJE";
                ustawienie.Wartosc = "0";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                ustawienie = new Ustawienie();
                ustawienie.Nazwa = "ZAM_PW_ADV_STATUSY";
                ustawienie.Wartosc = "";
                UstawieniaGlobalne.db.Ustawienia.Add(ustawienie);
                if (OnPostepPrac != null) { OnPostepPrac(licznik++, ilosc); }

                // One SaveChanges inserts all the seeded rows together. If it fails, none of them
                // are stored, and the exception reaches the caller.
                UstawieniaGlobalne.db.SaveChanges();
            }
            else
            {
                // The reset path: every existing row is removed inside an explicit transaction,
                // and the table is then filled again with the defaults.
                if (czyWykasowacIstniejace)
                {
                    // Copies the rows into a separate list so the loop removes entities from a
                    // fixed list and does not enumerate the set it is changing.
                    List<Ustawienie> lista = new List<Ustawienie>(UstawieniaGlobalne.db.Ustawienia.ToList());

                    // The deletions are committed before the recursive call. A failure while
                    // reseeding therefore leaves an empty table, not the old rows.
                    using (var transakcja = UstawieniaGlobalne.db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var ustawienie in lista)
                            {
                                UstawieniaGlobalne.db.Ustawienia.Attach(ustawienie);
                                UstawieniaGlobalne.db.Ustawienia.Remove(ustawienie);
                            }

                            UstawieniaGlobalne.db.SaveChanges();

                            transakcja.Commit();
                        }
                        catch (Exception e)
                        {
                            // Undoes any deletions already sent to the database, so on failure the
                            // old rows stay in place, and the exception is passed on.
                            transakcja.Rollback();
                            throw (e);
                        }
                    }

                    // Passing false makes the recursion at most one level deep. If rows somehow
                    // remain, the second call throws instead of looping.
                    BudujTabeleUstawienia(false, nazwaBazy);
                }
                else { throw new Exception("Tabela Ustawienia nie jest pusta"); }
            }
        }

        /// <summary>
        /// Returns the newest shop-direction sync time among links whose last sync in that
        /// direction succeeded, or DateTime.MinValue when no link qualifies.
        /// </summary>
        public static DateTime OstatniaDataSynchronizacjiDoSklepu()
        {
            UstawieniaGlobalne.RefreshDB();
            // SQL Server sorts NULL as the lowest value, so in descending order a row with a date
            // comes first whenever at least one successful row has one.
            Powiazanie powiazanie = UstawieniaGlobalne.db.Powiazania.Where(p => p.OstatnieSyncEdoS_Status == true).OrderByDescending(p => p.OstatnieSyncEdoS).FirstOrDefault();
            if (powiazanie != null) { return powiazanie.OstatnieSyncEdoS.Value; }
            else { return DateTime.MinValue; }
        }

        /// <summary>
        /// The same lookup for the other sync direction, using the SdoE columns. It returns
        /// DateTime.MinValue when no link has a successful sync in that direction.
        /// </summary>
        public static DateTime OstatniaDataSynchronizacjiDoErp()
        {
            UstawieniaGlobalne.RefreshDB();
            Powiazanie powiazanie = UstawieniaGlobalne.db.Powiazania.Where(p => p.OstatnieSyncSdoE_Status == true).OrderByDescending(p => p.OstatnieSyncSdoE).FirstOrDefault();
            if (powiazanie != null) { return powiazanie.OstatnieSyncSdoE.Value; }
            else { return DateTime.MinValue; }
        }

        /// <summary>
        /// Reads the status-sync time saved by ZapiszDateSyncStatusow. When no row with that name
        /// exists, the fixed fallback date set on the next line is returned.
        /// </summary>
        public static DateTime PobierzDateSyncStatusow()
        {
            UstawieniaGlobalne.RefreshDB();
            DateTime defaultValue = new DateTime(1990, 1, 1);
            Ustawienie u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_DATA_SYNC_E_S")).FirstOrDefault();
            if (u != null)
            {
                // TryParse always writes its out argument. When the stored text cannot be parsed,
                // defaultValue becomes DateTime.MinValue, so the result is MinValue rather than
                // the fallback date.
                DateTime.TryParse(u.Wartosc, out defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Stores the current local time under ZAM_DATA_SYNC_E_S, creating the row if it is
        /// missing. Unlike the readers, it does not call RefreshDB first.
        /// </summary>
        public static void ZapiszDateSyncStatusow()
        {
            Ustawienie u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_DATA_SYNC_E_S")).FirstOrDefault();

            if (u != null)
            {
                // ToString uses the current culture, and PobierzDateSyncStatusow parses with the
                // current culture too. Both sides must therefore run under the same culture for
                // the value to round-trip.
                u.Wartosc = DateTime.Now.ToString();
                UstawieniaGlobalne.db.Entry(u).State = System.Data.Entity.EntityState.Modified;
            }
            else
            {
                u = new Ustawienie();
                u.Nazwa = "ZAM_DATA_SYNC_E_S";
                u.Wartosc = DateTime.Now.ToString();
                // Setting the state to Added attaches the new entity to the context, so the
                // SaveChanges below inserts it.
                UstawieniaGlobalne.db.Entry(u).State = System.Data.Entity.EntityState.Added;
            }

            try
            {
                // Save failures are swallowed. The caller gets no signal, and the changed or added
                // entity stays in the shared context with its pending state.
                UstawieniaGlobalne.db.SaveChanges();
            }
            catch (Exception)
            { }
        }

        #region Pobranie ustawień dla synchronizacji
        /// <summary>
        /// Copies the order-sync settings into the static eLinker_ParametryZamowien. Each field
        /// changes only when its row exists, otherwise it keeps its current value.
        /// </summary>
        public static void PobierzUstawieniaSyncZamowien()
        {
            UstawieniaGlobalne.RefreshDB();

            Ustawienie u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_MAGAZYN")).FirstOrDefault();
            if (u != null) { eLinker_ParametryZamowien.Magazyn = u.Wartosc; }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_KATEGORIA")).FirstOrDefault();
            if (u != null) { eLinker_ParametryZamowien.Kategoria = u.Wartosc; }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_AUTO_DOD_TW")).FirstOrDefault();
            // Only the exact text "1" gives true. Any other stored value, or "0", gives false.
            if (u != null) { eLinker_ParametryZamowien.DodajBrakujaceTowary = u.Wartosc == "1" ? true : false; }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_POMIN_BLEDNE")).FirstOrDefault();
            if (u != null) { eLinker_ParametryZamowien.PominBledneWczesniej = u.Wartosc == "1" ? true : false; }

            // ZAM_STATUS is not among the rows seeded by BudujTabeleUstawienia. On a fresh install
            // StatusZK therefore keeps its existing value until the row is added some other way.
            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZAM_STATUS")).FirstOrDefault();
            if (u != null) { eLinker_ParametryZamowien.StatusZK = u.Wartosc; }
        }

        /// <summary>
        /// Copies the stock-sync settings into the static eLinker_ParametryStanow. Settings whose
        /// rows are missing keep their current values.
        /// </summary>
        public static void PobierzUstawieniaSyncStanow()
        {
            UstawieniaGlobalne.RefreshDB();

            Ustawienie u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_MAGAZYN")).FirstOrDefault();
            // Split keeps empty entries. "MAG;" gives the two entries MAG and an empty string, and
            // an empty value gives a list with one empty string.
            if (u != null) { eLinker_ParametryStanow.Magazyny = u.Wartosc.Split(';').ToList(); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_POMNIEJSZ")).FirstOrDefault();
            if (u != null) 
            {
                int i = 0;
                // Example: "2" sets PomniejszStanO to 2, while "abc" or "1.5" sets it to 0.
                if (int.TryParse(u.Wartosc, out i))
                {
                    eLinker_ParametryStanow.PomniejszStanO = i;
                }
                else
                {
                    eLinker_ParametryStanow.PomniejszStanO = 0;
                }
            }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_DEAKTYWUJ_GDY_ZERO")).FirstOrDefault();
            if (u != null) { eLinker_ParametryStanow.DeaktywujProduktGdyStanZero = u.Wartosc == "1" ? true : false; }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_DEAKTYWUJ_GDY_ZERO")).FirstOrDefault();
            if (u != null) { eLinker_ParametryStanow.DeaktywujProduktGdyStanZero = u.Wartosc == "1" ? true : false; }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_UWZGLEDNIAJ_REZERWACJE")).FirstOrDefault();
            // The reservation flag is copied into NexoUstawienia as well, so both classes hold the
            // same value after this call.
            if (u != null) { eLinker_ParametryStanow.UwzgledniajRezerwacje = u.Wartosc == "1" ? true : false; NexoUstawienia.Stany_UwzgledniajRezerwacje = eLinker_ParametryStanow.UwzgledniajRezerwacje; }

            // STANY_POMIN_POWIAZANIA is not seeded either. Without the row, PominPowiazania keeps
            // its current value.
            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("STANY_POMIN_POWIAZANIA")).FirstOrDefault();
            if (u != null) { eLinker_ParametryStanow.PominPowiazania = (u.Wartosc == "1" ? true : false); }
        }

        /// <summary>
        /// Loads the product-mapping and price settings into eLinker_ParametryTowarow,
        /// NexoUstawienia and ShoperSharp.GlobalSettings. ceny is the list of price levels to
        /// resolve stored level names against, and it may be null.
        /// </summary>
        public static void PobierzSchematSyncTowarow(List<PoziomCenowy> ceny)
        {
            UstawieniaGlobalne.RefreshDB();

            // len is a fixed total for progress, and m counts calls starting from 1.
            int len = 22;
            int m = 1;

            EFields f = EFields.Brak;
            var u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_Symbol")).FirstOrDefault();
            if (u != null)
            {
                // f is shared by every lookup below, but it is only assigned to a target field
                // when TryParse succeeds. A failed parse therefore never writes a stale value.
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_Symbol = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_Nazwa")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_Nazwa = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_Opis")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_Opis = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_Charakterystyka")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_Charakterystyka = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_Uwagi")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_Uwagi = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_KodKreskowy")).FirstOrDefault();
            if (u != null)
            {
                // The row is named NEXO_TW_KodKreskowy, but its value is written to the
                // NEXO_TW_KodKreskowyPodstawowy field.
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW1")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW1 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW2")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW2 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW3")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW3 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW4")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW4 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW5")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW5 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW6")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW6 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW7")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW7 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("NEXO_TW_PW8")).FirstOrDefault();
            if (u != null)
            {
                if (Enum.TryParse(u.Wartosc, out f)) { eLinker_ParametryTowarow.NEXO_TW_PW8 = f; }
            }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("SKLEP_TW_CENA_SP")).FirstOrDefault();
            // A missing row, or a null ceny, selects a new PoziomCenowy(-1, "Podstawowy") built
            // here instead of an entry from the list.
            if (u != null && ceny != null)
            {
                // This assignment changes the tracked Ustawienie in the shared context. It is not
                // saved here, but a later SaveChanges on the same context would write it.
                if (u.Wartosc == "Detaliczna") { u.Wartosc = "Detaliczny"; } // stara nazwa - nowa
                // Names are compared exactly, case included. "detaliczny" would not match a level
                // named "Detaliczny".
                NexoUstawienia.PoziomCenSprzedazy = ceny.Where(c => c.Nazwa == u.Wartosc).FirstOrDefault();

                if (NexoUstawienia.PoziomCenSprzedazy == null)
                {
                    // If ceny has no level with ID -1 either, FirstOrDefault returns null and the
                    // sale price level stays null.
                    NexoUstawienia.PoziomCenSprzedazy = ceny.Where(x => x.ID == -1).FirstOrDefault();
                }
            }
            else { NexoUstawienia.PoziomCenSprzedazy = new PoziomCenowy(-1, "Podstawowy"); }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("SKLEP_TW_CENA_SP_HURT1")).FirstOrDefault();
            if (u != null && ceny != null)
            {
                if (u.Wartosc == "Detaliczna") { u.Wartosc = "Detaliczny"; } // stara nazwa - nowa
                NexoUstawienia.PoziomCenHurt1 = ceny.Where(c => c.Nazwa == u.Wartosc).FirstOrDefault();

                if (NexoUstawienia.PoziomCenHurt1 == null)
                {
                    NexoUstawienia.PoziomCenHurt1 = ceny.Where(x => x.ID == -1).FirstOrDefault();
                }
            }
            else { NexoUstawienia.PoziomCenHurt1 = new PoziomCenowy(-1, "Podstawowy"); }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("SKLEP_TW_CENA_SP_HURT2")).FirstOrDefault();
            if (u != null && ceny != null)
            {
                if (u.Wartosc == "Detaliczna") { u.Wartosc = "Detaliczny"; } // stara nazwa - nowa
                NexoUstawienia.PoziomCenHurt2 = ceny.Where(c => c.Nazwa == u.Wartosc).FirstOrDefault();

                if (NexoUstawienia.PoziomCenHurt2 == null)
                {
                    NexoUstawienia.PoziomCenHurt2 = ceny.Where(x => x.ID == -1).FirstOrDefault();
                }
            }
            else { NexoUstawienia.PoziomCenHurt2 = new PoziomCenowy(-1, "Podstawowy"); }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("SKLEP_TW_CENA_HURT")).FirstOrDefault();
            // Unlike the sale levels, there is no fallback to ID -1 here. A name that matches no
            // level leaves PoziomCenZakupu null, and only a missing row or a null ceny gives the
            // built-in level with ID 999.
            if (u != null && ceny != null)
            {
                NexoUstawienia.PoziomCenZakupu = ceny.Where(c => c.Nazwa == u.Wartosc).FirstOrDefault();
            }
            else { NexoUstawienia.PoziomCenZakupu = new PoziomCenowy(999, "Ewidencyjna"); }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ATRYBUTY_SEPARATOR")).FirstOrDefault();
            if (u != null) { NexoUstawienia.Towary_SeparatorAtrybutow = u.Wartosc; }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("CECHY_SEPARATOR")).FirstOrDefault();
            if (u != null) { NexoUstawienia.Towary_SeparatorCech = u.Wartosc; }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("ZDJECIA_SKLEP_ILOSC")).FirstOrDefault();
            // int.Parse throws on non-numeric text. That exception ends the method before the
            // remaining settings are read and before the last progress calls.
            if (u != null) { NexoUstawienia.Towary_ZDJECIA_MAX = int.Parse(u.Wartosc); ShoperSharp.GlobalSettings.MaxPhotos = int.Parse(u.Wartosc); }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }

            // Any value except "0" counts as true. When the row is missing, only NexoUstawienia is
            // set to true and ShoperSharp.GlobalSettings.PrzenosZnacznik keeps its current value.
            u = UstawieniaGlobalne.db.Ustawienia.Where(p => p.Nazwa.Equals("SYNC_ZNACZNIK_DOSKLEPU")).FirstOrDefault();
            if (u != null) { NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu = u.Wartosc == "0" ? false : true; ShoperSharp.GlobalSettings.PrzenosZnacznik = u.Wartosc == "0" ? false : true; }
            else { NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu = true; }
            if (OnPostepPrac != null) { OnPostepPrac(m++, len); }
        }
        #endregion

        /// <summary>
        /// Returns the shop category IDs of every link rule with the given Rodzaj and name value,
        /// in query order. Duplicates are kept, and the shared context is not refreshed first.
        /// </summary>
        public static List<int> JakieKategoriePowinny(string rodzaj, string wartosc)
        {
            List<int> kategoria = null;
            List<PowiazanieUstawienie> powiazanieUst = new List<PowiazanieUstawienie>(UstawieniaGlobalne.db.PowiazaniaUstawienia.Where(u => u.Rodzaj == rodzaj && u.Wartosc_Nazwa == wartosc).ToList());

            int ilosc = powiazanieUst.Count;

            // When nothing matches, the result stays null instead of an empty list, so callers
            // must check for null.
            if (powiazanieUst != null && ilosc > 0)
            {
                kategoria = new List<int>();
                int idx = 1;

                foreach (PowiazanieUstawienie powUst in powiazanieUst)
                {
                    kategoria.Add(powUst.ID_KatSklep);
                    // Example: two matching rules pointing at categories 5 and 7 give the list [5,
                    // 7] and progress calls (1, 2) then (2, 2).
                    OnPostepPrac?.Invoke(idx++, ilosc);
                }

            }

            return kategoria;
        }

        /// <summary>
        /// Returns the shop order IDs whose shop-to-ERP sync is marked as failed. The status column
        /// allows NULL, and rows with NULL are not included because NULL does not compare equal to
        /// false.
        /// </summary>
        public static List<int> Zamowienia_PobierzBledniePobrane()
        {
            return UstawieniaGlobalne.db.Zamowienia.Where(z => z.SyncSdoE_Status == false).Select(z => z.ID_Zam_Sklep).ToList();
        }

        /// <summary>
        /// Returns the shop order ID of the most recent order whose shop-to-ERP sync succeeded, or
        /// 0 when none has.
        /// </summary>
        public static int Zamowienia_OstatnieDobrzePobrane()
        {
            Zamowienie z = UstawieniaGlobalne.db.Zamowienia.Where(zz => zz.SyncSdoE_Status == true).OrderByDescending(zz => zz.SyncSdoE_Data).FirstOrDefault();
            if (z != null) { return z.ID_Zam_Sklep; }
            else { return 0; }
        }

        /// <summary>
        /// Deletes every link row. All rows are loaded into memory first, and the deletes are sent
        /// in one SaveChanges.
        /// </summary>
        public static void Powiazania_Czysc()
        {
            List<Powiazanie> listaDoUsuniecia = new List<Powiazanie>(UstawieniaGlobalne.db.Powiazania.ToList());
            UstawieniaGlobalne.db.Powiazania.RemoveRange(listaDoUsuniecia);
            UstawieniaGlobalne.db.SaveChanges();
        }

        /// <summary>
        /// Deletes every order row the same way, loading all rows and then saving the deletes in
        /// one SaveChanges.
        /// </summary>
        public static void Zamowienia_Czysc()
        {
            List<Zamowienie> listaDoUsuniecia = new List<Zamowienie>(UstawieniaGlobalne.db.Zamowienia.ToList());
            UstawieniaGlobalne.db.Zamowienia.RemoveRange(listaDoUsuniecia);
            UstawieniaGlobalne.db.SaveChanges();
        }

        /// <summary>
        /// Replaces the settings in the context with the given list. Nothing is saved here, so the
        /// caller must call SaveChanges on UstawieniaGlobalne.db for the change to reach the
        /// database.
        /// </summary>
        public static void WczytajListe(List<Ustawienie> lista)
        {
            // Passing the DbSet to RemoveRange enumerates it, which loads every stored row so each
            // can be marked for deletion.
            UstawieniaGlobalne.db.Ustawienia.RemoveRange(UstawieniaGlobalne.db.Ustawienia);
            UstawieniaGlobalne.db.Ustawienia.AddRange(lista);
        }

        /// <summary>
        /// Same replace-without-saving step for the link rows.
        /// </summary>
        public static void WczytajListe(List<Powiazanie> lista)
        {
            UstawieniaGlobalne.db.Powiazania.RemoveRange(UstawieniaGlobalne.db.Powiazania);
            UstawieniaGlobalne.db.Powiazania.AddRange(lista);
        }

        /// <summary>
        /// Same replace-without-saving step for the link rules.
        /// </summary>
        public static void WczytajListe(List<PowiazanieUstawienie> lista)
        {
            UstawieniaGlobalne.db.PowiazaniaUstawienia.RemoveRange(UstawieniaGlobalne.db.PowiazaniaUstawienia);
            UstawieniaGlobalne.db.PowiazaniaUstawienia.AddRange(lista);
        }

        /// <summary>
        /// Same replace-without-saving step for the order rows.
        /// </summary>
        public static void WczytajListe(List<Zamowienie> lista)
        {
            UstawieniaGlobalne.db.Zamowienia.RemoveRange(UstawieniaGlobalne.db.Zamowienia);
            UstawieniaGlobalne.db.Zamowienia.AddRange(lista);
        }

        /// <summary>
        /// Przygotowuje powiązania presty - erp
        /// </summary>
        public static void PrzygotujPowiazaniaErpPresta(List<PowiazanieUstawienie> listaUstawien = null, List<int> listaPrzeslana = null)
        {
            // The transaction is opened on the shared context, so every SaveChanges below runs
            // inside it and none of its changes are final until the Commit.
            var transakcja = UstawieniaGlobalne.db.Database.BeginTransaction();
            Exception blad = null;

            try
            {
                //najpierw pobieramy wszystkie powiazania
                if (listaUstawien == null) { listaUstawien = new List<PowiazanieUstawienie>(UstawieniaGlobalne.db.PowiazaniaUstawienia.ToList()); }
                // The -1 reset is saved at once, because the link lookup below queries the
                // database and would not see a reset made only on tracked entities.
                new List<Powiazanie>(UstawieniaGlobalne.db.Powiazania.ToList()).ForEach(a => { a.ID_Kat_Powinno = -1; });
                UstawieniaGlobalne.db.SaveChanges();

                int ilosc = listaUstawien.Count;

                // Collects every link created during this call.
                List<Powiazanie> dodaneEnumeratorem = new List<Powiazanie>();

                foreach (var powUst in listaUstawien)
                {
                    List<int> listaTw = new List<int>();
                    // Each rule type chooses which ERP item IDs the rule covers. The PW cases pass
                    // the field number and the rule's name value, while Cecha and Grupa pass the
                    // rule's ID value.
                    switch (powUst.Rodzaj)
                    {
                        case "Cecha":
                            listaTw = NexoHelper.Towary.PobierzZCecha(powUst.Wartosc_ID, listaPrzeslana);
                            break;
                        case "Grupa":
                            listaTw = NexoHelper.Towary.PobierzZGrupa(powUst.Wartosc_ID, listaPrzeslana);
                            break;
                        case "PW1":
                            listaTw = NexoHelper.Towary.PobierzZPW(1, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW2":
                            listaTw = NexoHelper.Towary.PobierzZPW(2, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW3":
                            listaTw = NexoHelper.Towary.PobierzZPW(3, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW4":
                            listaTw = NexoHelper.Towary.PobierzZPW(4, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW5":
                            listaTw = NexoHelper.Towary.PobierzZPW(5, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW6":
                            listaTw = NexoHelper.Towary.PobierzZPW(6, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW7":
                            listaTw = NexoHelper.Towary.PobierzZPW(7, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        case "PW8":
                            listaTw = NexoHelper.Towary.PobierzZPW(8, powUst.Wartosc_Nazwa, listaPrzeslana);
                            break;
                        // An unknown Rodzaj leaves listaTw empty, so the rule creates and updates
                        // no links.
                        default:
                            break;
                    }

                    for (int i = 0; i < listaTw.Count; i++)
                    {
                        int idTw = listaTw[i];
                        int idKat = powUst.ID_KatSklep;
                        // A link can be reused when it belongs to the same ERP item and either
                        // already targets this rule's category or is still unclaimed at -1.
                        // Example: item 42 matched by rules for categories 5 and 7 takes its
                        // existing -1 link for category 5, then gets a second, new link for
                        // category 7.
                        Powiazanie powiazanie = UstawieniaGlobalne.db.Powiazania.Where(p => p.ID_TW_ERP == idTw && (p.ID_Kat_Powinno == idKat || p.ID_Kat_Powinno == -1)).FirstOrDefault();

                        // Creating the link and saving it right away lets later lookups in this
                        // loop find it, because the lookup queries the database.
                        if (powiazanie == null)
                        {
                            powiazanie = PrzygotujPowiazanieNowe(powUst.ID_KatSklep, listaTw[i]);
                            dodaneEnumeratorem.Add(powiazanie);
                            UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
                            UstawieniaGlobalne.db.SaveChanges();
                        }
                        else
                        {
                            // Returns the same instance with its target category and ERP item set.
                            // The entity came from a query on this context, so it is already
                            // tracked before Attach is called.
                            powiazanie = PrzygotujPowiazanieIstniejace(powiazanie, powUst.ID_KatSklep, listaTw[i]);
                            UstawieniaGlobalne.db.Powiazania.Attach(powiazanie);
                            UstawieniaGlobalne.db.Entry(powiazanie).State = EntityState.Modified;
                            UstawieniaGlobalne.db.SaveChanges();

                            // For Cecha rules, the entity is reloaded from the database after
                            // saving, which replaces its tracked values with the stored ones.
                            if (powUst.Rodzaj == "Cecha") { UstawieniaGlobalne.db.Entry(powiazanie).Reload(); }
                        }
                        // The index starts at 0 and the count is the current rule's item count, so
                        // progress starts over for each rule and never reaches the total.
                        OnPostepPrac?.Invoke(i, listaTw.Count);
                    }
                }

                // Commits the reset to -1 and every create or update together. Links that no rule
                // claimed keep ID_Kat_Powinno at -1.
                transakcja.Commit();
            }
            catch (Exception Exc)
            {
                // Any exception rolls back every link change made in this call. The refresh below
                // still runs, then the exception is rethrown to the caller.
                transakcja.Rollback();
                blad = Exc;
            }
            finally
            {
                // Disposing in finally releases the transaction whether the work was committed or
                // rolled back.
                transakcja.Dispose();
            }

            // ZablokujBaze is cleared only for this refresh, then left as it was before the call.
            bool zablokowana = UstawieniaGlobalne.ZablokujBaze;
            UstawieniaGlobalne.ZablokujBaze = false;
            UstawieniaGlobalne.RefreshDB();
            UstawieniaGlobalne.ZablokujBaze = zablokowana;

            // blad is still null when the commit succeeded, so the method then returns normally.
            if (blad != null) { throw blad; }
        }

        /// <summary>
        /// Builds an unsaved link for one ERP item with only the target category known. The shop
        /// item ID and the current category start at -1.
        /// </summary>
        private static Powiazanie PrzygotujPowiazanieNowe(int noweIdKat, int idTw)
        {
            return new Powiazanie()
            {
                ID_Kat_Jest = -1,
                ID_Kat_Powinno = noweIdKat,
                ID_TW_Sklep = -1,
                ID_TW_ERP = idTw
            };
        }

        /// <summary>
        /// Changes the given tracked link in place and returns that same object. The caller still
        /// has to mark it modified and save it.
        /// </summary>
        private static Powiazanie PrzygotujPowiazanieIstniejace(Powiazanie powiazanie, int noweIdKat, int idTw)
        {
            powiazanie.ID_Kat_Powinno = noweIdKat;
            powiazanie.ID_TW_ERP = idTw;

            return powiazanie;
        }

        /// <summary>
        /// Returns the DDL run by Instaluj. The database name is bracket-escaped for the USE line,
        /// because the script sets QUOTED_IDENTIFIER OFF, which makes double quotes mean string
        /// literals rather than names.
        /// </summary>
        private static string PobierzSqlInstalacjiBazy(string nazwaBazy = "eLinker")
        {
            // The script drops the five program tables if they exist and recreates them with
            // identity primary keys and no foreign keys. Ustawienia keys are smallint, so that
            // table's identity can issue at most 32767 positive values.
            return @"
-- --------------------------------------------------
-- Entity Designer DDL Script for SQL Server 2005, 2008, 2012 and Azure
-- --------------------------------------------------
-- Date Created: 04/21/2015 10:58:33
-- Generated from EDMX file: F:\eLINKER\NEXO\eLinker\DbModel.edmx
-- --------------------------------------------------

SET QUOTED_IDENTIFIER OFF;

 USE [" + EscapujNazwe(nazwaBazy, "]") + @"];

IF SCHEMA_ID(N'dbo') IS NULL EXECUTE(N'CREATE SCHEMA [dbo]');


-- --------------------------------------------------
-- Dropping existing FOREIGN KEY constraints
-- --------------------------------------------------


-- --------------------------------------------------
-- Dropping existing tables
-- --------------------------------------------------

IF OBJECT_ID(N'[dbo].[PowiazaniaUstawienia]', 'U') IS NOT NULL
    DROP TABLE [dbo].[PowiazaniaUstawienia];

IF OBJECT_ID(N'[dbo].[Powiazania]', 'U') IS NOT NULL
    DROP TABLE [dbo].[Powiazania];

IF OBJECT_ID(N'[dbo].[Ustawienia]', 'U') IS NOT NULL
    DROP TABLE [dbo].[Ustawienia];

IF OBJECT_ID(N'[dbo].[ProfileSerwera]', 'U') IS NOT NULL
    DROP TABLE [dbo].[ProfileSerwera];

IF OBJECT_ID(N'[dbo].[Zamowienia]', 'U') IS NOT NULL
    DROP TABLE [dbo].[Zamowienia];


-- --------------------------------------------------
-- Creating all tables
-- --------------------------------------------------

-- Creating table 'PowiazaniaUstawienia'
CREATE TABLE [dbo].[PowiazaniaUstawienia] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_KatSklep] int  NOT NULL,
    [Wartosc_ID] int  NOT NULL,
    [Wartosc_Nazwa] nvarchar(255)  NOT NULL,
    [Rodzaj] nvarchar(255)  NOT NULL,
    [OstatniaZmiana] datetime  NOT NULL
);


-- Creating table 'Powiazania'
CREATE TABLE [dbo].[Powiazania] (
    [ID] bigint IDENTITY(1,1) NOT NULL,
    [ID_TW_Sklep] int  NOT NULL,
    [ID_TW_Sklep_Komb] int  NULL,
    [ID_TW_ERP] int  NOT NULL,
    [ID_Kat_Powinno] int  NOT NULL,
    [ID_Kat_Jest] int  NOT NULL,
    [OstatnieSyncSdoE] datetime  NULL,
    [OstatnieSyncEdoS] datetime  NULL,
    [OstatnieSyncSdoE_Status] bit  NOT NULL,
    [OstatnieSyncEdoS_Status] bit  NOT NULL,
    [OstatnieSyncStanow] datetime  NULL,
    [OstatnieSyncStanowStatus] bit  NOT NULL
);


-- Creating table 'Ustawienia'
CREATE TABLE [dbo].[Ustawienia] (
    [ID] smallint IDENTITY(1,1) NOT NULL,
    [Nazwa] nvarchar(max)  NOT NULL,
    [Wartosc] nvarchar(max)  NOT NULL
);


-- Creating table 'ProfileSerwera'
CREATE TABLE [dbo].[ProfileSerwera] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Parametr] nvarchar(max)  NOT NULL,
    [Wartosc] nvarchar(max)  NOT NULL
);


-- Creating table 'Zamowienia'
CREATE TABLE [dbo].[Zamowienia] (
    [ID] bigint IDENTITY(1,1) NOT NULL,
    [ID_Zam_Sklep] int  NOT NULL,
    [ID_Zam_ERP] int  NOT NULL,
    [SyncSdoE_Data] datetime  NULL,
    [SyncEdoS_Data] datetime  NULL,
    [SyncSdoE_Status] bit  NULL,
    [SyncEdoS_Status] bit  NULL
);


-- --------------------------------------------------
-- Creating all PRIMARY KEY constraints
-- --------------------------------------------------

-- Creating primary key on [ID] in table 'PowiazaniaUstawienia'
ALTER TABLE [dbo].[PowiazaniaUstawienia]
ADD CONSTRAINT [PK_PowiazaniaUstawienia]
    PRIMARY KEY CLUSTERED ([ID] ASC);


-- Creating primary key on [ID] in table 'Powiazania'
ALTER TABLE [dbo].[Powiazania]
ADD CONSTRAINT [PK_Powiazania]
    PRIMARY KEY CLUSTERED ([ID] ASC);


-- Creating primary key on [ID] in table 'Ustawienia'
ALTER TABLE [dbo].[Ustawienia]
ADD CONSTRAINT [PK_Ustawienia]
    PRIMARY KEY CLUSTERED ([ID] ASC);


-- Creating primary key on [ID] in table 'ProfileSerwera'
ALTER TABLE [dbo].[ProfileSerwera]
ADD CONSTRAINT [PK_ProfileSerwera]
    PRIMARY KEY CLUSTERED ([ID] ASC);


-- Creating primary key on [ID] in table 'Zamowienia'
ALTER TABLE [dbo].[Zamowienia]
ADD CONSTRAINT [PK_Zamowienia]
    PRIMARY KEY CLUSTERED ([ID] ASC);


-- --------------------------------------------------
-- Creating all FOREIGN KEY constraints
-- --------------------------------------------------

-- --------------------------------------------------
-- Script has ended
-- --------------------------------------------------
    ";
        }
    }
}
