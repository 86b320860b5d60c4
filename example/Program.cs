// The example: builds the scene, runs about 30 frames a second until Main.quit or the end of its input, and
// applies one input command a line from standard input.
// Usage: Example [--imgui-login] [SERVER_URL] [DATA_FOLDER]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        bool imgui = args.Contains("--imgui-login");
        string[] rest = args.Where(a => a != "--imgui-login").ToArray();
        string server = rest.Length > 0 ? rest[0] : "http://127.0.0.1:8080";
        string data = rest.Length > 1 ? rest[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".presentation-example");
        Debug.quiet = Environment.GetEnvironmentVariable("EXAMPLE_VERBOSE") == null;

        Scene.Build(server, data, imgui);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!Engine.quitRequested)
        {
            if (Time.time >= Host.waitUntil && lines.TryTake(out string command))
            {
                try
                {
                    string output = Host.Apply(command);
                    if (output != null) Console.WriteLine(output);
                }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
            else if (lines.IsCompleted && Time.time >= Host.waitUntil) break;
            Host.Frame();
            Thread.Sleep(33);
        }
    }
}
