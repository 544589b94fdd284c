/*
 * Holds process-wide mutable state: shop connection settings, stored licence data, status flags,
 * the shared database context and brushes for error, warning and success colours. UstawEFeLinkera
 * must run before RefreshDB, because RefreshDB disposes db and rebuilds it from the builder that
 * UstawEFeLinkera creates. CzyWaznaLicencja checks the stored NIP, address and key against a fresh
 * answer from the licence service. Helpers also test for administrator rights and relaunch the
 * program elevated.
 */
using System;
using System.Data.SqlClient;
using eLinker;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Security.Principal;
using System.Windows.Shell;
using System.Diagnostics;
using System.Windows.Threading;
using ShoperSharp;

/// <summary>
/// Description of UstawieniaGlobalne.
/// </summary>
public static class UstawieniaGlobalne
{
    public static bool Demo = true;
    /// <summary>
    /// This version string is sent with every log entry.
    /// </summary>
    public const String Wersja = "2.4.5"; //Zmienna z Wersją aplikacji

    /// <summary>
    /// The shop address is also the address used in the licence check.
    /// </summary>
    public static String ShopBaseUrl = "";
    public static String ShopApiUser = "";
    public static String ShopApiPass = "";

    public static String LicencjaNIP = "";
    public static String LicencjaKlucz = "";
    public static String LicencjaAdresWWW = "";


    public static bool NexoDostosowane = false;
    public static bool NexoUruchomione = false;
    public static EStatusPolaczeniaShoper StatusPolaczeniaShoper = EStatusPolaczeniaShoper.Niepolaczony;

    public static Boolean eLinkerZainstalowany = false;

    /// <summary>
    /// Every call to UstawEFeLinkera or RefreshDB replaces this shared context, so a reference
    /// taken earlier points at a disposed context after RefreshDB.
    /// </summary>
    public static DBeLinker db = null;

    public static System.Windows.Media.Brush KolorBledu = new SolidColorBrush(Color.FromArgb(255, 211, 5, 5));
    public static System.Windows.Media.Brush KolorOstrzezenia = new SolidColorBrush(Color.FromArgb(255, 241, 147, 9));
    public static System.Windows.Media.Brush KolorSukces = new SolidColorBrush(Color.FromArgb(255, 8, 139, 32));

    /// <summary>
    /// While true, RefreshDB leaves db unchanged.
    /// </summary>
    public static Boolean ZablokujBaze = false;

    public static void RefreshDB()
    {
        if (!ZablokujBaze)
        {
            // If UstawEFeLinkera has not run yet, db and EntityBuilder are null here and this
            // throws.
            db.Dispose();
            db = new DBeLinker(EntityBuilder.ConnectionString);
        }
    }

    private static SqlConnectionStringBuilder SqlConnString = null;
    private static System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder EntityBuilder = null;
    /// <summary>
    /// Nadpisuje połacznenie do bazy danych oraz obiekt db
    /// </summary>
    /// <param name="sqlConnString"></param>
    /// <param name="nazwaBazy"></param>
    public static void UstawEFeLinkera(SqlConnectionStringBuilder sqlConnString, String nazwaBazy = "eLinker")
    {
        SqlConnString = sqlConnString;
        // This sets the catalog on the caller's own builder object, with "eLinker" as the default
        // name.
        SqlConnString.InitialCatalog = nazwaBazy;
        EntityBuilder = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder();
        EntityBuilder.Provider = "System.Data.SqlClient";
        EntityBuilder.ProviderConnectionString = SqlConnString.ConnectionString;
        // These resource names must match the model embedded in the assembly, or creating the
        // context fails.
        EntityBuilder.Metadata = "res://*/DbModel.csdl|res://*/DbModel.ssdl|res://*/DbModel.msl";
        db = new DBeLinker(EntityBuilder.ConnectionString);
    }

    public static ShoperHelper ShoperHelper = null;

    /// <summary>
    /// Metoda sprawdza czy proces ma uprawnienia administratora
    /// </summary>
    public static bool IsAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Metoda restartuje proces z uprawnienia administratora
    /// </summary>
    public static void ElevateApp()
    {
        // Restarts the current executable with the "dostosuj" argument through the "runas" verb,
        // which works only with shell execute; if the user refuses elevation, Process.Start throws
        // and the shutdown below is never reached.
        RunAsElevated(Environment.ProcessPath, "dostosuj", true);
        // Waits one second before closing this instance.
        System.Threading.Thread.Sleep(1000);
        Application.Current.Shutdown();
    }



    private static Process RunAsElevated(string path, string args = "", bool UseShellExecute = true)
    {
        var startInfo = new ProcessStartInfo(path)
        {
            UseShellExecute = UseShellExecute,
            Verb = "runas",
            Arguments = args,
            RedirectStandardError = UseShellExecute ? false : true,
            RedirectStandardOutput = UseShellExecute ? false : true
        };

        return Process.Start(startInfo);
    }


    public static bool DEBUG_MODE = false;


    /// <summary>
    /// Metoda sprawdza czy licencja jest zablokowana, oraz czy pasuje do wersji programu
    /// </summary>
    public static bool CzyWaznaLicencja()
    {
        Licencja licencja;
        try
        {
            licencja = ApiZenrilor.PobierzLicencje(LicencjaNIP, ShopBaseUrl);
            // Valid only when the returned key is non-empty, equals the stored key, has not
            // expired and is not blocked; any network or parsing exception counts as invalid.
            if (licencja.Klucz != null && licencja.Klucz != "" && licencja.Klucz == LicencjaKlucz && licencja.WaznaDo >= DateTime.Now && !licencja.Zablokowana)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }


    public static Window MainWindowRef = null;
}
