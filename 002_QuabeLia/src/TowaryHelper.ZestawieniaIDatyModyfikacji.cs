/*
 * Gathers distinct manufacturers, units, suppliers, features and attributes from lists of linker
 * products, links properties to assortment features, and reads assortment modification dates from
 * the database. The list collectors share one loop shape: they walk each product and then its
 * combinations, check `Worker` for cancellation before each product, and report progress through
 * `OnPostepPracZOpisem` after it. The manufacturer, unit and supplier collectors drop duplicates
 * ignoring case. The date lookups find an assortment or a model by Id or by the product's
 * `Reference` and return its header change date, with `DateTime.MinValue` meaning nothing was
 * found.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using System.Data.Common;
using InsERT.Mox.DatabaseAccess;
using QuabeLia.eLinkerSupport;

namespace QuabeLia
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Finds a property by name ignoring case, or creates and saves one using the name as both
        /// `Symbol` and `Nazwa`. When a value is given, it then finds or creates a feature with
        /// that name and links it to the property. Returns the property entity re-read by Id. A
        /// failed save of either object prints its errors, disposes it and throws.
        /// </summary>
        private Wlasciwosc Uzupelnij_Wlasciwosc( EltarelWlasciwosc preWlasciwosc )
        {
            IWlasciwosc targWlasc = null;
            if( !string.IsNullOrWhiteSpace( preWlasciwosc.NazwaWlasciwosci ) )
            {
                // Both sides are lowercased, so "Kolor" finds an existing "KOLOR". If several
                // names differ only by case, the first one returned is used.
                var znalezionaWlasciwosc = managerWlasciwosci.Dane.Wszystkie().Where( w => w.Nazwa.ToLower() == preWlasciwosc.NazwaWlasciwosci.ToLower() )?.FirstOrDefault();
                if( znalezionaWlasciwosc != null )
                {
                    // `Znajdz` opens an object for the found entity, so both branches leave
                    // `targWlasc` as an `IWlasciwosc` that is disposed at the end of the method.
                    targWlasc = managerWlasciwosci.Znajdz( znalezionaWlasciwosc );
                }
                else
                {
                    targWlasc = managerWlasciwosci.Utworz();
                    targWlasc.Dane.Symbol = preWlasciwosc.NazwaWlasciwosci;
                    targWlasc.Dane.Nazwa = preWlasciwosc.NazwaWlasciwosci;
                    if( !targWlasc.Zapisz() )
                    {
                        targWlasc.WypiszBledy();
                        targWlasc.Dispose();
                        throw new Exception( "Błąd podczas dodawania właściwości modelu " + preWlasciwosc.NazwaWlasciwosci + ": " + Rozszerzenia.getBledy() );
                    }
                }
            }
            else
            {
                // Without a name there is no property to link a feature to.
                return null;
            }

            // A blank value skips the feature step entirely; the property is still returned.
            if( !String.IsNullOrWhiteSpace( preWlasciwosc.WartoscWlasciwosci ) )
            {
                var szukanaCecha = managerCech.Dane.Wszystkie().Where( c => c.Nazwa.ToLower() == preWlasciwosc.WartoscWlasciwosci.ToLower() )?.FirstOrDefault();
                ICechaAsortymentu nowaCecha = null;
                if( szukanaCecha == null )
                {
                    try
                    {
                        // The `using` block disposes the creation object. After a successful save
                        // the feature is read again by name, so `szukanaCecha` holds the stored
                        // entity with its Id.
                        using( nowaCecha = managerCech.Utworz() )
                        {
                            nowaCecha.Dane.Nazwa = preWlasciwosc.WartoscWlasciwosci;
                            if( nowaCecha.Zapisz() )
                            {
                                szukanaCecha = managerCech.Dane.Wszystkie().Where( c => c.Nazwa.ToLower() == preWlasciwosc.WartoscWlasciwosci.ToLower() )?.FirstOrDefault();
                            }
                            else
                            {
                                nowaCecha.WypiszBledy();
                                throw new Exception( Rozszerzenia.getBledy() );
                            }
                        }

                    }
                    catch( Exception e )
                    {
                        // Both a failed save and any other error while creating the feature end
                        // here. Only the message is carried into the new exception.
                        throw new Exception( "Dodawanie cechy niepowiodło się: " + e.Message );
                    }

                }
                // `nowaCecha` now points to a newly opened object for the found or just-created
                // feature. The object from the `using` block is already disposed at this point.
                nowaCecha = managerCech.Znajdz( szukanaCecha );
                // The link is added only when the property's `CechyAsortymentu` does not already
                // hold this feature Id, so repeated calls with the same pair add no duplicate. The
                // link is made on the feature side, through its `Wlasciwosci` collection, and
                // saved through the feature.
                if( !targWlasc.Dane.CechyAsortymentu.Any( c => c.Id == szukanaCecha.Id ) )
                {
                    try
                    {
                        nowaCecha.Dane.Wlasciwosci.Add( targWlasc.Dane );
                    }
                    catch( Exception e )
                    {
                        throw new Exception( "Błąd podczas dodawania cechy do właściwości " + preWlasciwosc.WartoscWlasciwosci + ": " + e.Message );
                    }
                    if( !nowaCecha.Zapisz() )
                    {
                        nowaCecha.WypiszBledy();
                        nowaCecha.Dispose();
                        throw new Exception( "Błąd podczas zapisywania właściwości modelu " + preWlasciwosc.WartoscWlasciwosci + ": " + Rozszerzenia.getBledy() );
                    }
                }
                // Runs whether or not a link was added, so the feature object is disposed on every
                // path that does not throw.
                nowaCecha?.Dispose();
            }
            // The entity is read by Id before `targWlasc` is disposed. The caller therefore gets a
            // data entity rather than the editing object.
            var nowaWlasciwosc = managerWlasciwosci.Dane.Wszystkie().Where( w => w.Id == targWlasc.Dane.Id ).FirstOrDefault();
            targWlasc?.Dispose();
            return nowaWlasciwosc;
        }

        /// <summary>
        /// Returns the distinct manufacturer names, keeping the first spelling seen. For example,
        /// "ACME" followed by "acme" gives ["ACME"]. A product's combinations are scanned only when
        /// the product itself has a non-blank manufacturer name.
        /// </summary>
        public List<string> PobierzWszystkichProducentow( List<LinkerProduct> listaTw )
        {
            List<string> listaProducentow = new List<string>();
            for( int tw = 0; tw < listaTw.Count; tw++ )
            {
                // Cancellation is checked before each product. Breaking out returns the names
                // collected so far.
                if( Worker?.CancellationPending ?? false )
                {
                    break;
                }
                var linkTw = listaTw[tw];
                if( !String.IsNullOrWhiteSpace( linkTw.ProductData?.ManufacturerName ) )
                {
                    // A linear search of the list, so each check costs more as the number of
                    // distinct names grows.
                    if( listaProducentow.Where( p => p.ToLower() == linkTw.ProductData.ManufacturerName.ToLower() ).FirstOrDefault() == null )
                    {
                        listaProducentow.Add( listaTw[tw].ProductData.ManufacturerName );
                    }

                    for(int comb =0; comb < listaTw[tw].Combinations.Count; comb++ )
                    {
                        var linkComb = listaTw[tw].Combinations[comb];
                        if( !String.IsNullOrWhiteSpace( linkComb.ProductData.ManufacturerName ) )
                        {
                            if( listaProducentow.Where( p => p.ToLower() == linkComb.ProductData.ManufacturerName.ToLower() ).FirstOrDefault() == null )
                            {
                                listaProducentow.Add( linkComb.ProductData.ManufacturerName );
                            }
                        }
                    }
                }

                // Progress is reported as (items done, total, label). After the third of ten
                // products this is (3, 10, ...).
                OnPostepPracZOpisem?.Invoke( tw + 1, listaTw.Count, "Pobieranie producentów" );
            }
            return listaProducentow;
        }

        /// <summary>
        /// Collects distinct unit names from every product and every combination, ignoring case.
        /// Unlike the manufacturer collector, combinations are scanned whether or not the product
        /// has a unit. `Unity` is lowercased without a null check, so every product and combination
        /// must carry a non-null value.
        /// </summary>
        public List<string> PobierzWszystkieNazwyJM( List<LinkerProduct> listaTw )
        {
            List<string> listaJM = new List<string>();
            LinkerProduct linkTw;
            LinkerProductCombination linkComb;
            for( int tw = 0; tw < listaTw.Count; tw++ )
            {
                if( Worker?.CancellationPending ?? false )
                {
                    break;
                }
                linkTw = listaTw[tw];
                // The duplicate test runs first; an empty unit passes it but is then skipped by
                // the check below. Whitespace-only names are not skipped.
                if( listaJM.Where( p => p.ToLower() == linkTw.ProductData.Unity.ToLower() ).FirstOrDefault() == null )
                {
                    if( listaTw[tw].ProductData.Unity != "" )
                    {
                        listaJM.Add( listaTw[tw].ProductData.Unity );
                    }
                }
                for( int comb = 0; comb < listaTw[tw].Combinations.Count; comb++ )
                {
                    linkComb = listaTw[tw].Combinations[comb];
                    if( listaJM.Where( p => p.ToLower() == linkComb.ProductData.Unity.ToLower() ).FirstOrDefault() == null )
                    {
                        if( listaTw[tw].Combinations[comb].ProductData.Unity != "" )
                        {
                            listaJM.Add( listaTw[tw].Combinations[comb].ProductData.Unity );
                        }
                    }
                }
                OnPostepPracZOpisem?.Invoke( tw + 1, listaTw.Count, "Pobieranie jednostek miar" );
            }
            return listaJM;
        }

        /// <summary>
        /// Same pattern as the unit collector, applied to `SupplierName`. A non-null name is
        /// required on each product and combination, and only the exact empty string is skipped.
        /// </summary>
        public List<string> PobierzWszystkichDostawcow( List<LinkerProduct> listaTw )
        {
            List<string> listaDostawcow = new List<string>();
            for( int tw = 0; tw < listaTw.Count; tw++ )
            {
                if( Worker?.CancellationPending ?? false )
                {
                    break;
                }
                var linkTw = listaTw[tw];
                if( listaDostawcow.Where( p => p.ToLower() == linkTw.ProductData.SupplierName.ToLower() ).FirstOrDefault() == null )
                {
                    if( listaTw[tw].ProductData.SupplierName != "" )
                    {
                        listaDostawcow.Add( listaTw[tw].ProductData.SupplierName );
                    }
                }

                for(int comb = 0; comb < listaTw[tw].Combinations.Count; comb++ )
                {
                    var linkComb = listaTw[tw].Combinations[comb];
                    if( listaDostawcow.Where( p => p.ToLower() == linkComb.ProductData.SupplierName.ToLower() ).FirstOrDefault() == null )
                    {
                        if( listaTw[tw].Combinations[comb].ProductData.SupplierName != "" )
                        {
                            listaDostawcow.Add( listaTw[tw].Combinations[comb].ProductData.SupplierName );
                        }
                    }
                }

                OnPostepPracZOpisem?.Invoke( tw + 1, listaTw.Count, "Pobieranie dostawców" );
            }
            return listaDostawcow;
        }

        /// <summary>
        /// Returns nothing; the result is left in `ListaWszystkichCech`, which is reset at the
        /// start of each call. `Union` keeps the first occurrence of each item under the default
        /// equality of `ProductFeatureForDescription`. It also drops duplicates that occur inside a
        /// single product's list.
        /// </summary>
        public void PobierzWszystkieCechy( List<LinkerProduct> listaTw )
        {
            ListaWszystkichCech = new List<ProductFeatureForDescription>();
            for( int tw = 0; tw < listaTw.Count; tw++ )
            {
                if( Worker?.CancellationPending ?? false )
                {
                    break;
                }

                // Each `Union` builds a new list, so the field is replaced once for the product
                // and once more for each of its combinations.
                ListaWszystkichCech = ListaWszystkichCech.Union( listaTw[tw].ProductData.FeaturesForDescription )?.ToList();
                for( int wariant = 0; wariant < listaTw[tw].Combinations.Count; wariant++ )
                {
                    ListaWszystkichCech = ListaWszystkichCech.Union( listaTw[tw].Combinations[wariant].ProductData.FeaturesForDescription )?.ToList();
                }
                OnPostepPracZOpisem?.Invoke( tw + 1, listaTw.Count, "Pobieranie cech" );
            }
        }

        /// <summary>
        /// Same as the feature collector but over `FeaturesForOrder`, and it returns the list
        /// instead of storing it.
        /// </summary>
        public List<ProductFeatureForOrder> PobierzWszystkieAtrybuty( List<LinkerProduct> listaTw )
        {
            List<ProductFeatureForOrder> listaWszystkichAtrybutow = new List<ProductFeatureForOrder>();
            for( int tw = 0; tw < listaTw.Count; tw++ )
            {
                if( Worker?.CancellationPending ?? false )
                {
                    break;
                }

                listaWszystkichAtrybutow = listaWszystkichAtrybutow.Union( listaTw[tw].ProductData.FeaturesForOrder )?.ToList();
                for( int wariant = 0; wariant < listaTw[tw].Combinations.Count; wariant++ )
                {
                    listaWszystkichAtrybutow = listaWszystkichAtrybutow.Union( listaTw[tw].Combinations[wariant].ProductData.FeaturesForOrder )?.ToList();
                }
                OnPostepPracZOpisem?.Invoke( tw + 1, listaTw.Count, "Pobieranie atrybutów" );
            }
            return listaWszystkichAtrybutow;
        }

        /// <summary>
        /// Looks up an assortment by Id and returns its name, or an empty string when none matches.
        /// </summary>
        public String PobierzNazwe( int idAsortymentu )
        {
            Asortyment asor = Sfera.PodajObiektTypu<IAsortymenty>().Dane.Wszystkie().Where( a => a.Id == idAsortymentu ).FirstOrDefault();
            if( asor != null )
                return asor.Nazwa;
            return "";
        }

        /// <summary>
        /// Returns the Ids of the assortments that carry the given feature. When `listaPrzeslana`
        /// is given, the result is cut down to Ids that are also in it: a feature on 1, 2 and 3
        /// with the list [2, 5] gives [2]. This lets results from `PobierzZGrupa` be narrowed
        /// further. A null list means no filter, but an empty list gives an empty result. An
        /// unknown feature Id also gives an empty list.
        /// </summary>
        public List<int> PobierzZCecha( int idCechy, List<int> listaPrzeslana =null )
        {
            CechaAsortymentu cecha = managerCech.Dane.Wszystkie().Where( ca => ca.Id == idCechy ).FirstOrDefault();
            List<int> listaAsor = new List<int>();
            if( cecha != null )
            {
                var asortymenty = cecha.Asortymenty;
                if( listaPrzeslana == null )
                {
                    listaAsor = asortymenty.Select( t => t.Id ).ToList();
                }
                else
                {
                    listaAsor =  asortymenty.Where( asor => listaPrzeslana.Contains( asor.Id ) ).Select( t => t.Id ).ToList();
                }
            }
            return listaAsor;
        }

        /// <summary>
        /// Same as `PobierzZCecha`, but for the assortments of a group. The result can likewise be
        /// passed in as `listaPrzeslana` to narrow another call.
        /// </summary>
        public List<int> PobierzZGrupa( int idGrupy, List<int> listaPrzeslana = null )
        {
            var grupa = managerGrup.Dane.Wszystkie().Where( g => g.Id == idGrupy ).FirstOrDefault();
            List<int> listaAsor = new List<int>();
            if( grupa != null )
            {
                var asortymenty = grupa.Asortymenty;
                if( listaPrzeslana == null )
                {
                    listaAsor = asortymenty.Select( t => t.Id ).ToList();
                }
                else
                {
                    listaAsor = asortymenty.Where( asor => listaPrzeslana.Contains( asor.Id ) ).Select( t => t.Id ).ToList();
                }
            }
            return listaAsor;
        }

        /// <summary>
        /// Returns the newest header change date among the given assortment Ids, read with a direct
        /// SQL query. The result starts as `DateTime.Now` and stays so if the query throws. It is
        /// `NajstarszaData` when no row matches.
        /// </summary>
        public DateTime OstatniaDataModyfikacji( List<int> idiki )
        {
            DateTime ostatnia = DateTime.Now;
            using( DbConnection polaczenie = Sfera.PodajObiektTypu<IDbConnectionFactory>().CreateConnection( DbConnectionFlags.Write | DbConnectionFlags.AutoOpenConnection ) )
            {
                // The Ids are joined with commas, so [4, 7] becomes "IN (4,7)".
                string sql = "SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Asortymenty WHERE ID IN (" + String.Join( ",", idiki ) + ") ORDER BY Naglowek_Zmieniono DESC;";
                try
                {
                    using( DbCommand command = polaczenie.CreateCommand() )
                    {
                        command.CommandText = sql;
                        polaczenie.Open();
                        using( DbDataReader reader = command.ExecuteReader() )
                        {
                            if( reader.HasRows )
                            {
                                while( reader.Read() )
                                {
                                    // Rows are sorted newest first, so only the first row (the
                                    // most recent change) is read.
                                    // The change column holds an offset date, read as local time.
                                    ostatnia = reader[ 0 ] is DateTimeOffset zmieniono ? zmieniono.LocalDateTime : ( ( DateTime ) reader[ 0 ] );
                                    break;
                                }
                            }
                            else
                            {
                                // No matching assortment falls back to the `NajstarszaData` field
                                // rather than to the current time.
                                ostatnia = NajstarszaData;
                            }
                        }
                    }
                }
                catch( Exception e )
                {
                    // The error is only written to the console. The method still returns, giving
                    // `DateTime.Now`.
                    Console.WriteLine( "Wystąpił problem:\n{0}", e.Message );
                }
            }

            return ostatnia;
        }

        /// <summary>
        /// Returns the header change date of one assortment, or `DateTime.MinValue` when the Id is
        /// not positive or not found. It takes `.DateTime`, the clock time of the stored offset,
        /// whereas the lookups below convert to local time.
        /// </summary>
        public DateTime NajstarszaDataModyfikacji( int idAsor )
        {
            DateTime najstarszaDataModyfikacji = DateTime.MinValue;
            if( idAsor > 0 )
            {
                Asortyment asor = managerAsortymentow.Dane.Wszystkie().Where( a => a.Id == idAsor ).FirstOrDefault();
                if( asor != null )
                {
                    najstarszaDataModyfikacji = asor.Naglowek.Zmieniono.DateTime;
                }
            }
            return najstarszaDataModyfikacji;
        }

        /// <summary>
        /// Finds the assortment whose `Symbol` equals the product's `Reference` ignoring case. If
        /// none is found, inactive assortments are searched with an exact, case-sensitive match.
        /// Returns the change date as local time, or `DateTime.MinValue` when neither search finds
        /// one.
        /// </summary>
        public DateTime NajstarszaDataModyfikacjiAsor( LinkerProductBase linkTw )
        {
            DateTime dataModyfikacji = DateTime.MinValue;
            // A fresh manager is taken from `Sfera` here instead of using `managerAsortymentow`.
            IAsortymenty managerAsortymentowForAllAsors = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment szukanyAsor = managerAsortymentowForAllAsors.Dane.Wszystkie().Where( a => a.Symbol.ToLower() == linkTw.Reference.ToLower() ).FirstOrDefault();
            if( szukanyAsor == null )
            {
                szukanyAsor = managerAsortymentowForAllAsors.Dane.Nieaktywne().Where( a => a.Symbol == linkTw.Reference ).FirstOrDefault();
            }
            if( szukanyAsor != null )
            {
                dataModyfikacji = szukanyAsor.Naglowek.Zmieniono.LocalDateTime;
            }
            return dataModyfikacji;
        }

        /// <summary>
        /// Finds a model by its full signature, first ignoring case among all models and then
        /// exactly among inactive ones. Returns the oldest change date among the model's
        /// assortments, as local time. A model with no assortments makes `First` throw, which
        /// `NajstarszaDataModyfikacji(LinkerProductBase)` catches.
        /// </summary>
        public DateTime NajstarszaDataModyfikacjiWariantuModelu( LinkerProductBase linkTw )
        {
            DateTime najstarsza = DateTime.MinValue;
            Model szukanyModel = managerModeli.Dane.Wszystkie().Where( a => a.Sygnatura.PelnaSygnatura.ToLower() == linkTw.Reference.ToLower() ).FirstOrDefault();
            if( szukanyModel == null )
            {
                szukanyModel = managerModeli.Dane.Nieaktywne().Where( a => a.Sygnatura.PelnaSygnatura == linkTw.Reference ).FirstOrDefault();
            }
            if( szukanyModel != null )
            {
                najstarsza = szukanyModel.Asortymenty.OrderBy( a => a.Naglowek.Zmieniono ).First().Naglowek.Zmieniono.LocalDateTime;
            }
            return najstarsza;
        }

        /// <summary>
        /// Tries the model lookup first and falls back to the single-assortment lookup only when
        /// that gives `DateTime.MinValue`. An exception from either lookup counts as not found.
        /// Returns `DateTime.MinValue` when neither lookup matches.
        /// </summary>
        public DateTime NajstarszaDataModyfikacji( LinkerProductBase linkTw )
        {
            DateTime najstarsza = DateTime.MinValue;
            try
            {
                najstarsza = NajstarszaDataModyfikacjiWariantuModelu( linkTw );
            }
            catch( Exception ) { }
            if( najstarsza == DateTime.MinValue )
            {
                try
                {
                    najstarsza = NajstarszaDataModyfikacjiAsor( linkTw );
                }
                catch( Exception ) { }
            }
            return najstarsza;
        }

    }

}
