// Stand-in for Microsoft Word's automation interface (Microsoft.Office.Interop.Word), which can't
// be had here: only what the conversions use, with plain behaviour computed from the input.
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF, wdExportFormatXPS }

    public enum WdExportOptimizeFor { wdExportOptimizeForPrint, wdExportOptimizeForOnScreen }

    public enum WdExportRange { wdExportAllDocument, wdExportFromTo }

    public enum WdExportItem { wdExportDocumentContent, wdExportDocumentWithMarkup }

    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks, wdExportCreateHeadingBookmarks, wdExportCreateWordBookmarks }

    public enum WdAlertLevel { wdAlertsNone }

    public enum WdStatistic { wdStatisticPages }

    public enum WdWordDialog { wdDialogFontSubstitution }

    public class ApplicationClass
    {
        internal bool running = true;

        public ApplicationClass()
        {
            Documents = new Documents(this);
        }

        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public MsoAutomationSecurity AutomationSecurity { get; set; }
        public Options Options { get; } = new Options();
        public Documents Documents { get; }
        public Dialogs Dialogs { get; } = new Dialogs();

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            running = false;
        }
    }

    public class Options
    {
        public bool UpdateFieldsWithTrackedChangesAtPrint { get; set; }
    }

    public class Documents
    {
        readonly ApplicationClass application;

        internal Documents(ApplicationClass application)
        {
            this.application = application;
        }

        public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object arg4,
            ref object password, ref object arg6, ref object arg7, ref object arg8, ref object arg9, ref object arg10,
            ref object arg11, ref object visible, ref object arg13, ref object arg14, ref object arg15, ref object arg16)
        {
            return new Document(StandIn.Open((string)fileName, application.running));
        }
    }

    public class Dialogs
    {
        public Dialog this[WdWordDialog dialog] => new Dialog();
    }

    /// <summary>
    /// The font substitution dialog: the stand-in reports no unavailable font.
    /// </summary>
    public class Dialog
    {
        public string UnavailableFont => "";
    }

    public class Document
    {
        string path;

        internal Document(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The stand-in holds no flat OpenXML of the document.
        /// </summary>
        public string WordOpenXML => null;

        public void Activate()
        {
        }

        /// <summary>
        /// Pages are the form-feed characters in the file plus one.
        /// </summary>
        public int ComputeStatistics(WdStatistic statistic, ref object includeFootnotesAndEndnotes)
        {
            return File.ReadAllText(path).Count(c => c == '\f') + 1;
        }

        public void ExportAsFixedFormat(string outputFileName, WdExportFormat targetFormat, bool openAfterExport,
            WdExportOptimizeFor optimizeFor, WdExportRange range, int startPage, int endPage, WdExportItem item,
            bool includeDocProps, bool keepIRM, WdExportCreateBookmarks createBookmarks, bool docStructureTags,
            bool bitmapMissingFonts, bool useISO19005_1, ref object fixedFormatExtClassPtr)
        {
            StandIn.Export(outputFileName, path, $"{targetFormat}, {optimizeFor}, {range} {startPage}-{endPage}, {item}, " +
                $"IncludeDocProps={includeDocProps}, {createBookmarks}, DocStructureTags={docStructureTags}, " +
                $"BitmapMissingFonts={bitmapMissingFonts}, UseISO19005_1={useISO19005_1}");
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            path = null;
        }
    }
}
