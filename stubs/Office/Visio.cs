// Stand-in for Microsoft Visio's automation interface (Microsoft.Office.Interop.Visio), which can't
// be had here: only what the conversions use, with plain behaviour computed from the input.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Visio
{
    public enum VisFixedFormatTypes { visFixedFormatPDF }

    public enum VisDocExIntent { visDocExIntentPrint }

    public enum VisPrintOutRange { visPrintAll }

    public enum VisOpenSaveArgs { visOpenHidden = 1, visOpenNoWorkspace = 2 }

    public enum VisWinRetVals { visResponseNo }

    public class ApplicationClass
    {
        internal bool running = true;

        public ApplicationClass()
        {
            Documents = new Documents(this);
        }

        /// <summary>
        /// Visible and AlertResponse are only stored here; Visio shows or hides its window by
        /// Visible and answers its alerts with the AlertResponse value.
        /// </summary>
        public bool Visible { get; set; }
        public short AlertResponse { get; set; }
        public Documents Documents { get; }

        public void Quit()
        {
            running = false;
        }
    }

    public class Documents
    {
        readonly ApplicationClass application;

        internal Documents(ApplicationClass application)
        {
            this.application = application;
        }

        public Document OpenEx(string fileName, short flags)
        {
            return new Document(StandIn.Open(fileName, application.running));
        }
    }

    public class Document
    {
        string path;

        internal Document(string path)
        {
            this.path = path;
        }

        public void ExportAsFixedFormat(VisFixedFormatTypes fixedFormat, string targetFilePath, VisDocExIntent intent,
            VisPrintOutRange printOutRange, int pageFrom, int pageTo, bool printOutputToFile, bool openAfterExport,
            bool includeDocProperties, bool docStructureTags, bool useISO19005_1, object fixedFormatExtClass)
        {
            StandIn.Export(targetFilePath, path, $"{fixedFormat}, {intent}, {printOutRange}, OpenAfterExport={openAfterExport}, IncludeDocProperties={includeDocProperties}, " +
                $"DocStructureTags={docStructureTags}, UseISO19005_1={useISO19005_1}");
        }

        public void Close()
        {
            path = null;
        }
    }
}
