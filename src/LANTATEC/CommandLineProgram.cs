/*
 * Converts one or more documents to PDF, PDF/A or XPS from the command line and reports the
 * outcome as a numeric exit code. Main reads the source paths at the start of the argument list,
 * joins each option with the tokens that follow it, and parses the options into settings for Word,
 * Excel, PowerPoint, Visio, Publisher, Project and the OpenOffice route. It then initializes
 * LorlaNiaLib once and starts dialog suppression. For each source it picks a converter from the
 * file extension, builds a target path through indexFile or overwrite handling, and falls back to
 * OpenOffice when Microsoft Office is missing. One set of catch blocks maps exceptions to exit
 * codes, and a finally stops dialog suppression; the static flags hasConsole and showConsoleOutput
 * decide which messages reach the console.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PP = Microsoft.Office.Interop.PowerPoint;
using Visio = Microsoft.Office.Interop.Visio;
using Publisher = Microsoft.Office.Interop.Publisher;
using MSProject = Microsoft.Office.Interop.MSProject;
using System.Windows;


namespace LANTATEC
{
	/// <summary>
	/// This is the Command Line version of MadeToPrint Office.
	/// </summary>
	public class CommandLineProgram
	{
		/// <summary>
		/// Built once from the running executable's file version, and printed only on the
		/// no-arguments path, before the usage text.
		/// </summary>
		static string versionString = "MadeToPrint Office " + Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
		/// <summary>
		/// Gates the usage text and argument errors; nothing in this class changes it, and -0 does
		/// not affect it.
		/// </summary>
		static bool hasConsole = true;
		/// <summary>
		/// Cleared by the -0 option during parsing, so it silences only messages written after that
		/// point, such as progress and conversion errors; argument errors are gated by hasConsole
		/// instead.
		/// </summary>
		static bool showConsoleOutput = true;

		/// <summary>
		/// The Main entry point for the application. 
		/// </summary>
		/// <returns>0 if ok.</returns>
		[STAThread]
		public static int Main(string[] args)
		{

            // Set before anything is written, so every later Console.WriteLine uses UTF-8.
            System.Console.OutputEncoding = Encoding.UTF8;
            
            // Exit code returned by Main: 0 on success, 100 for argument errors, 2xx for
            // processing errors, 300 or 350 when an office suite is missing, and 401 for anything
            // else.
            int ret = 0;
            // Declared outside the try blocks so that the generic catch can read the timer of the
            // file being converted and report a kill as 203 instead of 401.
            TerminationTimer watch = null;

			try
			{

                // Only the logged copy is masked; args itself keeps the real -P value for parsing.
                string[] shownArgs = hidePassword(args);
                for (int i = 0; i < args.Length; i++)
                {
                    // Every raw argument is logged before validation, the -P password as stars.
                    LorlaNiaLib.LogToDebugWindow("Arg = " + shownArgs[i], 0);
                }

                // With no arguments at all, the version, message and usage are printed and 100 is
                // returned before any library call.
                if (args.Length < 1) 
				{
					if (hasConsole)
					{
						Console.WriteLine(versionString);
						Console.WriteLine("Argument missing!");
						ShowUsage();
					}
                    LorlaNiaLib.LogToDebugWindow("Argument missing!", 0);
					return 100;
				}

				// All code from here to the catches below shares one mapping from exceptions to
				// exit codes, and the finally that stops dialog suppression.
				try
				{
					// parse command line args

					List<string> files = new List<string>();
					// Shared by both loops: the first stops at the first token starting with '-',
					// and the second continues from that same index.
					int i = 0;
					
					// Source paths must come before any option. A path placed after an option is
					// joined onto that option: 'a.docx -w b.docx' yields the option '-wb.docx',
					// which is read as a plain -w.
					while (i < args.Length) 
					{
						string arg = args[i];
						if (arg[0] == '-') 
						{
							break;
						}
						else
						{
							files.Add(arg);
							i++;
						}
					}

					// args from i

					if (files.Count == 0)
					{
						if (hasConsole)
						{
							Console.WriteLine("Path missing!");
							ShowUsage();
						}
                        LorlaNiaLib.LogToDebugWindow("Path missing!", 0);
						return 100;
					}

					// Each option and the tokens after it are glued without spaces into one
					// string, so '-d', 'My', 'Doc' becomes '-dMyDoc' and getParameter later
					// returns 'MyDoc'. This lets a value be given either joined to its option or
					// as a separate token.
					List<string> arguments = new List<string>();
					string singleArg = "";
					while (i < args.Length) 
					{
						string arg = args[i];
						// Empty tokens are dropped, so they neither start nor extend an option.
						if (arg.Length < 1)
						{
							i++;
							continue;
						}
						if (arg[0] == '-')
						{
							// A new dash token closes the option being collected. On the first
							// pass singleArg is still empty, so nothing is added.
							if (singleArg.Length > 0)
							{
								arguments.Add(singleArg);
							}
							singleArg = arg;
						}
						else 
						{
							singleArg += arg;
						}
						i++;
					}
					// Adds the last option, which no later dash token closed.
					if (singleArg.Length > 0)
					{
						arguments.Add(singleArg);
					}


                    // args[0] is the first source path, since sources lead the list; the loop over
                    // files reassigns sourceFile for each source.
                    string sourceFile = args[0];

					string targetDoc = sourceFile;
					string targetDir = "";
					string targetName = "";
					string licensePath1 = "";
					string licensePath2 = "";
					string licensePath3 = "";
					string licensePath4 = "";
					string licensePath5 = "";
					string sessionKey = "";
					string missingFontsFilePath = "";


					// Passed to InitializeLibrary; -h sets it to 1.
					int noGui = 0;
					// Set by -a. Every Microsoft Office branch below then fails its !ooo test, so
					// each file goes through the OpenOffice converter.
					bool ooo = false;

					// The defaults give PDF/A, screen intent, the whole document, content without
					// markup and Word bookmarks; the options below only move away from these.
					Word.WdExportFormat format = Word.WdExportFormat.wdExportFormatPDF;
					bool isPDFA = true;
					Word.WdExportOptimizeFor optimizeFor = Word.WdExportOptimizeFor.wdExportOptimizeForOnScreen;

					Word.WdExportRange range = Word.WdExportRange.wdExportAllDocument;
					int from = 1;
					// Upper bound used when only -s is given; -e replaces it.
					int to = 999999;
					Word.WdExportItem item = Word.WdExportItem.wdExportDocumentContent;
					bool includeDocProps = false;
					Word.WdExportCreateBookmarks bookmarks = Word.WdExportCreateBookmarks.wdExportCreateWordBookmarks;
                    bool structureTags = false;
                    bool bitmapMissingFonts = false;
                    bool overwrite = false;
                    // Set by -F. When it is not empty it replaces the source's extension for
                    // choosing the converter, but not for naming the output.
                    string forcedExtension = "";

                    PP.PpFixedFormatType ppFormat = PP.PpFixedFormatType.ppFixedFormatTypePDF;
                    PP.PpFixedFormatIntent ppStream = PP.PpFixedFormatIntent.ppFixedFormatIntentScreen;

                    Publisher.PbFixedFormatType pubFormat = Publisher.PbFixedFormatType.pbFixedFormatTypePDF;
                    Publisher.PbFixedFormatIntent pubStream = Publisher.PbFixedFormatIntent.pbIntentStandard;

                    // Tells the OpenOffice converter to honour from and to; either -s or -e sets
                    // it.
                    bool pageRange = false;
                    bool ooPrint = false;
                    bool ooBookmarks = false;
                    bool isA4 = false;
                    // Cleared by '-y Large' or '-S Large'; only the OpenOffice converter receives
                    // it.
                    bool documentPaperSize = true;
                    bool useExcelLayout = false;

                    // A single space when -P is absent; the Word, Excel and PowerPoint converters
                    // receive the value as it is.
                    string password = " ";
                    // -1 means no -T option was given; the timer is then only initialized and Run
                    // is never called.
                    int termination = -1;

                    bool doNotHideOffice = false;

                    List<string> customSettings = new List<string>();

					// Options are applied in command-line order, and value options such as -d and
					// -p overwrite their variable, so a repeated one keeps its last value.
					foreach (string arg in arguments) 
					{
						// Every collected entry starts with a dash, so in practice this rejects a
						// lone '-', which has no option letter.
						if (arg[0] != '-' || arg.Length < 2)
						{
							showCmdError(arg);
							return 100;
						}

							// Only the second character selects the option, and letters are
							// case-sensitive: -s is the start page, while -S sets the paper size.
							char option = arg[1];
							switch (option)
							{
							case 'd':
								{
									targetName = getParameter(arg);
									break;
								}
							case 'p':
								{
									targetDir = getParameter(arg);
									break;
								}
							case 'f':
								{
									// Values are compared upper-cased, so 'xps', 'Xps' and 'XPS'
									// are equal.
									string parameter = getParameter(arg).ToUpperInvariant();
									// XPS switches all three export enums together and turns off
									// PDF/A. PDF keeps the PDF enums and only turns off PDF/A.
									// PDFA leaves the defaults, and any other value is refused
									// with exit code 100.
									if (parameter == "XPS")
									{
										format = Word.WdExportFormat.wdExportFormatXPS;
                                        ppFormat = PP.PpFixedFormatType.ppFixedFormatTypeXPS;
                                        pubFormat = Publisher.PbFixedFormatType.pbFixedFormatTypeXPS;
										isPDFA = false;
									}
									else if (parameter == "PDF")
									{
                                        isPDFA = false;
									}
                                    else if (parameter != "PDFA")
                                    {
                                        showCmdError(arg);
                                        return 100;
                                    }
									break;
								}
							case 'o':
								{
									// PRINT sets print intent for Word, PowerPoint and Publisher,
									// plus the OpenOffice print flag; SCREEN keeps the defaults.
									string parameter = getParameter(arg).ToUpperInvariant();
									if (parameter == "PRINT")
									{
                                        optimizeFor = Word.WdExportOptimizeFor.wdExportOptimizeForPrint;
                                        ppStream = PP.PpFixedFormatIntent.ppFixedFormatIntentPrint;
                                        pubStream = Publisher.PbFixedFormatIntent.pbIntentPrinting;
										ooPrint = true;
									}
									else if (parameter != "SCREEN")
									{
										showCmdError(arg);
										return 100;
									}
									break;
								}
							case 's':
								{
									// getNumber throws ArgumentException for non-numeric text, and
									// the generic catch turns that into exit code 401, not 100.
									from = getNumber(arg);
									range = Word.WdExportRange.wdExportFromTo;
									pageRange = true;
									break;
								}
							case 'e':
								{
									// With only '-e 5', the range runs from 1 to 5, since from
									// keeps its default of 1.
									to = getNumber(arg);
									range = Word.WdExportRange.wdExportFromTo;
									pageRange = true;
									break;
								}
							case 'm':
								{
									// A flag-only option: any text joined after -m is ignored.
									item = Word.WdExportItem.wdExportDocumentWithMarkup;
									break;
								}
							case 'c':
								{
									includeDocProps = true;
									break;
								}
							case 'b':
								{
									// WORD is accepted and keeps the default. OOO sets only the
									// OpenOffice flag and leaves the Word bookmark setting
									// unchanged.
									string parameter = getParameter(arg).ToUpperInvariant();
									if (parameter != "WORD")
									{
										if (parameter == "HEAD")
										{
											bookmarks = Word.WdExportCreateBookmarks.wdExportCreateHeadingBookmarks;
										}
										else if (parameter == "NO")
										{
											bookmarks = Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks;
										}
										else if (parameter == "OOO")
										{
											// Select bookmark export for OpenOffice
											ooBookmarks = true;
										}
										else 
										{
											showCmdError(arg);
											return 100;
										}
									}
									break;
								}
							case 'g':
								{
									structureTags = true;
									break;
								}
							case 't':
								{
									bitmapMissingFonts = true;
									break;
								}
							case 'w':
								{
									overwrite = true;
									break;
								}
							// The values of -1 to -5 go, in that order, to InitializeLibrary
							// without being checked.
							case '1':
								{
									licensePath1 = getParameter(arg);
									break;
								}
							case '2':
								{
									licensePath2 = getParameter(arg);
									break;
								}
							case '3':
								{
									licensePath3 = getParameter(arg);
									break;
								}
							case '4':
								{
									licensePath4 = getParameter(arg);
									break;
								}
							case '5':
								{
									licensePath5 = getParameter(arg);
									break;
								}
							case 'h':
								{
									noGui = 1;
									break;
								}
							case 'a':
								{
									ooo = true;
									break;
								}
                            case 'B':
                                {
                                    useExcelLayout = true;
                                    break;
                                }
							// Values other than A4 and LARGE are accepted without effect; -S below
							// behaves the same way.
							case 'y':
							{
								string parameter = getParameter(arg).ToUpperInvariant();
								if (parameter == "A4")
								{
									isA4 = true;
								}
								else if (parameter == "LARGE")
                                {
                                    documentPaperSize = false;
                                }
								break;
							}
                            case 'S':
                            {
                                string parameter = getParameter(arg).ToUpperInvariant();
                                if (parameter == "A4")
                                {
                                    isA4 = true;
                                }
                                else if (parameter == "LARGE")
                                {
                                    documentPaperSize = false;
                                }
                                break;
                            }

							case 'C':
							{

                                    // Stored upper-cased, which is why the check after the loop
                                    // compares against DONOTHIDEOFFICE. Repeated keys are all
                                    // kept, and the whole list goes to the converters.
                                    string parameter = getParameter(arg).ToUpperInvariant();
                                    customSettings.Add(parameter);
                                break;
                            }
                            case 'M':
                                {
                                    missingFontsFilePath = getParameter(arg);
                                    break;
                                }
                            case 'T':
                                {

                                    // A non-numeric value ends in exit code 401 through
                                    // getNumber's ArgumentException.
                                    termination = getNumber(arg);
                                    break;
                                }
                            case 'L':
                                {
                                    sessionKey = getParameter(arg);
                                    break;
                                }
                            case 'P':
                                {
                                    // Replaces the single-space default; the debug log shows this
                                    // value only as stars, through hidePassword.
                                    password = getParameter(arg);
                                    break;
                                }

                            case 'F':
                                {
                                    forcedExtension = getParameter(arg);
                                    break;
                                }
                            case '0':
                                {
                                    // Writes the static field at once, so later progress and
                                    // conversion messages are silenced. Argument errors still
                                    // print, because showCmdError checks only hasConsole.
                                    showConsoleOutput = false;
                                    break;
                                }

                            case 'V':
                            {
                                doNotHideOffice = true;
                                break;
                           
                            }
                            // An unknown letter ends the run with exit code 100 before any library
                            // call or conversion, so the options already parsed have no effect.
                            default: 
							{
								showCmdError(arg);
								return 100;
							}

						}
					}

					// Add custom settings

					if (customSettings.Contains("DONOTHIDEOFFICE"))
					{
						// '-C DoNotHideOffice' is another way to request what -V sets.
						doNotHideOffice = true;
					}


					if (hasConsole && showConsoleOutput)
					{
						Console.WriteLine("Starting conversion.");
                        Console.WriteLine("MTP Library version: {0}", LorlaNiaLib.GetLorlaNiaLibraryVersion());
					}
                    LorlaNiaLib.LogToDebugWindow("Starting conversion", 0);

					// Called once, after all options are parsed, so every license path and the
					// session key are known. It runs before the activation check below.
					LorlaNiaLib.InitializeLibrary(licensePath1, licensePath2, licensePath3, licensePath4, licensePath5, sessionKey, noGui);

					// Created before the loop, so every output written there has a parent folder;
					// CreateDirectory also creates any missing intermediate folders.
					if (targetDir.Length > 0 && !Directory.Exists(targetDir))
					{
						Directory.CreateDirectory(targetDir);
					}

					// Chosen once for all files: .xps only when -f XPS was given, otherwise .pdf
					// for both PDF and PDF/A.
					string extension = ".pdf";
					if (format == Word.WdExportFormat.wdExportFormatXPS)
					{
						extension = ".xps";
					}
					// Initialized outside the loop. Without -p, parentPath is replaced by each
					// source's folder; without -d, newFile is replaced by each source's name.
					string parentPath = targetDir;
					string newFile = targetName;

					// A non-zero result stops the run before any file is touched and returns 202;
					// the finally below still calls StopSuppressingOfficeDialogs.
					if (LorlaNiaLib.StartSuppressingOfficeDialogs() != 0)
					{
						if (hasConsole && showConsoleOutput)
						{
							Console.WriteLine("Library not activated, canceling conversion.");
						}
                        LorlaNiaLib.LogToDebugWindow("Library not activated", 0);
						ret = 202;
						return ret;
					}

					// Files are converted one after another. The first exception leaves this loop,
					// so later files are not converted and the exit code reflects that failure.
					foreach(string source in files) 
					{
						sourceFile = source;
                        FileInfo sourceInfo = new FileInfo(sourceFile);
                        try
                        {
                            // Opening and closing a read stream checks that the source exists and
                            // can be read. If not, 201 is returned at once and the remaining files
                            // are skipped.
                            sourceInfo.OpenRead().Close();
                        }
                        catch (Exception e)
                        {
                            if (showConsoleOutput)
                            {
                                Console.WriteLine("File Error: " + e.Message);
                            }
                            LorlaNiaLib.LogToDebugWindow("File Error: " + e.Message, 0);
                            ret = 201;
                            return ret;
                        }

                        // The -F value replaces the real extension for type detection only; the
                        // real extension is what is stripped from the source name below.
                        string fileExt = (forcedExtension.Length == 0) ? sourceInfo.Extension : forcedExtension;
                        string upperExt = fileExt.ToUpperInvariant();
                        // Detection works by substring in the upper-cased extension, so .DOCX,
                        // .DOCM and .DOTX all contain DOC or DOT and count as Word. More than one
                        // flag can be true; the if-chain below takes the first match in the order
                        // Word, Excel, PowerPoint, Visio, Publisher, Project.
                        bool isWord = (upperExt.IndexOf("DOC") != -1) || (upperExt.IndexOf("DOT") != -1) || (upperExt.IndexOf("RTF") != -1)
                            || (upperExt.IndexOf("TXT") != -1) || (upperExt.IndexOf("XML") != -1) || (upperExt.IndexOf("VCF") != -1)
                            || (upperExt.IndexOf("ICS") != -1) || (upperExt.IndexOf("WPD") != -1);
                        bool isExcel = (upperExt.IndexOf("XLS") != -1) || (upperExt.IndexOf("XLT") != -1);
                        bool isPowerPoint = (upperExt.IndexOf("PPT") != -1) || (upperExt.IndexOf("POT") != -1) || (upperExt.IndexOf("PPS") != -1)
                            || (upperExt.IndexOf("PPA") != -1);
                        bool isVisio = (upperExt.IndexOf("VSD") != -1) || (upperExt.IndexOf("VDX") != -1) || (upperExt.IndexOf("VDW") != -1)
                            || (upperExt.IndexOf("VSS") != -1) || (upperExt.IndexOf("VSX") != -1) || (upperExt.IndexOf("VTX") != -1) || (upperExt.IndexOf("VSDX") != -1);
                        bool isPublisher = (upperExt.IndexOf("PUB") != -1);
                        bool isProject = (upperExt.IndexOf("MPP") != -1) || (upperExt.IndexOf("MPT") != -1) || (upperExt.IndexOf("MPD") != -1)
                            || (upperExt.IndexOf("MPW") != -1) || (upperExt.IndexOf("MPX") != -1);
                        
                        // An extension that matches no flag, such as .odt, goes to OpenOffice even
                        // without -a.
                        bool isOpenOffice = (ooo || (!isWord && !isExcel && !isPowerPoint && !isVisio && !isPublisher && !isProject));

                        // A new timer is made for each file and told which application that file
                        // will use; watch holds only the current file's timer when the catch below
                        // reads it.
                        watch = new TerminationTimer();
                        watch.isWord = isWord;
                        watch.isExcel = isExcel;
                        watch.isPowerPoint = isPowerPoint;
                        watch.isVisio = isVisio;
                        watch.isPublisher = isPublisher;
                        watch.isProject = isProject;
                        watch.isOpenOffice = isOpenOffice;

                        watch.Init();
                        // Run is called only when -T gave a value; otherwise only Init has been
                        // called.
                        if (watch != null && termination != -1)
                        {
                            watch.Run(termination);
                        }



						// Excel without -B is the only case where the target name carries no
						// extension; ExcelConversion receives the extension as a separate
						// argument.
						bool isSheetFolder = isExcel && !useExcelLayout;

						if (targetDir.Length == 0)
						{
							// Without -p, each output goes next to its own source.
							parentPath = sourceInfo.Directory.FullName;
						}

						if (targetName.Length == 0)
						{
							string fileName = sourceInfo.Name;

							if (sourceInfo.Extension.Length > 0)
							{
								// Strips the real extension even when -F overrides it:
								// 'report.docx' becomes 'report', then 'report.pdf' unless
								// isSheetFolder is set.
								fileName = fileName.Substring(0, fileName.Length - sourceInfo.Extension.Length);
							}
							newFile = fileName;
							if (!isSheetFolder)
							{
								newFile += extension;
							}
						}

						// Joined with a backslash, so paths follow Windows rules.
						targetDoc = parentPath + "\\" + newFile;
						//Avoid filename with no extension when user ask to overwrite, Office doesn't like it
						FileInfo targetInfo = new FileInfo(targetDoc);
						// This applies with or without -w: '-d out' gives 'out.pdf', while a
						// sheet-folder target stays without an extension.
						if (!isSheetFolder && targetInfo.Extension.Length == 0)
						{
							targetDoc += extension;
						}
						// Without -w, an existing file or folder with that name makes indexFile
						// choose a numbered name instead.
						if (!overwrite)
						{
						targetDoc = indexFile(targetDoc, isSheetFolder);
						}
						else
						{
							// With -w, an Excel sheet-folder target is cleared first, whether a
							// file or a whole directory tree is there. Other targets are left for
							// the converter to overwrite, except a directory, which ends the run
							// with exit code 401.
							if(isSheetFolder)
							{	
								if (File.Exists(targetDoc))
								{
									File.Delete(targetDoc);
								}
								else if(Directory.Exists(targetDoc))
								{
									Directory.Delete(targetDoc, true);
								}
							}
							else if (Directory.Exists(targetDoc))
							{
								throw new Exception("The target file is a directory.");
							}
						}
						// Set when Microsoft Office turns out to be missing, so that the same file
						// is retried with OpenOffice below.
						bool noMSOfficePatch = false;
						// Check the file extension and if its an existing Word or Excel file.
						try
						{
							// Each Office branch also requires !ooo, so -a skips all of them.
							if (isWord && !ooo)
							{
								WordConversion w = new WordConversion();
								// Only the Word result is stored in ret; the calls to the other
								// converters below do not assign to it.
								ret = w.ConvertDocument(sourceFile, targetDoc, format, optimizeFor, range, from, to, item, includeDocProps,
                                    bookmarks, structureTags, bitmapMissingFonts, isPDFA, missingFontsFilePath, password, doNotHideOffice, customSettings);
							}
							else
							{
								if (isExcel && !ooo)
								{
									ExcelConversion excel = new ExcelConversion();

									// The -f choice is held in the Word format enum and is mapped
									// here to Excel's own enum.
									Excel.XlFixedFormatType excelFormat = Excel.XlFixedFormatType.xlTypePDF;
									if (format == Word.WdExportFormat.wdExportFormatXPS)
									{
										excelFormat = Excel.XlFixedFormatType.xlTypeXPS;
									}
                                    
									excel.ConvertDocument(sourceFile, targetDoc, extension, excelFormat, includeDocProps, useExcelLayout, isA4, password, doNotHideOffice, customSettings);
								}
								else
								{
									if (isPowerPoint && !ooo)
									{
										PowerPointConversion pp = new PowerPointConversion();

                                        pp.ConvertDocument(sourceFile, targetDoc, ppFormat, ppStream, includeDocProps, structureTags, bitmapMissingFonts, isPDFA, password, doNotHideOffice, customSettings);
									}
									else
									{
										if (isVisio && !ooo)
										{
											VisioConversion visio = new VisioConversion();

                                            // Visio receives no format, intent or password, only
                                            // the properties, structure-tag and PDF/A flags.
                                            visio.ConvertDocument(sourceFile, targetDoc, includeDocProps, structureTags, isPDFA);
										}
										else
										{
											if (isPublisher && !ooo)
											{
												PublisherConversion pub = new PublisherConversion();

												pub.ConvertDocument(sourceFile, targetDoc, pubFormat, pubStream, includeDocProps, structureTags, bitmapMissingFonts, isPDFA);
											}
											else
											{
												if (isProject && !ooo)
												{
													MSProjectConversion pro = new MSProjectConversion();
													// Project receives only the properties and
													// structure-tag flags.
													pro.ConvertDocument(sourceFile, targetDoc, includeDocProps, structureTags);
												}
											}
										}
									}
								}
							}
						}
						catch (NoMSOfficeException ee)
						{
							// Caught for each file, so the loop goes on to the OpenOffice retry
							// instead of ending with 300.
							noMSOfficePatch = true;
							if (showConsoleOutput)
							{
								Console.WriteLine("Microsoft Office not found.");
								Console.WriteLine("Retry with OpenOffice.");
							}
                            LorlaNiaLib.LogToDebugWindow("MS Office Not Found Error: " + ee.Message, 0);
                            LorlaNiaLib.LogToDebugWindow("Retry with OpenOffice.", 0);
						}
						
						// If OpenOffice is selected or the doc could not be converted with Office, convert with OpenOffice
						if (isOpenOffice || noMSOfficePatch)
						{
							// A FileLoadException from OOConversion is rethrown as
							// NoOpenOfficeException, which gives exit code 350.
							try
							{
								OOConversion ooPDF = new OOConversion();
								ooPDF.ConvertDocument(sourceFile, targetDoc, isPDFA, pageRange, from, to, ooPrint, ooBookmarks, documentPaperSize, customSettings);
							}
							catch (FileLoadException ee)
							{
								throw new NoOpenOfficeException(ee.Message);
							}
						}

						if (hasConsole && showConsoleOutput)
						{
							// Printed for every file that reaches this point, whichever converter
							// ran.
							Console.WriteLine("One document converted.");
						}
                        LorlaNiaLib.LogToDebugWindow("One document converted.", 0);
					}
				}
				catch (NoMSOfficeException ee)
				{
					// 300 when a NoMSOfficeException escapes the per-file handling above.
					ret = 300;
					if (showConsoleOutput)
					{
						Console.WriteLine("Microsoft Office not found.");
					}
                    LorlaNiaLib.LogToDebugWindow("MS Office Not Found Error: " + ee.Message, 0);
				}
				catch (NoOpenOfficeException ee)
				{
					// 350, which includes the rewrapped FileLoadException from the OpenOffice
					// step.
					ret = 350;
					if (showConsoleOutput)
					{
						Console.WriteLine("OpenOffice not found or mismatched architecture.");
					}
                    LorlaNiaLib.LogToDebugWindow("OpenOffice Not Found Error: " + ee.Message, 0);
				}
                catch (System.TimeoutException ee)
                {
                    // Timeouts are only logged, not printed, even when console output is on.
                    ret = 203;
                    LorlaNiaLib.LogToDebugWindow("Timeout: " + ee.Message, 0);
                }
                catch (PasswordProtectedException ee)
                {
                    // 205 marks a password-protected document.
                    ret = 205;
                    if (showConsoleOutput)
                    {
                        Console.WriteLine("Error: " + ee.Message);
                    }
                    LorlaNiaLib.LogToDebugWindow(ee.Message, 0);
                }
				catch (ProcessException ee)
				{
					// Logged with 1000 as the second argument, as in the generic case, unlike the
					// 0 used elsewhere.
					ret = 200;
					if (showConsoleOutput)
					{
						Console.WriteLine("Conversion Error: " + ee.Message);
					}
                    LorlaNiaLib.LogToDebugWindow("ProcessException Error: " + ee.Message, 1000);
				}
				catch (Exception ee)
				{
                    // A failure after the termination timer set killed counts as a timeout, 203,
                    // whatever the exception type.
                    if (watch != null && watch.killed)
                    {
                        ret = 203;
                    }
                    else
                    {
                        ret = 401;
                        String errorMessage = "Unknown Exception Error: " + ee.Message;
                        //Patch for PCoIP, the timeout generates a DisposedException which is hard to recognize
                        if (ee.GetType().ToString() == "unoidl.com.sun.star.lang.DisposedException")
                        {
                            // The type is matched by its name string, so no reference to the UNO
                            // assembly is needed here; this type also maps to 203.
                            ret = 203;
                            errorMessage = "DisposedException Error: " + ee.Message;
                        }


                        if (showConsoleOutput)
                        {
                            Console.WriteLine("Conversion Error: " + ee.Message);
                        }
                        LorlaNiaLib.LogToDebugWindow(errorMessage, 1000);
                    }
				}
				finally 
				{
                    // Runs on every exit from the inner try, including the early returns 100, 201
                    // and 202 and the normal return below.
                    LorlaNiaLib.StopSuppressingOfficeDialogs();

				}
				// ret is 0 here only if no catch set it and the Word converter, when used,
				// returned 0.
				return ret;
			}
			catch (Exception e)
			{
                    // Catches exceptions thrown outside the inner try, such as while logging the
                    // arguments or inside the catch blocks and finally above; they give 401
                    // without console output.
                    LorlaNiaLib.LogToDebugWindow(e.Message, 0);
                    return 401;
			}
		}

		/// <summary>
		/// Runs LorlaNia2010.exe from the "2010" subfolder next to this executable, with every
		/// argument quoted, and waits for it to exit. Exit code 202 and any launch failure become
		/// ProcessException. Exit code 300 is also rethrown as ProcessException by the catch below,
		/// so callers never see NoMSOfficeException from here. Other codes are returned unchanged.
		/// </summary>
		static int callLorlaNia2010(string[] args)
		{
			int ret = 0;
			try
			{
				FileInfo info = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
				string targetDir = info.Directory.FullName;
				// The helper executable is looked up in a '2010' folder beside the running
				// program.
				targetDir += "\\2010\\LorlaNia2010.exe";

				string argList = "";
				for (int i = 0; i < args.Length; i++)
				{
					// Each argument is wrapped in double quotes and followed by a space, so paths
					// that contain spaces stay single arguments.
					argList += "\"" + args[i] + "\" ";
				}
                // The log shows the -P value as stars through hidePassword, while argList keeps
                // the real value for the helper.
                LorlaNiaLib.LogToDebugWindow("Arguments for LorlaNia2010: \"" + string.Join("\" \"", hidePassword(args)) + "\" ", 0);
				ProcessStartInfo psi = new ProcessStartInfo(targetDir, argList);
				// CreateNoWindow takes effect only when UseShellExecute is false; together with
				// the hidden style, the helper runs without a console window.
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				psi.WindowStyle = ProcessWindowStyle.Hidden;
				Process newProcess = Process.Start(psi);
				if (newProcess == null)
                {
                    LorlaNiaLib.LogToDebugWindow("newProcess is null !", 0);
                    throw new ProcessException("Could not launch LorlaNia2010.exe.");
                }
				// Blocks until the helper exits, with no timeout of its own.
				newProcess.WaitForExit();
				ret = newProcess.ExitCode;

				switch(ret)
				{
					case 0:
					{
						return ret;
					}
					case 202:
					{

						throw new ProcessException("Key code error from LorlaNia2010.");
					}
                    case 300:
                    {
                        throw new NoMSOfficeException("Could not start MS Project 2010.");
                    }
                    default:
                    {
                        return ret;
                    }
				}


			}
            catch (Exception e)
            {
                // The original message is kept only in the log; the caller gets the same generic
                // ProcessException text whatever went wrong.
                LorlaNiaLib.LogToDebugWindow(e.Message, 0);
                throw new ProcessException("Could not launch LorlaNia2010.exe.");
            }

		}

		/// <summary>
		/// The arguments as the debug log shows them: the -P password, joined to it or in the tokens
		/// after it, becomes stars.
		/// </summary>
		static string[] hidePassword(string[] args)
		{
			// Works on a copy, so the caller's array keeps the real values.
			string[] shown = (string[])args.Clone();
			bool isPassword = false;
			for (int i = 0; i < shown.Length; i++)
			{
				// Each dash token starts a new option and decides whether the tokens after it
				// belong to -P.
				if (shown[i].Length > 0 && shown[i][0] == '-')
				{
					isPassword = shown[i].StartsWith("-P", StringComparison.Ordinal);
				}
				// Trace: 'a.docx', '-P', 'secret', '-w' gives 'a.docx', '-P', '***', '-w'; a
				// joined '-Psecret' becomes '***' as a whole.
				if (isPassword && shown[i] != "-P")
				{
					shown[i] = "***";
				}
			}
			return shown;
		}

		/// <summary>
		/// Used both for unknown option letters and for refused values, so '-f DOCX' is reported as
		/// 'ERROR Unknown option: -fDOCX'. Console output depends only on hasConsole, not on -0.
		/// </summary>
		static void  showCmdError(string option)
		{
			string errMsg = "ERROR Unknown option: ";
			errMsg += option;

			if (hasConsole)
			{
				Console.WriteLine(errMsg);
				ShowUsage();
			}
            LorlaNiaLib.LogToDebugWindow(errMsg, 0);
		}

		/// <summary>
		/// Returns targetDoc unchanged when nothing with that name exists. Otherwise it returns the
		/// first free name with a four-digit counter before the extension: if 'report.pdf' is taken
		/// it gives 'report0001.pdf', then 'report0002.pdf'. With isExcel true the whole name is
		/// kept, so 'Book.v2' becomes 'Book.v20001'. Both files and directories count as taken.
		/// </summary>
		public static string indexFile(string targetDoc, bool isExcel)
		{
			string targetResult = targetDoc;
			int i = 0;
			FileInfo f = new FileInfo(targetDoc);
			string parentPath = f.Directory.FullName;
			string targetName = f.Name;
            string fileExt = "";

			if(!isExcel)
			{
				fileExt = f.Extension;
			}


            if (fileExt.Length > 0)
            {
                targetName = targetName.Substring(0, targetName.Length - fileExt.Length);
            }

			while (File.Exists(targetResult) || Directory.Exists(targetResult))
			{
				// The check runs before the increment, so candidates 0001 through 10000 are tried
				// before OperationCanceledException, which Main reports as 401.
				if (i++ > 9999)
				{
					throw new OperationCanceledException("indexFile aborted: too many files.");
				}
				// D4 pads the counter to at least four digits, and the candidate uses the folder
				// of targetDoc, not the current directory.
				targetResult = parentPath + "\\" + targetName + i.ToString("D4") + fileExt;
			}

			return targetResult;
		}

		/// <summary>
		/// Called by Main and showCmdError only when hasConsole is set, after the error message.
		/// </summary>
		static void  ShowUsage() 
		{
			Console.WriteLine("");
			Console.WriteLine("Usage:");
			Console.WriteLine("");
			Console.WriteLine("LorlaNia docpath_1 [...docpath_n] [options]");
			Console.WriteLine("");
			Console.WriteLine("General Options:");
			Console.WriteLine("");
			Console.WriteLine("-d name        Name for exported document, default is old name + .pdf.");
			Console.WriteLine("-p path        Output path, default is the same as the input path.");
            Console.WriteLine("-w             Overwrite output file, default is creating indexed name.");

			Console.WriteLine("");
			Console.WriteLine("-f PDFA | PDF | XPS   Output format, default is PDFA,");
			Console.WriteLine("                      creates PDF/A according to ISO 19005-1.");
			Console.WriteLine("-s number             Start page of page range.");
			Console.WriteLine("-e number             End page of page range,");
			Console.WriteLine("                      default for page range is all pages.");
			Console.WriteLine("-a                    Process all files with OpenOffice.");
			Console.WriteLine("-1 path               License path No. 1, without filename");
			Console.WriteLine("-2 path               License path No. 2, without filename");
			Console.WriteLine("-3 path               License path No. 3, without filename");
			Console.WriteLine("-4 path               License path No. 4, without filename");
			Console.WriteLine("-h                    Use Chinese license");
			Console.WriteLine("");

			Console.WriteLine("Word Options:");
			Console.WriteLine("");
			Console.WriteLine("-o Screen | Print     Optimize for Screen or Print, default is Screen.");
			Console.WriteLine("-b Word | Head | No   Create Word bookmarks, heading bookmarks or no bookmarks,");
			Console.WriteLine("                      default is Word.");
			Console.WriteLine("");
			Console.WriteLine("-m        Export document with markup.");
			Console.WriteLine("-c        Include document properties.");
			Console.WriteLine("-g        Include document structure tags.");
			Console.WriteLine("-t        Create bitmaps for missing fonts, default is substitute missing font.");
			Console.WriteLine("");

			Console.WriteLine("Excel Options:");
			Console.WriteLine("");
			Console.WriteLine("-c        Include document properties.");
			Console.WriteLine("-B        Use Excel page layout.");
			Console.WriteLine("-C key    Custom settings, valid keys are:");
			Console.WriteLine("            ShowHiddenColumns: ");
			Console.WriteLine("            ShrinkToFit: ");
			Console.WriteLine("            PrintQualityAndComments: ");
			Console.WriteLine("");
			
			Console.WriteLine("PowerPoint Options:");
			Console.WriteLine("");
			Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
			Console.WriteLine("-c                  Include document properties.");
			Console.WriteLine("-g                  Include document structure tags.");
			Console.WriteLine("-t                  Create bitmaps for missing fonts, default is substitute.");
			Console.WriteLine("");

			Console.WriteLine("Visio Options:");
			Console.WriteLine("");
			Console.WriteLine("-c                  Include document properties.");
			Console.WriteLine("-g                  Include document structure tags.");
			Console.WriteLine("");

			Console.WriteLine("Publisher Options:");
			Console.WriteLine("");
			Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
			Console.WriteLine("-c                  Include document properties.");
			Console.WriteLine("-g                  Include document structure tags.");
			Console.WriteLine("-t                  Create bitmaps for missing fonts, default is substitute.");
			Console.WriteLine("");

			Console.WriteLine("MS Project 2010 Options:");
			Console.WriteLine("");
			Console.WriteLine("-c                  Include document properties.");
			Console.WriteLine("-g                  Include document markup.");
			Console.WriteLine("");
			
			Console.WriteLine("Open Office Options:");
			Console.WriteLine("");
			Console.WriteLine("-b OOo              Include bookmarks, default is no bookmarks.");
			Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
			Console.WriteLine("-y Large            Use paper size 3m x 3m for Spreadsheets,");
			Console.WriteLine("                    default is the paper size of the document.");
			Console.WriteLine("");
			Console.WriteLine("");

			// These rules follow from Main's parsing: the tokens after an option are joined to it,
			// and getParameter removes leading blanks from the value.
			Console.WriteLine("The options must be separated by at least one space character.");
			Console.WriteLine("The space between the option and the value can be omitted.");
			Console.WriteLine("If -d is specified without extension then .pdf or .xps is appended.");
			Console.WriteLine("");

			Console.WriteLine("Return values:");
			Console.WriteLine("If successful, the program returns Zero.");
			Console.WriteLine("If the command line is wrong, a value in the range 100...199 is returned.");
			Console.WriteLine("If a processing error by MTP is detected,");
			Console.WriteLine("                       the value is in the range 200...299.");
			Console.WriteLine("If an error occurs inside the Office application,");
			Console.WriteLine("                       the value is in the range 300...399.");
			Console.WriteLine("");
			Console.WriteLine("Specific Return Values:");
			Console.WriteLine("201       Input file is already open");
			Console.WriteLine("202       Keycode not valid");
			Console.WriteLine("203       Timeout of OpenOffice");
			Console.WriteLine("300       Microsoft Office not found");
			Console.WriteLine("301       Document is password protected");
			Console.WriteLine("350       OpenOffice not found");
			Console.WriteLine("");

            Console.WriteLine("Copyright 2009-2010 Northwind Labs");
            Console.WriteLine("www.northwind-labs.example  info@northwind-labs.example");

            Console.WriteLine("Copyright 2010-2015 Contoso Tools");
			Console.WriteLine("www.contoso-tools.example  info@contoso-tools.example");
			Console.WriteLine("");
		}

		/// <summary>
		/// Parses the value of a numeric option: '-s5' and '-s 5' both give 5, and '-s-5' gives -5,
		/// which is returned as it is.
		/// </summary>
		static private int getNumber(string option)
		{
			int ret = 0;
			if (Int32.TryParse(getParameter(option), out ret))
			{
				return ret;
			}
			else
			{
				throw new ArgumentException("Value not numeric in option: " + option);
			}
		}

		/// <summary>
		/// Returns the text after the two-character option, with leading spaces and tabs removed,
		/// and throws ArgumentException when nothing remains: '-d  out' gives 'out', while '-d' or
		/// '-d   ' throws. Trailing blanks are kept, and Main's catch turns the exception into 401.
		/// </summary>
		static private string getParameter(string option)
		{
			string msg = "Value missing in option: ";
			msg += option;
			if (option.Length < 3)
			{
				throw new ArgumentException(msg);
			}
			string ret = option.Substring(2);
			int i = 0;
			// The first character can be read without a length check because option has at least
			// three characters, so ret holds at least one.
			do 
			{
				if (ret[i] != ' ' && ret[i] != '\t')
				{
					break;
				}
				i++;
			}
			while (i < ret.Length);
			ret = ret.Substring(i);
			if (ret.Length < 1) 
			{
				throw new ArgumentException(msg);
			}
			return ret;
		}
	}	
}
