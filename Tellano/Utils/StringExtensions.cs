using System;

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
    }
}
