using System;
using System.Linq;

namespace QuabeLia
{
    public partial class ZamowieniaHelper
    {
        /// <summary>
        /// True when every character is a hex digit.
        /// </summary>
        private static bool OnlyHexInString(string tekst)
        {
            return tekst.All(Uri.IsHexDigit);
        }
    }

    public partial class FsHelper
    {
        /// <summary>
        /// True when every character is a hex digit.
        /// </summary>
        private static bool OnlyHexInString(string tekst)
        {
            return tekst.All(Uri.IsHexDigit);
        }
    }
}
