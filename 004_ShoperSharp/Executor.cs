using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ShoperSharp.Responses;

namespace ShoperSharp
{
    /// <summary>
    /// Jedno zapytanie paczki bulk.
    /// </summary>
    internal class ZadanieBulk
    {
        public string id { get; set; }
        public string path { get; set; }
        public string method { get; set; }
        public object body { get; set; }
    }

    /// <summary>
    /// Wysyła wiele zapytań paczkami bulk (do 25 w jednym POST).
    /// </summary>
    public class Executor
    {
        public BackgroundWorker Worker { get; set; }
        public event PostepPracHandler OnPostepPrac;

        private readonly KlientRest klient;

        internal Executor(KlientRest klient)
        {
            this.klient = klient;
        }

        /// <summary>
        /// Zwraca opisy zapytań, które sklep odrzucił; przerwanie pracy Workera kończy wysyłkę.
        /// </summary>
        internal List<string> Wykonaj(List<ZadanieBulk> zadania)
        {
            List<string> bledy = new List<string>();
            for (int i = 0; i < zadania.Count; i += 25)
            {
                if (Worker?.CancellationPending == true)
                    break;
                BulkResponse odp = klient.Bulk(zadania.Skip(i).Take(25).ToList());
                foreach (BulkItemResponse z in odp.items.Where(z => z.code >= 400))
                    bledy.Add(z.id + ": " + z.code + " " + z.body);
                OnPostepPrac?.Invoke(System.Math.Min(i + 25, zadania.Count), zadania.Count, "Wysyłanie danych do sklepu");
            }
            return bledy;
        }
    }
}
