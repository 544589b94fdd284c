using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using LinkerObjects;
using QuabeLia;
using Xunit;

// NexoHelper is static: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuabeLia.Tests
{
    /// <summary>
    /// Starts the engine on a new company of the nexo stand-in as the program does, and gathers
    /// what the helpers report.
    /// </summary>
    internal static class Nexo
    {
        public static readonly List<WiadomoscLoga> Logi = new List<WiadomoscLoga>();

        /// <summary>
        /// A loopback address with a port nothing listens on: nexo's SQL Server is absent.
        /// </summary>
        public static string Serwer()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "127.0.0.1," + port;
        }

        public static void Start()
        {
            NexoHelper.UruchomSfere(Serwer(), "Nexo_" + Guid.NewGuid().ToString("N"));
            NexoHelper.ZalogujOperatoraSfery("Szef", "");

            NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu = true;
            NexoUstawienia.Stany_UwzgledniajRezerwacje = false;
            NexoUstawienia.Zamowienia_Magazyn = "MAG";
            NexoUstawienia.Zamowienia_Kategoria = "";
            NexoUstawienia.PoziomCenSprzedazy = NexoHelper.Towary.PobierzNazwyCen()[0];

            Logi.Clear();
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.ProgressChanged += (s, e) =>
            {
                if (e.UserState is WiadomoscLoga w)
                {
                    Logi.Add(w);
                }
            };
            NexoHelper.Towary.Worker = worker;
            NexoHelper.Towary.OnPostepPracZOpisem += (i, n, opis) => { };
            NexoHelper.Zamowienia.Worker = worker;
            NexoHelper.Zamowienia.OnPostepPracZOpisem += (i, n, opis) => { };
        }

        public static LinkerProductBase Towar(string symbol, string nazwa, decimal cena)
        {
            return new LinkerProductBase { Reference = symbol, Name = nazwa, Unity = "szt.", TaxRate = 23, PriceSell = cena };
        }
    }
}
