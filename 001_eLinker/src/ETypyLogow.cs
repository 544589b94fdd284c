/*
 * Sync directions for products, stock and orders, used to tag logs.
 */
namespace eLinker
{
    public enum ETypyLogow
    {
        Brak,
        TW_ShopToErp,
        TW_ErpToShop,
        STANY_ErpToShop,
        ZAM_ShopToErp,
        ZAM_ErpToShop,
    }
}
