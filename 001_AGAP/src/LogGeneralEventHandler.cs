using System.Collections.Generic;

namespace AGAP
{
    /// <summary>
    /// Prototype of the general event handler.
    /// </summary>
    public delegate void LogGeneralEventHandler(string name, Dictionary<string, object> data);
}
