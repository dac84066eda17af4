using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using LANTATEC;

/// <summary>
/// Drives a headless OpenOffice (soffice) to export one document to PDF; the temporary folder it
/// writes into is always removed in the finally block.
/// </summary>
public class OOConversion
{
  /// <summary> Convert a document that OpenOffice reads to PDF document.
  /// public so it could be called directly for debugging.
  /// </summary>
  /// <param name="sourceDocPath">Converted document</param>
  /// <param name="targetFilePath">Target document</param>
  /// <param name="paramUseISO19005_1">Follow ISO19005 1 (PDF/A) conformance.</param>
  /// <param name="paramPageRange">Export only the pages from paramStartPage to paramEndPage.</param>
  /// <param name="paramStartPage">First page of the range.</param>
  /// <param name="paramEndPage">Last page of the range.</param>
  /// <param name="paramPrint">Optimize for print: lossless image compression.</param>
  /// <param name="paramBookmarks">Create bookmarks.</param>
  /// <param name="paramDocumentPaperSize">Keep the paper size of the document; otherwise each sheet of a spreadsheet goes on one page as large as its content.</param>
  /// <param name="paramCustom">Custom parameters.</param>
  public void ConvertDocument(string sourceDocPath, string targetFilePath, bool paramUseISO19005_1, bool paramPageRange,
    int paramStartPage, int paramEndPage, bool paramPrint, bool paramBookmarks, bool paramDocumentPaperSize, List<string> paramCustom)
  {
    // Open the source document.
    if (!File.Exists(sourceDocPath))
      throw new ProcessException("The specified source document does not exist.");

    // PDF export options in the JSON form that soffice's --convert-to takes. OpenOffice exports
    // bookmarks unless told not to.
    List<string> options = new List<string>();
    if (paramUseISO19005_1)
      options.Add(ExportOption("SelectPdfVersion", "long", "1"));
    if (paramPageRange)
      options.Add(ExportOption("PageRange", "string", paramStartPage + "-" + paramEndPage));
    if (paramPrint)
      options.Add(ExportOption("UseLosslessCompression", "boolean", "true"));
    options.Add(ExportOption("ExportBookmarks", "boolean", paramBookmarks ? "true" : "false"));
    if (!paramDocumentPaperSize)
      options.Add(ExportOption("SinglePageSheets", "boolean", "true"));
    string filter = "pdf:writer_pdf_Export:{" + string.Join(",", options) + "}";

    // soffice names its PDF after the source, so it writes into a new folder of its own.
    string outputDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(outputDir);

    try
    {
      // The soffice.bin processes that run already, so that the one soffice starts is told apart.
      List<int> runningIds = Process.GetProcessesByName("soffice.bin").Select(p => p.Id).ToList();

      ProcessStartInfo psi = new ProcessStartInfo("soffice", "--headless --convert-to \"" + filter.Replace("\"", "\\\"") +
        "\" --outdir \"" + outputDir + "\" \"" + sourceDocPath + "\"");
      psi.UseShellExecute = false;
      psi.CreateNoWindow = true;
      psi.RedirectStandardOutput = true;
      psi.RedirectStandardError = true;

      Process soffice;
      try
      {
        soffice = Process.Start(psi);
      }
      catch (Exception e)
      {
        throw new NoOpenOfficeException("The OpenOffice application could not be started: " + e.Message);
      }

      // soffice starts soffice.bin about a tenth of a second after it starts; the termination
      // timer ends that one.
      while (!soffice.HasExited && Process.GetProcessesByName("soffice.bin").All(p => runningIds.Contains(p.Id)))
        System.Threading.Thread.Sleep(100);
      TerminationTimer.SetProcess("soffice.bin");

      LorlaNiaLib.LogToDebugWindow("Starting new instance of OpenOffice.", 0);

      string output = soffice.StandardOutput.ReadToEnd() + soffice.StandardError.ReadToEnd();
      soffice.WaitForExit();

      // No PDF: OpenOffice could not read the document, or the timer ended it.
      string[] pdfFiles = Directory.GetFiles(outputDir, "*.pdf");
      if (pdfFiles.Length == 0)
        throw new Exception("OpenOffice wrote no PDF: " + output.Trim());

      if (File.Exists(targetFilePath))
        File.Delete(targetFilePath);
      File.Move(pdfFiles[0], targetFilePath);
    }
    finally
    {
      Directory.Delete(outputDir, true);
    }
  }

  private string ExportOption(string name, string type, string value)
  {
    return "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value + "\"}";
  }
}
