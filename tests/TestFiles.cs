/*
 * Creates a fresh, randomly named folder under the temp directory for each call and writes text
 * files into such folders, so tests never share paths.
 */
using System.IO;

static class TestFiles
{
    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Write(string name, string text)
    {
        string path = Path.Combine(NewFolder(), name);
        File.WriteAllText(path, text);
        return path;
    }
}
