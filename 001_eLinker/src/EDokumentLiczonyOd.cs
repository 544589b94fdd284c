/*
 * Holds two values, Brutto and Netto, declared in that order.
 */
namespace eLinker
{
    public enum EDokumentLiczonyOd
    {
        Brutto,
        Netto
    }
}
