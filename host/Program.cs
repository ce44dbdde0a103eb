// The host example: does the engine's part for the game. It builds the Preload and Game scenes
// (PreloadScene, GameScene), runs the loop in real time and reads the player's commands from
// standard input, one a line, run between frames (Commands). Standard output is the screen; each
// command's answer ends with a line "> ok", "> error: ..." or, when the game quits, "> quit".
//
//   dotnet run --project host -- [--data DIR] [KEY=VALUE ...]
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const double frameSeconds = 1.0 / 60.0;

    public static int Main(string[] args)
    {
        string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "host-data");
        var prefs = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataFolder = args[++i];
            }
            else if (args[i].IndexOf('=') > 0)
            {
                prefs.Add(args[i]);
            }
            else
            {
                Console.Error.WriteLine("Usage: Host [--data DIR] [KEY=VALUE ...]");
                return 2;
            }
        }
        Engine.Init(dataFolder);
        // The values are PlayerPrefs set before the start: ints where they read as ints.
        foreach (string pref in prefs)
        {
            string key = pref.Substring(0, pref.IndexOf('='));
            string value = pref.Substring(key.Length + 1);
            if (int.TryParse(value, out int number))
            {
                PlayerPrefs.SetInt(key, number);
            }
            else
            {
                PlayerPrefs.SetString(key, value);
            }
        }
        PlayerPrefs.Save();

        Engine.RegisterScene("Preload", PreloadScene.Build);
        Engine.RegisterScene("Game", GameScene.Build);
        Engine.LoadSceneNow("Preload");

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add("quit");
        }) { IsBackground = true };
        reader.Start();

        IEnumerator command = null;
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            if (command == null && lines.TryTake(out string next))
            {
                command = Commands.Run(next);
            }
            if (command != null && !command.MoveNext())
            {
                command = null;
            }
            if (Commands.exitRequested)
            {
                return 0;
            }
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            Records.LogAnalytics();
            last = now;
            if (Engine.quitRequested)
            {
                Engine.Quit();
                Console.Out.WriteLine("> quit");
                return 0;
            }
            double wait = last + frameSeconds - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
    }
}
