/*
 * Checks the exit codes of CommandLineProgram.Main and how indexFile names targets. Each test
 * writes its input through TestFiles and calls Main in process. The expected codes are 100 for a
 * missing path, an unknown option or an unknown format, 401 for an option value that is missing or
 * not a number, and 202 for a valid line that reaches the licence gate. One test also starts the
 * built program under mono to read its standard error.
 */
using System.Diagnostics;
using System.IO;
using LANTATEC;
using Xunit;

// The office conversions share TerminationTimer's static process table, and OpenOffice runs on one
// user profile: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CommandLineProgramTests
{
    [Fact]
    public void NoArgumentsIsACommandLineError()
    {
        Assert.Equal(100, CommandLineProgram.Main(new string[0]));
    }

    [Fact]
    public void NoPathUnknownOptionOrFormatIsACommandLineError()
    {
        string source = TestFiles.Write("doc.txt", "text");
        // No source path comes before the options, so the line is rejected.
        Assert.Equal(100, CommandLineProgram.Main(new[] { "-p", "out" }));
        Assert.Equal(100, CommandLineProgram.Main(new[] { source, "-x" }));
        Assert.Equal(100, CommandLineProgram.Main(new[] { source, "-f", "DOC" }));
    }

    [Fact]
    public void MissingOrNonNumericValueGives401()
    {
        string source = TestFiles.Write("doc.txt", "text");
        Assert.Equal(401, CommandLineProgram.Main(new[] { source, "-s", "abc" }));
        Assert.Equal(401, CommandLineProgram.Main(new[] { source, "-p" }));
    }

    [Fact]
    public void ValidCommandLineMakesTheTargetFolderAndStopsAtTheLicenceGate()
    {
        string source = TestFiles.Write("doc.txt", "text");
        string target = Path.Combine(TestFiles.NewFolder(), "out");
        // Code 202 means that parsing succeeded and the run stopped at the licence check, by which
        // time the -p folder has been made.
        Assert.Equal(202, CommandLineProgram.Main(new[] { source, "-p", target, "-1", TestFiles.NewFolder(), "-L", "key" }));
        Assert.True(Directory.Exists(target));

        // As the program itself, whose helper library logs every argument to standard error: the
        // -P password is not among them.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(CommandLineProgram).Assembly.Location + "\" \"" + source + "\" -P secret");
        start.UseShellExecute = false;
        start.RedirectStandardError = true;
        Process program = Process.Start(start);
        string log = program.StandardError.ReadToEnd();
        program.WaitForExit();
        Assert.Equal(202, program.ExitCode);
        Assert.Contains("Arg = -P", log);
        Assert.DoesNotContain("secret", log);
    }

    [Fact]
    public void IndexFileKeepsAFreeNameAndIndexesATakenOne()
    {
        string folder = TestFiles.NewFolder();
        string free = Path.Combine(folder, "free.pdf");
        Assert.Equal(free, CommandLineProgram.indexFile(free, false));

        string taken = Path.Combine(folder, "report.pdf");
        File.WriteAllText(taken, "");
        // A taken name gets a four-digit index before the extension, here 0001 because
        // report0001.pdf is free. The separator is a backslash whatever the platform.
        Assert.Equal(folder + "\\report0001.pdf", CommandLineProgram.indexFile(taken, false));
    }
}
