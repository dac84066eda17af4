using System;
using System.IO;

using LANTATEC;

using Publisher = Microsoft.Office.Interop.Publisher;

/// <summary>
/// Drives a new Publisher instance to export one document and always quits it in the finally block.
/// </summary>
public class PublisherConversion
{
  /// <summary> Convert Publisher document to PDF document.
  /// public so it could be called directly for debugging.
  /// </summary>
  /// <param name="sourceDocPath">Converted document</param>
  /// <param name="targetFilePath">Target document</param>
  /// <param name="paramType">PbFixedFormatType</param>
  /// <param name="paramIntent">PbFixedFormatIntent</param>
  /// <param name="includeDocProperties">Include document properties.</param>
  /// <param name="paramDocStructureTags">Create document structure tags for accessibility. </param>
  /// <param name="paramBitmapMissingFonts">Convert any font that is missing to a bitmap, so it will render properly on any PrinterId that has the font. </param>
  /// <param name="paramUseISO19005_1">Follow ISO19005 1 (PDF/A) conformance.</param>
  /// 
  public void ConvertDocument(string sourceDocPath, string targetFilePath, Publisher.PbFixedFormatType paramType,
    Publisher.PbFixedFormatIntent paramIntent, bool includeDocProperties, bool paramDocStructureTags,
    bool paramBitmapMissingFonts, bool paramUseISO19005_1)
  {
    // Open the source document.
    if (!File.Exists(sourceDocPath))
      throw new ProcessException("The specified source document does not exist.");

    // Instantiate a Publisher object.
    Publisher.ApplicationClass pubApplication = null;
    Publisher.Document pubDocument = null;

    // Create the new instance of the Publisher application in memory.
    string strLog = "";
    try
    {
      pubApplication = new Publisher.ApplicationClass();
      strLog = "Starting new instance of Publisher.";
    }
    catch (Exception e)
    {
      throw new NoMSOfficeException("The Publisher application could not be started.");
    }
    if (pubApplication == null)
      throw new NoMSOfficeException("The Publisher application could not be started.");

    // Called after the instance starts so the new mspub process is told apart from those recorded
    // before.
    TerminationTimer.SetProcess("mspub");

    LorlaNiaLib.LogToDebugWindow(strLog, 0);

    object oMissing = System.Reflection.Missing.Value;

    bool oReadOnly = true;
    bool oCopyIfNecessary = false;

    // The document is opened read-only and changes are discarded, so the source file is left
    // unchanged.
    Publisher.PbSaveOptions oSaveOptions = Publisher.PbSaveOptions.pbDoNotSaveChanges;

    // The -1 page bounds are passed for every from/to pair of the export call.
    int from = -1;
    int to = -1;
    int copies = 1;
    bool collate = true;
    Publisher.PbPrintStyle printStyle = Publisher.PbPrintStyle.pbPrintStyleDefault;

    try
    {
      // Open the source document.
      pubDocument = pubApplication.Open(sourceDocPath, oReadOnly, oCopyIfNecessary, oSaveOptions);

      if (pubDocument == null)
      {
        throw new ProcessException("The document is not valid.");
      }

      // Export the document to the PDF file.
      pubDocument.ExportAsFixedFormat(paramType, targetFilePath, paramIntent,
       includeDocProperties, from, to, from, to, from, to, copies, collate, printStyle, paramDocStructureTags,
       paramBitmapMissingFonts, paramUseISO19005_1, oMissing);
    }
    catch (Exception e)
    {
      // Logs an empty message before rethrowing; the exception itself is not logged here.
      LorlaNiaLib.LogToDebugWindow("", 1000);
      throw e;
    }
    finally
    {
      if (pubDocument != null)
      {
        // Closed before Quit, and each COM object is released once with FinalReleaseComObject so
        // Publisher can exit.
        pubDocument.Close();
        // clean up
        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(pubDocument);
        pubDocument = null;
      }

      if (pubApplication != null)
      {
        pubApplication.Quit();
        // clean up
        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(pubApplication);
        pubApplication = null;
      }
    }
  }

}
