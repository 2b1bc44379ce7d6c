// The stand-in game's executable: starts the game with the plug-in and plays a script of player
// actions from a file or standard input, printing what the game shows.
using System;
using System.IO;

namespace Host;

public static class Program
{
    /// <summary>Usage: Host [script] [--game DIR] [--plugin PATH]</summary>
    public static int Main(string[] args)
    {
        string script = null, gameDir = Directory.GetCurrentDirectory();
        string plugin = Path.Combine(AppContext.BaseDirectory, "VelraRen.dll");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--game") gameDir = args[++i];
            else if (args[i] == "--plugin") plugin = args[++i];
            else script = args[i];
        }
        using TextReader input = script == null ? System.Console.In : new StreamReader(script);
        using var game = new GameSession(gameDir, new[] { plugin }, System.Console.Out);
        game.Start();
        game.RunScript(input);
        return 0;
    }
}
