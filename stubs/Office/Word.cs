// Stand-in for Microsoft Word's automation interface (Microsoft.Office.Interop.Word), which can't
// be had here: only what the conversions use, with plain behaviour computed from the input.
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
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
        internal Document activeDocument;

        public ApplicationClass()
        {
            Documents = new Documents(this);
            Dialogs = new Dialogs(this);
        }

        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public MsoAutomationSecurity AutomationSecurity { get; set; }
        public Options Options { get; } = new Options();
        public Documents Documents { get; }
        public Dialogs Dialogs { get; }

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
            return new Document(StandIn.Open((string)fileName, application.running), application);
        }
    }

    public class Dialogs
    {
        readonly ApplicationClass application;

        internal Dialogs(ApplicationClass application)
        {
            this.application = application;
        }

        public Dialog this[WdWordDialog dialog] => new Dialog(application.activeDocument);
    }

    /// <summary>
    /// The font substitution dialog on the active document. The stand-in has no fonts of its own, so
    /// the first font of the document's font table is unavailable; a document without one has none.
    /// </summary>
    public class Dialog
    {
        readonly Document document;

        internal Dialog(Document document)
        {
            this.document = document;
        }

        public string UnavailableFont => document?.ReadXmlParts(parts => parts
            .Where(part => part.ContentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.fontTable+xml")
            .SelectMany(part => XElement.Load(part.GetStream()).Elements(Document.w + "font"))
            .Select(font => (string)font.Attribute(Document.w + "name")).FirstOrDefault()) ?? "";
    }

    public class Document
    {
        internal static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        static readonly XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";

        string path;
        readonly ApplicationClass application;

        internal Document(string path, ApplicationClass application)
        {
            this.path = path;
            this.application = application;
        }

        /// <summary>
        /// The OpenXML package in Word's flat form: one pkg:part around the XML of each XML part,
        /// relationship parts included; null for a file that is not a package.
        /// </summary>
        public string WordOpenXML => ReadXmlParts(parts => new XElement(pkg + "package",
            new XAttribute(XNamespace.Xmlns + "pkg", pkg.NamespaceName),
            parts.Select(part => new XElement(pkg + "part",
                new XAttribute(pkg + "name", part.Uri), new XAttribute(pkg + "contentType", part.ContentType),
                new XElement(pkg + "xmlData", XElement.Load(part.GetStream()))))).ToString());

        public void Activate()
        {
            application.activeDocument = this;
        }

        /// <summary>
        /// Hands the XML parts of the file's OpenXML package to read; a file that is not a package
        /// gives null.
        /// </summary>
        internal T ReadXmlParts<T>(System.Func<IEnumerable<PackagePart>, T> read) where T : class
        {
            Package package;
            try
            {
                package = Package.Open(path, FileMode.Open, FileAccess.Read);
            }
            catch (FileFormatException)
            {
                return null;
            }
            using (package)
                return read(package.GetParts().Where(part => part.ContentType.EndsWith("xml")));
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
