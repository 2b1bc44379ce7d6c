using System;
using System.IO;
using Host;
using Xunit;

// The tests share the game's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelraRen.Tests;

/// <summary>The stand-in game started with the plug-in in a game folder of its own, played by script lines.</summary>
public sealed class Game : IDisposable
{
    /// <summary>Script lines that craft the hoe at the workbench and take it into the hand.</summary>
    public const string Hoe = "give Wood 5\ngive Stone 50\ncraft VUH_Hoe\nequip VUH_Hoe\nframe\n";

    private readonly StringWriter _output = new();
    private readonly GameSession _session;

    /// <param name="config">Config file lines written before the start, e.g. "[3 - Undo]\nUndo Steps = 2".</param>
    /// <param name="start">False leaves the start-up to the test.</param>
    public Game(string config = "", bool start = true)
    {
        Dir = Path.Combine(Path.GetTempPath(), "velraren-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Dir, "BepInEx", "config"));
        File.WriteAllText(ConfigPath, config);
        _session = new GameSession(Dir, new[] { Path.Combine(AppContext.BaseDirectory, "VelraRen.dll") }, _output);
        if (start) _session.Start();
    }

    public string Dir { get; }
    public string ConfigPath => Path.Combine(Dir, "BepInEx", "config", "com.galvolio.ultimatehoe.cfg");
    public GameSession Session => _session;
    public string Output => _output.ToString();

    /// <summary>Plays the lines and returns what the game printed meanwhile.</summary>
    public string Play(string script)
    {
        int from = _output.GetStringBuilder().Length;
        _session.RunScript(new StringReader(script));
        return _output.ToString().Substring(from);
    }

    /// <summary>The ground's height and paint at "X Z", from the ground line.</summary>
    public (float Height, string Paint) Ground(string xz)
    {
        string line = Play("ground " + xz).Split('\n')[1];
        string[] parts = line.Substring(line.IndexOf("height ") + 7).Split(", ");
        return (float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), parts[1].Trim());
    }

    public void Dispose()
    {
        _session.Dispose();
        Directory.Delete(Dir, true);
    }
}
