/// <summary>
/// Connection states for the shop API: connected, not connected, error.
/// </summary>
public enum EStatusPolaczeniaShoper {  Polaczony, Niepolaczony, BladPolaczenia }
