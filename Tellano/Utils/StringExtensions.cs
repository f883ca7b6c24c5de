using System;
using System.Text;

namespace Tellano.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The code of the unit whose text this is (case aside), or 0xFF (Units.None) when none fits.
        /// </summary>
        public static int ParseUnits(this string units)
        {
            if (!string.IsNullOrEmpty(units))
            {
                string text = units.Trim();
                foreach (Units u in Enum.GetValues(typeof(Units)))
                {
                    if (u != Units.None && string.Equals(u.EngString(), text, StringComparison.OrdinalIgnoreCase))
                        return (int)u;
                }
            }
            return (int)Units.None;
        }

        /// <summary>The text without the given character at its end, as TrimEnd.</summary>
        public static string StripTrailing(this string text, char c)
        {
            return text.TrimEnd(c);
        }

        /// <summary>
        /// Writes text into dest at pos as one byte a character (Latin-1), NUL-padded or cut to length.
        /// </summary>
        public static void WriteCharArray(this string text, byte[] dest, int pos, int length)
        {
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(text ?? string.Empty);
            for (int i = 0; i < length; i++)
                dest[pos + i] = i < bytes.Length ? bytes[i] : (byte)0;
        }
    }
}
