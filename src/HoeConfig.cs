/*
 * Declares the mod's settings as static config entries and binds them all in Bind, which must run
 * before any entry's Value is read, because every field stays null until then. Each entry is
 * stored under a numbered section name with a default, and most carry a range that bounds the
 * stored value. RaiseCost turns the brush radius into a Stone price for Raise Ground. SetRadius
 * keeps radius changes inside the Min and Max Radius bounds. The Tool section is declared and
 * bound last, although its name numbers it fourth.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// VelraRen settings, grouped so the configuration manager reads
    /// as a manual: the order of the sections is the order of use.
    /// </summary>
    internal static class HoeConfig
    {
        // --- 1 - Brush --------------------------------------------------------

        public static ConfigEntry<float> BrushRadius;
        /// <summary>
        /// Min and Max Radius are bound on their own over the same 0.5 to 30 range, so nothing
        /// stops Min from exceeding Max; SetRadius puts them in order before clamping.
        /// </summary>
        public static ConfigEntry<float> MinRadius;
        public static ConfigEntry<float> MaxRadius;
        public static ConfigEntry<float> RadiusStep;
        public static ConfigEntry<KeyboardShortcut> RadiusScrollModifier;
        public static ConfigEntry<KeyboardShortcut> RadiusUpKey;
        public static ConfigEntry<KeyboardShortcut> RadiusDownKey;

        // --- 2 - Shaping ------------------------------------------------------

        public static ConfigEntry<float> RaiseAmount;
        /// <summary>
        /// Its binding keeps it between 1 and 50, so the flat branch of RaiseCost can return it
        /// unchecked and still give at least one Stone.
        /// </summary>
        public static ConfigEntry<int> RaiseStoneCost;

        /// <summary>
        /// Whether Raise Ground's Stone cost grows with its brush's area, so a wider brush
        /// is a bigger job. Twice the radius costs four times as much
        /// (see <see cref="RaiseCostReferenceRadius"/>).
        /// </summary>
        public static ConfigEntry<bool> RaiseCostByArea;

        /// <summary>The brush radius at which Raise Ground costs the configured Stone.</summary>
        public const float RaiseCostReferenceRadius = 3f;

        /// <summary>
        /// Stone one Raise Ground use will cost at the given brush radius: the configured
        /// cost, scaled by radius squared when <see cref="RaiseCostByArea"/> is on, and
        /// never less than one.
        /// </summary>
        public static int RaiseCost(float radius)
        {
            // Worked example with the default cost of 2: radius 3 gives 2, radius 6 gives 8,
            // radius 1.5 gives 0.5 and so rounds up to 1.
            int baseCost = RaiseStoneCost.Value;
            if (!RaiseCostByArea.Value) return baseCost;
            // The ratio is squared below, so the price follows the brush's area rather than its
            // width.
            float scale = radius / RaiseCostReferenceRadius;
            // The small epsilon keeps a product that should be a whole number from rounding up by
            // one when float error lands it just above, for example 2.0000002 becoming 3. Max(1,
            // …) covers a zero radius, where the ceiling of -0.0001 is 0.
            return Mathf.Max(1, Mathf.CeilToInt(baseCost * scale * scale - 0.0001f));
        }

        // --- 3 - Undo ---------------------------------------------------------

        public static ConfigEntry<KeyboardShortcut> UndoKey;
        /// <summary>
        /// Kept between 1 and 50 by its range.
        /// </summary>
        public static ConfigEntry<int> UndoSteps;

        // --- 5 - Planting -----------------------------------------------------

        public static ConfigEntry<bool> EnablePlanting;
        public static ConfigEntry<bool> EnableFarmGrid;
        public static ConfigEntry<float> ExtraSpacing;
        public static ConfigEntry<float> GridSearchRadius;
        public static ConfigEntry<bool> ShowGridLines;
        /// <summary>
        /// Between 1 and 8 cells out from the cursor in each direction, by its range.
        /// </summary>
        public static ConfigEntry<int> GridLineCells;

        // --- 6 - Roads --------------------------------------------------------

        public static ConfigEntry<float> RoadShoulder;
        public static ConfigEntry<float> RoadMaxSlope;
        public static ConfigEntry<float> RoadMaxLength;

        // --- 7 - Clearing and rocks -------------------------------------------
        //
        // These decide which pieces are added when the game loads, so they take
        // effect after a restart.

        public static ConfigEntry<bool> EnableClearArea;
        public static ConfigEntry<bool> EnableRocks;
        public static ConfigEntry<string> RockPrefabs;
        public static ConfigEntry<bool> RocksCostStone;
        public static ConfigEntry<float> RockStonePerMetre;

        // --- 4 - Tool ---------------------------------------------------------

        public static ConfigEntry<string> Recipe;
        public static ConfigEntry<bool> UseStamina;
        public static ConfigEntry<bool> UseDurability;

        /// <summary>
        /// Each Bind call registers one key under its section and returns the live entry. Where the
        /// file holds no value for a key, the default given here is used. The sections marked
        /// restart required are read while the hoe's prefabs are being built.
        /// </summary>
        public static void Bind(ConfigFile cfg)
        {
            // The range here is 0.5 to 30, wider than the default Min and Max of 1 and 15, so a
            // value typed into the file can sit outside the bounds that SetRadius enforces.
            BrushRadius = cfg.Bind("1 - Brush", "Brush Radius", 3f,
                new ConfigDescription("Radius in metres of every terrain tool. Also changed in game with the radius keys.",
                    new AcceptableValueRange<float>(0.5f, 30f)));
            MinRadius = cfg.Bind("1 - Brush", "Min Radius", 1f,
                new ConfigDescription("Smallest radius the keys can set.",
                    new AcceptableValueRange<float>(0.5f, 30f)));
            MaxRadius = cfg.Bind("1 - Brush", "Max Radius", 15f,
                new ConfigDescription("Largest radius the keys can set.",
                    new AcceptableValueRange<float>(0.5f, 30f)));
            RadiusStep = cfg.Bind("1 - Brush", "Radius Step", 0.5f,
                new ConfigDescription("How much one scroll notch or key press changes the radius.",
                    new AcceptableValueRange<float>(0.1f, 5f)));
            // This defaults to Left Alt, which is also the default modifier of the Undo Key.
            RadiusScrollModifier = cfg.Bind("1 - Brush", "Radius Scroll Modifier", new KeyboardShortcut(KeyCode.LeftAlt),
                "Hold this and scroll the mouse wheel to change the radius while holding the hoe.");
            RadiusUpKey = cfg.Bind("1 - Brush", "Radius Up Key", new KeyboardShortcut(KeyCode.KeypadPlus),
                "Press to grow the radius.");
            RadiusDownKey = cfg.Bind("1 - Brush", "Radius Down Key", new KeyboardShortcut(KeyCode.KeypadMinus),
                "Press to shrink the radius.");

            RaiseAmount = cfg.Bind("2 - Shaping", "Raise/Lower Amount", 0.5f,
                new ConfigDescription("Metres the Raise and Lower tools move the ground per click, at the centre of the brush.",
                    new AcceptableValueRange<float>(0.05f, 4f)));
            RaiseStoneCost = cfg.Bind("2 - Shaping", "Raise Stone Cost", 2,
                new ConfigDescription(
                    "Stone that Raise Ground costs per use with a 3 m brush (with area pricing off, at any size).",
                    new AcceptableValueRange<int>(1, 50)));
            RaiseCostByArea = cfg.Bind("2 - Shaping", "Raise Cost Scales With Area", true,
                "Raise Ground's Stone cost grows with the area of the brush: twice the radius costs four times as much " +
                "(at least 1). Off: a flat Raise Stone Cost at any size.");

            // Z is the main key and Left Alt is the modifier that must be held with it.
            UndoKey = cfg.Bind("3 - Undo", "Undo Key", new KeyboardShortcut(KeyCode.Z, KeyCode.LeftAlt),
                "While holding the hoe, undo your last terrain change. Set to None to turn undo off. " +
                "(Left Ctrl is crouch, so it makes a poor modifier.)");
            // Between 1 and 50 remembered changes.
            UndoSteps = cfg.Bind("3 - Undo", "Undo Steps", 10,
                new ConfigDescription("How many of your terrain changes are remembered.",
                    new AcceptableValueRange<int>(1, 50)));

            EnablePlanting = cfg.Bind("5 - Planting", "Enable Planting", true,
                "Let the hoe plant the cultivator's seeds and saplings (including ones other mods add). " +
                "Takes effect next time you equip the hoe.");
            EnableFarmGrid = cfg.Bind("5 - Planting", "Enable Farm Grid", true,
                "When planting with the hoe near other crops, snap to an evenly spaced grid so every plant has room to grow.");
            ExtraSpacing = cfg.Bind("5 - Planting", "Extra Spacing", 0.05f,
                new ConfigDescription("Extra metres between grid points, on top of the room the game needs for each plant to grow (its grow radius plus its neighbour's size).",
                    new AcceptableValueRange<float>(0f, 2f)));
            GridSearchRadius = cfg.Bind("5 - Planting", "Grid Search Radius", 4f,
                new ConfigDescription("How far from the cursor to look for crops to line the grid up with.",
                    new AcceptableValueRange<float>(1f, 15f)));
            ShowGridLines = cfg.Bind("5 - Planting", "Show Grid Lines", true,
                "Draw the grid on the ground while planting.");
            GridLineCells = cfg.Bind("5 - Planting", "Grid Line Cells", 3,
                new ConfigDescription("How many grid cells to draw out from the cursor in each direction.",
                    new AcceptableValueRange<int>(1, 8)));

            RoadShoulder = cfg.Bind("6 - Roads", "Shoulder Width", 2f,
                new ConfigDescription("Metres on each side of a road over which it blends back into the ground.",
                    new AcceptableValueRange<float>(0f, 10f)));
            RoadMaxSlope = cfg.Bind("6 - Roads", "Max Slope", 35f,
                new ConfigDescription("Steepest a road or ramp may climb, in degrees. Steeper stretches show red and won't build.",
                    new AcceptableValueRange<float>(5f, 60f)));
            // The range runs from 10 to 400 metres.
            RoadMaxLength = cfg.Bind("6 - Roads", "Max Length", 150f,
                new ConfigDescription("Longest road you can build in one go, in metres. The whole road must be loaded, so keep it near you.",
                    new AcceptableValueRange<float>(10f, 400f)));

            // Read once while the tools are created; when this is off, the Clear Area piece is
            // never added to the hoe's table.
            EnableClearArea = cfg.Bind("7 - Clearing and Rocks (restart required)", "Enable Clear Area Tool", false,
                "Add the Clear Area tool, which removes trees, stumps, logs, bushes, rocks and wild pickables inside " +
                "the brush. It can't be undone, so it's off by default.");
            EnableRocks = cfg.Bind("7 - Clearing and Rocks (restart required)", "Enable Rocks", true,
                "Add the game's own rocks to the hoe's Landscaping category, to place and remove.");
            // One comma-separated string holding game prefab names, with no spaces between the
            // entries.
            RockPrefabs = cfg.Bind("7 - Clearing and Rocks (restart required)", "Rock Prefabs",
                "rock4_forest,rock4_heath,rock4_coast,rock2_heath,rock1_mountain,rock2_mountain,rock3_mountain," +
                "highstone,widestone,rock_mistlands1,rock_mistlands2,Ashlands_rock2,HeathRockPillar,StoneblockSmall," +
                "Stoneblock,MemorialStone_Small,MemorialStone_Medium",
                "Game prefabs offered as placeable rocks, separated by commas. Names that don't exist are skipped (see the log).");
            RocksCostStone = cfg.Bind("7 - Clearing and Rocks (restart required)", "Rocks Cost Stone", true,
                "Placing a rock costs Stone, given back when you remove it with the hoe.");
            // The range is a float from 0.1 to 20 Stone per metre.
            RockStonePerMetre = cfg.Bind("7 - Clearing and Rocks (restart required)", "Stone Per Metre", 2f,
                new ConfigDescription("Stone cost per metre of a rock's widest side (at least 1, at most 50).",
                    new AcceptableValueRange<float>(0.1f, 20f)));

            // ParseRecipe splits this on commas, and each part must be Item:Amount with a positive
            // integer amount. Any other part is logged and skipped, and an empty string gives no
            // requirements. The default gives 5 Wood and 2 Stone, with the same amount asked again
            // for each upgrade level.
            Recipe = cfg.Bind("4 - Tool (restart required)", "Recipe", "Wood:5,Stone:2",
                "Crafting cost at the workbench, as Item:Amount pairs separated by commas (prefab names, e.g. Wood, Stone, Flint).");
            // When this is off, CreateHoe sets the hoe's attack stamina to zero. When Use
            // Durability is off, it stops the hoe using durability.
            UseStamina = cfg.Bind("4 - Tool (restart required)", "Use Stamina", true,
                "Whether using the hoe costs stamina.");
            UseDurability = cfg.Bind("4 - Tool (restart required)", "Use Durability", true,
                "Whether the hoe wears out with use.");
        }

        /// <summary>
        /// Sets the brush radius, kept between Min Radius and Max Radius and rounded
        /// to two decimals.
        /// </summary>
        public static void SetRadius(float value)
        {
            // Taking the smaller and larger of the pair makes the clamp valid even when Min Radius
            // is set above Max Radius.
            float min = Mathf.Min(MinRadius.Value, MaxRadius.Value);
            float max = Mathf.Max(MinRadius.Value, MaxRadius.Value);
            // Worked example: with bounds 1 and 15, a value of 3.14159 clamps to itself and rounds
            // to 3.14, while 20 becomes 15. Both bounds lie in 0.5 to 30, so the result also fits
            // the Brush Radius range.
            BrushRadius.Value = Mathf.Round(Mathf.Clamp(value, min, max) * 100f) / 100f;
        }
    }
}
