/*
 * Two enums: whether an imported object is a group or a feature, and which nexo field is used as
 * the binding.
 */
using eLinker.Towary;

namespace eLinker.Towary
{
    public enum ETypImportowanegoObiektu
    {
        Grupa,
        Cecha
    }
    public enum RodzajWiazaniaNexo
    {
        Cecha,
        Grupa,
        PW1,
        PW2,
        PW3,
        PW4,
        PW5,
        PW6,
        PW7,
        PW8,
        Kategoria
    }
}
