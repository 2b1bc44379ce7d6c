using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Puts every planting piece of the Cultivator on the hoe.
    ///
    /// The cultivator's current list is read again whenever its size has
    /// changed, so pieces that other mods add later still land. Terrain
    /// operations and entries without a Piece are skipped.
    /// </summary>
    internal static class Planting
    {
        /// <summary>Prefab names of every plant piece seen on the cultivator.</summary>
        private static readonly HashSet<string> PlantPieceNames = new HashSet<string>();

        /// <summary>
        /// The grow radius of each plant piece and of every prefab it grows
        /// into, by prefab name.
        /// </summary>
        private static readonly Dictionary<string, float> RadiusByName = new Dictionary<string, float>();

        /// <summary>List size the last merge ran at, to skip unchanged lists.</summary>
        private static int _syncedCultivatorCount = -1;

        public static bool IsPlantPiece(Piece piece)
        {
            return piece && PlantPieceNames.Contains(Utils.GetPrefabName(piece.gameObject));
        }

        public static bool IsPlantPiece(GameObject go)
        {
            return go && PlantPieceNames.Contains(Utils.GetPrefabName(go));
        }

        /// <summary>
        /// The range of a plant piece or of what it grows into, when the
        /// cultivator's list named it.
        /// </summary>
        public static bool TryGetGrowRadius(string prefabName, out float radius)
        {
            return RadiusByName.TryGetValue(prefabName, out radius);
        }

        /// <summary>Forget the last merge; the next holding tick re-reads the lists.</summary>
        public static void ResetSync()
        {
            _syncedCultivatorCount = -1;
        }

        /// <summary>Merge new cultivator plant pieces into the hoe's menu.</summary>
        public static void Sync(Player player)
        {
            if (!ObjectDB.instance)
            {
                return;
            }

            PieceTable hoeTable = BuildTable(HoeContent.HoeName);
            PieceTable plantTable = BuildTable("Cultivator");
            if (!hoeTable || !plantTable)
            {
                return;
            }

            // The lists are read again only when the cultivator's count differs from the last
            // merge.
            if (plantTable.m_pieces.Count == _syncedCultivatorCount)
            {
                return;
            }

            int added = 0;
            foreach (GameObject piecePrefab in plantTable.m_pieces)
            {
                // Only entries that carry a Piece and are not terrain operations are merged.
                if (!piecePrefab || piecePrefab.GetComponent<TerrainOp>()
                    || !piecePrefab.GetComponent<Piece>())
                {
                    continue;
                }

                // Names are only ever added, so pieces seen once stay plant pieces for the
                // session.
                PlantPieceNames.Add(piecePrefab.name);
                Plant plant = piecePrefab.GetComponent<Plant>();
                if (plant)
                {
                    // A piece's own entry is always overwritten; a grown prefab keeps the radius
                    // of the first plant that named it.
                    RadiusByName[piecePrefab.name] = plant.m_growRadius;
                    if (plant.m_grownPrefabs != null)
                    {
                        foreach (GameObject grown in plant.m_grownPrefabs)
                        {
                            if (grown && !RadiusByName.ContainsKey(grown.name))
                            {
                                RadiusByName[grown.name] = plant.m_growRadius;
                            }
                        }
                    }
                }

                // The Contains check keeps repeated merges from adding a piece twice; with planting
                // off the names are still recorded, but no piece goes on the hoe.
                if (HoeConfig.EnablePlanting.Value && !hoeTable.m_pieces.Contains(piecePrefab))
                {
                    hoeTable.m_pieces.Add(piecePrefab);
                    added++;
                }
            }

            // Stored even when nothing was added, so an unchanged list is not scanned again.
            _syncedCultivatorCount = plantTable.m_pieces.Count;
            if (added > 0)
            {
                Jotunn.Logger.LogInfo(string.Format("Added {0} planting pieces to the hoe.", added));
                if (player)
                {
                    // Refreshes the menu so new pieces show without re-equipping.
                    player.UpdateAvailablePiecesList();
                }
            }
        }

        /// <summary>The build-piece table an item will expose when equipped.</summary>
        private static PieceTable BuildTable(string itemName)
        {
            GameObject item = ObjectDB.instance.GetItemPrefab(itemName);
            if (!item)
            {
                return null;
            }
            return item.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
        }
    }

    /// <summary>
    /// Planting pieces on the hoe use the Farming skill; its other pieces use none.
    /// </summary>
    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    internal static class Player_UpdatePlacement_Patch
    {
        private static void Prefix(Player __instance)
        {
            PieceTable table = __instance.m_buildPieces;
            if (!table || !HoeContent.IsHoldingHoe(__instance)
                || Utils.GetPrefabName(table.gameObject) != HoeContent.TableName)
            {
                return;
            }

            // Set on every placement update, so the skill follows the piece selected at that
            // moment.
            table.m_skill = Planting.IsPlantPiece(table.GetSelectedPiece())
                ? Skills.SkillType.Farming : Skills.SkillType.None;
        }
    }
}
