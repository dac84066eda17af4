/*
 * Tests seven Office and OpenOffice conversion classes. One test expects each class to throw
 * ProcessException when the source file does not exist. The other tests run a conversion through
 * Exported, which expects the ArgumentException and then returns whatever text the export wrote to
 * the target. They check that this text names the source or carries the expected export settings.
 * Source files come from TestFiles, so each test works in its own fresh temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using LANTATEC;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using Xunit;
using PP = Microsoft.Office.Interop.PowerPoint;
using Publisher = Microsoft.Office.Interop.Publisher;
using W = DocumentFormat.OpenXml.Wordprocessing;

public class OfficeConversionTests
{
    /// <summary>
    /// Shared empty list passed wherever a conversion takes custom option keys, so no custom key is
    /// set; a test that added to it would change every later test.
    /// </summary>
    static readonly List<string> noCustom = new List<string>();

    // There is no COM here: the release of the first Office object in a conversion's finally block
    // throws ArgumentException, after the export has run.
    static string Exported(Action conversion, string target)
    {
        // Throws passes only on exactly ArgumentException, so a ProcessException or a conversion
        // that returns normally fails the test; the read below then also requires that the target
        // was written.
        Assert.Throws<ArgumentException>(conversion);
        return File.ReadAllText(target);
    }

    [Fact]
    public void EachConversionRejectsAMissingSource()
    {
        // The folder is new and empty, so missing.doc cannot exist and every converter must fail
        // on the source check.
        string source = Path.Combine(TestFiles.NewFolder(), "missing.doc");
        string target = source + ".pdf";
        Assert.Throws<ProcessException>(() => new WordConversion().ConvertDocument(source, target, WdExportFormat.wdExportFormatPDF,
            WdExportOptimizeFor.wdExportOptimizeForOnScreen, WdExportRange.wdExportAllDocument, 1, 999999, WdExportItem.wdExportDocumentContent,
            false, WdExportCreateBookmarks.wdExportCreateWordBookmarks, false, false, true, "", " ", false, noCustom));
        Assert.Throws<ProcessException>(() => new ExcelConversion().ConvertDocument(source, target, ".pdf", XlFixedFormatType.xlTypePDF,
            false, true, false, " ", false, noCustom));
        Assert.Throws<ProcessException>(() => new PowerPointConversion().ConvertDocument(source, target, PP.PpFixedFormatType.ppFixedFormatTypePDF,
            PP.PpFixedFormatIntent.ppFixedFormatIntentScreen, false, false, false, true, " ", false, noCustom));
        Assert.Throws<ProcessException>(() => new VisioConversion().ConvertDocument(source, target, false, false, true));
        Assert.Throws<ProcessException>(() => new PublisherConversion().ConvertDocument(source, target, Publisher.PbFixedFormatType.pbFixedFormatTypePDF,
            Publisher.PbFixedFormatIntent.pbIntentStandard, false, false, false, true));
        Assert.Throws<ProcessException>(() => new MSProjectConversion().ConvertDocument(source, target, false, false));
        Assert.Throws<ProcessException>(() => new OOConversion().ConvertDocument(source, target, true, false, 1, 999999, false, false, true, noCustom));
    }

    [Fact]
    public void WordExportsThePageRangeAsPdfAWithoutBitmapsWhenTheCustomKeySaysSo()
    {
        // Three parts separated by form feeds give the From-To range of 2 to 3 something to
        // select.
        string source = TestFiles.Write("three.txt", "one\ftwo\fthree");
        string target = source + ".pdf";
        // The range is passed as wdExportFromTo with 2 and 3, and the single custom key is
        // expected to turn BitmapMissingFonts off in the written settings.
        string written = Exported(() => new WordConversion().ConvertDocument(source, target, WdExportFormat.wdExportFormatPDF,
            WdExportOptimizeFor.wdExportOptimizeForOnScreen, WdExportRange.wdExportFromTo, 2, 3, WdExportItem.wdExportDocumentContent,
            false, WdExportCreateBookmarks.wdExportCreateWordBookmarks, false, true, true, "", " ", false,
            new List<string> { "NOBITMAPMISSINGFONTS" }), target);
        Assert.Contains("wdExportFromTo 2-3", written);
        Assert.Contains("UseISO19005_1=True", written);
        Assert.Contains("BitmapMissingFonts=False", written);
    }

    /// <summary>
    /// Whole-document PDF export that passes missingFontsFile as the font-list path; the written
    /// PDF text is ignored.
    /// </summary>
    static void ConvertWithFontList(string source, string missingFontsFile)
    {
        Exported(() => new WordConversion().ConvertDocument(source, source + ".pdf", WdExportFormat.wdExportFormatPDF,
            WdExportOptimizeFor.wdExportOptimizeForOnScreen, WdExportRange.wdExportAllDocument, 1, 999999, WdExportItem.wdExportDocumentContent,
            false, WdExportCreateBookmarks.wdExportCreateWordBookmarks, false, false, true, missingFontsFile, " ", false, noCustom), source + ".pdf");
    }

    [Fact]
    public void WordListsTheSubstitutedFontsOfAPackageOnly()
    {
        string source = Path.Combine(TestFiles.NewFolder(), "fonts.docx");
        // Builds a minimal package in which Fancy Serif has Times New Roman as its alternate name
        // in the font table and Plain Sans has none.
        using (WordprocessingDocument document = WordprocessingDocument.Create(source, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            MainDocumentPart main = document.AddMainDocumentPart();
            main.Document = new W.Document(new W.Body(new W.Paragraph(
                new W.Run(new W.RunProperties(new W.RunFonts { Ascii = "Fancy Serif" }), new W.Text("fancy")),
                new W.Run(new W.RunProperties(new W.RunFonts { Ascii = "Plain Sans" }), new W.Text("plain")))));
            main.AddNewPart<FontTablePart>().Fonts = new W.Fonts(
                new W.Font(new W.AltName { Val = "Times New Roman" }) { Name = "Fancy Serif" },
                new W.Font { Name = "Plain Sans" });
        }
        string missingFonts = source + ".fonts";
        ConvertWithFontList(source, missingFonts);
        // Exactly one line, the font name and the alternate name joined by a tab; Plain Sans,
        // which has no alternate name, must not appear.
        Assert.Equal(new[] { "Fancy Serif\tTimes New Roman" }, File.ReadAllLines(missingFonts));

        // A plain text source is not a package, so no font list file may be created at all.
        string text = TestFiles.Write("three.txt", "one\ftwo\fthree");
        ConvertWithFontList(text, text + ".fonts");
        Assert.False(File.Exists(text + ".fonts"));
    }

    [Fact]
    public void ExcelExportsEachSheetIntoTheTargetFolder()
    {
        string source = TestFiles.Write("book.csv", "a,b\n\nc,d\n");
        // The target has no extension because here it names a folder that receives the sheet
        // files.
        string target = Path.Combine(Path.GetDirectoryName(source), "book");
        // With the second flag false, the output expected is target/0001_book, a four-digit sheet
        // number followed by the sheet name.
        Exported(() => new ExcelConversion().ConvertDocument(source, target, ".pdf", XlFixedFormatType.xlTypePDF,
            false, false, false, " ", false, noCustom), Path.Combine(target, "0001_book"));

        // Whole, a workbook of chart sheets alone is not empty.
        string charts = TestFiles.Write("charts.xlc", "chart");
        // With the second flag true, the whole workbook goes to one file, and a chart-only
        // workbook must still produce it.
        Exported(() => new ExcelConversion().ConvertDocument(charts, charts + ".pdf", ".pdf", XlFixedFormatType.xlTypePDF,
            false, true, false, " ", false, noCustom), charts + ".pdf");
    }

    [Fact]
    public void PowerPointExportsThePresentation()
    {
        string source = TestFiles.Write("slides.ppt", "slides");
        // The written text must contain the full source path.
        Assert.Contains(source, Exported(() => new PowerPointConversion().ConvertDocument(source, source + ".pdf",
            PP.PpFixedFormatType.ppFixedFormatTypePDF, PP.PpFixedFormatIntent.ppFixedFormatIntentScreen, false, false, false, true,
            "secret", false, noCustom), source + ".pdf"));
    }

    [Fact]
    public void VisioExportsTheDrawing()
    {
        string source = TestFiles.Write("drawing.vsd", "drawing");
        // Besides the source path, the settings must show that the exported file is not opened
        // after export.
        string written = Exported(() => new VisioConversion().ConvertDocument(source, source + ".pdf", false, false, true), source + ".pdf");
        Assert.Contains(source, written);
        Assert.Contains("OpenAfterExport=False", written);
    }

    [Fact]
    public void PublisherExportsTheDocument()
    {
        string source = TestFiles.Write("card.pub", "card");
        // The written text must contain the full source path.
        Assert.Contains(source, Exported(() => new PublisherConversion().ConvertDocument(source, source + ".pdf",
            Publisher.PbFixedFormatType.pbFixedFormatTypePDF, Publisher.PbFixedFormatIntent.pbIntentStandard, false, false, false, true),
            source + ".pdf"));
    }

    [Fact]
    public void ProjectExportsThePlan()
    {
        string source = TestFiles.Write("plan.mpp", "plan");
        // The written text must contain the full source path.
        Assert.Contains(source, Exported(() => new MSProjectConversion().ConvertDocument(source, source + ".pdf", false, false),
            source + ".pdf"));
    }
}
