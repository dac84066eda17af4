/*
 * Runs real soffice conversions through ConvertDocument and inspects the PDF it writes: the page
 * count, the PDF/A marker and single-page sheets. A further test checks that TerminationTimer ends
 * only the process it was pointed at.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LANTATEC;
using Xunit;

public class OOConversionTests
{
    static string Convert(string source, bool pdfA, bool pageRange, int from, int to, bool documentPaperSize)
    {
        // As Main does: a timer that has recorded the soffice.bin processes already running.
        TerminationTimer watch = new TerminationTimer();
        watch.isOpenOffice = true;
        watch.Init();
        string target = source + ".pdf";
        new OOConversion().ConvertDocument(source, target, pdfA, pageRange, from, to, false, false, documentPaperSize, new List<string>());
        // ISO-8859-1 maps each byte to one character, so the binary PDF is read unchanged for the
        // regex.
        return File.ReadAllText(target, Encoding.GetEncoding("ISO-8859-1"));
    }

    static int Pages(string pdf)
    {
        // The [^s] keeps /Type /Pages, the page-tree nodes, out of the count, which leaves one
        // match per page object.
        return Regex.Matches(pdf, @"/Type\s*/Page[^s]").Count;
    }

    [Fact]
    public void TextBecomesAPdfAOfThePageRangeOrAPlainPdfOfAllPages()
    {
        // The two form feeds make three pages, which the second Convert checks; the range 2-2
        // keeps only one of them.
        string source = TestFiles.Write("three.txt", "one\ftwo\fthree\n");
        string pdfA = Convert(source, true, true, 2, 2, true);
        Assert.Equal(1, Pages(pdfA));
        Assert.Contains("pdfaid:part", pdfA);

        string pdf = Convert(source, false, false, 1, 999999, true);
        Assert.Equal(3, Pages(pdf));
        Assert.DoesNotContain("pdfaid:part", pdf);
    }

    [Fact]
    public void LargeSpreadsheetGoesOnOnePage()
    {
        StringBuilder rows = new StringBuilder();
        for (int row = 0; row < 200; row++)
        {
            for (int column = 0; column < 40; column++)
                rows.Append("cell" + row + "_" + column + ",");
            rows.Append("\n");
        }
        // With documentPaperSize false, ConvertDocument sets SinglePageSheets, so this sheet of
        // 200 rows by 40 columns must come out as one page.
        Assert.Equal(1, Pages(Convert(TestFiles.Write("wide.csv", rows.ToString()), false, false, 1, 999999, false)));
    }

    [Fact]
    public void TimerEndsTheProcessItWasPointedAt()
    {
        // sleep under a name of its own, so that it is the one new process of that name.
        string name = Path.GetRandomFileName().Replace(".", "");
        string program = Path.Combine(TestFiles.NewFolder(), name);
        File.Copy("/bin/sleep", program);
        Process.Start("chmod", "+x " + program).WaitForExit();
        Process sleeper = Process.Start(program, "60");

        TerminationTimer earlier = new TerminationTimer();
        TerminationTimer watch = new TerminationTimer();
        watch.Init();
        TerminationTimer.SetProcess(name);
        // The timer of an earlier conversion, ticking or finalized, leaves this one's process alone.
        earlier.Kill();
        Assert.False(sleeper.HasExited);
        watch.Run(10);
        // Waits up to 15 seconds (150 sleeps of 100 ms) for the timer to report the kill.
        for (int i = 0; i < 150 && !watch.killed; i++)
            Thread.Sleep(100);
        Assert.True(watch.killed);
        Assert.True(sleeper.HasExited);
    }
}
