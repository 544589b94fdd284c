/// <summary>
/// Three values, Polaczony, Niepolaczony and BladPolaczenia; Polaczony is zero.
/// </summary>
public enum EStatusPolaczeniaPresta
{
    Polaczony,
    Niepolaczony,
    BladPolaczenia
}
