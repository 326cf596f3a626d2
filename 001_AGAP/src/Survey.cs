using System.Text;
using System.Collections.Generic;

namespace AGAP
{
    /// <summary>
    /// This is used internally by AGAP to record survey responses.
    /// </summary>
    internal class Survey
    {
        /// <summary>
        /// Collect data points from users.
        /// </summary>
        /// <param name="survey">
        /// Survey names and values.
        /// </param>
        public static string RecordSurvey(Dictionary<string, string> survey)
        {
            // The text listing only feeds the return value; the server receives the dictionary
            // itself as JSON under "survey".
            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, string> item in survey)
            {
                sb.AppendLine(string.Format("{0}: {1}", item.Key, item.Value));
            }
            
            // Send data to the  server
            Dictionary<string, Dictionary<string, string>> data =
                new Dictionary<string, Dictionary<string, string>>();
            data.Add("survey", survey);
            // Synchronous; network errors propagate to the caller.
            Server.PostEvent("/surveys", data);

            // For testing purposes.
            return sb.ToString();
        }
    }
}
