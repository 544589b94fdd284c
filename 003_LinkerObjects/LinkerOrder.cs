/*
 * Defines the shop-neutral order model that the shop client and the ERP side exchange: an order
 * with its customer, delivery address and rows, plus order status and warehouse descriptors. Most
 * string properties start as empty strings, and nested objects and lists are created up front, so
 * code filling or reading an order can assign nested fields without null checks. The classes
 * contain no logic beyond constructors.
 */
using System;
using System.Collections.Generic;

namespace LinkerObjects
{
    /// <summary>
    /// Adres klienta lub adres dostawy zamówienia.
    /// </summary>
    public class LinkerAddress
    {
        /// <summary>
        /// Every address field defaults to an empty string and is null only if a caller assigns
        /// null.
        /// </summary>
        public string Name { get; set; } = "";
        public string Name1Line { get; set; } = "";
        public string Name2Line { get; set; } = "";
        public string StreetNumber { get; set; } = "";
        public string LocalNumber { get; set; } = "";
        public string City { get; set; } = "";
        public string PostCode { get; set; } = "";
        public string Country { get; set; } = "";
        public string Phone { get; set; } = "";
        public string PhoneMobile { get; set; } = "";
    }

    public class LinkerCustomer
    {
        public int ShopID { get; set; }
        public string ShopRef { get; set; } = "";
        public string Email { get; set; } = "";
        public string VatID { get; set; } = "";
        /// <summary>
        /// Created together with the customer, so customer.Address.Name can be set straight away,
        /// as Customers.PobierzKlientow does.
        /// </summary>
        public LinkerAddress Address { get; set; } = new LinkerAddress();
    }

    /// <summary>
    /// Towar na pozycji zamówienia: po symbolu (Reference) szuka się go w ERP.
    /// </summary>
    public class LinkerProductOnOrder
    {
        public string Reference { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public class LinkerOrderRow
    {
        public LinkerProductOnOrder Product { get; set; } = new LinkerProductOnOrder();
        public decimal Quantity { get; set; }
        /// <summary>
        /// Three unit prices are carried: net before discount, net after discount and gross after
        /// discount. None of them is derived from another here.
        /// </summary>
        public decimal UnitPriceNetto_NoDiscount { get; set; }
        public decimal UnitPriceNetto_WithDiscount { get; set; }
        public decimal UnitPriceBrutto_WithDiscount { get; set; }
    }

    public class LinkerOrder
    {
        public int ShopID { get; set; }
        public int ErpID { get; set; }
        public int ErpInvoiceNumber { get; set; }
        /// <summary>
        /// Unlike the other strings this has no default, so it stays null until set.
        /// </summary>
        public string ShopOrderNumber { get; set; }
        public int ShopCartID { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; } = "";
        public string Currency { get; set; } = "";
        public string PaymentType { get; set; } = "";
        public string Carrier { get; set; } = "";
        public decimal CarrierCostsNetto { get; set; }
        /// <summary>
        /// Nullable while the net cost is not, so a missing gross shipping cost can be told apart
        /// from zero.
        /// </summary>
        public decimal? CarrierCostsBrutto { get; set; }
        public decimal TotalPaidBrutto { get; set; }
        public LinkerCustomer Customer { get; set; } = new LinkerCustomer();
        public LinkerAddress DeliveryAddress { get; set; } = new LinkerAddress();
        public List<LinkerOrderRow> Products { get; set; } = new List<LinkerOrderRow>();

        /// <summary>
        /// Leaves ShopID and ErpID at 0.
        /// </summary>
        public LinkerOrder()
        {
        }

        public LinkerOrder(int shopId, int erpId)
        {
            ShopID = shopId;
            ErpID = erpId;
        }
    }

    /// <summary>
    /// Status zamówienia w sklepie (w nexo: flaga własna).
    /// </summary>
    public class LinkerOrderState
    {
        public string StateName { get; set; } = "";
        public string ColorCode { get; set; } = "";
    }

    public class LinkerWarehouse
    {
        public string Index { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// Index and Name have no defaults, and this constructor is the only way to build a
        /// warehouse, so all three values are always supplied together.
        /// </summary>
        public LinkerWarehouse(string index, string name, bool zaznaczony)
        {
            Index = index;
            Name = name;
            Checked = zaznaczony;
        }
    }
}
