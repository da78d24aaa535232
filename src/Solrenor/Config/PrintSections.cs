using System.Collections.Generic;

namespace Solrenor.Config
{
    /// <summary>
    /// The titled sections of a printout, in print order; each holds its name and value lines.
    /// </summary>
    public class PrintSections : List<KeyValuePair<string, List<KeyValuePair<string, string>>>>
    {
    }
}
