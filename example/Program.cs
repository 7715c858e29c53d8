// The example program, the Unity player's part: builds one scene (Scenes.cs), feeds it the commands
// read from standard input and prints what the screen shows after each wait.
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Builds the scene named in the arguments, then runs each non-blank line of standard input that
/// does not start with "#" as a command. It stops when input ends or the player asks to quit, and
/// prints the scene's state after every command starting with "wait".
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string name = null;
        bool android = false, buffer = false, bad = false;
        foreach (string arg in args)
        {
            if (arg == "--android") android = true;
            else if (arg == "--buffer") buffer = true;
            else if (name == null && Array.IndexOf(Scene.Names, arg) >= 0) name = arg;
            else bad = true;
        }
        if (bad || name == null)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- ARCameraApp|ColorGestureDemo|MiteZoPlusDemo [--android] [--buffer]");
            return 2;
        }
        // The invariant culture makes number parsing and printing independent of the machine's
        // locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Scene scene = Scene.Build(name, android, buffer);
        string line;
        while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                scene.Execute(line);
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(e.Message);
                // A rejected command, even a wait, prints no state.
                continue;
            }
            if (line.StartsWith("wait")) Console.WriteLine(scene.State());
        }
        return 0;
    }
}
