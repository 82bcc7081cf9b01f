using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallanix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game with a weapon and an optional seed, then runs frames from standard input: each line is a frame
/// count and the inputs held meanwhile (`60 Fire1=1, Mouse X=2`; a bare name is held at 1); after each line it
/// prints every visible Text.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2 || !SceneBuilder.Weapons.Contains(args[0])
            || (args.Length == 2 && !int.TryParse(args[1], out _)))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <" + string.Join("|", SceneBuilder.Weapons) + "> [seed]");
            Console.Error.WriteLine("then, on standard input, lines like: 60 Fire1=1, Mouse X=2");
            return 1;
        }
        if (args.Length == 2) Nyx.Initialize(int.Parse(args[1]));
        SceneBuilder.Build(args[0]);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            int space = line.IndexOf(' ');
            if (!int.TryParse(space < 0 ? line : line.Substring(0, space), out int frames))
            {
                Console.Error.WriteLine("ignored line (no frame count): " + line);
                continue;
            }
            // A name without a value is held at 1.
            var held = new Dictionary<string, float>();
            foreach (string pair in space < 0 ? new string[0] : line.Substring(space + 1).Split(','))
            {
                string[] nv = pair.Split('=');
                float value = 1;
                if (nv[0].Trim().Length == 0) continue;
                if (nv.Length > 2 || (nv.Length == 2 && !float.TryParse(nv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
                    Console.Error.WriteLine("ignored input: " + pair.Trim());
                else held[nv[0].Trim()] = value;
            }
            Host.SetInput(held);
            Host.RunFrames(frames);
            foreach (Text t in Host.FindAll<Text>())
                if (t.text.Length > 0) Console.WriteLine(t.text);
            Console.WriteLine();
        }
        return 0;
    }
}
