// Stand-in of a Shoper web shop for a run by hand:
//   dotnet run --project stubs/ShoperShop -- --urls http://127.0.0.1:PORT [dane.json]
// Without a data file it loads sklep.json (sample shop data) from beside the program.
using System;
using System.IO;

namespace ShoperShop
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            string plik = Path.Combine(AppContext.BaseDirectory, "sklep.json");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    url = args[++i];
                else
                    plik = args[i];
            }
            SklepShoper sklep = new SklepShoper(File.ReadAllText(plik));
            Console.WriteLine("Sklep Shoper (stand-in): " + sklep.Start(url) + "/webapi/rest, dane: " + plik + ". Ctrl+C kończy.");
            sklep.CzekajNaZamkniecie();
            sklep.Stop();
        }
    }
}
