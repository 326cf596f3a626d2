/*
 * Offers two static random helpers, a whole number in a range and a string of letters.
 */
using System;
using System.Text;

namespace AGAP
{
    // Some additional functions.
    public class Functions
    {
        /// <summary>
        /// Random.Next excludes max, so min 1 and max 5 gives 1 to 4, returned as a double; each
        /// call seeds a new Random.
        /// </summary>
        public static double RandomNumber(int min, int max)
        {
            Random random = new Random();
            return random.Next(min, max);
        }

        public static string RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // NextDouble is in [0, 1), so 26 times it plus 65, floored, gives codes 65 to 90,
                // the letters 'A' to 'Z'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }
    }
}
