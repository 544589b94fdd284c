using System;

namespace LinkerObjects
{
    public static class LinkFunctions
    {
        /// <summary>
        /// Procent wykonania idx z suma, w granicach 0-100.
        /// </summary>
        public static int CalcPercent(int idx, int suma)
        {
            if (suma <= 0)
                return 100;
            return Math.Max(0, Math.Min(100, (int)(idx * 100L / suma)));
        }

        /// <summary>
        /// Szacowany czas do końca pracy na podstawie tempa od startu, np. "00:01:30".
        /// </summary>
        public static string EstymowanyCzas(DateTime start, int idx, int suma)
        {
            if (idx <= 0 || suma <= idx)
                return "";
            TimeSpan uplynelo = DateTime.Now - start;
            TimeSpan pozostalo = TimeSpan.FromTicks(uplynelo.Ticks / idx * (suma - idx));
            return pozostalo.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Porównanie zawartości dwóch tablic bajtów.
        /// </summary>
        public static bool UnsafeCompare(this byte[] a1, byte[] a2)
        {
            if (a1 == a2)
                return true;
            if (a1 == null || a2 == null || a1.Length != a2.Length)
                return false;
            return a1.AsSpan().SequenceEqual(a2);
        }
    }
}
