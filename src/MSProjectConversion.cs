using System;
using System.IO;

using LANTATEC;

using MSProject = Microsoft.Office.Interop.MSProject;

/// <summary>
/// Drives a new Project instance to export one plan; Project exports through the application, not a
/// document object.
/// </summary>
public class MSProjectConversion
{
  /// <summary> Convert MSProject document to PDF document.
  /// public so it could be called directly for debugging.
  /// </summary>
  /// <param name="sourceDocPath">Converted document</param>
  /// <param name="targetFilePath">Target document</param>
  /// <param name="includeDocProperties">Include document properties.</param>
  /// <param name="paramMarkup">Use Markup</param>
  /// 
  public void ConvertDocument(string sourceDocPath, string targetFilePath, bool includeDocProperties, bool paramMarkup)
  {
    // Open the source document.
    if (!File.Exists(sourceDocPath))
      throw new ProcessException("The specified source document does not exist.");

    // Instantiate a MSProject object.
    MSProject.ApplicationClass mspApplication = null;

    // Create the new instance of the MSProject application in memory.
    string strLog = "";
    try
    {
      mspApplication = new MSProject.ApplicationClass();
      strLog = "Starting new instance of MSProject.";
    }
    catch (Exception e)
    {
      throw new NoMSOfficeException("The MSProject application could not be started.");
    }
    if (mspApplication == null)
      throw new NoMSOfficeException("The MSProject application could not be started.");

    TerminationTimer.SetProcess("winproj");

    LorlaNiaLib.LogToDebugWindow(strLog, 0);

    MSProject.PjDocExportType formatID = MSProject.PjDocExportType.pjPDF;
    object oMissing = System.Reflection.Missing.Value;

    try
    {
      // The pool prompt option is passed explicitly; all other open options are left to Project's
      // defaults.
      if (mspApplication.FileOpen(sourceDocPath, oMissing, oMissing, oMissing, oMissing, oMissing,
        oMissing, oMissing, oMissing, oMissing, oMissing, MSProject.PjPoolOpen.pjPromptPool,
        oMissing, oMissing, oMissing, oMissing))
      { 
        mspApplication.DocumentExport(targetFilePath, formatID, includeDocProperties, paramMarkup);
      }
      else
      {
        // FileOpen returning false, such as a cancelled or failed open, is reported as an invalid
        // document.
        throw new ProcessException("The document is not valid.");
      }
    }
    catch (Exception e)
    {
      LorlaNiaLib.LogToDebugWindow("", 1000);
      throw e;
    }
    finally
    {
      // Closing every file without saving first leaves no unsaved work for Quit to prompt about.
      mspApplication.FileCloseAll(MSProject.PjSaveType.pjDoNotSave);
      mspApplication.Quit(MSProject.PjSaveType.pjPromptSave);
      // clean up
      System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mspApplication);
      mspApplication = null;
    }
  }
}
