// Stand-in for Microsoft Publisher's automation interface (Microsoft.Office.Interop.Publisher),
// which can't be had here: only what the conversions use, with plain behaviour computed from the input.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Publisher
{
    public enum PbFixedFormatType { pbFixedFormatTypePDF, pbFixedFormatTypeXPS }

    public enum PbFixedFormatIntent { pbIntentStandard, pbIntentPrinting }

    public enum PbSaveOptions { pbDoNotSaveChanges }

    public enum PbPrintStyle { pbPrintStyleDefault }

    public class ApplicationClass
    {
        bool running = true;

        public Document Open(string fileName, bool readOnly, bool copyIfNecessary, PbSaveOptions saveOptions)
        {
            return new Document(StandIn.Open(fileName, running));
        }

        public void Quit()
        {
            running = false;
        }
    }

    public class Document
    {
        string path;

        internal Document(string path)
        {
            this.path = path;
        }

        public void ExportAsFixedFormat(PbFixedFormatType format, string targetFilePath, PbFixedFormatIntent intent,
            bool includeDocProperties, int rangeFrom, int rangeTo, int pagesFrom, int pagesTo, int sheetsFrom,
            int sheetsTo, int copies, bool collate, PbPrintStyle printStyle, bool docStructureTags,
            bool bitmapMissingFonts, bool useISO19005_1, object externalExporter)
        {
            // The page, sheet, copy and print-style arguments are ignored, so the whole
            // publication is written; Publisher exports only the pages asked for.
            StandIn.Export(targetFilePath, path, $"{format}, {intent}, IncludeDocProperties={includeDocProperties}, " +
                $"DocStructureTags={docStructureTags}, BitmapMissingFonts={bitmapMissingFonts}, UseISO19005_1={useISO19005_1}");
        }

        public void Close()
        {
            path = null;
        }
    }
}
