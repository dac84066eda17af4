// Stand-in for Microsoft Project's automation interface (Microsoft.Office.Interop.MSProject), which
// can't be had here: only what the conversions use, with plain behaviour computed from the input.
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjDocExportType { pjPDF }

    public enum PjPoolOpen { pjPromptPool }

    public enum PjSaveType { pjDoNotSave, pjPromptSave }

    /// <summary>
    /// Project opens and exports through the application; it holds the open file.
    /// </summary>
    public class ApplicationClass
    {
        bool running = true;
        string path;

        /// <summary>
        /// Answers whether the file exists.
        /// </summary>
        public bool FileOpen(object name, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7,
            object arg8, object arg9, object arg10, object arg11, PjPoolOpen poolOpen, object arg13, object arg14,
            object arg15, object arg16)
        {
            if (!running)
                throw new COMException("The application has quit.");
            if (!File.Exists((string)name))
                return false;
            path = (string)name;
            return true;
        }

        public void DocumentExport(string targetFilePath, PjDocExportType fileType, bool includeDocProperties, bool markup)
        {
            StandIn.Export(targetFilePath, path, $"{fileType}, IncludeDocProperties={includeDocProperties}, Markup={markup}");
        }

        public void FileCloseAll(PjSaveType save)
        {
            path = null;
        }

        public void Quit(PjSaveType save)
        {
            running = false;
        }
    }
}
