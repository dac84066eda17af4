// Stand-in for Microsoft PowerPoint's automation interface (Microsoft.Office.Interop.PowerPoint),
// which can't be had here: only what the conversions use, with plain behaviour computed from the input.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpFixedFormatType { ppFixedFormatTypePDF, ppFixedFormatTypeXPS }

    public enum PpFixedFormatIntent { ppFixedFormatIntentScreen, ppFixedFormatIntentPrint }

    public enum PpAlertLevel { ppAlertsNone }

    public enum PpPrintHandoutOrder { ppPrintHandoutHorizontalFirst }

    public enum PpPrintOutputType { ppPrintOutputSlides }

    public enum PpPrintRangeType { ppPrintAll }

    /// <summary>
    /// It has no members, unlike PowerPoint's PrintRange, which holds a start and an end slide.
    /// </summary>
    public class PrintRange
    {
    }

    public class ApplicationClass
    {
        internal bool running = true;

        public ApplicationClass()
        {
            Presentations = new Presentations(this);
        }

        public PpAlertLevel DisplayAlerts { get; set; }
        public Presentations Presentations { get; }

        public void Quit()
        {
            running = false;
        }
    }

    public class Presentations
    {
        readonly ApplicationClass application;

        internal Presentations(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// Takes the file name in its "path::password::" form.
        /// </summary>
        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            string path = fileName.Split(new string[] { "::" }, StringSplitOptions.None)[0];
            return new Presentation(StandIn.Open(path, application.running));
        }
    }

    public class Presentation
    {
        string path;

        internal Presentation(string path)
        {
            this.path = path;
        }

        public void ExportAsFixedFormat(string targetFilePath, PpFixedFormatType type, PpFixedFormatIntent intent,
            MsoTriState frameSlides, PpPrintHandoutOrder handoutOrder, PpPrintOutputType outputType,
            MsoTriState printHiddenSlides, PrintRange printRange, PpPrintRangeType rangeType, string slideShowName,
            bool includeDocProperties, bool keepIRMSettings, bool docStructureTags, bool bitmapMissingFonts,
            bool useISO19005_1, object externalExporter)
        {
            // Frame, handout, hidden-slide and range settings are dropped here; PowerPoint's
            // export applies them to the pages it writes.
            StandIn.Export(targetFilePath, path, $"{type}, {intent}, {outputType}, {rangeType}, IncludeDocProperties={includeDocProperties}, " +
                $"DocStructureTags={docStructureTags}, BitmapMissingFonts={bitmapMissingFonts}, UseISO19005_1={useISO19005_1}");
        }

        public void Close()
        {
            path = null;
        }
    }
}
