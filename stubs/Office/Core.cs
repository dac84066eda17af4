// Stand-in for the Office core types (Microsoft.Office.Core) of Office's automation interfaces,
// which can't be had here; it also holds what the application stand-ins share.
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoAutomationSecurity { msoAutomationSecurityForceDisable }

    /// <summary>
    /// Opening and exporting as the application stand-ins do it.
    /// </summary>
    internal static class StandIn
    {
        /// <summary>
        /// Gives the path of a file to open; an application that has quit or a file that does not
        /// exist throws COMException.
        /// </summary>
        internal static string Open(string path, bool running)
        {
            if (!running)
                throw new COMException("The application has quit.");
            if (!File.Exists(path))
                throw new COMException("The file could not be found: " + path);
            return path;
        }

        /// <summary>
        /// Writes the export's target: one text line naming the source and the settings it was
        /// handed. A closed document (no source) throws COMException.
        /// </summary>
        internal static void Export(string target, string source, string settings)
        {
            if (source == null)
                throw new COMException("The document has been closed.");
            File.WriteAllText(target, "Exported " + source + " with " + settings + "\n");
        }
    }
}
