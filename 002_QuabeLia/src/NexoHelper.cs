/*
 * Keeps one static InsERT nexo Sfera connection for the whole program and the helpers built on it.
 * UruchomSfere first closes any existing handle and then connects to the Subiekt product.
 * ZalogujOperatoraSfery must come next: it checks the password, logs the operator in, and only
 * then builds the Klienci, Towary, Zamowienia and DokumentySprzedazy helpers, which all share the
 * same handle. If either step fails, the handle is disposed and set to null. The other methods
 * dereference Sfera directly, so they need a running session to read or add groups, features,
 * warehouses, categories and statuses.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;
using InsERT.Mox.Product;
using InsERT.Moria.Klienci;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.Dokumenty.Logistyka;

namespace QuabeLia
{
    public static class NexoHelper
    {
		/// <summary>
		/// Assigned only after a successful login, and handed to the ZamowieniaHelper and FsHelper
		/// instances.
		/// </summary>
		public static KlienciHelper Klienci;
		public static TowaryHelper Towary;
		public static ZamowieniaHelper Zamowienia;
		public static FsHelper DokumentySprzedazy;
		public static Uchwyt Sfera { get; private set; }
		/// <summary>
		/// Only UruchomSfere assigns this, setting it to DateTime.MinValue on every call.
		/// </summary>
		public static DateTime NajstarszaData { get; private set; }

		/// <summary>
		/// When autentykacja is true, Jawne gets only server and database; when false, it also gets
		/// false and the user and pass values.
		/// </summary>
		public static void UruchomSfere(string serwer,string baza, bool autentykacja = true, string user = "sa", string pass = "")
		{
			NajstarszaData = DateTime.MinValue;
			try
			{
				// Closes the previous handle so that reconnecting does not leave an earlier
				// connection open.
				ZakonczSfere();
				DanePolaczenia polaczenie;
				if (autentykacja)
					polaczenie = DanePolaczenia.Jawne(serwer, baza);
				else
					polaczenie = DanePolaczenia.Jawne(serwer, baza, false, user, pass);

				// DostepDoUI is false, so the connection is opened without UI access.
				Sfera = new MenedzerPolaczen
				{
					DostepDoUI = false
				}.Polacz(
								polaczenie,
								 ProductId.Subiekt
								);

			}
			catch (Exception ex)
			{
				// The null-conditional call is needed because Polacz may fail before Sfera is
				// assigned; clearing it makes CzySferaUruchomiona report false before the
				// exception is rethrown.
				Sfera?.Dispose();
				Sfera = null;
				throw ex;
			}
			
		}

		/// <summary>
		/// Checking the password first separates a wrong password (ArgumentException) from a login
		/// refused despite a correct password (plain Exception).
		/// </summary>
		public static void ZalogujOperatoraSfery(string login,string loginPass)
		{
			if (Sfera != null)
			{
				try
				{
					if (Sfera.SprawdzHaslo(login, loginPass))
					{
						
						if (!Sfera.ZalogujOperatora(login, loginPass))
						{
							
							throw new Exception("Nie udało się zalogować mimo poprawnego hasła. Być może przekroczono ilość stanowisk nexo.");
						}
					}
					else
						throw new ArgumentException("Nieprawidłowe hasło użytkownika.");

					// inicjalizuj helpery na sferze
					Towary = new TowaryHelper(Sfera);
					// Klienci must exist before the two helpers below, because both receive it.
					Klienci = new KlienciHelper(Sfera);
					Zamowienia = new ZamowieniaHelper(Sfera, Klienci);
					DokumentySprzedazy = new FsHelper(Sfera, Klienci);
				}
				catch (Exception ex)
				{
					// Any failure here, including a wrong password, drops the whole connection, so
					// UruchomSfere must run again before retrying the login.
					Sfera.Dispose();
					Sfera = null;
					throw ex;
				}
			}
			else
			{
				throw Exceptions.BrakSfery;
			}
		}


		/// <summary>
		/// Errors from closing or disposing are swallowed, so this can be called at any time,
		/// including when nothing is connected.
		/// </summary>
		public static void ZakonczSfere()
		{
			if (Sfera != null)//operator zdąży się wylogować przez dispose
			{
				try
				{
					if (Sfera != null)
					{
						// The underlying connection is closed before the handle is disposed, which
						// happens even when closing fails.
						try
						{
							Sfera.PodajPolaczenie().Close();
						}
						finally
						{
							Sfera.Dispose();
						}
					}
				}
				catch
				{ }
				// Cleared even when Close or Dispose threw.
				Sfera = null;
			}
		}

		public static bool CzySferaUruchomiona()
		{
			if (NexoHelper.Sfera != null)
				return true;
			else
				return false;
		}


		/////////////////////////////
		///medoty do dodawania sątownikow
		///
		public static void GrupyTowarow_Dodaj(string nazwaGrupy)
		{
			// Adds the group only if no existing group has exactly this name (case-sensitive ==),
			// so repeated calls create it once.
			var gruAs = Sfera.PodajObiektTypu<IGrupyAsortymentu>();

			//sprawdzenie czy dana grupa towarów istnieje
			if (!gruAs.Dane.Wszystkie().Any(g => g.Nazwa == nazwaGrupy))//taka grupa nie istnieje
			{
				//dodajemy grupę towarów
				var grupaTowarow = gruAs.Utworz();
				grupaTowarow.Dane.Nazwa = nazwaGrupy;
				grupaTowarow.Zapisz();
				grupaTowarow.Dispose();
			}
		}

		public static void CechyTowarow_Dodaj(string nazwaCechy)
		{
			// Follows the same rule as GrupyTowarow_Dodaj, applied to features.
			var cheAs = NexoHelper.Sfera.PodajObiektTypu<ICechyAsortymentu>();

			//sprawdzenie czy dana cecha towaru istnieje
			if (!cheAs.Dane.Wszystkie().Any(g => g.Nazwa == nazwaCechy))//taka cecha nie istnieje
			{
				//dodajemy cechę towaru
				var cechaTowaru = cheAs.Utworz();
				cechaTowaru.Dane.Nazwa = nazwaCechy;
				cechaTowaru.Zapisz();
				cechaTowaru.Dispose();
			}
		}

		/// <summary>
		/// Returns true only when the first subject found for the NIP is the own company; it
		/// returns false when nothing matches or when the match is another subject.
		/// </summary>
		public static bool czyNipPoprawny(string nip)
		{
			var firmy = NexoHelper.Sfera.PodajObiektTypu<IPodmioty>()
						.Dane.WyszukajWgNIP(nip);

			if (firmy.Count() >0)
			{
				var firma = firmy.FirstOrDefault();
				//z nexo nie ma się co wymieniać w tym wypadku
				if (firma.JestMojaFirma())
					return true;
				else
					return false;
			
			}
			return false;
		}

		public static string Podmiot_PodajNIP()
		{
			var mojaFirma = NexoHelper.Sfera.PodajObiektTypu<IPodmioty>().ZnajdzMojaFirme();

			if (mojaFirma != null)
				return mojaFirma.Dane.NIPSformatowany;

			// Returned when no own company is defined.
			return "";
		}

		public static List<string> LadujMagazyny()
		{
			var l = NexoHelper.Sfera.PodajObiektTypu<IMagazyny>()
									.Dane.Wszystkie().Select(mag => mag.Symbol).ToList();
			// Symbols are ordered with the default string comparer.
			l.Sort();
			return l;
		}

		public static List<LinkerWarehouse> LadujMagazynyLinkObj()
		{
			var l = NexoHelper.Sfera.PodajObiektTypu<IMagazyny>()
									.Dane.Wszystkie().OrderBy(m => m.Symbol)
									.ToList();

			List<LinkerWarehouse> lw = new List<LinkerWarehouse>();
			foreach(var wh in l)
			{
				lw.Add(new LinkerWarehouse(wh.Symbol, wh.Nazwa, false));
			}

			return lw;
		}

		public static List<string> LadujKategorieDokumentow()
		{
			var l = NexoHelper.Sfera.PodajObiektTypu<IKategorieDokumentow>()
									.Dane.Wszystkie().Select(k => k.Nazwa).ToList();
			// "brak" is added before sorting, so it is placed alphabetically among the real
			// category names.
			l.Add("brak");
			l.Sort();
			return l;
		}

		public static List<string> MozliweStatusyZK()
		{
			List < string > statusy = new List<string>();

			var statusyZK = NexoHelper.Sfera.PodajObiektTypu<IStatusyDokumentow>();
			// Collects the names of four default ZK statuses, always in this fixed order.
			statusy.Add(statusyZK.DaneDomyslne.ZamowienieOdKlienta_BezRezerwacji.Nazwa);
			statusy.Add(statusyZK.DaneDomyslne.ZamowienieOdKlienta_CzesciowaRezerwacjaDostawy.Nazwa);
			statusy.Add(statusyZK.DaneDomyslne.ZamowienieOdKlienta_RezerwacjaDostawy.Nazwa);
			statusy.Add(statusyZK.DaneDomyslne.ZamowienieOdKlienta_RezerwacjaStanu.Nazwa);

			return statusy;
		}

		public static List<string> DokumentLiczonyOd()
		{
			// The two options are fixed strings and do not come from the database.
			return new List<string>() { "Brutto", "Netto" };
		}

	}

	
}
