/*
 * Checks what the plug-in does when a game starts: the config file it writes with its defaults,
 * the console commands and Harmony patches it registers, the tools and rocks it adds to the hoe,
 * the crafting recipe it reads, and the stamina and durability switches that take effect at start.
 * Each test builds a Game, drives it with newline-separated script commands through Play, and
 * reads the text it prints.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace VelraRen.Tests;

public class StartTests
{
    [Fact]
    public void StartWritesConfigAddsCommandsToolsAndRocks()
    {
        string output;
        // Output is copied out before disposal because the checks on the pieces list and on
        // removed patches run after the Game is disposed.
        using (var game = new Game())
        {
            string config = File.ReadAllText(game.ConfigPath);
            foreach (string section in new[] { "[1 - Brush]", "[2 - Shaping]", "[3 - Undo]", "[4 - Tool (restart required)]",
                         "[5 - Planting]", "[6 - Roads]", "[7 - Clearing and Rocks (restart required)]" })
                Assert.Contains(section, config);
            Assert.Contains("Recipe = Wood:5,Stone:2", config);
            Assert.Contains("Undo Key = Z + LeftAlt", config);
            Assert.True(Console.m_commands.ContainsKey("vuh_resetterrain"));
            Assert.True(Console.m_commands.ContainsKey("vuh_undo"));
            // At least one patched method must list the plug-in's Harmony ID among its owners; the
            // check after disposal expects none to remain.
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("com.galvolio.ultimatehoe"));

            game.Play(Game.Hoe + "pieces");
            output = game.Output;
        }
        // One name in the rock list is not a prefab in the game, so it is warned about and
        // skipped, which leaves three rocks added.
        Assert.Contains("[Warning] Rock 'widestone' isn't in the game; skipping it.", output);
        Assert.Contains("[Info] Added 3 placeable rocks.", output);
        foreach (string tool in new[] { "Raise Ground", "Lower Ground", "Flatten", "Smooth", "Paved Floor (flat)", "Field (smooth)",
                     "Dirt Path (flat)", "Reset Terrain", "Road (paved)", "Paint Cultivated", "Clear Grass", "Rock: Rock1 Mountain" })
            Assert.Contains("  " + tool + " (", output);
        // The Clear Area tool appears only when its setting is enabled, so the default pieces list
        // lacks it.
        Assert.DoesNotContain("Clear Area", output);
        // After the Shape header, the category headers must come in the order Roads, then Paint,
        // then Landscaping.
        string shape = output.Substring(output.IndexOf("[Shape]"));
        Assert.True(shape.IndexOf("[Roads]") < shape.IndexOf("[Paint]") && shape.IndexOf("[Paint]") < shape.IndexOf("[Landscaping]"));
        // Destroying the plug-in on quitting removed its patches.
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("com.galvolio.ultimatehoe"));
    }

    [Fact]
    public void CraftingTakesTheRecipeAndSkipsMalformedEntries()
    {
        using (var game = new Game())
        {
            // 6 Wood and 3 Stone, less the default recipe of 5 Wood and 2 Stone, leave one of
            // each.
            string output = game.Play("give Wood 6\ngive Stone 3\ncraft VUH_Hoe\ninventory");
            Assert.Contains("Crafted VelraRen at the Workbench", output);
            Assert.Contains("Wood x1", output);
            Assert.Contains("Stone x1", output);
            Assert.Contains("VelraRen (VUH_Hoe) quality 1, durability 100/100", output);
        }
        using (var game = new Game("[4 - Tool (restart required)]\nRecipe = Wood,Wood:0,,Wood:x,Stone:3,Flint:1:2\n"))
        {
            // Output already holds the warnings printed when the config was read. Only Stone:3 is
            // valid, so crafting uses all three Stone and the inventory after it shows none.
            string output = game.Output + game.Play("give Stone 3\ncraft VUH_Hoe\ninventory");
            foreach (string entry in new[] { "Wood", "Wood:0", "Wood:x", "Flint:1:2" })
                Assert.Contains($"[Warning] Ignoring recipe entry '{entry}'; expected Item:Amount.", output);
            Assert.Contains("Crafted VelraRen", output);
            Assert.DoesNotContain("Stone x", output.Substring(output.IndexOf("> inventory")));
        }
    }

    [Fact]
    public void StaminaAndDurabilityOffTakeEffectAtStart()
    {
        using (var on = new Game())
        {
            // With both switches on, one use of the hoe costs one point of durability and five of
            // stamina.
            Assert.Contains("durability 99/100", on.Play(Game.Hoe + "click\ninventory"));
            Assert.Contains("Stamina 95", on.Output);
        }

        using var off = new Game("[4 - Tool (restart required)]\nUse Stamina = false\nUse Durability = false\n");
        string output = off.Play(Game.Hoe + "click\ninventory");
        Assert.Contains("durability 100/100", output);
        Assert.Contains("Stamina 100", output);
    }
}
