// The host's settings: one key=value a line; relative paths are taken from the settings file's folder.
using System.Collections.Generic;
using System.IO;

public static class Settings
{
    public static Dictionary<string, string> Read(string path)
    {
        Dictionary<string, string> settings = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.StartsWith("#"))
            {
                settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        settings["dataPath"] = Path.GetFullPath(Path.Combine(folder, settings.TryGetValue("dataPath", out string data) ? data : "run/Editor/Editor_Data"));
        return settings;
    }
}
