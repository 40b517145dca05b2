// Builds the host's scene for one test, in a folder of its own, and drives it through the host's
// command code, collecting what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class TestHost : IDisposable
{
    public readonly string Dir;
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter consoleOut = Console.Out;
    private readonly Commands commands;

    /// <summary>The settings are the host's, with no server reachable unless a test names one.</summary>
    public TestHost(Dictionary<string, string> settings = null)
    {
        Dir = Directory.CreateTempSubdirectory("course-editor-").FullName;
        Dictionary<string, string> all = new Dictionary<string, string>
        {
            ["serverIP"] = "127.0.0.1",
            ["serverPort"] = "1",
            ["isvrPrjConfigPath"] = "Static/ISVRProjects/Config.txt",
            ["softwareKey"] = "CourseEditor",
            ["curVersionID"] = "1.0.0",
            ["targetFoldersNameListUrl"] = "http://127.0.0.1:1/Static/TargetFolders.xml",
            ["helpDocUrl"] = "http://127.0.0.1:1/Static/Helps/EditorHelp.html",
            ["aboutLink"] = "http://127.0.0.1:1/",
            ["productName"] = "CourseEditor",
            ["dataPath"] = Path.Combine(Dir, "App", "CourseEditor", "CourseEditor_Data"),
            ["platform"] = "WindowsPlayer",
        };
        foreach (KeyValuePair<string, string> pair in settings ?? new Dictionary<string, string>())
        {
            all[pair.Key] = pair.Value;
        }
        Console.SetOut(output);
        commands = new Commands(output);
        Scene.Build(all);
        PlayerLoop.RunFrame();
    }

    /// <summary>A path inside the test's folder.</summary>
    public string PathOf(string relative)
    {
        return Path.Combine(Dir, relative);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Run(params string[] lines)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines)
        {
            commands.Execute(line);
        }
        return output.ToString().Substring(start);
    }

    /// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
    public void WaitUntil(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
        {
            commands.Wait(0.02);
        }
        Assert.True(condition(), "timed out waiting");
    }

    /// <summary>The entries of a package, in ordinal order.</summary>
    public static string[] Entries(string package)
    {
        using (ZipArchive zip = ZipFile.OpenRead(package))
        {
            return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    public string Output
    {
        get { return output.ToString(); }
    }

    public void Dispose()
    {
        Console.SetOut(consoleOut);
        PlayerLoop.Reset();
        try
        {
            Directory.Delete(Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
