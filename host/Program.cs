// The start: reads the settings, builds the scene, runs the player loop and takes typed commands
// from standard input (one a line) until quit or the end of input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string settingsPath = args.Length > 0 ? args[0] : File.Exists("host/settings.txt") ? "host/settings.txt" : "settings.txt";
        Scene.Build(Settings.Read(settingsPath));
        Commands commands = new Commands(Console.Out);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        PlayerLoop.RunFrame();
        while (!PlayerLoop.quitting)
        {
            if (lines.TryTake(out string line, 15))
            {
                commands.Execute(line);
            }
            else if (lines.IsCompleted)
            {
                commands.Execute("quit");
            }
            else
            {
                PlayerLoop.RunFrame();
            }
        }
        return 0;
    }
}
