// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): business objects, their save and
// their validation errors, over in-memory data.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.Validation;

namespace InsERT.Mox.ObiektyBiznesowe
{
    public interface IObiektBiznesowy : IDisposable
    {
        bool Zapisz();
    }

    /// <summary>
    /// Edits the stored entity in place; a new entity joins the data only on its first valid save.
    /// </summary>
    internal abstract class ObiektBiznesowy<E> : IObiektBiznesowy, IBusinessObject, IGetUnitOfWork where E : Encja
    {
        internal readonly Baza Baza;
        private readonly List<E> lista;
        private bool zwolniony;
        private List<BladDanych> bledy = new List<BladDanych>();

        protected ObiektBiznesowy(Baza baza, List<E> lista, E dane)
        {
            Baza = baza;
            this.lista = lista;
            Dane = dane;
        }

        public E Dane { get; }

        public bool Zapisz()
        {
            if (zwolniony)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            bledy = new List<BladDanych>();
            Waliduj(bledy);
            if (bledy.Count > 0)
            {
                return false;
            }
            // A new entity takes its Id from Baza.NoweId and is only added to the in-memory list,
            // whereas nexo writes the object to its SQL Server database on save.
            if (!lista.Contains(Dane))
            {
                Dane.Id = Baza.NoweId(typeof(E));
                PrzedDodaniem();
                lista.Add(Dane);
            }
            PoZapisie();
            return true;
        }

        protected virtual void Waliduj(List<BladDanych> bledy)
        {
        }

        protected virtual void PrzedDodaniem()
        {
        }

        protected virtual void PoZapisie()
        {
        }

        protected static void Wymagane(List<BladDanych> bledy, string pole, string wartosc)
        {
            if (string.IsNullOrWhiteSpace(wartosc))
            {
                bledy.Add(new BladDanych(pole, "Pole " + pole + " jest wymagane."));
            }
        }

        protected void Unikalne(List<BladDanych> bledy, string pole, Func<E, string> wartosc)
        {
            string w = wartosc(Dane);
            if (w != null && lista.Any(e => !ReferenceEquals(e, Dane) && string.Equals(wartosc(e), w, StringComparison.OrdinalIgnoreCase)))
            {
                bledy.Add(new BladDanych(pole, "Wartość " + w + " pola " + pole + " już istnieje."));
            }
        }

        public void Dispose()
        {
            zwolniony = true;
        }

        public IEnumerable<ITypedDataErrorInfo> InvalidData
        {
            get { return bledy.Count == 0 ? new ITypedDataErrorInfo[0] : new ITypedDataErrorInfo[] { new BledyEncji(bledy) }; }
        }

        public IUnitOfWork UnitOfWork
        {
            get { return new JednostkaPracy(this); }
        }
    }

    internal class BladDanych : IDataError
    {
        private readonly string opis;

        public BladDanych(string pole, string opis)
        {
            Pole = pole;
            this.opis = opis;
        }

        public string Pole { get; }

        public override string ToString()
        {
            return opis;
        }
    }

    internal class BledyEncji : ITypedDataErrorInfo
    {
        private readonly List<BladDanych> bledy;

        public BledyEncji(List<BladDanych> bledy)
        {
            this.bledy = bledy;
        }

        public IEnumerable<IDataError> Errors
        {
            get { return new IDataError[0]; }
        }

        public IEnumerable<IGrouping<string, IDataError>> MemberErrors
        {
            get { return bledy.GroupBy(b => b.Pole, b => (IDataError)b).ToList(); }
        }
    }

    internal class JednostkaPracy : IUnitOfWork
    {
        public JednostkaPracy(object uczestnik)
        {
            Participants = new[] { uczestnik };
        }

        public IEnumerable<object> Participants { get; }
    }
}

namespace InsERT.Mox.BusinessObjects
{
    public interface IBusinessObject
    {
        IEnumerable<ITypedDataErrorInfo> InvalidData { get; }
    }

    public interface IGetUnitOfWork
    {
        IUnitOfWork UnitOfWork { get; }
    }

    public interface IUnitOfWork
    {
        IEnumerable<object> Participants { get; }
    }
}

namespace InsERT.Mox.Validation
{
    public interface IDataError
    {
    }

    public interface ITypedDataErrorInfo
    {
        IEnumerable<IDataError> Errors { get; }

        IEnumerable<IGrouping<string, IDataError>> MemberErrors { get; }
    }
}
