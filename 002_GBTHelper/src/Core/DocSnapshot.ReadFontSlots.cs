/*
 * Reads the ASCII and East Asian font names from a Word font object, giving an empty string for
 * any name that is absent, cannot be read, or starts with a plus sign.
 */
using System;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
        private static void ReadFontSlots(dynamic? fontObject, out string ascii, out string farEast)
        {
            ascii = string.Empty;
            farEast = string.Empty;
            // Both outputs are set empty before this check, so a null font returns them blank.
            if (fontObject == null) return;
            try
            {
                ascii = NormalizeFontName(Convert.ToString(fontObject.NameAscii));
            }
            catch { ascii = string.Empty; }
            // A separate try block means a failed ASCII read still lets the East Asian name be
            // read.
            try
            {
                farEast = NormalizeFontName(Convert.ToString(fontObject.NameFarEast));
            }
            catch { farEast = string.Empty; }
        }

        private static string NormalizeFontName(string? name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            // Some Word builds return theme-relative names like "+Heading".
            return name!.StartsWith("+", StringComparison.Ordinal) ? string.Empty : name;
        }
    }
}
