/*
 * Works with advanced custom fields on ZK documents whose base type is a custom dictionary
 * ("Słownik własny"). PobierzPwAdvZK lists such fields by name. CzyPwAdvZKMaStatusyZamowien checks
 * that every shop status already exists in the chosen field's dictionary, and UzupelnijPwAdvZK
 * adds the missing ones. PobierzWartoscSlownika turns a dictionary entry object into its name.
 * Every call goes through NexoHelper.Sfera, so a session must be running.
 */
using InsERT.Mox.Product;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.Sfera;
using InsERT.Mox.SlownikiWlasne;
using InsERT.Moria.ModelDanych;
using System.Linq;
using InsERT.Mox.DatabaseAccess;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuabeLia
{
	public static class NexoPwAdvManager
	{
		public static List<string> PobierzPwAdvZK()
		{
			List<string> pwZK = new List<string>();
			var pwOfSales = NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>().PobierzZaawansowanePolaWlasne<DokumentZK>();

			foreach(var pwAdv in pwOfSales)
			{
				// TypBazowy is checked for null before its NazwaTypu is read.
				if(pwAdv.TypWartosci.TypBazowy!=null && pwAdv.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny")
				{
					pwZK.Add(pwAdv.NazwaPola);
				}
				
			}

			return pwZK;

		}

		public static bool CzyPwAdvZKMaStatusyZamowien(List<string> statusySklep,string nazwaPwAdvZK)
		{
			var pwAdvZk = NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>()
							.PobierzZaawansowanePolaWlasne<DokumentZK>().Where(p=>p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdvZK).FirstOrDefault();

			if (pwAdvZk != null)
			{
				// The dictionary is looked up by the field's value type name, not by the field
				// name.
				var slownik = NexoHelper.Sfera.PodajObiektTypu<ISlownikiWlasne>()[pwAdvZk.TypWartosci.NazwaTypu];
				
				if(slownik != null)
				{
					for (int i = 0; i < statusySklep.Count; i++) 
					{
						// Names are compared after ToLower, so "Nowe" matches "nowe"; an empty
						// status list returns true.
						if (slownik.Dane.Wszystkie().ToList().Where(w => w.Nazwa.ToLower() == statusySklep[i].ToLower()).FirstOrDefault() == null)
						{
							return false;
						}
					}

				}
				else
					throw new Exception("Nie znaleziono słownika o nazwie " + pwAdvZk.TypWartosci.NazwaTypu);
			}
			else
				throw new Exception("Wybrane pole własne ZK nie jest typu słownikowego");
			return true;
		}

		public static void UzupelnijPwAdvZK(List<string> statusySklep, string nazwaPwAdvZK)
		{
			var pwAdvZk = NexoHelper.Sfera.PodajObiektTypu<IPolaWlasne>()
							.PobierzZaawansowanePolaWlasne<DokumentZK>().Where(p => p.TypWartosci.TypBazowy != null && p.TypWartosci.TypBazowy.NazwaTypu == "Słownik własny" && p.NazwaPola == nazwaPwAdvZK).FirstOrDefault();

			if (pwAdvZk != null)
			{
				var slownik = NexoHelper.Sfera.PodajObiektTypu<ISlownikiWlasne>()[pwAdvZk.TypWartosci.NazwaTypu];

				if (slownik != null)
				{
					for (int i = 0; i < statusySklep.Count; i++)
					{
						if (slownik.Dane.Wszystkie().ToList().Where(w => w.Nazwa.ToLower() == statusySklep[i].ToLower()).FirstOrDefault() == null)
						{
							// Only missing entries are created, keeping the shop's casing; a
							// failed save disposes the entry and reports the status name, while
							// entries saved earlier stay.
							var nowyWpis = slownik.Utworz();
							nowyWpis.Dane.Nazwa = statusySklep[i];
							try
							{
								nowyWpis.Zapisz();
								nowyWpis.Dispose();
							}
							catch (Exception e)
							{
								nowyWpis.Dispose();
								throw new Exception("Błąd podczas dodawania wpisu " + statusySklep[i] + " do słownika własnego nexo:\n\n" + e.Message);
							}
								
							
						}
					}

				}
				else
					throw new Exception("Nie znaleziono słownika o nazwie " + pwAdvZk.TypWartosci.NazwaTypu);
			}
			else
				throw new Exception("Wybrane pole własne ZK nie jest typu słownikowego");
	
	}

		/// <summary>
		/// Returns null when the dictionary or the entry is not found; because of the as cast, an
		/// object of another type reaches Znajdz as null.
		/// </summary>
		public static string PobierzWartoscSlownika(string nazwaSlownikaWlasnego, Object wpisSlownika)
		{
			var slownik = NexoHelper.Sfera.PodajObiektTypu<ISlownikiWlasne>()[nazwaSlownikaWlasnego];

			if (slownik != null)
			{
				var wpisSlownikaObiektBiznesowy = slownik.Znajdz(wpisSlownika as WpisWSlownikuWlasnym);
				if (wpisSlownikaObiektBiznesowy != null)
					return wpisSlownikaObiektBiznesowy.Dane.Nazwa;
				else
					return null;
			}
			else
				return null;
		}
	}
}
