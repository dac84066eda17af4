using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using LANTATEC;

using System.Runtime.InteropServices;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;

/// <summary>
/// Drives a new PowerPoint instance to export one presentation; the instance is always closed and
/// released in the finally block, whether the export succeeds or throws.
/// </summary>
public class PowerPointConversion
{
  /// <summary> Convert PowerPoint presentation to PDF document.
  /// public so it could be called directly for debugging.
  /// </summary>
  /// <param name="sourceDocPath">Converted document</param>
  /// <param name="targetFilePath">Target document</param>
  /// <param name="paramType">PpFixedFormatType</param>
  /// <param name="paramIntent">PpFixedFormatIntent</param>
  /// <param name="includeDocProperties">Include document properties.</param>
  /// <param name="paramDocStructureTags">Create document structure tags for accessibility. </param>
  /// <param name="paramBitmapMissingFonts">Convert any font that is missing to a bitmap, so it will render properly on any PrinterId that has the font. </param>
  /// <param name="paramUseISO19005_1">Follow ISO19005 1 (PDF/A) conformance.</param>
  /// <param name="paramPassword">Supply a Password to "UnlockWithPassword" to a password protected document.</param>
  /// <param name="paramCustom">Custom parameters.</param>
  
  public void ConvertDocument(string sourceDocPath, string targetFilePath, PowerPoint.PpFixedFormatType paramType,
    PowerPoint.PpFixedFormatIntent paramIntent, bool includeDocProperties, bool paramDocStructureTags,
    bool paramBitmapMissingFonts, bool paramUseISO19005_1, string paramPassword, bool paramVisible, List<string> paramCustom)
  {
    // Open the source document.
    if (!File.Exists(sourceDocPath))
      throw new ProcessException("The specified source document does not exist.");

    // Instantiate a PowerPoint object.
    PowerPoint.ApplicationClass pptApplication = null;
    PowerPoint.Presentation pptPresentation = null;

    bool nomemoryoptimization = false;
    // The match is exact and case-sensitive, and paramCustom must not be null or this throws
    // before PowerPoint is started.
    if (paramCustom.Contains("NOMEMORYOPTIMIZATION"))
      nomemoryoptimization = true;

    // Create the new instance of the PowerPoint application in memory.
    string strLog = "";
    try
    {
      pptApplication = new PowerPoint.ApplicationClass();
      strLog = "Starting new instance of PowerPoint.";
    }
    catch (Exception e)
    {
      throw new NoMSOfficeException("The PowerPoint application could not be started.");
    }
    if (pptApplication == null)
      throw new NoMSOfficeException("The PowerPoint application could not be started.");

    // Must run after the new instance exists, so the process that is not in the stored pid table
    // is the one just started.
    TerminationTimer.SetProcess("powerpnt");

    LorlaNiaLib.LogToDebugWindow(strLog, 0);

    // Suppresses dialogs that would otherwise block the call until the termination timer kills
    // PowerPoint.
    pptApplication.DisplayAlerts = PowerPoint.PpAlertLevel.ppAlertsNone;

    object oMissing = System.Reflection.Missing.Value;

    Office.MsoTriState oReadOnly = Office.MsoTriState.msoTrue;
    Office.MsoTriState oUntitled = Office.MsoTriState.msoTrue;
    Office.MsoTriState oWithWindow = Office.MsoTriState.msoFalse;



    // Only the window flag depends on the caller; the file is always opened read-only and
    // untitled.
    if (paramVisible) oWithWindow = Office.MsoTriState.msoTrue;

    // Handout Order
    Office.MsoTriState oIncludeDocProperties = Office.MsoTriState.msoFalse;
    PowerPoint.PpPrintHandoutOrder oHandoutOrder = PowerPoint.PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst;
    PowerPoint.PpPrintOutputType oOutputType = PowerPoint.PpPrintOutputType.ppPrintOutputSlides;
    Office.MsoTriState oFixedFormatUseDocumentsICCProfile = Office.MsoTriState.msoFalse;
    PowerPoint.PrintRange oPrintRange = null;
    PowerPoint.PpPrintRangeType oRangeType = PowerPoint.PpPrintRangeType.ppPrintAll;
    string oOutputFileName = "";

    try
    {
      // Open the source document.
      pptPresentation = pptApplication.Presentations.Open(sourceDocPath + "::" + paramPassword + "::", oReadOnly,
                                                      oUntitled, oWithWindow);

      if (pptPresentation == null)
      {
        throw new ProcessException("The document is not valid.");
      }

      // Export the document to the PDF file.
      pptPresentation.ExportAsFixedFormat(targetFilePath, paramType, paramIntent,
       oIncludeDocProperties, oHandoutOrder, oOutputType, oFixedFormatUseDocumentsICCProfile,
       oPrintRange, oRangeType, oOutputFileName, includeDocProperties, true,
       paramDocStructureTags, paramBitmapMissingFonts, paramUseISO19005_1, oMissing);
    }
    catch (Exception e)
    {
      // Password failures are recognised only by the message text, so other interface languages
      // surface as the original exception.
      if (IsPasswordProtected(e.Message))
      {
        throw new PasswordProtectedException("Document is password protected.");
      }
      else
      {
        // Rethrowing with "throw e" resets the stack trace to this line.
        throw e;
      }
    }
    finally
    {
      // The presentation is closed before Quit so PowerPoint has no open document when asked to
      // exit.
      if (pptPresentation != null)
      {
        pptPresentation.Close();
        // clean up
        Marshal.FinalReleaseComObject(pptPresentation);
        pptPresentation = null;
      }

      if (pptApplication != null)
      {
        pptApplication.Quit();
        // clean up
        Marshal.FinalReleaseComObject(pptApplication);
        pptApplication = null;
      }

      // http://msdn.microsoft.com/en-us/library/bb386124(office.12).aspx
      // We avoid memory optimization, as we don't want the powerpoint to remain in system memory.
      if (!nomemoryoptimization)
      {
        // press it further to encourage GC to run
        System.GC.GetTotalMemory(false);
        // Collect, wait for finalizers, collect again: the first pass queues finalizers of runtime
        // callable wrappers, the second reclaims what they released.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        System.GC.GetTotalMemory(true);
      }
    }
  }

  /// <summary>
  /// Each entry keeps the "&amp;" accelerator marker as it appears in the localized message.
  /// </summary>
  private bool IsPasswordProtected(string msg)
  {
    List<string> messages = new List<string>();
    messages.Add("Reenter the &password required to open files");
    messages.Add("Geben Sie das &Kennwort zum Öffnen der Datei erneut ein");
    messages.Add("Retapez le &mot de passe requis pour ouvrir les fichiers");
    messages.Add("Escri&bir de nuevo la contraseña necesaria para abrir los archivos");
    // True when any entry occurs in msg; an empty list would always give false.
    return messages.Any(msg.Contains);
  }
}
