// The host's part of the Unity engine: builds a scene in code, holds the keys of an input script,
// runs frames and prints what the screen shows. Usage: dotnet run --project example -- SCENE < input
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        string scene = args.Length > 0 ? args[0] : "game";
        if (!Scenes.Names.ContainsKey(scene))
        {
            Console.Error.WriteLine("scenes: " + string.Join(", ", Scenes.Names.Keys));
            return 2;
        }
        Scenes.Start(scene);
        Runner.Run(Console.In);
        return 0;
    }
}

/// <summary>Runs an input script: one line per step, "FRAMES [TOKEN...]"; Name=value holds an axis (_ for a space), a bare token a button or key.</summary>
public static class Runner
{
    public static int frame;

    /// <summary>Holds the tokens and runs the frames; false once the application quit.</summary>
    public static bool Step(int frames, params string[] tokens)
    {
        var axes = new Dictionary<string, float>();
        var held = new List<string>();
        foreach (string token in tokens)
        {
            string[] pair = token.Split('=');
            if (pair.Length == 2) axes[pair[0].Replace('_', ' ')] = float.Parse(pair[1], CultureInfo.InvariantCulture);
            else held.Add(token);
        }
        UnityEngine.Input.Hold(held, axes);
        for (int i = 0; i < frames && !UnityEngine.PlayerLoop.quit; i++)
        {
            UnityEngine.PlayerLoop.Frame();
            frame++;
            if (frame % 60 == 0) Console.WriteLine(Scenes.Status());
        }
        return !UnityEngine.PlayerLoop.quit;
    }

    public static void Run(TextReader input)
    {
        var steps = new List<string[]>();
        for (string line; (line = input.ReadLine()) != null;)
        {
            string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0) steps.Add(words);
        }
        if (steps.Count == 0) steps.Add(new[] { "600" });
        foreach (string[] step in steps)
            if (!Step(int.Parse(step[0]), step.Skip(1).ToArray())) break;
        if (frame % 60 != 0 || UnityEngine.PlayerLoop.quit) Console.WriteLine(Scenes.Status());
    }
}
