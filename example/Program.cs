using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine host: loads a scene, runs frames in real time and takes the player's keys, mouse
/// and clicks as typed lines (see README).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Install();
        Engine.Load(args.Length > 0 ? int.Parse(args[0]) : 0);

        var lines = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now >= waitUntil && lines.TryTake(out string line))
                try { waitUntil = now + Run(line); }
                catch (Exception e) { Console.WriteLine("Cannot do '" + line + "': " + e.Message); }
            if (now >= waitUntil && lines.IsCompleted)
                break;
            Engine.Frame((float)(now - last));
            last = now;
            Thread.Sleep(16);
        }
        Engine.Quit();
    }

    /// <summary>Carries out one typed line; returns the seconds to wait before the next.</summary>
    static double Run(string line)
    {
        string[] words = line.Split(' ', 3);
        string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "type": Scenes.Find(arg).GetComponent<TMP_InputField>().text = rest; break;
            case "click": Scenes.Find(arg).GetComponent<Button>().onClick(); break;
            case "press": Engine.Press(arg); break;
            case "axis": // the axis name may hold a space, as in Mouse X
                int last = line.LastIndexOf(' ');
                Engine.Axis(line.Substring(5, last - 5), float.Parse(line.Substring(last + 1), CultureInfo.InvariantCulture));
                break;
            case "wait": return double.Parse(arg, CultureInfo.InvariantCulture);
            case "show":
                foreach (GameObject g in Engine.objects.Where(g => g.activeInHierarchy))
                    Console.WriteLine(g.name + " " + g.transform.position + " " + g.transform.rotation.eulerAngles);
                break;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return 0;
    }
}
