/*
 * Checks the hoe's road tool, rocks, planting, farm grid and loot by playing script lines through
 * a Game and reading the printed output. Heights and rock costs are parsed out of that text, so
 * the printed formats must stay as they are. Other checks reach the game objects directly: piece
 * tables, plants, item drops and CharacterDrop lists. Settings come in as config text given to
 * each Game.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Jotunn.Managers;
using Xunit;
using Object = UnityEngine.Object;

namespace VelraRen.Tests;

public class FarmRoadLootTests
{
    private const string Blue = "colour RGBA(0.550, 0.900, 1.000, 0.750)";
    private const string Yellow = "colour RGBA(1.000, 0.900, 0.300, 0.850)";
    private const string Red = "colour RGBA(1.000, 0.350, 0.300, 0.800)";
    /// <summary>
    /// Paints cultivated ground at 5 5. The planting and grid tests rely on it, and spots off it
    /// give NeedCultivated.
    /// </summary>
    private const string Field = "select VUH_PaintField\naim 5 5\nclick\n";

    /// <summary>The heights printed by the `ground` lines, in order.</summary>
    private static float[] Heights(string output) => Regex.Matches(output, @"height (-?[\d.]+)")
        .Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// Reads the Stone count from the rock's line in the pieces listing, for example 6 for
    /// rock4_forest at the default rate.
    /// </summary>
    private static int RockCost(string output, string rock) =>
        int.Parse(Regex.Match(output, $@"\(VUH_Rock_{rock}\), icon \S+: (\d+) Stone").Groups[1].Value);

    private static PieceTable Table(string item) =>
        ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

    [Fact]
    public void RoadTakesPointsPreviewsAndBuildsOneUndoStep()
    {
        using var game = new Game();
        // The ground 0 0 line records the road's start height as the first height printed. The
        // second click at 10 0 adds the end point of a 10 m road.
        string design = game.Play(Game.Hoe + "select VUH_RoadDirt\naim 0 0\nground 0 0\nclick\naim 10 0\noverlays\nclick\nframe\noverlays");
        Assert.Contains("[TopLeft] Road started. Click more points, then click the last one again to build", design);
        Assert.Contains("[TopLeft] Point 2 added. Click it again to build", design);
        Assert.Contains("VUH_RoadPreview: 5 strips", design);
        // The > 0 check makes sure blue is printed at all, since an IndexOf of -1 would pass the
        // order check.
        Assert.True(design.IndexOf(Blue) < design.IndexOf(Yellow) && design.IndexOf(Blue) > 0);
        Assert.Contains("[Center] Road 10 m, 6 m wide, steepest 7° - click to build", design);

        float[] before = Heights(game.Play("ground 10 0\nground 5 0"));
        // On the 6 m wide road from 0 0 to 10 0 the ground becomes a straight slope. At 5 0 it is
        // the mean of the two end heights. At 2.5 3, a quarter of the way along and 3 m off the
        // centre line, it is 0.75 of the start plus 0.25 of the end. That spot turns to dirt,
        // while 5 4, 4 m off the line, stays grass.
        string built = game.Play("click\nground 0 0\nground 5 0\nground 2.5 3\nground 5 4\nground 10 0");
        float start = Heights(design)[0], end = before[0];
        float[] after = Heights(built);
        Assert.Contains("[TopLeft] Road built: 10 m", built);
        Assert.Equal(start, after[0], 0.02f);
        Assert.Equal((start + end) / 2f, after[1], 0.02f);
        Assert.Equal(start * 0.75f + end * 0.25f, after[2], 0.02f);
        Assert.Equal(end, after[4], 0.02f);
        Assert.Matches(@"Ground at 2\.5 3: height [\d.]+, dirt", built);
        Assert.Matches(@"Ground at 5 4: height [\d.]+, grass", built);

        // The whole road was one undo step: a single Alt+Z leaves none and puts 5 0 back to its
        // height before the build.
        string undone = game.Play("key LeftAlt+Z\nground 5 0");
        Assert.Contains("[TopLeft] Undone. 0 left", undone);
        Assert.Equal(before[1], Heights(undone)[0], 0.001f);
    }

    [Fact]
    public void RoadPlanRefusesShortLongSteepAndWardedRoadsStepsBackAndDropsOnToolSwitch()
    {
        using var game = new Game("[6 - Roads]\nMax Length = 10\nMax Slope = 5\n");
        // Clicking the only point again does not build a one-point road.
        Assert.Contains("[TopLeft] Click a second point first", game.Play(Game.Hoe + "select VUH_Road\naim 0 0\nclick\nclick"));

        // With a 10 m limit, a second point 20 m away turns the preview red and the build click is
        // refused.
        string tooLong = game.Play("aim 0 20\nclick\nframe\noverlays\nclick");
        Assert.Contains("- too long (max 10 m)", tooLong);
        Assert.Contains("VUH_RoadPreview: 5 strips, 205 points, " + Red, tooLong);
        Assert.Contains("[TopLeft] Too long: 20 m (max 10 m)", tooLong);

        // While planning, Alt+Z removes the last point instead of undoing. The new 8 m leg then
        // has an 8° slope, over the 5° limit.
        string tooSteep = game.Play("key LeftAlt+Z\naim 8 0\nclick\nclick");
        Assert.Contains("[TopLeft] Removed a point (1 left)", tooSteep);
        Assert.Contains("[TopLeft] Too steep: 8° (max 5°)", tooSteep);

        // Starting from two points, the first Alt+Z removes one, the second cancels the road and
        // the third finds nothing to undo.
        string back = game.Play("key LeftAlt+Z\nframe 8\nkey LeftAlt+Z\nframe 8\nkey LeftAlt+Z");
        Assert.True(back.IndexOf("Removed a point (1 left)") < back.IndexOf("Road cancelled"));
        Assert.Contains("[TopLeft] Nothing to undo", back);

        // A ward at -10 4 covers part of the road from 0 0 to 0 8, so the build is refused and the
        // ground at 3 4 keeps its height.
        string warded = game.Play("console spawn guard_stone -10 4\nground 3 4\naim 0 0\nclick\naim 0 8\nclick\nclick\nground 3 4");
        Assert.Contains("[TopLeft] A ward protects part of the way", warded);
        Assert.Equal(Heights(warded)[0], Heights(warded)[1]);

        // Switching tools drops the plan: there is no preview, and Alt+Z has nothing to remove.
        string switched = game.Play("select VUH_Raise\nselect VUH_Road\noverlays\nkey LeftAlt+Z");
        Assert.DoesNotContain("VUH_RoadPreview", switched);
        Assert.Contains("[TopLeft] Nothing to undo", switched);
    }

    [Fact]
    public void RocksCostStoneByWidthAndOnlyTheHoesRocksComeOff()
    {
        using var game = new Game();
        // Before the world loads, the rock's icon is the one named Stone. RenderManager gives no
        // sprite without a world, and names its sprites after the rock, so the listing after some
        // frames shows the rendered icons.
        Piece rock = Table("VUH_Hoe").m_pieces.Single(p => p.name == "VUH_Rock_rock4_forest").GetComponent<Piece>();
        Assert.Equal("Stone", rock.m_icon.name);

        string pieces = game.Play(Game.Hoe + "frame 12\npieces");
        Assert.Contains("Rock: Rock4 Forest (VUH_Rock_rock4_forest), icon VUH_Rock_rock4_forest: 6 Stone", pieces);
        Assert.Contains("Rock: Rock1 Mountain (VUH_Rock_rock1_mountain), icon VUH_Rock_rock1_mountain: 8 Stone", pieces);
        Assert.Contains("Rock: Highstone (VUH_Rock_highstone), icon VUH_Rock_highstone: 3 Stone", pieces);

        // Placing rock4_forest takes its 6 Stone (x48 down to x42), and removing it gives all 6
        // back.
        Assert.Contains("Stone x42", game.Play("select VUH_Rock_rock4_forest\naim 5 5\nclick\ninventory"));
        Assert.Contains("Stone x48", game.Play("remove\ninventory"));

        // A workbench not placed by the hoe is not removed: the stone count stays at 48 and the
        // one CraftingStation remains.
        string refused = game.Play("console spawn piece_workbench 10 10\naim 10 10\nremove\ninventory");
        Assert.Contains("[Center] The hoe can only remove rocks it placed", refused);
        Assert.Contains("Stone x48", refused);
        Assert.Single(Object.FindObjectsOfType<CraftingStation>());
    }

    [Fact]
    public void RockCostIsClampedToOneAndFifty()
    {
        const string section = "[7 - Clearing and Rocks (restart required)]\nStone Per Metre = ";
        // At 0.1 stone per metre, every rock's cost is raised to the floor of 1. At 20, the two
        // wide rocks reach the cap of 50, while highstone's 30 stays under it.
        using (var cheap = new Game(section + "0.1\n"))
        {
            string pieces = cheap.Play(Game.Hoe + "pieces");
            Assert.All(new[] { "rock4_forest", "rock1_mountain", "highstone" }, r => Assert.Equal(1, RockCost(pieces, r)));
        }
        using var dear = new Game(section + "20\n");
        string dearPieces = dear.Play(Game.Hoe + "pieces");
        Assert.Equal(50, RockCost(dearPieces, "rock4_forest"));
        Assert.Equal(50, RockCost(dearPieces, "rock1_mountain"));
        Assert.Equal(30, RockCost(dearPieces, "highstone"));
    }

    [Fact]
    public void HoePlantsTheCultivatorsPlantsWithFarmingAndUndoesThem()
    {
        using (var off = new Game("[5 - Planting]\nEnable Planting = false\n"))
            Assert.DoesNotContain("sapling_carrot", off.Play(Game.Hoe + "pieces"));

        using var game = new Game();
        string pieces = game.Play(Game.Hoe + "pieces");
        Assert.Contains("  Carrot seeds (sapling_carrot), icon sapling_carrot: 1 CarrotSeeds", pieces);
        Assert.Contains("  Turnip seeds (sapling_turnip), icon sapling_turnip: 1 TurnipSeeds", pieces);

        // The hoe's plant list follows the Cultivator's table: a sapling cloned into that table
        // after start shows up in the listing after a frame.
        var cultivator = Table("Cultivator").m_pieces;
        cultivator.Add(PrefabManager.Instance.CreateClonedPrefab("sapling_onion", cultivator.Single(p => p.name == "sapling_carrot")));
        Assert.Contains("(sapling_onion)", game.Play("frame\npieces"));

        string skills = game.Play("select sapling_carrot\nghost\nselect VUH_Raise\nghost");
        Assert.Contains("skill Farming", skills);
        Assert.Contains("status Valid, skill None", skills);

        // The one seed is used up by planting, so the final inventory listing has no CarrotSeeds,
        // and exactly one plant has a valid ZNetView.
        string planted = game.Play("give CarrotSeeds 1\n" + Field + "select sapling_carrot\nclick\ninventory");
        Assert.DoesNotContain("CarrotSeeds", planted.Substring(planted.IndexOf("> inventory")));
        Assert.Single(Object.FindObjectsOfType<Plant>(), p => p.GetComponent<ZNetView>().IsValid());

        // Undo removes the plant and gives the seed back. A second undo finds no plants.
        string undone = game.Play("key LeftAlt+Z\ninventory\nframe 8\nkey LeftAlt+Z");
        Assert.Contains("[TopLeft] Plant removed. 0 left", undone);
        Assert.Contains("CarrotSeeds x1", undone);
        Assert.Contains("[TopLeft] No plants to undo", undone);
        Assert.DoesNotContain(Object.FindObjectsOfType<Plant>(), p => p.GetComponent<ZNetView>().IsValid());
    }

    [Fact]
    public void PlantUndoSkipsPlantsGoneOtherwiseAndDropsTheRefundWhenFull()
    {
        using var game = new Game();
        game.Play(Game.Hoe + "give CarrotSeeds 2\n" + Field + "select sapling_carrot\nclick\naim 5.8 5\nclick");
        Plant[] planted = Object.FindObjectsOfType<Plant>().Where(p => p.GetComponent<ZNetView>().IsValid()).ToArray();
        Assert.Equal(2, planted.Length);
        // The plant at 5.8 is destroyed behind the hoe's back. Undo skips it, removes the one at 5
        // 5 and refunds one seed, leaving none.
        ZNetScene.instance.Destroy(planted.Single(p => p.transform.position.x > 5.5f).gameObject);

        string skipped = game.Play("key LeftAlt+Z\ninventory");
        Assert.Contains("[TopLeft] Plant removed. 0 left", skipped);
        Assert.Contains("CarrotSeeds x1", skipped);
        Assert.DoesNotContain(Object.FindObjectsOfType<Plant>(), p => p.GetComponent<ZNetView>().IsValid());

        // The 1500 Wood is added without an Inventory full refusal and leaves no room, so the
        // undo's seed refund is dropped as a single stack.
        string full = game.Play("aim 5 5\nclick\ngive Wood 1500\nkey LeftAlt+Z\ninventory");
        Assert.DoesNotContain("Inventory full", full.Substring(0, full.IndexOf("> key")));
        Assert.Contains("[TopLeft] Plant removed; inventory full, seeds dropped at your feet. 0 left", full);
        Assert.DoesNotContain("CarrotSeeds", full);
        Assert.Single(Object.FindObjectsOfType<ItemDrop>(), d => d.name.StartsWith("CarrotSeeds") && d.m_itemData.m_stack == 1);
    }

    [Fact]
    public void FarmGridSnapsNearCropsChecksTheSpotAndDrawsLines()
    {
        const string setup = Field + "console spawn sapling_carrot 5 5\nselect sapling_carrot\naim 6.1 5.3\nghost\noverlays\n";
        using (var game = new Game())
        {
            // From the carrot at 5 5 the grid steps 0.8 m. An aim of 6.1 5.3 rounds to one step in
            // x and none in z, giving 5.80 5.00. An aim of 5.2 lands on the carrot itself
            // (MoreSpace). An aim of 8.9 lands on 9.00, five steps along and off the field
            // (NeedCultivated).
            string output = game.Play(Game.Hoe + setup + "aim 5.2 5\nghost\naim 8.9 5\nghost");
            Assert.Matches(@"Ghost sapling_carrot at \(5\.80, [\d.]+, 5\.00\), .*status Valid, skill Farming", output);
            Assert.Contains("VUH_FarmGridLines: 14 strips", output);
            Assert.Matches(@"at \(5\.00, [\d.]+, 5\.00\), .*status MoreSpace", output);
            Assert.Matches(@"at \(9\.00, [\d.]+, 5\.00\), .*status NeedCultivated", output);
        }
        using var off = new Game("[5 - Planting]\nEnable Farm Grid = false\n");
        string free = off.Play(Game.Hoe + setup);
        // With the grid off, the ghost stays at the raw aim point and no grid lines are drawn.
        Assert.Matches(@"Ghost sapling_carrot at \(6\.10, [\d.]+, 5\.30\)", free);
        Assert.DoesNotContain("VUH_FarmGridLines", free);
    }

    [Fact]
    public void FarmGridFollowsTheRowsAndChecksSoilAndRoomAtTheSnappedSpot()
    {
        using var game = new Game();
        // The aim point is off the field, the grid point it snaps to is on it.
        string soil = game.Play(Game.Hoe + Field + "console spawn sapling_carrot 5 5\nselect sapling_carrot\nground 8.55 5\naim 8.55 5\nghost");
        Assert.Contains("Ground at 8.55 5: height", soil);
        Assert.Matches(@"8\.55 5: height [\d.]+, grass", soil);
        Assert.Matches(@"Ghost sapling_carrot at \(8\.20, [\d.]+, 5\.00\), .*status Valid", soil);

        // Crowded by a plant that isn't the one the grid lines up with.
        string crowded = game.Play("console spawn sapling_turnip 6.4 5\naim 5.6 5\nghost");
        Assert.Matches(@"at \(5\.80, [\d.]+, 5\.00\), .*status MoreSpace", crowded);

        // Rows running diagonally turn the grid with them.
        string rows = game.Play("console spawn sapling_carrot -5 -5\nconsole spawn sapling_carrot -4.2 -4.2\naim -4.6 -3.8\nghost");
        Assert.Matches(@"at \(-4\.77, [\d.]+, -3\.63\), .*status NeedCultivated", rows);
    }

    [Fact]
    public void BruteDropsAndCryptChestsHoldTheHoe()
    {
        using var game = new Game();
        // The hoe is added next to the brute's own Wood entry, and appears once in its drop list.
        string brute = game.Play("console spawn Greydwarf_Elite 3 3");
        Assert.Contains("Greydwarf_Elite drops: Wood 1-2 at 100%, VUH_Hoe 1-1 at 5%", brute);
        Assert.Single(Regex.Matches(brute, "VUH_Hoe"));

        // Each of the 100 chests holds its Stone and Wood. The hoe turns up by chance, so only a
        // range is checked, and every hoe found has quality 2 and full durability.
        string chests = game.Play(string.Concat(Enumerable.Repeat("console spawn TreasureChest_forestcrypt 5 5\n", 100)));
        Assert.Equal(100, Regex.Matches(chests, "TreasureChest_forestcrypt holds: Stone x1, Wood x1").Count);
        int hoes = Regex.Matches(chests, "VUH_Hoe").Count;
        Assert.InRange(hoes, 3, 20);
        Assert.Equal(hoes, Regex.Matches(chests, @"VelraRen \(VUH_Hoe\) quality 2, durability 150/150").Count);
    }

    [Fact]
    public void BruteHoeEntryIsAddedOnceAndLeavesThePrefabAlone()
    {
        using var game = new Game();
        game.Play("console spawn Greydwarf_Elite 3 3");
        CharacterDrop drop = Object.FindObjectsOfType<CharacterDrop>().Single();
        // Running CharacterDrop.Start a second time does not add the hoe entry again. The prefab's
        // own list keeps only Wood, so the entry goes on the spawned object alone.
        typeof(CharacterDrop).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(drop, null);
        Assert.Equal(2, drop.m_drops.Count);
        Assert.Single(drop.m_drops, d => d.m_prefab.name == "VUH_Hoe" && d.m_chance == 0.05f);
        var prefabDrops = ZNetScene.instance.GetPrefab("Greydwarf_Elite").GetComponent<CharacterDrop>().m_drops;
        Assert.Equal("Wood", Assert.Single(prefabDrops).m_prefab.name);
    }
}
