/*
 * Checks the tools that act on the world: the Clear Area tool's choice of what to remove and its
 * ward count, the vuh_resetterrain and vuh_undo console commands with their radius handling, and
 * the emptying of undo histories on rejoin. The scripts spawn prefabs by console command, click
 * with the selected tools and read the messages the Game prints.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace VelraRen.Tests;

public class WorldTests
{
    [Fact]
    public void ClearAreaRemovesWildClutterKeepsTheRestAndCountsWards()
    {
        // With planting off the crops are still known, so they stay, and the hoe gets no plant piece.
        using (var unplanted = new Game("[5 - Planting]\nEnable Planting = false\n[7 - Clearing and Rocks (restart required)]\nEnable Clear Area Tool = true\n"))
        {
            // The tests share one load of the mod; a new launch of the game would know no plant names yet.
            var planting = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "VelraRen").GetType("SolraRo.Planting");
            // Both lookups are private statics, so they are reached by reflection and emptied
            // through their Clear method.
            foreach (string known in new[] { "PlantPieceNames", "RadiusByName" })
            {
                object names = planting.GetField(known, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                names.GetType().GetMethod("Clear").Invoke(names, null);
            }
            string crops = unplanted.Play(Game.Hoe + "console spawn Pickable_Carrot 20 21\nconsole spawn Pickable_Turnip 19 20\n" +
                                          "console spawn Beech1 20 20\npieces\nselect VUH_ClearArea\naim 20 20\nclick\nframe 8");
            // Only the tree is removed and both crops stay; the newline keeps the match from also
            // accepting "objects".
            Assert.Contains("[TopLeft] Cleared 1 object\n", crops);
            Assert.DoesNotContain("sapling_carrot", crops);
            Assert.DoesNotContain("planting pieces", crops);
        }
        using var game = new Game("[7 - Clearing and Rocks (restart required)]\nEnable Clear Area Tool = true\n");
        game.Play(Game.Hoe + "console spawn guard_stone 30 20\n" +
                  "console spawn Beech1 20 20\nconsole spawn beech_log 21 20\nconsole spawn rock4_forest 18 20\nconsole spawn Bush01 22.5 20\n" +
                  "console spawn Pickable_Carrot 20 21.5\nconsole spawn piece_workbench 19 21\nconsole spawn Greydwarf_Elite 21 19\n" +
                  "console spawn TreasureChest_forestcrypt 19 19\nconsole spawn Wood 20 19\nconsole spawn Pickable_Mushroom -20 -20");
        string output = game.Play("select VUH_ClearArea\naim 20 20\nclick\naim -20 -20\nclick\nframe 8\naim 20 20\nclick");
        // Three clutter objects near 20 20 are cleared, and one remaining object is counted as
        // protected by the ward spawned 10 m away.
        Assert.Contains("[TopLeft] Cleared 3 objects; 1 protected by a ward", output);
        Assert.Contains("[TopLeft] Cleared 1 object\n", output);
        // The second pass at 20 20 finds nothing left to remove but still counts the protected
        // object.
        Assert.Contains("[TopLeft] Nothing to clear here; 1 protected by a ward", output);
        var left = UnityEngine.Object.FindObjectsOfType<ZNetView>().Select(v => Utils.GetPrefabName(v.gameObject)).ToList();
        foreach (string gone in new[] { "Beech1", "beech_log", "rock4_forest", "Pickable_Mushroom" }) Assert.DoesNotContain(gone, left);
        // The bush, the crop, the built piece, the creature, the chest, the dropped item and the
        // ward itself all survive the clearing.
        foreach (string kept in new[] { "Bush01", "Pickable_Carrot", "piece_workbench", "Greydwarf_Elite", "TreasureChest_forestcrypt", "Wood", "guard_stone" })
            Assert.Contains(kept, left);
    }

    [Fact]
    public void ConsoleResetsAroundThePlayerAndUndoes()
    {
        using var game = new Game();
        game.Play(Game.Hoe + "select VUH_FlattenPaved\naim 1 0\nclick");
        var edited = game.Ground("0 1");
        // With no radius the command resets 3 m, and "2.5x" fails to parse, so it prints usage
        // without resetting. 0 and 500 are clamped to 0.5 m and 100 m.
        string output = game.Play("console vuh_resetterrain\nconsole vuh_resetterrain 2.5x\nconsole vuh_resetterrain 0\nconsole vuh_resetterrain 500");
        Assert.Contains("[Console] Reset 3 m around you.", output);
        Assert.Contains("[Console] Usage: vuh_resetterrain [radius]", output);
        Assert.Contains("[Console] Reset 0.5 m around you.", output);
        Assert.Contains("[Console] Reset 100 m around you.", output);
        Assert.Equal("grass", game.Ground("0 1").Paint);
        // Four entries are held: the flatten and three resets. The first undo leaves three, and
        // after three undos only the flatten remains, which matches the edited ground.
        Assert.Contains("[Console] Undone. 3 left", game.Play("console vuh_undo\nconsole vuh_undo\nconsole vuh_undo"));
        Assert.Equal(edited, game.Ground("0 1"));
        // Without a local player the command refuses to run.
        UnityEngine.Object.DestroyImmediate(Player.m_localPlayer.gameObject);
        Assert.Contains("[Console] Join a world first.", game.Play("console vuh_resetterrain"));
    }

    [Fact]
    public void RejoiningStartsWithEmptyUndoHistories()
    {
        using var game = new Game();
        // Rejoining empties both histories: with the carrot sapling selected the undo asks the
        // plant history, and with Raise selected it asks the terrain history.
        string output = game.Play(Game.Hoe + "give CarrotSeeds 1\nselect VUH_PaintField\naim 10 0\nclick\nselect sapling_carrot\nclick\n" +
                                  "rejoin\nkey LeftAlt+Z\nframe 8\nselect VUH_Raise\nkey LeftAlt+Z\nframe 8");
        Assert.Contains("Joined the world\n> key LeftAlt+Z\n[TopLeft] No plants to undo", output);
        Assert.Contains("[TopLeft] Nothing to undo", output);
    }
}
