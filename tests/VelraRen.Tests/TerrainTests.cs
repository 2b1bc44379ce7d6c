/*
 * Drives the terrain tools through the Game script and checks the ground they leave behind. It
 * covers shaping within the brush and its smoothed edge, the Stone price of raising, paint tools
 * and combined tools, and resetting to the generated ground. It also checks the undo history that
 * every edit feeds. Ground returns a point's height and paint, which the tests compare before and
 * after clicks and undos.
 */
using System.Linq;
using Xunit;

namespace VelraRen.Tests;

public class TerrainTests
{
    [Fact]
    public void ShapeToolsChangeHeightsInsideTheBrushOnly()
    {
        using var game = new Game();
        game.Play(Game.Hoe + "give Stone 44\naim 5 5");
        // The sample points lie 0, 2 and 4.1 m from the aim: the first two are inside the 3 m
        // brush, and the last is just past its 3.9 m smoothed edge. The brush messages show the
        // edge at 1.3 times the radius.
        var (centre, edge, past) = (game.Ground("5 5").Height, game.Ground("7 5").Height, game.Ground("9.1 5").Height);
        game.Play("click");
        // Raise: the centre moves by Raise/Lower Amount; the 3 m brush smooths out to 3.9 m and no further.
        Assert.Equal(centre + 0.5f, game.Ground("5 5").Height, 0.05f);
        Assert.NotEqual(edge, game.Ground("7 5").Height);
        Assert.Equal(past, game.Ground("9.1 5").Height);
        game.Play("select VUH_Lower\nclick");
        Assert.Equal(centre, game.Ground("5 5").Height, 0.05f);
        game.Play("select VUH_Flatten\naim -20 0");
        float level = game.Ground("-20 0").Height;
        game.Play("click");
        // -22 is 2 m from the aim, inside the brush, so it is flattened to the aim's height; -24
        // is 4 m out and is not.
        Assert.Equal(level, game.Ground("-22 0").Height, 0.01f);
        Assert.NotEqual(level, game.Ground("-24 0").Height, 0.01f);
        game.Play("select VUH_Smooth\naim -24 0\nclick");
        // Four edits were made (raise, lower, flatten and smooth), so one undo leaves three.
        Assert.Contains("Undone. 3 left", game.Play("key LeftAlt+Z\nframe 8"));
    }

    [Fact]
    public void RaiseGroundCostsStoneByAreaAndIsRefusedWithout()
    {
        using (var game = new Game())
        {
            game.Play("give Wood 5\ngive Stone 4\ncraft VUH_Hoe\nequip VUH_Hoe\nframe\naim 5 5");
            float before = game.Ground("5 5").Height;
            // Crafting spends 5 Wood and 2 Stone, which leaves 2 Stone. The first click pays them
            // and raises the ground by 0.5, and the second is refused, so the height moves only
            // once.
            Assert.Contains("Missing requirements", game.Play("click\nclick\ninventory"));
            Assert.DoesNotContain("Stone x", game.Output.Substring(game.Output.LastIndexOf("> inventory")));
            Assert.Equal(before + 0.5f, game.Ground("5 5").Height, 0.05f);
            // The price follows the brush: 2 at 3 m, 8 at 6 m, and at least 1 at the smallest brush.
            string output = game.Play("key KeypadPlus\nframe 8\nkey KeypadPlus\nframe 8\nkey KeypadPlus\nframe 8\nkey KeypadPlus\nframe 8\nkey KeypadPlus\nframe 8\nkey KeypadPlus\nframe 8\npieces");
            Assert.Contains("Brush radius: 4.5 m (smoothed edge to 5.9 m), 5 Stone", output);
            Assert.Contains("Brush radius: 6.0 m (smoothed edge to 7.8 m), 8 Stone", output);
            Assert.Contains("Raise Ground (VUH_Raise), icon raise_v2: 8 Stone", output);
        }
        // With scaling off, the price stays at the base 2 Stone even with a 0.5 m brush.
        using (var flat = new Game("[1 - Brush]\nBrush Radius = 0.5\n[2 - Shaping]\nRaise Cost Scales With Area = false\n"))
            Assert.Contains("Raise Ground (VUH_Raise), icon raise_v2: 2 Stone", flat.Play(Game.Hoe + "pieces"));
        // One press takes a 0.5 m brush to 1.0 m, where 2 × (1 / 3)² is below one, yet the price
        // shows 1.
        using var small = new Game("[1 - Brush]\nBrush Radius = 0.5\nMin Radius = 0.5\n");
        Assert.Contains("Brush radius: 1.0 m (smoothed edge to 1.3 m), 1 Stone", small.Play(Game.Hoe + "key KeypadPlus\nframe 8"));
    }

