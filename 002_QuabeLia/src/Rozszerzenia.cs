/*
 * Extension methods that collect validation errors from nexo business objects into the shared
 * static string bledy, which getBledy returns and clears. The IObiektBiznesowy overload reports
 * the object itself and every other participant in its unit of work. IleCyfr counts decimal
 * digits.
 */
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Validation;
using System;
using System.Linq;

/// rozszerzenia do wkedła
namespace QuabeLia
{
    public static class Rozszerzenia
    {
        public static string bledy = "";
        /// <summary>
        /// Always returns true; the errors go into bledy.
        /// </summary>
        internal static bool WypiszBledy(this IObiektBiznesowy obiektBiznesowy)
        {
            ((IBusinessObject)obiektBiznesowy).WypiszBledy();
            // Skips the object itself, because the line above already reported it.
            foreach (IBusinessObject bo in ((IGetUnitOfWork)obiektBiznesowy).UnitOfWork.Participants.OfType<IBusinessObject>()
                .Where(bo => bo != obiektBiznesowy))
            {
                bo.WypiszBledy();
            }
            return true;
        }
        internal static bool WypiszBledy(this IBusinessObject obiektBiznesowy)
        {
            if (obiektBiznesowy != null)
            {
                foreach (ITypedDataErrorInfo encjaZBledami in obiektBiznesowy.InvalidData)
                {
                    foreach (IDataError blad in encjaZBledami.Errors)
                    {
                        // Entries are appended with no separator between one error and the next.
                        bledy += blad.ToString();
                        bledy += " na encjach:" + encjaZBledami.GetType().Name;
                    }
                    foreach (var grupa in encjaZBledami.MemberErrors)
                    {
                        bledy += grupa.Key.ToString();
                        bledy += "\nNa polach: ";
                        bledy += string.Join(", ", grupa.Select(b => $"{encjaZBledami.GetType().Name}: {b}"));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the text and resets it, so errors build up across calls until this is read.
        /// </summary>
        internal static string getBledy()
        {
            String b = bledy.ToString();
            bledy = "";
            return b;
        }

        /// <summary>
        /// Counts decimal digits by repeated division: 12345 gives 5, 0 gives 0, and -45 goes -4,
        /// 0, giving 2.
        /// </summary>
        internal static int IleCyfr(int liczba)
        {
            int i = 0;

            while (liczba!=0)
            {
                liczba = liczba / 10;
                i++;
            }

            return i;
        }

    }
}
