using System.Collections.Generic;
using System.Text;

namespace AGAP
{
    internal class SystemStats
    {
        /// <summary>
        /// Records the location of player
        /// </summary>
        /// <param name="location">
        /// In the format - lat/long/timestamp.
        /// </param>
        public static string RecordLocation(Dictionary<string, float> location)
        {
            // Only formats the pairs, one per line; nothing is sent. Line order follows the
            // dictionary's enumeration.
            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, float> item in location)
            {
                sb.AppendLine(string.Format("{0}: {1}", item.Key, item.Value));
            }

            // For testing purposes.
            return sb.ToString();
        }
    }
}
