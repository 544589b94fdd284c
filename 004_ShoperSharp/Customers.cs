/*
 * Builds the shop's customer list for the linker. It downloads every user and every address-book
 * entry, groups the addresses by user id, and picks one address per user to fill a LinkerCustomer.
 * Both lists are fetched in full through sklep.Klient.PobierzWszystkie, so the number of requests
 * grows with the number of pages.
 */
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using ShoperSharp.Entities;

namespace ShoperSharp
{
    /// <summary>
    /// Klienci sklepu.
    /// </summary>
    public class Customers
    {
        private readonly ShoperHelper sklep;

        internal Customers(ShoperHelper sklep)
        {
            this.sklep = sklep;
        }

        /// <summary>
        /// Klienci sklepu z adresem domyślnym z książki adresowej (a bez niego: z imieniem i nazwiskiem).
        /// </summary>
        public List<LinkerCustomer> PobierzKlientow()
        {
            // All addresses are fetched once and grouped by user; indexing the lookup with a user
            // who has no addresses gives an empty group rather than an error.
            ILookup<int, user_addresses> adresy = sklep.Klient.PobierzWszystkie<user_addresses>("user-addresses").ToLookup(a => a.user_id);
            List<LinkerCustomer> klienci = new List<LinkerCustomer>();
            foreach (users u in sklep.Klient.PobierzWszystkie<users>("users"))
            {
                // Entries with default = 1 sort first. Among equal flags the API order is kept,
                // and a user with no addresses gets null.
                user_addresses a = adresy[u.user_id].OrderByDescending(x => x.@default).FirstOrDefault();
                LinkerCustomer klient = new LinkerCustomer { ShopID = u.user_id, Email = u.email ?? "", VatID = a?.tax_identification_number ?? "" };
                // A company name wins. Otherwise each name part comes from the address or, when
                // that part is null, from the user, and Trim drops the gap when one part is empty.
                klient.Address.Name = string.IsNullOrWhiteSpace(a?.company_name) ? ((a?.firstname ?? u.firstname) + " " + (a?.lastname ?? u.lastname)).Trim() : a.company_name;
                if (a != null)
                {
                    klient.Address.Name1Line = a.street_1 ?? "";
                    klient.Address.Name2Line = a.street_2 ?? "";
                    klient.Address.City = a.city ?? "";
                    klient.Address.PostCode = a.zip_code ?? "";
                    klient.Address.Country = a.country ?? "";
                    klient.Address.Phone = a.phone ?? "";
                }
                klienci.Add(klient);
            }
            return klienci;
        }
    }
}
