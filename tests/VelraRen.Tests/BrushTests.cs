/*
 * Checks the hoe's terrain brush by playing script lines through a Game and matching the printed
 * notices, ghost lines, overlay lines and the saved config file. The radius keys and Alt with the
 * wheel step the radius. Min and Max from the config bound it. A newer radius notice takes the
 * place of a queued or showing one. The ghost and its rings follow the brush and the tool. The
 * Lower icon is drawn from the Raise icon turned over.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace VelraRen.Tests;

public class BrushTests
{
    /// <summary>
    /// Used between presses so each radius notice gets frames of its own. With the default step one
    /// use turns 3.0 m into 3.5 m.
    /// </summary>
    private const string Plus = "key KeypadPlus\nframe 8\n";

    [Fact]
    public void RadiusChangesByStepWithKeysAndAltWheel()
    {
        using var game = new Game();
        // Starting from 3.0 m, the steps run: plus to 3.5, minus to 3.0, minus to 2.5, Alt and
        // wheel up to 3.0, wheel down to 2.5, then plus with Raise selected to 3.0. So 3 is what
        // gets saved, and 3.0 m shows an edge of 3.9 m, which is 1.3 times the radius.
        string output = game.Play(Game.Hoe + "select VUH_Flatten\n" + Plus + "key KeypadMinus\nframe 8\nkey KeypadMinus\nframe 8\n" +
                                  "hold LeftAlt\nwheel 1\nframe 8\nwheel -1\nrelease LeftAlt\nframe 8\nselect VUH_Raise\n" + Plus + "ghost");
        Assert.Contains("[TopLeft] Brush radius: 3.5 m\n", output);
        Assert.Contains("[TopLeft] Brush radius: 2.5 m\n", output);
        Assert.Contains("[TopLeft] Brush radius: 3.0 m\n", output);
        Assert.Contains("[TopLeft] Brush radius: 3.0 m (smoothed edge to 3.9 m), 2 Stone", output);
        // The wheel resized the brush and did not scroll the build menu.
        Assert.Contains("Ghost VUH_Raise", output);
        Assert.Contains("Brush Radius = 3\n", File.ReadAllText(game.ConfigPath));
    }

    [Fact]
    public void RadiusIsKeptBetweenMinAndMaxInEitherOrderAndRounded()
    {
        // Min and Max given the wrong way round still bound the radius to 4 to 10 m. Notices for
        // 4.0 and 4.5 m appear, but never the 3.5 m that the default 3 m plus one step would give.
        using (var game = new Game("[1 - Brush]\nMin Radius = 10\nMax Radius = 4\n"))
        {
            string output = game.Play(Game.Hoe + Plus + Plus + "key KeypadMinus\nframe 8\n");
            Assert.Contains("Brush radius: 4.0 m (smoothed edge to 5.2 m), 4 Stone", output);
            Assert.Contains("Brush radius: 4.5 m", output);
            Assert.DoesNotContain("3.5 m", output);
        }
        using (var game = new Game("[1 - Brush]\nRadius Step = 0.1\n"))
        {
            // Ten steps of 0.1 from 3 m can drift from 4 in floating point. The config still gets
            // exactly 4.
            game.Play(Game.Hoe + string.Concat(System.Linq.Enumerable.Repeat("key KeypadPlus\n", 10)));
            Assert.Contains("Brush Radius = 4\n", File.ReadAllText(game.ConfigPath));
        }
    }

    [Fact]
    public void NewerRadiusNoticeReplacesOlderAndNothingChangesWhileTypingOrPlanting()
    {
        using var game = new Game();
        // The undo notice is on screen; the first radius notice waits behind it and the second takes its place.
        string output = game.Play(Game.Hoe + "key LeftAlt+Z\nkey KeypadPlus\nkey KeypadPlus\nframe 8");
        Assert.Contains("[TopLeft] Nothing to undo\n> key KeypadPlus\n> key KeypadPlus\n> frame 8\n[TopLeft] Brush radius: 4.0 m", output);
        Assert.DoesNotContain("3.5 m", output);
        // A notice still showing is swapped in place.
        output = game.Play("frame 8\nkey KeypadPlus\nkey KeypadPlus\nframe 8");
        Assert.Contains("[TopLeft] Brush radius: 4.5 m (smoothed edge to 5.9 m), 5 Stone\n> key KeypadPlus\n[TopLeft] Brush radius: 5.0 m", output);
        // Swapping the showing notice in place leaves nothing queued behind it.
        Assert.Empty(MessageHud.instance.m_msgQeue);
        // Radius keys pressed between the two F5 presses, or with the carrot sapling selected,
        // raise no radius notice.
        output = game.Play("key F5\nkey KeypadPlus\nkey F5\nselect sapling_carrot\nkey KeypadPlus\nframe 8");
        Assert.DoesNotContain("Brush radius", output);
    }

    [Fact]
    public void GhostIsScaledToTheBrushWithRingsThatGoWhenPutAway()
    {
        using var game = new Game();
        // At the start radius, Raise's ghost is scaled 1.3 across, Flatten's not at all and
        // PaintDirt's 1.5. Flatten's overlays have no inner ring.
        string output = game.Play(Game.Hoe + "aim 10 10\nghost\noverlays\nselect VUH_Flatten\nghost\noverlays\nselect VUH_PaintDirt\nghost");
        Assert.Contains("Ghost VUH_Raise at (10.00, 11.09, 10.00), scale (1.30, 1.00, 1.30)", output);
        Assert.Contains("VUH_BrushOuter: 1 strips", output);
        Assert.Contains("VUH_BrushInner: 1 strips", output);
        string flatten = output.Substring(output.IndexOf("Ghost VUH_Flatten"));
        Assert.Contains("scale (1.00, 1.00, 1.00)", flatten);
        Assert.DoesNotContain("VUH_BrushInner", flatten);
        Assert.Contains("Ghost VUH_PaintDirt at (10.00, 11.09, 10.00), scale (1.50, 1.00, 1.50)", output);
        // The equip line toggles the right-hand item, so this puts the hoe away, and the rings go
        // with it.
        Assert.DoesNotContain("VUH_Brush", game.Play("equip VUH_Hoe\noverlays"));
    }

    [Fact]
    public void LowerGroundIconTurnsTheMoundOver()
    {
        using (var game = new Game())
        {
            game.Play(Game.Hoe);
            Sprite icon = Icon("VUH_Lower");
            Assert.Equal(("VUH_LowerGround", 64), (icon.name, icon.texture.width));
            // The mound narrows upwards in the game's icon; turned over, its wide row is on top.
            Color32[] pixels = Read(icon.texture);
            // GetPixels32 lists rows from the bottom, so index row * 64 + column. At column 18,
            // row 45 (upper) is opaque and row 30 (lower) is clear, which puts the wide part on
            // top.
            Assert.True(pixels[45 * 64 + 18].a > 10 && pixels[30 * 64 + 18].a == 0);
            Assert.True(pixels[10 * 64 + 1].a > 10);
        }
        using (var game = new Game(start: false))
        {
            // This runs Start's steps by hand so that raise_v2 gets a new icon after the game's
            // prefabs exist but before the plug-ins are told of them.
            game.Session.LoadPlugins();
            game.Session.CreatePrefabs();
            ZNetScene.instance.GetPrefab("raise_v2").GetComponent<Piece>().m_icon =
                Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            Jotunn.Managers.PrefabManager.InvokeVanillaPrefabsAvailable();
            GameContent.LoadWorld();
            game.Play(Game.Hoe);
            // Lower's icon follows whatever Raise's icon is at that point: after the swap it comes
            // out 32 wide instead of 64.
            Assert.Equal(("VUH_LowerGround", 32), (Icon("VUH_Lower").name, Icon("VUH_Lower").texture.width));
        }
    }

    private static Sprite Icon(string piece) =>
        Player.m_localPlayer.m_buildPieces.m_pieces.Find(p => p.name == piece).GetComponent<Piece>().m_icon;

    private static Color32[] Read(Texture texture)
    {
        // Blitting into a temporary render texture and reading that back works even for textures
        // the CPU cannot read. ReadPixels copies from RenderTexture.active, which is set back to
        // null afterwards.
        RenderTexture target = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        Graphics.Blit(texture, target);
        RenderTexture.active = target;
        var copy = new Texture2D(texture.width, texture.height);
        copy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        RenderTexture.active = null;
        return copy.GetPixels32();
    }
}
