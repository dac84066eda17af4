using System;
using System.IO;

using LANTATEC;

using Visio = Microsoft.Office.Interop.Visio;

/// <summary>
/// Drives a new Visio instance to export one drawing and always quits it in the finally block.
/// </summary>
public class VisioConversion
{
  /// <summary> Convert Visio document to PDF document.
  /// public so it could be called directly for debugging.
  /// </summary>
  /// <param name="sourceDocPath">Converted document</param>
  /// <param name="targetFilePath">Target document</param>
  /// <param name="includeDocProperties">Include document properties.</param>
  /// <param name="paramDocStructureTags">Create document structure tags for accessibility. </param>
  /// <param name="paramUseISO19005_1">Follow ISO19005 1 (PDF/A) conformance.</param>
  /// 
  public void ConvertDocument(string sourceDocPath, string targetFilePath, bool includeDocProperties,
    bool paramDocStructureTags, bool paramUseISO19005_1)
  {
    // Open the source document.
    if (!File.Exists(sourceDocPath))
      throw new ProcessException("The specified source document does not exist.");

    // Instantiate a Visio object.
    Visio.ApplicationClass visioApplication = null;
    Visio.Document visioDocument = null;

    // Create the new instance of the Visio application in memory.
    string strLog = "";
    try
    {
      visioApplication = new Visio.ApplicationClass();
      strLog = "Starting new instance of Visio.";
      // Set inside the try so a failure here is also reported as NoMSOfficeException.
      visioApplication.Visible = false;
    }
    catch (Exception e)
    {
      throw new NoMSOfficeException("The Visio application could not be started.");
    }
    if (visioApplication == null)
      throw new NoMSOfficeException("The Visio application could not be started.");

    // Visio's process name is "visio"; it must be matched after start so the new process is the
    // only unrecorded one.
    TerminationTimer.SetProcess("visio");

    LorlaNiaLib.LogToDebugWindow(strLog, 0);

    Visio.VisFixedFormatTypes fixedFormat = Visio.VisFixedFormatTypes.visFixedFormatPDF;
    Visio.VisDocExIntent docExIntent = Visio.VisDocExIntent.visDocExIntentPrint;
    Visio.VisPrintOutRange printOutRange = Visio.VisPrintOutRange.visPrintAll;
    // With visPrintAll the page range values are not used.
    int pageFrom = 0;
    int pageTo = 0;
    bool printOutputToFile = false;
    bool openAfterExport = false;
    object oMissing = System.Reflection.Missing.Value;

    try
    {
      // Open the source document.
      visioDocument = visioApplication.Documents.OpenEx(sourceDocPath,
        (short)(Visio.VisOpenSaveArgs.visOpenHidden | Visio.VisOpenSaveArgs.visOpenNoWorkspace));

      if (visioDocument == null)
      {
        throw new ProcessException("The document is not valid.");
      }

      // Export the document to the PDF file.
      visioDocument.ExportAsFixedFormat(fixedFormat, targetFilePath, docExIntent,
       printOutRange, pageFrom, pageTo, printOutputToFile,
       openAfterExport, includeDocProperties, paramDocStructureTags,
       paramUseISO19005_1, oMissing);
    }
    catch (Exception e)
    {
      LorlaNiaLib.LogToDebugWindow("", 1000);
      throw e;
    }
    finally
    {
      if (visioDocument != null)
      {
        // Answering alerts with "No" lets Close return instead of waiting on a save prompt.
        if (visioApplication != null)
          visioApplication.AlertResponse = (short)Visio.VisWinRetVals.visResponseNo; // To avoid getting stuck because a dialog like "Save changes?".
        visioDocument.Close();
        // clean up
        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(visioDocument);
        visioDocument = null;
      }

      if (visioApplication != null)
      {
        visioApplication.Quit();
        // clean up
        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(visioApplication);
        visioApplication = null;
      }
    }
  }
}
