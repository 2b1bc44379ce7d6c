using HarmonyLib;
using UnityEngine;

namespace SolraRo
{
    /// <summary>Sizes the ghost to the brush and shows its outline or road preview.</summary>
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class Player_UpdatePlacementGhost_Patch
    {
        private static void Postfix(Player __instance)
        {
            GameObject ghost = __instance.m_placementGhost;
            // Ghosts of other players, or of anything but the hoe, get no grid, outline or road
            // preview.
            if (!ghost || __instance != Player.m_localPlayer || !HoeContent.IsHoldingHoe(__instance))
            {
                GridLines.Hide();
                BrushOutline.Hide();
                return;
            }

            if (HoeContent.TryGetTool(ghost, out HoeContent.ToolInfo tool))
            {
                // Hoe tools show their brush outline, not the planting grid.
                GridLines.Hide();

                // The ghost is modelled at GhostRadius and scaled on X and Z to span brush ×
                // Reach. For example, a 3 m brush with Reach 1.5 and GhostRadius 2 gives a scale
                // of 2.25.
                float scale = HoeConfig.BrushRadius.Value * tool.Reach / tool.GhostRadius;
                ghost.transform.localScale = new Vector3(scale, 1f, scale);

                if (tool.Kind == HoeContent.Kind.Road)
                {
                    BrushOutline.Hide();
                    RoadBuilder.UpdatePreview(
                        ghost.transform.position, Utils.GetPrefabName(ghost));
                }
                else
                {
                    RoadBuilder.Cancel();
                    // No outline while the ghost itself is hidden.
                    if (ghost.activeSelf)
                    {
                        BrushOutline.Show(
                            ghost.transform.position,
                            HoeConfig.BrushRadius.Value * tool.Core,
                            HoeConfig.BrushRadius.Value * tool.Reach);
                    }
                    else
                    {
                        BrushOutline.Hide();
                    }
                }
                return;
            }

            BrushOutline.Hide();
            RoadBuilder.Cancel();
            // Pieces that are not hoe tools, such as planting pieces, get the farm grid instead.
            FarmGrid.UpdateGhost(__instance, ghost);
        }
    }

    /// <summary>
    /// While the wheel resizes the brush, the game sees no wheel movement, so
    /// it does not also scroll through the placement menu; HoeInput's own
    /// read of the wheel still goes through.
    /// </summary>
    [HarmonyPatch(typeof(ZInput), "Internal_GetMouseScrollWheel")]
    internal static class ZInput_GetMouseScrollWheel_Patch
    {
        private static void Postfix(ref float __result)
        {
            // Only while the modifier resizes the brush, and never during HoeInput's own read.
            if (HoeInput.WheelSizesBrush && !HoeInput.ReadingWheel)
            {
                __result = 0f;
            }
        }
    }

    /// <summary>
    /// A new ghost starts without the grid lines or brush outline left over
    /// from the last one.
    /// </summary>
    [HarmonyPatch(typeof(Player), "SetupPlacementGhost")]
    internal static class Player_SetupPlacementGhost_Patch
    {
        private static void Postfix()
        {
            GridLines.Hide();
            BrushOutline.Hide();
        }
    }

    /// <summary>Undo history never spans two worlds.</summary>
    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ZNet_Awake_Patch
    {
        private static void Prefix()
        {
            // Runs as a prefix, so the old world's history is gone before the new network starts.
            UndoHistory.Clear();
            PlantUndo.Clear();
            Planting.ResetSync();
        }
    }
}