    [Fact]
    public void PaintToolsChangePaintAndCombosChangeBoth()
    {
        using var game = new Game();
        game.Play(Game.Hoe + "select VUH_PaintDirt\naim 20 -20");
        float height = game.Ground("20 -20").Height;
        game.Play("click");
        Assert.Equal(("dirt", height), (game.Ground("20 -20").Paint, game.Ground("20 -20").Height));
        Assert.Equal("grass", game.Ground("24 -20").Paint);
        game.Play("select VUH_PaintGrass\nclick");
        Assert.Equal("grass", game.Ground("20 -20").Paint);
        game.Play("select VUH_FlattenPaved\naim 20 20");
        float level = game.Ground("20 20").Height;
        game.Play("click");
        // Ground yields a (height, paint) pair, so one comparison checks that the combo tool both
        // levelled and paved the ground 2 m from the aim.
        Assert.Equal((level, "paved"), game.Ground("22 20"));
    }

    [Fact]
    public void ResetTerrainPutsTheWorldsGroundBackAsOneUndoStep()
    {
        using var game = new Game();
        game.Play(Game.Hoe + "aim 20 20");
        var made = game.Ground("22 20");
        game.Play("select VUH_FlattenPaved\nclick");
        var edited = game.Ground("22 20");
        Assert.NotEqual(made, edited);
        game.Play("select VUH_ResetTerrain\nclick");
        Assert.Equal(made, game.Ground("22 20"));
        // The reset counts as a single undo step, and the flatten before it is still held, hence
        // one left.
        Assert.Contains("Undone. 1 left", game.Play("key LeftAlt+Z\nframe 8"));
        Assert.Equal(edited, game.Ground("22 20"));
        // In the game a tile's paint grid is one cell narrower than its heights: the 3 m reset clears the paint around the aim and no more.
        TerrainComp tile = Heightmap.FindHeightmap(UnityEngine.Vector3.zero).GetComponent<TerrainComp>();
        (tile.m_modifiedPaint, tile.m_paintMask) = (Enumerable.Repeat(true, 64 * 64).ToArray(), new UnityEngine.Color[64 * 64]);
        game.Play("aim 0 0\nclick");
        for (int i = 0; i < 64 * 64; i++)
            Assert.Equal((i % 64 - 32) * (i % 64 - 32) + (i / 64 - 32) * (i / 64 - 32) > 9, tile.m_modifiedPaint[i]);
    }

    [Fact]
    public void UndoKeepsUndoStepsAndNothingToUndo()
    {
        using var game = new Game("[3 - Undo]\nUndo Steps = 2\n");
        // Three paint clicks are made with room for only two steps, so two undos succeed and the
        // third finds nothing.
        string output = game.Play(Game.Hoe + "select VUH_PaintDirt\nclick\nclick\nclick\nkey LeftAlt+Z\nframe 8\nkey LeftAlt+Z\nframe 8\nkey LeftAlt+Z\nframe 8");
        Assert.Contains("[TopLeft] Undone. 1 left", output);
        Assert.Contains("[TopLeft] Undone. 0 left", output);
        Assert.Contains("[TopLeft] Nothing to undo", output);
    }

    [Fact]
    public void UndoOutOfReachIsKeptAndFinishedLater()
    {
        using var game = new Game();
        // On the border of two zones, so the change spans both.
        game.Play(Game.Hoe + "select VUH_PaintDirt\naim 32 0\nclick");
        Assert.Equal("dirt", game.Ground("31 0").Paint);
        ZNetView east = Heightmap.FindHeightmap(new UnityEngine.Vector3(60f, 0f, 0f)).GetComponent<ZNetView>();
        ZNetView west = Heightmap.FindHeightmap(new UnityEngine.Vector3(0f, 0f, 0f)).GetComponent<ZNetView>();
        // Both tiles' ZDOs are kept so they can be restored later. While both are null the undo
        // reaches neither side and keeps the step.
        ZDO eastZdo = east.m_zdo, westZdo = west.m_zdo;
        east.m_zdo = west.m_zdo = null;
        Assert.Contains("That change is too far away to undo. Move closer and try again.", game.Play("key LeftAlt+Z\nframe 8"));
        west.m_zdo = westZdo;
        // With only the west tile restored, its half is undone (31 turns back to grass) while 33
        // stays dirt, and the step remains for a later undo.
        Assert.Contains("Partly undone; part of it is too far away. Move closer and undo again.", game.Play("key LeftAlt+Z\nframe 8"));
        Assert.Equal("grass", game.Ground("31 0").Paint);
        Assert.Equal("dirt", game.Ground("33 0").Paint);
        east.m_zdo = eastZdo;
        Assert.Contains("Undone. 0 left", game.Play("key LeftAlt+Z\nframe 8"));
        Assert.Equal("grass", game.Ground("33 0").Paint);
    }
}
