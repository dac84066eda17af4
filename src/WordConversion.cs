/*
 * Converts a Word document to a fixed-format file by driving a private Word instance through COM
 * interop. ConvertDocument starts Word, turns off alerts and macros, temporarily adjusts the
 * tracked-changes field-update option and opens the source read-only. It then checks the requested
 * page range, tests for font substitution and calls ExportAsFixedFormat, returning 1 when
 * substitution was detected and 0 otherwise. When a fonts file path is given, ParseOpenXML
 * rebuilds the document's flat WordOpenXML into a temporary package with
 * CreatePackageFromWordOpenXML, reads it with the Open XML SDK, and writes each used font that has
 * a font-table alternate name. Cleanup closes the document unsaved, restores the option, quits
 * Word, optionally forces garbage collection and then rethrows any deferred error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANTATEC;
using Microsoft.Office.Interop.Word;
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using DocumentFormat.OpenXml.Wordprocessing;
using System.IO.Packaging;
using System.Xml.XPath;
using System.Xml;

/// <summary>
/// C# adapter for Microsoft Word conversion
/// </summary>
public class WordConversion
{
	/// <summary>
	/// Exports/Converts a Microsoft Word document to an Adobe PDF Uses the Word OM for exporting the document.
	/// Each conversion session start the and closes an instance of MS Word. If there is a dialog/messagebox
	/// the Word client code will continue to hang.
	/// </summary>
    public int ConvertDocument(string sourceDocPath, string targetFilePath, WdExportFormat targetFormat,
        WdExportOptimizeFor paramExportOptimizeFor, WdExportRange paramExportRange, int paramStartPage, int paramEndPage,
        WdExportItem paramExportItem, bool paramIncludeDocProps, WdExportCreateBookmarks paramCreateBookmarks,
        bool paramDocStructureTags, bool paramBitmapMissingFonts, bool paramUseISO19005_1,
        string paramMissingFontsFilePath, string paramPassword, bool paramVisible, List<string> paramCustom)
    {
        // Exit code returned on success: 0 normally, 1 when font substitution was detected.
        int iRes = 0;

        // First things first: Is the file there and does it exist?
        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new ProcessException("The specified source document does not exist.");
        }

        // Object declaration for Word OM automation usage
        Microsoft.Office.Interop.Word.ApplicationClass oWord = null;
        Microsoft.Office.Interop.Word.Document oDoc = null;
        // Records whether the option was on at startup, so the finally block can restore Word's
        // original setting.
        bool oUpdateFieldsAtPrintValue = false;
        bool oNoMemoryOptimization = false;

        // Exact, case-sensitive token match; when present, the forced garbage collection in
        // finally is skipped.
        if (paramCustom.Contains("NOMEMORYOPTIMIZATION"))
            oNoMemoryOptimization = true;

        // The most commonly missing argument passed to methods ...
        string msg = "";
		object oMissing = System.Type.Missing;

        // Start Microsoft Word
        try
        {
            oWord = new Microsoft.Office.Interop.Word.ApplicationClass();
            msg = "Starting new instance of Word.";
        }
        catch (Exception e)
        {
            // Unlike the Excel path, the original error text is kept in the message.
            throw new NoMSOfficeException("The Word application could not be started: " + e.Message);
        }
        if (oWord == null)
        {
            throw new NoMSOfficeException("The Word application could not be started: null");
        }

        // Registers with TerminationTimer by process name rather than by window handle.
        TerminationTimer.SetProcess("winword");    
        LorlaNiaLib.LogToDebugWindow(msg, 0);
        oWord.Visible = paramVisible;

        oWord.DisplayAlerts = WdAlertLevel.wdAlertsNone;
        oWord.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;

        // The option is switched off before the document is opened; UPDATECHANGEDFIELDS below can
        // turn it back on for this run only.
        if (oWord.Options.UpdateFieldsWithTrackedChangesAtPrint)
        {
            oUpdateFieldsAtPrintValue = true;
            oWord.Options.UpdateFieldsWithTrackedChangesAtPrint = false;
        }

        object fileName = sourceDocPath;
        string outputFileName = targetFilePath;
		object oPassword = paramPassword;

        // The document is opened read-only without conversion prompts, so the source is never
        // modified; visibility follows paramVisible.
        object ConfirmConversions = false;
        object ReadOnly = true;
        object Visible = paramVisible;

        // Set printing options regarding custom parameters
        if (paramCustom.Contains("PRINTQUALITYANDCOMMENTS"))
        {
            // This token overrides the caller's optimize and item settings: output is optimized
            // for print and includes markup.
            paramExportOptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint;
            paramExportItem = WdExportItem.wdExportDocumentWithMarkup;    // Add markups
        }

        if (paramCustom.Contains("UPDATECHANGEDFIELDS"))
        {
            oWord.Options.UpdateFieldsWithTrackedChangesAtPrint = true;
        }

        // Holds any error that is not a password error, so Word is closed and quit in finally
        // before the error is rethrown.
        Exception outerException = null;

        try
        {
            // Show a warning for passwords which are longer than 15 characters
            // since MS Office can't allow longer passwords
            if (paramPassword.Length > 15)
                LorlaNiaLib.LogToDebugWindow("Warning: Password too long (max. 15 characters)", 1000);

            // Open the source document.
            oDoc = oWord.Documents.Open(
                    ref fileName, ref ConfirmConversions, ref ReadOnly, ref oMissing, ref oPassword,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref Visible, ref oMissing, ref oMissing, ref oMissing, ref oMissing);

            // Guards against Open returning no document without throwing.
            if (oDoc == null)
            {
                throw new ProcessException("The document is not valid.");
            }

            // The page count is checked only when the range differs from the default 1 to 999999.
            // For example, StartPage 5 on a 3-page document with wdExportFromTo is rejected, and
            // StartPage 0 is rejected as invalid.
            if (paramStartPage != 1 || paramEndPage != 999999)
            {
                object paramIncludeFootnotesAndEndnotes = true;
                // The page count includes footnotes and endnotes.
                int numPages = oDoc.ComputeStatistics(WdStatistic.wdStatisticPages, ref paramIncludeFootnotesAndEndnotes);
                if ((paramExportRange == WdExportRange.wdExportFromTo) && (paramStartPage > numPages))
                {
                    throw new ProcessException("Parameter StartPage exceeds page range.");
                }
                if (paramStartPage < 1 || paramEndPage < 1)
                {
                    throw new ProcessException("Page range parameters invalid.");
                }
            }

            // Check document fonts ...
            if (IsFontSubstitutionUsed(oWord, oDoc))
            {
                // ExitCode 1:  A fontsubstitution has been used through conversation.
                iRes = 1;
            
                // The fonts file is written only when substitution was detected and a path was
                // given; any failure inside ParseOpenXML is logged, not thrown.
                if (!string.IsNullOrEmpty(paramMissingFontsFilePath))
                {
                    // Check if the document's OpenXML is available
                    if (oDoc.WordOpenXML != null)
                        ParseOpenXML(oDoc, paramMissingFontsFilePath);
                }
            }

            // This token overrides the caller's setting, so fonts that cannot be embedded are not
            // rendered as bitmaps.
            if (paramCustom.Contains("NOBITMAPMISSINGFONTS"))
                paramBitmapMissingFonts = false;

			// Now export the document to pdf format
            oDoc.ExportAsFixedFormat(outputFileName, targetFormat, false,
                paramExportOptimizeFor, paramExportRange, paramStartPage, paramEndPage,
                paramExportItem, paramIncludeDocProps, true, paramCreateBookmarks,
                paramDocStructureTags, paramBitmapMissingFonts, paramUseISO19005_1, ref oMissing);
        }
        catch(Exception e)
        {
            // Password errors are raised at once as PasswordProtectedException (the finally block
            // still runs first); any other error is deferred through outerException.
            if (IsPasswordProtected(e.Message))
            {
                throw new PasswordProtectedException("Document is password protected.");
            }

            outerException = e;
        }
        finally
        {
            // The document is closed without saving, matching the read-only open.
            if (oDoc != null)
            {
                object oDoNotSaveChanges = false;
                oDoc.Close(ref oDoNotSaveChanges, ref oMissing, ref oMissing);
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oDoc);
                oDoc = null;
            }

            // Puts Word's option back to its startup value, whether it was changed at startup or
            // by UPDATECHANGEDFIELDS.
            if (oWord.Options.UpdateFieldsWithTrackedChangesAtPrint != oUpdateFieldsAtPrintValue)
            {
                oWord.Options.UpdateFieldsWithTrackedChangesAtPrint = oUpdateFieldsAtPrintValue;
            }

            if (oWord != null)
            {
                oWord.Quit(ref oMissing, ref oMissing, ref oMissing);
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oWord);
                oWord = null;
            }
            // Same forced collection sequence as in Excel: collect, run finalizers, collect again;
            // skipped with NOMEMORYOPTIMIZATION.
            if (!oNoMemoryOptimization)
            {
                GC.GetTotalMemory(false);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.GetTotalMemory(true);
            }
        }

		// A deferred error is rethrown only after cleanup, so iRes is returned only on success.
		if (outerException != null)
			throw outerException;

        return iRes;
    }

    /// <summary>
    /// Matches the error text against a fixed list of localized Word password messages by
    /// substring; other languages are not recognized.
    /// </summary>
    private bool IsPasswordProtected(string msg)
    {
        List<string> lPasswdMessages = new List<string>(new string[] {
            "The password is incorrect.",   // EN
            "Falsches Kennwort.",           // DE Word 2007
            "Mot de passe incorrect.",      // FR Word 2007
            "La contraseña es incorrecta."  // ES Word 2007
        });

        return lPasswdMessages.Any(msg.Contains);
    }

    /// <summary>
    /// Reads the UnavailableFont property of the font-substitution dialog by late-bound reflection
    /// without showing the dialog; a non-empty value means Word substituted at least one font.
    /// </summary>
    private bool IsFontSubstitutionUsed(ApplicationClass app, Microsoft.Office.Interop.Word.Document doc)
    {
        // Activates the document so the dialog reports on this document.
        doc.Activate();

        var dialog = app.Dialogs[WdWordDialog.wdDialogFontSubstitution];

        string UnavailableFont = (string)dialog.GetType().InvokeMember("UnavailableFont",
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetProperty, null, dialog, null);

        if (UnavailableFont.Length > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Rebuilds the flat XML form of the document into a package file at filePath. Each pkg:part
    /// becomes a package part with its pkg:name URI and pkg:contentType, and its content is the
    /// part's inner XML with the xmlData wrapper removed, encoded as UTF-8.
    /// </summary>
    private void CreatePackageFromWordOpenXML(String wordOpenXML, String filePath)
    {
        String pkgNamespace = "http://schemas.microsoft.com/office/2006/xmlPackage";

        // FileMode.Create overwrites any existing file, including the empty temp file made by
        // ParseOpenXML.
        Package package = Package.Open(filePath, FileMode.Create);

        try
        {
            XPathDocument xPathDoc = new XPathDocument(new StringReader(wordOpenXML));
            XPathNavigator xPathNav = xPathDoc.CreateNavigator();

            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xPathNav.NameTable);
            xmlNamespaceManager.AddNamespace("pkg", pkgNamespace);

            XPathNodeIterator partList = xPathNav.Select("//pkg:part", xmlNamespaceManager);

            while (partList.MoveNext())
            {
                Uri uri = new Uri(partList.Current.GetAttribute("name", pkgNamespace), UriKind.Relative);

                PackagePart packagePart = package.CreatePart(uri, partList.Current.GetAttribute("contentType", pkgNamespace));

                // The wrapper is removed by exact text replacement, so this only works when the
                // serialized start tag matches this exact namespace declaration.
                string pkgXmlDataStr = partList.Current.InnerXml.Replace("<pkg:xmlData xmlns:pkg=\"" + pkgNamespace + "\">", "").Replace("</pkg:xmlData>", "");
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(pkgXmlDataStr);

                packagePart.GetStream().Write(bytes, 0, bytes.Length);
            }

            package.Flush();
        }
        finally
        {
            package.Close();
        }
    }

    /// <summary>
    /// Collects the ASCII font names from run properties in the headers, the footers and the main
    /// body. Each part's names are made distinct separately, so a font used in several parts
    /// appears several times, and runs with no ASCII font contribute an empty string.
    /// </summary>
    private List<String> GetFontsFromDoc(WordprocessingDocument doc)
    {
        IEnumerable<RunFonts> fonts;

        List<String> doc_fonts = new List<String>();

        foreach (HeaderPart headerPart in doc.MainDocumentPart.HeaderParts)
        {
            var headerFonts = headerPart.Header.Descendants<RunFonts>();
            if (headerFonts != null)
            {
                List<String> header_fonts = headerFonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : String.Empty).Distinct().ToList();
                doc_fonts.AddRange(header_fonts);
            }
        }

        foreach (FooterPart footerPart in doc.MainDocumentPart.FooterParts)
        {
            var footerFonts = footerPart.Footer.Descendants<RunFonts>();
            if (footerFonts != null)
            {
                List<String> footer_fonts = footerFonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : String.Empty).Distinct().ToList();
                doc_fonts.AddRange(footer_fonts);
            }
        }

        fonts = doc.MainDocumentPart.Document.Descendants<RunFonts>();

        if (fonts == null)
        {
            return doc_fonts;
        }

        List<String> main_doc_fonts = fonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : String.Empty).Distinct().ToList();
        doc_fonts.AddRange(main_doc_fonts);

        return doc_fonts;
    }

    /// <summary>
    /// Builds a temporary package from the document, opens it read-only, and for each used font
    /// writes a line with the font-table name and its alternate name. Any exception is only logged
    /// as a warning, and the temp file is always deleted.
    /// </summary>
    private void ParseOpenXML(Microsoft.Office.Interop.Word.Document doc, string paramMissingFontsFilePath)
    {
        // GetTempFileName creates an empty file; CreatePackageFromWordOpenXML then overwrites it
        // with the package.
        String tempFile = Path.GetTempFileName();

        try
        {
            CreatePackageFromWordOpenXML(doc.WordOpenXML, tempFile);

            using (WordprocessingDocument document = WordprocessingDocument.Open(tempFile, false))
            {
                // The font table supplies the alternate names that are matched against the fonts
                // used in the document.
                List<DocumentFormat.OpenXml.Wordprocessing.Font> fontlist = document.MainDocumentPart.FontTablePart.Fonts.Elements<DocumentFormat.OpenXml.Wordprocessing.Font>().ToList();

                if (fontlist == null)
                {
                    return;
                }

                List<String> doc_fonts = GetFontsFromDoc(document);

                // With no fonts found in the runs, no output file is created.
                if (doc_fonts.Count == 0)
                {
                    // no fonts used within the document
                    return;
                }

                if (fontlist != null && !string.IsNullOrEmpty(paramMissingFontsFilePath))
                {
                    // Creates or overwrites the fonts file at the given path.
                    using (StreamWriter outfile = new StreamWriter(paramMissingFontsFilePath))
                    {
                        doc_fonts.ForEach(name =>
                        {
                            // Takes the font-table entry with the same name and a non-empty
                            // AltName; if two entries match, SingleOrDefault throws, and the outer
                            // catch logs a warning.
                            DocumentFormat.OpenXml.Wordprocessing.Font result = fontlist.Where(fn => fn.Name.Value == name && fn.AltName != null && (String)fn.AltName.Val != String.Empty).SingleOrDefault();

                            if (result != null)
                            {
                                // Each line is name, tab, alternate name, for example
                                // "FontA\tFontB"; the same line is also sent to LogToDebugWindow.
                                outfile.WriteLine(result.Name.Value + "\t" + (String)result.AltName.Val);
                                LorlaNiaLib.LogToDebugWindow("Missing document font: " + result.Name.Value +
                                                              " --> Substituted font: " + (String)result.AltName.Val, 0);
                            }
                        });
                    }
                }
            }
        }
        catch (Exception e)
        {
            // The failure is logged with a 1000 ms delay argument; the conversion itself
            // continues.
            LorlaNiaLib.LogToDebugWindow("Warning (OpenXML failed): " + e.Message, 1000);
        }
        finally
        {
            // The temporary package is deleted on every path, including the early returns.
            System.IO.File.Delete(tempFile);
        }
    }

}
