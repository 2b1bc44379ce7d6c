using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Everything the hoe adds: its own piece table, the tools laid out in Roads,
    /// Paint and Shape tabs, and the hoe itself. Each tool is a clone of a game terrain
    /// tool, so its control behaviour is unchanged while its brush settings are
    /// swapped for the tool's own.
    /// </summary>
    internal static class HoeContent
    {
        /// <summary>
        /// Every tool prefab is named Prefix plus its id. TryGetTool rejects any name without the
        /// prefix before it looks in the dictionary.
        /// </summary>
        public const string Prefix = "VUH_";
        public const string HoeName = Prefix + "Hoe";
        public const string TableName = "_VUH_HoePieceTable";
        /// <summary>
        /// The reset and clear ids are taken back out of these names with Substring, so these
        /// constants stay equal to the prefab names AddTool builds.
        /// </summary>
        public const string ResetPieceName = Prefix + "ResetTerrain";
        public const string ClearPieceName = Prefix + "ClearArea";

        private const string CatShape = "Shape";
        private const string CatPaint = "Paint";
        private const string CatRoads = "Roads";

        /// <summary>What a tool does when used.</summary>
        internal enum Kind { Brush, Reset, Clear, Road }

        /// <summary>Which way a tool moves the ground, if it does.</summary>
        internal enum Shape { None, Raise, Lower }

        /// <summary>One tool: what it does and how big its shapes are.</summary>
        internal sealed class ToolInfo
        {
            public Kind Kind;
            public Shape Shape;

            /// <summary>The radius of the game tool this one was cloned from (at least 0.5 m).</summary>
            public float GhostRadius;

            /// <summary>The paint a road tool lays, or none.</summary>
            public TerrainModifier.PaintType? RoadPaint;

            /// <summary>The tool's own radius once configured, or 1 if it has none.</summary>
            public float Reach = 1f;

            /// <summary>
            /// The radius of the tool's core: its raise radius, else its level radius,
            /// else its own radius.
            /// </summary>
            public float Core = 1f;
        }

        private static readonly Dictionary<string, ToolInfo> Tools = new Dictionary<string, ToolInfo>();
        private static Piece _raisePiece;

        /// <summary>Looks up a tool by the prefab an object was instantiated from.</summary>
        public static bool TryGetTool(GameObject go, out ToolInfo info)
        {
            info = null;
            if (!go) return false;
            string name = Utils.GetPrefabName(go);
            // The ordinal StartsWith check is a cheap filter for the many pieces that are not the
            // hoe's.
            return name.StartsWith(Prefix, System.StringComparison.Ordinal) && Tools.TryGetValue(name, out info);
        }

        /// <summary>Looks up a tool by its piece.</summary>
        public static bool TryGetTool(Piece piece, out ToolInfo info)
        {
            info = null;
            return piece && TryGetTool(piece.gameObject, out info);
        }

        /// <summary>
        /// Checks the right hand, not the selected hotbar item: the hoe only works held
        /// there, so the in-world controls should not appear just because it is selected
        /// while a two-handed weapon or a shield occupies the hand.
        /// </summary>
        public static bool IsHoldingHoe(Player player)
        {
            ItemDrop.ItemData right = player ? player.GetRightItem() : null;
            // An empty hand, or an item with no drop prefab, gives false.
            return right?.m_dropPrefab && right.m_dropPrefab.name == HoeName;
        }

        public static void Create()
        {
            // The table is added before the tools and rocks that name it. The hoe, which points at
            // the table, comes last.
            try
            {
                CreatePieceTable();
                CreateTools();
                Rocks.Create(TableName);
                CreateHoe();
            }
            catch (System.Exception ex)
            {
                // One failure stops the remaining steps, but whatever was already added stays
                // added.
                Jotunn.Logger.LogError($"Could not create the {Plugin.ModName}: {ex}");
            }
            finally
            {
                // Unsubscribing in finally makes this run only once, even when it throws, instead
                // of running again each time the event fires.
                PrefabManager.OnVanillaPrefabsAvailable -= Create;
            }
        }

        private static void CreatePieceTable()
        {
            // The hoe's own tab, so its tools sit together instead of being appended to
            // the game's hoe tab among everything else.
            var table = new CustomPieceTable(TableName, new PieceTableConfig { CanRemovePieces = true });
            PieceManager.Instance.AddPieceTable(table);
        }

        private static void CreateHoe()
        {
            var itemConfig = new ItemConfig
            {
                Name = "VelraRen",
                Description = "Shape the land: raise, lower, flatten and smooth the ground, paint paths and fields, and undo your mistakes.",
                CraftingStation = "piece_workbench",
                PieceTable = TableName,
            };
            foreach (RequirementConfig req in ParseRecipe(HoeConfig.Recipe.Value))
                itemConfig.AddRequirement(req);

            var item = new CustomItem(HoeName, "Hoe", itemConfig);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            // Four quality levels, each adding 50 durability.
            shared.m_maxQuality = 4;
            shared.m_durabilityPerLevel = 50f;
            // These are read only once, here, so changing them needs a restart, as their section
            // says.
            if (!HoeConfig.UseStamina.Value) shared.m_attack.m_attackStamina = 0f;
            if (!HoeConfig.UseDurability.Value) shared.m_useDurability = false;

            ItemManager.Instance.AddItem(item);
        }

        private static IEnumerable<RequirementConfig> ParseRecipe(string recipe)
        {
            // A null recipe gives no requirements. Empty entries from doubled or trailing commas
            // are dropped, so "Wood:5,,Stone:2," yields two requirements.
            foreach (string part in (recipe ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = part.Split(':');
                // This rejects "Wood", "Wood:0", "Wood:x" and "Wood:5:1", which has three parts.
                if (kv.Length != 2 || !int.TryParse(kv[1].Trim(), out int amount) || amount <= 0)
                {
                    Jotunn.Logger.LogWarning($"Ignoring recipe entry '{part}'; expected Item:Amount.");
                    continue;
                }
                // The same amount is asked again for each upgrade level.
                yield return new RequirementConfig(kv[0].Trim(), amount, amount, true);
            }
        }

        private static void CreateTools()
        {
            // --- Shape ---
            AddTool("Raise", "Raise Ground", "Raise the ground inside the brush.", CatShape,
                new[] { "raise_v2" }, Shape.Raise, s =>
                {
                    s.m_raise = true;
                    // Smoothing at 1.3 reaches past the raised core at 1, blending the rim into
                    // the ground around it.
                    s.m_raiseRadius = 1f;     // relative to the brush radius
                    s.m_raisePower = 3f;
                    s.m_smooth = true;
                    s.m_smoothRadius = 1.3f;
                    s.m_smoothPower = 3f;
                });
            AddTool("Lower", "Lower Ground", "Dig the ground inside the brush down.", CatShape,
                new[] { "raise_v2" }, Shape.Lower, s =>
                {
                    // These are the same settings as Raise. Only the Shape passed to AddTool sets
                    // the two apart.
                    s.m_raise = true;
                    s.m_raiseRadius = 1f;
                    s.m_raisePower = 3f;
                    s.m_smooth = true;
                    s.m_smoothRadius = 1.3f;
                    s.m_smoothPower = 3f;
                });
            AddTool("Flatten", "Flatten", "Level the ground to the height you aim at.", CatShape,
                new[] { "mud_road_v2" }, Shape.None, s => { s.m_level = true; s.m_levelRadius = 1f; });
            AddTool("Smooth", "Smooth", "Soften bumps and edges inside the brush.", CatShape,
                new[] { "mud_road_v2" }, Shape.None, s => { s.m_smooth = true; s.m_smoothRadius = 1f; s.m_smoothPower = 3f; });

            // --- Shape + paint combos, like the game's Path/Paved/Cultivated pairs ---
            AddTool("FlattenPaved", "Paved Floor (flat)", "Level the ground and pave it.", CatShape,
                new[] { "paved_road_v2", "mud_road_v2" }, Shape.None, s =>
                {
                    s.m_level = true; s.m_levelRadius = 1f;
                    Paint(s, TerrainModifier.PaintType.Paved);
                });
            AddTool("SmoothPaved", "Paved Path (smooth)", "Smooth the ground and pave it.", CatShape,
                new[] { "paved_road_v2", "mud_road_v2" }, Shape.None, s =>
                {
                    s.m_smooth = true; s.m_smoothRadius = 1f; s.m_smoothPower = 3f;
                    Paint(s, TerrainModifier.PaintType.Paved);
                });
            AddTool("FlattenField", "Field (flat)", "Level the ground and cultivate it for planting.", CatShape,
                new[] { "cultivate_v2", "mud_road_v2" }, Shape.None, s =>
                {
                    s.m_level = true; s.m_levelRadius = 1f;
                    Paint(s, TerrainModifier.PaintType.Cultivate);
                });
            AddTool("SmoothField", "Field (smooth)", "Smooth the ground and cultivate it for planting.", CatShape,
                new[] { "cultivate_v2", "mud_road_v2" }, Shape.None, s =>
                {
                    s.m_smooth = true; s.m_smoothRadius = 1f; s.m_smoothPower = 3f;
                    Paint(s, TerrainModifier.PaintType.Cultivate);
                });
            AddTool("DirtPath", "Dirt Path (flat)", "Level the ground and turn it to dirt.", CatShape,
                new[] { "path_v2", "mud_road_v2" }, Shape.None, s =>
                {
                    s.m_level = true; s.m_levelRadius = 1f;
                    Paint(s, TerrainModifier.PaintType.Dirt);
                });

            // --- Reset (the only tools in here that are NOT terrain settings) ---
            AddTool(ResetPieceName.Substring(Prefix.Length), "Reset Terrain",
                "Put the ground inside the brush back the way the world made it: height and paint. Can be undone.",
                CatShape, new[] { "replant_v2", "mud_road_v2" }, Shape.None, s => { }, Kind.Reset);

            // Clearing removes trees, stumps, rocks, bushes and wild pickables, and
            // nothing drops - so, unlike the other tools, it cannot be undone. It is
            // off until the player opts in.
            if (HoeConfig.EnableClearArea.Value)
                AddTool(ClearPieceName.Substring(Prefix.Length), "Clear Area",
                    "Remove trees, stumps, logs, bushes, rocks and wild pickables inside the brush. Nothing drops, wards are respected, and it can't be undone.",
                    CatShape, new[] { "replant_v2", "mud_road_v2" }, Shape.None, s => { }, Kind.Clear);

            // --- Roads: click points, then click the last one again to build ---
            AddRoad("Road", "Road", "Click points along the way, then click the last point again to build a road through them. Two points make a straight ramp.", null);
            // The dirt and paved roads record their paint, while the plain Road passes null and
            // lays none.
            AddRoad("RoadDirt", "Road (dirt)", "A road through the points you click, turned to dirt.", TerrainModifier.PaintType.Dirt);
            AddRoad("RoadPaved", "Road (paved)", "A road through the points you click, paved.", TerrainModifier.PaintType.Paved);

            // --- Paint only: the ground's height is left alone ---
            AddTool("PaintDirt", "Paint Dirt", "Paint the ground as dirt without changing its height.", CatPaint,
                new[] { "path_v2", "mud_road_v2" }, Shape.None, s => Paint(s, TerrainModifier.PaintType.Dirt));
            AddTool("PaintPaved", "Paint Paving", "Pave the ground without changing its height.", CatPaint,
                new[] { "paved_road_v2", "mud_road_v2" }, Shape.None, s => Paint(s, TerrainModifier.PaintType.Paved));
            AddTool("PaintField", "Paint Cultivated", "Cultivate the ground without changing its height.", CatPaint,
                new[] { "cultivate_v2", "mud_road_v2" }, Shape.None, s => Paint(s, TerrainModifier.PaintType.Cultivate));
            AddTool("PaintGrass", "Paint Grass", "Return painted ground to grass without changing its height.", CatPaint,
                new[] { "replant_v2", "mud_road_v2" }, Shape.None, s => Paint(s, TerrainModifier.PaintType.Reset));
            AddTool("ClearGrass", "Clear Grass", "Stop grass and small plants growing inside the brush, without changing the ground.", CatPaint,
                new[] { "path_v2", "mud_road_v2" }, Shape.None, s => Paint(s, TerrainModifier.PaintType.ClearVegetation));
        }

        /// <summary>
        /// Adds a road tool, cloned from the game tool that matches its paint, and
        /// records that paint on the tool.
        /// </summary>
        private static void AddRoad(string id, string name, string description, TerrainModifier.PaintType? paint)
        {
            // The template follows the paint: paved and dirt roads copy the matching game tool,
            // and an unpainted road copies mud_road_v2.
            string template = paint == TerrainModifier.PaintType.Paved ? "paved_road_v2"
                : paint == TerrainModifier.PaintType.Dirt ? "path_v2" : "mud_road_v2";
            AddTool(id, name, description, CatRoads, new[] { template, "mud_road_v2" }, Shape.None, s => { }, Kind.Road);
            // AddTool may have skipped the road for want of a template, so this lookup can fail.
            if (Tools.TryGetValue(Prefix + id, out ToolInfo info))
                info.RoadPaint = paint;
        }

        /// <summary>Adds paint to a tool's settings, with no height check.</summary>
        private static void Paint(TerrainOp.Settings s, TerrainModifier.PaintType type)
        {
            s.m_paintCleared = true;
            s.m_paintType = type;
            s.m_paintRadius = 1f;
            s.m_paintHeightCheck = false;
            // A positive strength from the template is kept, and zero or less becomes 1.
            if (s.m_paintStrength <= 0) s.m_paintStrength = 1f;
        }

        private static void AddTool(string id, string name, string description, string category,
            string[] templates, Shape shape, System.Action<TerrainOp.Settings> configure, Kind kind = Kind.Brush)
        {
            string prefab = Prefix + id;

            GameObject template = FindTemplate(templates);
            if (!template)
            {
                Jotunn.Logger.LogWarning($"No game terrain piece to build '{name}' from; skipping it.");
                return;
            }

            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(prefab, template);
            var op = clone.GetComponent<TerrainOp>();
            // This is read before the settings are wiped below, so it is the template's own
            // radius, floored at 0.5 m.
            float sourceRadius = Mathf.Max(0.5f, op.m_settings.GetRadius());

            // Start from a blank slate, then let the configure step build the behaviour.
            TerrainOp.Settings s = op.m_settings;
            // Without this wipe the template's own level, raise or smooth would run alongside the
            // configured ones, so a paint-only tool would still reshape the ground if its template
            // did.
            s.m_level = s.m_raise = s.m_smooth = s.m_paintCleared = s.m_square = false;
            s.m_levelRadius = s.m_raiseRadius = s.m_smoothRadius = s.m_paintRadius = 0f;
            s.m_levelOffset = 0f;
            s.m_raiseDelta = 0f;
            configure(s);

            op.m_spawnOnPlaced = null;          // placing the tool must not spawn anything

            var piece = clone.GetComponent<Piece>();
            // The template's icon is reused, and Lower Ground's icon is built from it.
            Sprite icon = piece ? piece.m_icon : null;
            if (piece)
            {
                // The template's station and costs are dropped, so the only cost a tool has is one
                // added to cfg below.
                piece.m_craftingStation = null;
                piece.m_resources = System.Array.Empty<Piece.Requirement>();
            }

            var cfg = new PieceConfig
            {
                Name = name,
                Description = description,
                // In the hoe's own table, not the template's.
                PieceTable = TableName,
                Category = category,
                // Lower Ground gets an icon of its own.
                Icon = shape == Shape.Lower ? IconArt.MakeLowerIcon(icon) ?? LoadLowerIcon() : icon,
            };
            if (shape == Shape.Raise)
            {
                // The cost is priced at the radius in effect at load, and UpdateRaiseCost keeps it
                // current afterwards. A Raise tool skipped for want of a template leaves
                // _raisePiece null.
                cfg.AddRequirement(new RequirementConfig("Stone", HoeConfig.RaiseCost(HoeConfig.BrushRadius.Value), 0, false));
                _raisePiece = piece;
            }
            PieceManager.Instance.AddPiece(new CustomPiece(clone, false, cfg));

            // Reset, Clear and the roads set no radii, so GetRadius may give 0, and then Reach and
            // Core both fall back to 1. Raise's Core is its raise radius of 1, even though its
            // smoothing is set to 1.3.
            float reach = s.GetRadius();
            Tools[prefab] = new ToolInfo
            {
                Kind = kind,
                Shape = shape,
                GhostRadius = sourceRadius,
                Reach = reach > 0f ? reach : 1f,
                Core = s.m_raise ? s.m_raiseRadius : s.m_level ? s.m_levelRadius : (reach > 0f ? reach : 1f),
            };
        }

        /// <summary>
        /// Keeps Raise Ground's Stone cost in step with the current brush radius.
        /// </summary>
        public static void UpdateRaiseCost()
        {
            // This stays null until Raise Ground is created, and stays null for good if that tool
            // was skipped.
            if (!_raisePiece || _raisePiece.m_resources == null) return;
            int cost = HoeConfig.RaiseCost(HoeConfig.BrushRadius.Value);
            foreach (Piece.Requirement r in _raisePiece.m_resources)
            {
                // The Stone entry is matched by item name, and only the first one is changed.
                if (r == null || !r.m_resItem || r.m_resItem.name != "Stone") continue;
                // This edits the requirement on the registered piece itself rather than on a copy.
                r.m_amount = cost;
                return;
            }
        }

        /// <summary>Whether a piece is the Raise Ground tool.</summary>
        public static bool IsRaise(Piece piece)
        {
            // The check compares prefab names, so a placed instance of the piece matches too.
            return piece && _raisePiece && Utils.GetPrefabName(piece.gameObject) == _raisePiece.name;
        }

        /// <summary>The bundled lower-ground icon, for when one can't be made from the clone's own art.</summary>
        private static Sprite LoadLowerIcon()
        {
            using (var stream = typeof(HoeContent).Assembly.GetManifestResourceStream("Galvolio.LowerGround.png"))
            using (var reader = new System.IO.BinaryReader(stream))
            {
                // The 2×2 size is only a placeholder, because LoadImage resizes the texture to fit
                // the image.
                var tex = new Texture2D(2, 2);
                ImageConversion.LoadImage(tex, reader.ReadBytes((int)stream.Length));
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = Prefix + "LowerGround";
                return sprite;
            }
        }

        /// <summary>
        /// The first of the templates that is a game terrain tool, falling back to the
        /// first terrain tool in the game's own hoe and then the cultivator.
        /// </summary>
        private static GameObject FindTemplate(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                GameObject go = PrefabManager.Instance.GetPrefab(name);
                // A named prefab without a TerrainOp is passed over, since AddTool needs that
                // component.
                if (go && go.GetComponent<TerrainOp>()) return go;
            }
            // As a last resort, take the first terrain tool in the game's hoe, then in the
            // cultivator. A null result makes AddTool skip the tool.
            foreach (string hoe in new[] { "Hoe", "Cultivator" })
            {
                GameObject go = PrefabManager.Instance.GetPrefab(hoe);
                PieceTable table = go ? go.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces : null;
                GameObject fallback = table?.m_pieces.FirstOrDefault(p => p && p.GetComponent<TerrainOp>());
                if (fallback) return fallback;
            }
            return null;
        }
    }
}
