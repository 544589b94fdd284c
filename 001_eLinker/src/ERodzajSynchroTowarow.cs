/*
 * Names the four modes for synchronizing products.
 */
namespace eLinker
{
    public enum ERodzajSynchroTowarow
    {
        AktualizujImportuj_Smart,
        AktualizujImportuj_Wszystkie,
        Wybrane,
        AktualizujImport_CzasNewer
    }
}
