/*
 * Defines the product model shared by the ERP and shop sides. LinkerProductBase carries one
 * product's data, and LinkerProduct wraps it together with its combinations. The feature classes
 * compare by value so feature lists can be merged with Union. Copy gives a product its own lists
 * before it is changed, and Dispose releases image data; LinkerProduct.Dispose also reaches the
 * base data of every combination.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LinkerObjects
{
    public enum ProductType
    {
        StandardProduct,
        VirtualProduct
    }

    /// <summary>
    /// Dane towaru wspólne dla ERP i sklepu.
    /// </summary>
    public class LinkerProductBase : IDisposable
    {
        /// <summary>
        /// New products are active and standard unless a caller sets otherwise.
        /// </summary>
        public bool Active { get; set; } = true;
        public int ErpID { get; set; }
        public long ShopID { get; set; }
        public int ShopAtributeID { get; set; }
        public ProductType Type { get; set; } = ProductType.StandardProduct;

        public string Reference { get; set; } = "";
        public string Name { get; set; } = "";
        public string DescriptionShort { get; set; } = "";
        public string DescriptionHTML { get; set; } = "";
        public string MetaTitle { get; set; } = "";
        public string MetaDescription { get; set; } = "";
        public string Notes { get; set; } = "";
        public string Unity { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public string SupplierReference { get; set; } = "";
        public string ManufacturerName { get; set; } = "";
        public string ManufacturerReference { get; set; } = "";
        public string DeliveryTimeName { get; set; } = "";
        public string ShopWWW { get; set; } = "";
        /// <summary>
        /// PW1 to PW8 are eight string slots, each starting empty.
        /// </summary>
        public string PW1 { get; set; } = "";
        public string PW2 { get; set; } = "";
        public string PW3 { get; set; } = "";
        public string PW4 { get; set; } = "";
        public string PW5 { get; set; } = "";
        public string PW6 { get; set; } = "";
        public string PW7 { get; set; } = "";
        public string PW8 { get; set; } = "";

        public DateTime ErpDateEdited { get; set; }
        public DateTime ShopDateUpdated { get; set; }

        /// <summary>
        /// These are nullable, so null means no value was supplied, which is distinct from 0.
        /// </summary>
        public decimal? TaxRate { get; set; }
        public decimal? Height { get; set; }
        public decimal? Width { get; set; }
        public decimal? Depth { get; set; }
        public decimal? Weight { get; set; }
        public decimal? PriceBuy { get; set; }
        public decimal? PriceSell { get; set; }
        public decimal? PriceSell2 { get; set; }
        public decimal? PriceSell3 { get; set; }

        /// <summary>
        /// Lists start empty rather than null, so Copy and Dispose can use them without checks.
        /// </summary>
        public List<string> BarCodes { get; set; } = new List<string>();
        /// <summary>
        /// The only collection-like member left null by default.
        /// </summary>
        public byte[] DefaultImage { get; set; }
        public List<byte[]> Images { get; set; } = new List<byte[]>();
        public List<ProductFeatureForDescription> FeaturesForDescription { get; set; } = new List<ProductFeatureForDescription>();
        public List<ProductFeatureForOrder> FeaturesForOrder { get; set; } = new List<ProductFeatureForOrder>();
        public List<LinkerProductSpecificPrice> SpecificPrices { get; set; } = new List<LinkerProductSpecificPrice>();

        /// <summary>
        /// Kopia z własnymi listami, tak by zmiany kopii nie trafiały do oryginału.
        /// </summary>
        public LinkerProductBase Copy()
        {
            // MemberwiseClone copies every field, so both objects would share the same list
            // instances until each list is rebuilt below. The elements themselves stay shared: the
            // same byte arrays, feature and price objects, and the same DefaultImage array appear
            // in both. Changing an element rather than a list is therefore seen through both
            // objects.
            LinkerProductBase kopia = (LinkerProductBase)MemberwiseClone();
            kopia.BarCodes = new List<string>(BarCodes);
            kopia.Images = new List<byte[]>(Images);
            kopia.FeaturesForDescription = new List<ProductFeatureForDescription>(FeaturesForDescription);
            kopia.FeaturesForOrder = new List<ProductFeatureForOrder>(FeaturesForOrder);
            kopia.SpecificPrices = new List<LinkerProductSpecificPrice>(SpecificPrices);
            return kopia;
        }

        /// <summary>
        /// Only image data is dropped; the other lists and fields stay, and the object remains
        /// usable afterwards. Because Copy gives each copy its own Images list, clearing it here
        /// does not empty the original's list.
        /// </summary>
        public void Dispose()
        {
            DefaultImage = null;
            Images.Clear();
        }
    }

    /// <summary>
    /// Towar z kombinacjami (wariantami).
    /// </summary>
    public class LinkerProduct : IDisposable
    {
        /// <summary>
        /// Both constructors set this, but the setter and the second constructor accept null, which
        /// Dispose tolerates through ?.
        /// </summary>
        public LinkerProductBase ProductData { get; set; }
        public List<LinkerProductCombination> Combinations { get; set; } = new List<LinkerProductCombination>();
        /// <summary>
        /// A separate id list not tied to Combinations; Dispose leaves it untouched.
        /// </summary>
        public List<int> ErpIdsOfCombinations { get; set; } = new List<int>();

        public LinkerProduct()
        {
            ProductData = new LinkerProductBase();
        }

        public LinkerProduct(LinkerProductBase dane)
        {
            // The given instance is stored as is, not copied, so changes made through either
            // reference are shared.
            ProductData = dane;
        }

        public void Dispose()
        {
            ProductData?.Dispose();
            // Each combination's base data is disposed before the list is cleared, so images held
            // by combinations are released too.
            foreach (LinkerProductCombination c in Combinations)
                c.ProductData?.Dispose();
            Combinations.Clear();
        }
    }

    public class LinkerProductCombination
    {
        public LinkerProductBase ProductData { get; set; }
        public int ERP_BaseProductID { get; set; }

        public LinkerProductCombination(LinkerProductBase dane)
        {
            ProductData = dane;
        }
    }

    public class LinkerProductSpecificPrice
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public decimal PriceBuy { get; set; }
        public decimal PriceSell { get; set; }
        public int PriceFromQuantity { get; set; }
    }

    /// <summary>
    /// Cecha do opisu towaru (nazwa: wartość). Równość po wartościach, bo listy łączy się przez Union.
    /// </summary>
    public class ProductFeatureForDescription : IEquatable<ProductFeatureForDescription>
    {
        public string Feature { get; set; }
        public string Value { get; set; }

        public ProductFeatureForDescription(string feature, string value)
        {
            Feature = feature;
            Value = value;
        }

        public bool Equals(ProductFeatureForDescription other)
        {
            // Value equality on Feature and Value lets Union and Distinct drop duplicate features;
            // string == here is ordinal and case-sensitive.
            return other != null && Feature == other.Feature && Value == other.Value;
        }

        public override bool Equals(object obj) => Equals(obj as ProductFeatureForDescription);
        /// <summary>
        /// The hash uses the same two fields as Equals, which Union needs so that equal features
        /// land in one bucket.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Feature, Value);
    }

    /// <summary>
    /// Cecha wariantu do zamówienia (atrybut: wartość). Równość po wartościach, bo listy łączy się przez Union.
    /// </summary>
    public class ProductFeatureForOrder : IEquatable<ProductFeatureForOrder>
    {
        public string Feature { get; set; }
        public string Value { get; set; }
        public int FeatureID { get; set; }
        public int ValueID { get; set; }

        public ProductFeatureForOrder(string feature, string value)
        {
            Feature = feature;
            Value = value;
        }

        /// <summary>
        /// Chains to the two-argument constructor and then sets the ids; with the other constructor
        /// both ids stay 0.
        /// </summary>
        public ProductFeatureForOrder(string feature, string value, int featureId, int valueId) : this(feature, value)
        {
            FeatureID = featureId;
            ValueID = valueId;
        }

        public bool Equals(ProductFeatureForOrder other)
        {
            // FeatureID and ValueID are ignored, so two features with the same text but different
            // ids are equal, and Union keeps the first one it meets, ids included. For example
            // (size, M, 1, 5) and (size, M, 2, 9) count as one.
            return other != null && Feature == other.Feature && Value == other.Value;
        }

        public override bool Equals(object obj) => Equals(obj as ProductFeatureForOrder);
        public override int GetHashCode() => HashCode.Combine(Feature, Value);
    }
}
