namespace JALVOLIO.Utils
{
    public static class IntegerExtensions
    {
        /// <summary>The number with its English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th, 22nd.</summary>
        public static string AddOrdinal(this int number)
        {
            if (number % 100 >= 11 && number % 100 <= 13)
                return number + "th";
            switch (number % 10)
            {
                case 1: return number + "st";
                case 2: return number + "nd";
                case 3: return number + "rd";
                default: return number + "th";
            }
        }
    }
}
