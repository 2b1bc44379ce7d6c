/*
 * Console command that runs the undo history's last step and prints whatever message that step
 * returns.
 */
using Jotunn.Entities;

namespace SolraRo
{
    /// <summary>Console command that undoes the last terrain change.</summary>
    internal sealed class UndoTerrainCommand : ConsoleCommand
    {
        public override string Name => "vuh_undo";

        public override string Help => "Undo your last terrain change made with the VelraRen or vuh_resetterrain.";

        public override void Run(string[] args)
        {
            Console.instance.Print(UndoHistory.Undo());
        }
    }
}
