// Stand-in for Microsoft Excel's automation interface (Microsoft.Office.Interop.Excel), which can't
// be had here: only what the conversions use, with plain behaviour computed from the input.
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { xlTypePDF, xlTypeXPS }

    public enum XlFixedFormatQuality { xlQualityStandard }

    public enum XlSheetVisibility { xlSheetVisible = -1 }

    public class ApplicationClass
    {
        internal bool running = true;

        public ApplicationClass()
        {
            Workbooks = new Workbooks(this);
        }

        /// <summary>
        /// The stand-in has no window.
        /// </summary>
        public int Hwnd => 0;
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public MsoAutomationSecurity AutomationSecurity { get; set; }
        public Workbooks Workbooks { get; }
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();

        public void Quit()
        {
            running = false;
        }
    }

    public class Workbooks
    {
        readonly ApplicationClass application;

        internal Workbooks(ApplicationClass application)
        {
            this.application = application;
        }

        public Workbook _Open(string fileName, object arg2, object arg3, object arg4, object password, object arg6,
            object arg7, object arg8, object arg9, object arg10, object arg11, object arg12, object arg13)
        {
            // The password and the other open options are ignored, so a protected workbook opens
            // like any other; Excel needs the right password to open it.
            return new Workbook(StandIn.Open(fileName, application.running));
        }
    }

    /// <summary>
    /// A workbook holds one visible worksheet named after the file; a chart file (.xlc) holds one
    /// visible chart sheet instead.
    /// </summary>
    public class Workbook
    {
        string path;

        internal Workbook(string path)
        {
            this.path = path;
            Sheets = new Sheets(Path.GetExtension(path) == ".xlc" ? (object)new Chart(path) : new Worksheet(path));
        }

        public Sheets Sheets { get; }

        public void ExportAsFixedFormat(XlFixedFormatType type, object fileName, object quality, object includeDocProps,
            object ignorePrintAreas, object from, object to, object openAfterPublish, object fixedFormatExtClassPtr)
        {
            // From, To and OpenAfterPublish are ignored, so the whole workbook is written; Excel
            // exports only the pages from From to To and can open the result afterwards.
            StandIn.Export((string)fileName, path, $"{type}, {quality}, IncludeDocProps={includeDocProps}, IgnorePrintAreas={ignorePrintAreas}");
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
            path = null;
        }
    }

    public class Sheets
    {
        readonly object[] sheets;

        internal Sheets(params object[] sheets)
        {
            this.sheets = sheets;
        }

        public int Count => sheets.Length;

        /// <summary>
        /// Sheets are counted from 1.
        /// </summary>
        public object this[object index] => sheets[(int)index - 1];
    }

    /// <summary>
    /// What worksheets and charts have alike: a sheet of the workbook read from the source file.
    /// </summary>
    public class Sheet
    {
        protected readonly string path;

        internal Sheet(string path)
        {
            this.path = path;
        }

        public string Name => Path.GetFileNameWithoutExtension(path);
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public PageSetup PageSetup { get; } = new PageSetup();

        public void ExportAsFixedFormat(XlFixedFormatType type, object fileName, object quality, object includeDocProps,
            object ignorePrintAreas, object from, object to, object openAfterPublish, object fixedFormatExtClassPtr)
        {
            StandIn.Export((string)fileName, path, $"sheet {Name}, {type}, {quality}, IncludeDocProps={includeDocProps}, " +
                $"IgnorePrintAreas={ignorePrintAreas}, FitToPagesTall={PageSetup.FitToPagesTall}, FitToPagesWide={PageSetup.FitToPagesWide}");
        }
    }

    /// <summary>
    /// Its cells are the lines of the file, with no shapes and no names.
    /// </summary>
    public class Worksheet : Sheet
    {
        internal Worksheet(string path)
            : base(path)
        {
            Cells = new Range(File.ReadAllLines(path).Count(line => line.Trim().Length > 0));
        }

        public Shapes Shapes { get; } = new Shapes();
        public Names Names { get; } = new Names();
        public Range Cells { get; }
        public Range UsedRange => Cells;
    }

    public class Chart : Sheet
    {
        internal Chart(string path)
            : base(path)
        {
        }
    }

    public class Range
    {
        internal readonly int filledCells;

        internal Range(int filledCells)
        {
            this.filledCells = filledCells;
        }

        /// <summary>
        /// EntireColumn gives this same range, and Hidden and ShrinkToFit are only stored, with no
        /// effect on the export, unlike Excel, where they change the layout.
        /// </summary>
        public Range EntireColumn => this;
        public object Hidden { get; set; }
        public object ShrinkToFit { get; set; }
    }

    public class WorksheetFunction
    {
        /// <summary>
        /// The number of non-empty cells of the range in the first argument.
        /// </summary>
        public double CountA(object range, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7,
            object arg8, object arg9, object arg10, object arg11, object arg12, object arg13, object arg14, object arg15,
            object arg16, object arg17, object arg18, object arg19, object arg20, object arg21, object arg22, object arg23,
            object arg24, object arg25, object arg26, object arg27, object arg28, object arg29, object arg30)
        {
            // Only the first argument is counted; Excel's CountA adds up the non-empty values of
            // all its arguments.
            return ((Range)range).filledCells;
        }
    }

    public class PageSetup
    {
        public object Zoom { get; set; }
        public object FitToPagesTall { get; set; }
        public object FitToPagesWide { get; set; }
        public string PrintArea { get; set; }
    }

    public class Shapes
    {
        public int Count => 0;
    }

    public interface Name
    {
        string Name { get; }
    }

    public class Names : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return new Name[0].GetEnumerator();
        }
    }
}
