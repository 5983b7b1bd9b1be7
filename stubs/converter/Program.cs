// Plain stand-in for the external converter.exe: called as converter.exe "<source>" "/c=<language>",
// it reads the legacy project file and writes the import file the plug-in expects,
// <folder>/<name>.xml, naming the project and the language, with its log beside it.
using System;
using System.IO;
using System.Xml.Linq;

static class Program
{
    const int UnreadableSource = 2;

    static int Main(string[] args)
    {
        string source = args[0];
        string language = args[1].Substring("/c=".Length);
        MemoryStream content = new MemoryStream();
        try
        {
            using (FileStream stream = File.OpenRead(source))
            {
                stream.CopyTo(content);
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Console.Error.WriteLine(e.Message);
            return UnreadableSource;
        }

        string name = Path.GetFileNameWithoutExtension(source);
        string destination = Path.Combine(Path.GetDirectoryName(source), name + ".xml");
        new XElement("Project", new XAttribute("Name", name), new XAttribute("Language", language),
            new XElement("Source", new XAttribute("Path", source), new XAttribute("Length", content.Length))).Save(destination);
        File.WriteAllText(destination + ".log", "Converted " + source + " (" + content.Length + " bytes) for '" + language + "'" + Environment.NewLine);
        return 0;
    }
}
