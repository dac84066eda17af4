/*
 * Converts an Excel workbook to a fixed-format file by driving a private Excel instance through
 * COM interop. ConvertDocument starts Excel and opens the source. If the first open fails with one
 * specific HRESULT, it retries under the en-US culture. It then exports either the whole workbook
 * to a single file, or each visible, non-empty worksheet and each visible chart sheet to its own
 * file inside a newly created directory. IsPasswordProtected turns localized Excel error text into
 * a PasswordProtectedException, RemoveForbidden makes sheet names usable in file names, and
 * SetPageArea_Workaround assigns a sheet-level Print_Area name to a page setup. The finally block
 * releases the COM references held in locals, closes the workbook unsaved, quits Excel and
 * restores the thread culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANTATEC;
using Microsoft.Office.Interop.Excel;
using System.IO;

/// <summary>
/// C# adapter for Microsoft Excel conversion
/// </summary>
public class ExcelConversion
{
	/// <summary>
	/// Exports/Converts a Microsoft Excel document to an Adobe PDF Uses the Excel OM for exporting the document.
	/// Each conversion session start the and closes an instance of MS Excel. If there is a dialog/messagebox
	/// the Excel client code will continue to hang.
	/// </summary>
    public void ConvertDocument(string sourceDocPath, string targetFilePath, string extension,
        XlFixedFormatType paramType, bool paramInclDocProps, bool paramExportWorkBook, bool useA4, string paramPassword, bool paramVisible, List<string> paramCustom)
    {
        // First things first: Is the file there and does it exist?
        if (!File.Exists(sourceDocPath))
        {
            // The file check runs before Excel is started, so a missing source fails without the
            // cost of launching Excel.
            throw new ProcessException("The specified source document does not exist.");
        }

        // Object declaration for Excel OM
        ApplicationClass oExcel = null;
        // These are declared outside the try blocks so the finally block can release whichever of
        // them were actually assigned.
        Workbook oWorkBook = null;
        Sheets oSheets = null;
        Worksheet oSheet = null;
        Chart oChart = null;
        Range rgData = null;
        PageSetup oPageSetup = null;

        // Set only when the first open fails with the tolerated HRESULT; it triggers the second
        // open under en-US and the culture restore in finally.
        bool wAroundBug = false;
        bool oNoMemoryOptimization = false;

        // List.Contains is an exact, case-sensitive match, so only the literal upper-case token
        // disables the forced garbage collection at the end.
        if (paramCustom.Contains("NOMEMORYOPTIMIZATION"))
            oNoMemoryOptimization = true;

        //The most commonly missing argument passed to methods ...
        string msg = "";
		// Type.Missing is passed for every optional COM parameter the code does not set, so Excel
		// applies its own defaults for those.
		object oMissing = System.Type.Missing;
        try
        {
            oExcel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            msg = "Starting new instance of Excel.";
        }
        catch (Exception)
        {
            // Any startup failure is reported as NoMSOfficeException; the original exception's
            // details are not carried over.
            throw new NoMSOfficeException("The Excel application could not be started.");
        }
        if (oExcel == null)
        {
            throw new NoMSOfficeException("The Excel application could not be started.");
        }

        // Registers the new instance's window handle with TerminationTimer before any further work
        // is done on Excel.
        TerminationTimer.SetProcess(oExcel.Hwnd);	    

        LorlaNiaLib.LogToDebugWindow(msg, 0);

        oExcel.Visible = paramVisible;
        // With alerts off, Excel picks default answers instead of showing prompts. ForceDisable
        // opens files with their macros disabled.
        oExcel.DisplayAlerts = false;
        oExcel.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;
        oExcel.DisplayAlerts = false;

        // The export options are boxed as object because ExportAsFixedFormat takes object
        // parameters. Since oIgnorePrintAreas is false, print areas, including those set by
        // SetPageArea_Workaround, decide what gets printed.
        object oQuality = XlFixedFormatQuality.xlQualityStandard;
        object oIncludeDocProps = paramInclDocProps;
        object oIgnorePrintAreas = false;
        object oOpenAfterPublish = false;

        // The culture is captured before any change so the finally block can put it back after the
        // en-US retry.
        System.Globalization.CultureInfo oCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

        try
        {
            // Page 95-115 of the Excel 2007 Professional documentation could clarify
            // the usage of the Workbooks.open() method.
            oWorkBook = oExcel.Workbooks._Open(sourceDocPath, oMissing, oMissing,
                oMissing, paramPassword, oMissing, oMissing, oMissing,
                oMissing, oMissing, oMissing, oMissing, oMissing);

            // Blocks for one second after a successful open; this pause is skipped when _Open
            // throws.
            System.Threading.Thread.Sleep(1000);
        }
        catch (Exception e)
        {
            // A password failure is recognized only by matching known localized message text; see
            // IsPasswordProtected.
            if (IsPasswordProtected(e.Message))
            {
                throw new PasswordProtectedException("Document is password protected.");
            }
            else if (e.Message.Contains("HRESULT: 0x80028018"))
            {
                // In this case oWorkBook stays null and no exception is raised, so the next try
                // block reopens the file under the en-US culture.
                LorlaNiaLib.LogToDebugWindow("Using workaround for Excel language bug.", 0);
                wAroundBug = true;
            }
            else
            {
                throw e;
            }
        }

        try
        {
            if (wAroundBug == true)
            {
                // Reopening only happens under en-US; the original culture is restored in finally
                // only when wAroundBug is set.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                try
                {
                    oWorkBook = oExcel.Workbooks._Open(sourceDocPath, oMissing, oMissing,
                        oMissing, paramPassword, oMissing, oMissing, oMissing,
                        oMissing, oMissing, oMissing, oMissing, oMissing);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // Only COMException is inspected here. Other exception types pass straight to
                    // the outer catch, which logs them and rethrows.
                    if (IsPasswordProtected(e.Message))
                    {
                        throw new PasswordProtectedException("Document is password protected.");
                    }
                    else
                    {
                        throw e;
                    }
                }
            }

            // Guards against the open returning no workbook without throwing.
            if (oWorkBook == null)
            {
                throw new ProcessException("The document is not valid.");
            }

            // The sheets in the workbook
            oSheets = oWorkBook.Sheets;

            // Information about the sheets in the workbook
            int numSheets = oSheets.Count;

            // If there are no sheets in the workbook ...
            if (numSheets == 0)
            {
                throw new ProcessException("The workbook is empty.");
            }

            // Prepare the output filename
            String exportFileName = "";

            // In workbook mode targetFilePath is the output file itself. In per-sheet mode it must
            // be a directory that does not exist yet; it is created here, so a second run against
            // the same target fails with "already exists".
            if (paramExportWorkBook)
            {
                exportFileName = targetFilePath;
            }
            else
            {
                if (Directory.Exists(targetFilePath) || File.Exists(targetFilePath))
                {
                    throw new ProcessException("The output path already exists.");
                }
                Directory.CreateDirectory(targetFilePath);
            }

            if (paramExportWorkBook)
            {
                // Stays true until one visible chart sheet or one visible worksheet with content
                // is found; hidden sheets never change it.
                bool bAllEmptyWorkbook = true;

                // Loop through each worksheet in the workbook and print the visible ones
                for (int i = 1; i <= numSheets; i++)
                {
                    // The Sheets collection is 1-based and mixes Chart and Worksheet items, so
                    // each item's type is tested before casting.
                    object test = oSheets[i];
                    if (test is Chart)
                    {
                        oChart = (Chart)(oSheets[i]);
                        if (oChart == null)
                        {
                            continue;
                        }
                        // A visible chart sheet is never empty.
                        if (oChart.Visible == XlSheetVisibility.xlSheetVisible)
                        {
                            bAllEmptyWorkbook = false;
                        }
                    }
                    if (test is Worksheet)
                    {
                        oSheet = (Worksheet)test;
                        // Only visible sheets are counted; hidden sheets do not affect the empty-workbook check.
                        if (oSheet != null && oSheet.Visible == XlSheetVisibility.xlSheetVisible)
                        {
                            // A worksheet counts as non-empty if it has at least one shape or if
                            // CountA over all its cells is non-zero. For example, a sheet holding
                            // only a picture has Shapes.Count 1 and is counted. CountA's further
                            // optional arguments are all passed as Missing.
                            if (oSheet.Shapes.Count != 0 || oExcel.WorksheetFunction.CountA(oSheet.Cells, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing) != 0)
                            {
                                // Passing null makes the helper read sheet.PageSetup itself; the
                                // print-area fix is applied only to visible, non-empty worksheets
                                // before the single workbook export.
                                SetPageArea_Workaround(oSheet, null);

                                bAllEmptyWorkbook = false;
                                if (oSheet != null)
                                {
                                    // Releasing inside the loop avoids piling up worksheet
                                    // references; the finally block only handles whatever oSheet
                                    // still holds.
                                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oSheet);
                                    oSheet = null;
                                }
                            }
                        }
                    }
                }

                if (bAllEmptyWorkbook == true)
                {
                    throw new ProcessException("All sheets/charts in the workbook are empty.");
                }

                // The loop above only decides whether to export and sets print areas; the export
                // itself is a single call on the whole workbook.
                oWorkBook.ExportAsFixedFormat(paramType, exportFileName, oQuality, oIncludeDocProps, oIgnorePrintAreas, 
                                              oMissing, oMissing, oOpenAfterPublish, oMissing);
            }
            else
            {
                // Loop through each worksheet in the workbook and print the visible ones
                for (int i = 1; i <= numSheets; i++)
                {
                    object test = oSheets[i];
                    if (test is Worksheet)
                    {
                        oSheet = (Worksheet)(oSheets[i]);
                        if (oSheet == null)
                        {
                            throw new ProcessException("A sheet in the workbook is not valid.");
                        }
                        // Hidden worksheets produce no output file and are not logged.
                        if (oSheet.Visible == XlSheetVisibility.xlSheetVisible)
                        {
                            // UsedRange is read so the SHOWHIDDENCOLUMNS and SHRINKTOFIT options
                            // below act only on the columns that contain data.
                            rgData = oSheet.UsedRange;
                            // The index is the position in the whole Sheets collection, counting
                            // chart sheets and hidden sheets too, so the numbers in file names can
                            // have gaps.
                            int sheetIndex = i;

                            bool bIsEmpty = (oExcel.WorksheetFunction.CountA(oSheet.Cells, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing) == 0);

                            // Empty means no shapes and a CountA of zero. Such a sheet is only
                            // logged, and exportFileName is left unchanged for it.
                            if (oSheet.Shapes.Count == 0 && bIsEmpty == true)
                            {
                                LorlaNiaLib.LogToDebugWindow("Sheet '" + oSheet.Name + "' is empty and will be ignored", 0);
                            }
                            else
                            {
                                if (paramCustom.Contains("SHOWHIDDENCOLUMNS"))
                                {
                                    rgData.EntireColumn.Hidden = false;
                                }
                                if (paramCustom.Contains("SHRINKTOFIT"))
                                {
                                    rgData.EntireColumn.ShrinkToFit = true;
                                }

                                oPageSetup = oSheet.PageSetup;
                                // Zoom must be false for FitToPagesTall and FitToPagesWide to take
                                // effect; with both set to 1, each sheet's print area is scaled
                                // onto a single page.
                                oPageSetup.Zoom = false;
                                oPageSetup.FitToPagesTall = 1; // 1 Seite x ? Seiten
                                oPageSetup.FitToPagesWide = 1; // ? Seiten x 1 Seite

                                // Runs after the fit settings and on the same PageSetup object, so
                                // a sheet-level Print_Area name can fill an empty print area
                                // before export.
                                SetPageArea_Workaround(oSheet, oPageSetup);

                                // The file name is the zero-padded position plus the cleaned sheet
                                // name. For example, item 2 named "Sales:Q1" becomes
                                // targetFilePath\0002_Sales_Q1. No extension is appended here.
                                exportFileName = targetFilePath + "\\" + sheetIndex.ToString("D4") + "_" + RemoveForbidden(oSheet.Name);

                                // Now export the sheet to pdf format
                                oSheet.ExportAsFixedFormat(paramType, exportFileName, oQuality, oIncludeDocProps, oIgnorePrintAreas,
                                                            oMissing, oMissing, oOpenAfterPublish, oMissing);

                                if (oSheet != null)
                                {
                                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oSheet);
                                    oSheet = null;
                                }
                            }
                        }
                    }
                    else if (test is Chart)
                    {
                        // Chart sheets get no emptiness check and no zoom change; only visible
                        // ones are fitted to one page and exported.
                        oChart = (Chart)(oSheets[i]);
                        if (oChart == null)
                        {
                            throw new ProcessException("A chart in the workbook is not valid.");
                        }
                        if (oChart.Visible == XlSheetVisibility.xlSheetVisible)
                        {
                            oPageSetup = oChart.PageSetup;
                            oPageSetup.FitToPagesTall = 1; // 1 Seite x ? Seiten
                            oPageSetup.FitToPagesWide = 1; // ? Seiten x 1 Seite

                            // Uses the loop index directly, with the same four-digit numbering
                            // scheme as worksheets.
                            exportFileName = targetFilePath + "\\" + i.ToString("D4") + "_" + RemoveForbidden(oChart.Name);
                            
                            // Now export the chart to pdf format
                            oChart.ExportAsFixedFormat(paramType, exportFileName, oQuality, oIncludeDocProps, oIgnorePrintAreas,
                                                        oMissing, oMissing, oOpenAfterPublish, oMissing);

                            if (oChart != null)
                            {
                                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oChart);
                                oChart = null;
                            }
                        }
                    }
                }
            }

            // In per-sheet mode exportFileName is set only when something was exported, so an empty
            // value means every visible sheet and chart was skipped.
            if (exportFileName.Length == 0)
            {
                // In workbook mode exportFileName equals targetFilePath, so this check can only
                // fire there if an empty target path was passed.
                throw new ProcessException("All sheets/charts in the workbook are empty.");
            }
        }
        catch (Exception e)
        {
            // Logs an empty message with a 1000 ms delay argument, then rethrows; the finally
            // block still runs afterwards.
            LorlaNiaLib.LogToDebugWindow("", 1000);
            throw e;
        }
        finally
        {
            // Child objects are released before their parents: page setup, range, sheet, chart,
            // sheets collection, then the workbook, and last the application.
            if (oPageSetup != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oPageSetup);
                oPageSetup = null;
            }
            if (rgData != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(rgData);
                rgData = null;
            }
            if (oSheet != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oSheet);
                oSheet = null;
            }

            if (oChart != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oChart);
                oChart = null;
            }


            if (oSheets != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oSheets);
                oSheets = null;
            }

            if (oWorkBook != null)
            {
                // Closing with saveChanges false discards the page-setup and column changes made
                // during export, so the source file on disk is not rewritten.
                object saveChanges = false;
                object filename = "";
                object routeWorkbook = false;

                oWorkBook.Close(saveChanges, filename, routeWorkbook);
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oWorkBook);
                oWorkBook = null;
            }

            // The culture is restored only if the en-US retry changed it.
            if (wAroundBug == true)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oCurrentCulture;
            }

            if (oExcel != null)
            {
                // Quit ends the Excel instance started above; the COM reference is released
                // afterwards.
                oExcel.Quit();
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oExcel);
                oExcel = null;
            }

            // Alternative to avoid high memory consumption when Office
            // applications are instantiated with Interop:
            // the garbage collector can be invoked manually;
            // less safe, but avoid unnecessary memory consumption
            if (!oNoMemoryOptimization)
            {
                // The first Collect queues finalizers for unreachable interop wrappers.
                // WaitForPendingFinalizers runs them, and the second Collect frees what they
                // released. GetTotalMemory(true) forces one more collection. All of this is
                // skipped with NOMEMORYOPTIMIZATION.
                GC.GetTotalMemory(false);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.GetTotalMemory(true);
            }
        }
    }

    /// <summary>
    /// Matches the error message against a fixed list of localized Excel password messages; a
    /// message in any other language is not recognized, and the caller rethrows the original
    /// exception.
    /// </summary>
    private bool IsPasswordProtected(string msg)
    {
        List<string> lPasswdMessages = new List<string>(new string[] {
            "The password you supplied is not correct.",    // EN
            "Das eingegebene Kennwort ist ungültig.",        // DE Excel 2007
            "Mot de passe non valide.",                     // FR Excel 2007
            "La contraseña es incorrecta."                  // ES Excel 2007
        });

        // Uses the msg.Contains method group, so the result is true when any listed message occurs
        // as a substring of msg.
        return lPasswdMessages.Any(msg.Contains);
    }

    /// <summary>
    /// Replaces each character found in the filter with an underscore, one for one, so the length
    /// is preserved. For example, "a/b?c" becomes "a_b_c", and an empty name returns an empty
    /// string.
    /// </summary>
    private string RemoveForbidden(string path)
    {
        String modified = "";
        string filter = ":\\/|<>\"?*";
        for (int i = 0; i < path.Length; i++)
        {
            string curChar = path[i].ToString();
            if (filter.Contains(curChar))
            {
                modified += "_";
            }
            else
            {
                modified += curChar;
            }
        }

        return modified;
    }

    /// <summary>
    /// Uses the given page setup, or the sheet's own when null. When the page setup has no print
    /// area and a sheet-level name containing "Print_Area" exists, it sets PrintArea to
    /// "Print_Area". All exceptions are swallowed, so export goes on without the fix.
    /// </summary>
    private void SetPageArea_Workaround(Worksheet sheet, PageSetup pagesetup)
    {
        if (sheet != null)
        {
            try
            {
                PageSetup testPageSetup = (pagesetup == null) ? sheet.PageSetup : pagesetup;


                // Fix a known Excel COM api issue with Print_Area names with German language version
                // http://support.microsoft.com/kb/210663/de
                // http://support.microsoft.com/kb/210663/en-us

                // Find all defined name ranges on sheet level (catch COM exceptions to be future safe)


                foreach (Name name in sheet.Names)
                {
                    // PrintArea is read again on each iteration, so after the first assignment
                    // later matching names no longer reassign it; IndexOf here is case-sensitive.
                    if (!string.IsNullOrEmpty(name.Name) && -1 != name.Name.IndexOf("Print_Area") && testPageSetup.PrintArea == null)
                    { 
                        testPageSetup.PrintArea = "Print_Area";

                        LorlaNiaLib.LogToDebugWindow("Using workaround for Excel PrintArea bug.", 0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
