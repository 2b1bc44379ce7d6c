/*
 * Parses an optional radius, falls back to the brush radius and clamps it. It pushes a snapshot
 * onto the undo history before resetting, so the reset itself can be undone.
 */
using System.Globalization;
using Jotunn.Entities;
using UnityEngine;

namespace SolraRo
{
    /// <summary>Console command that resets the terrain around the player, with an undo step.</summary>
    internal sealed class ResetTerrainCommand : ConsoleCommand
    {
        public override string Name => "vuh_resetterrain";

        public override string Help => "[radius] Reset the ground around you to how the world made it (default: brush radius). Can be undone.";

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (!player)
            {
                Console.instance.Print("Join a world first.");
                return;
            }
            float radius = HoeConfig.BrushRadius.Value;
            // Parsing uses the invariant culture, so "2.5" is accepted on every system while "2,5"
            // fails and prints the usage.
            if (args.Length != 0 && !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out radius))
            {
                Console.instance.Print("Usage: vuh_resetterrain [radius]");
                return;
            }
            // Out-of-range values are clamped, not rejected: 200 becomes 100 and 0 becomes 0.5.
            radius = Mathf.Clamp(radius, 0.5f, 100f);
            Vector3 position = player.transform.position;
            // The capture must come before the reset, or the undo step would hold the already
            // reset ground.
            UndoHistory.Push(TerrainEditor.Capture(position, radius));
            int unreached = TerrainEditor.Reset(position, radius);
            Console.instance.Print(unreached > 0
                ? string.Format("Reset {0:0.#} m around you; {1} area(s) could not be reached.", radius, unreached)
                : string.Format("Reset {0:0.#} m around you.", radius));
        }
    }
}
