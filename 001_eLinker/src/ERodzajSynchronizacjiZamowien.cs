/*
 * Declares a two-member enum whose values are set explicitly.
 */
namespace eLinker
{
    public enum ERodzajSynchronizacjiZamowien
    {
        /// <summary>
        /// Being zero, Smart is the default for any unassigned field of this type.
        /// </summary>
        Smart = 0x00,
        OdNowa = 0x01
    }
}
