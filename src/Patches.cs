using HarmonyLib;
using UnityEngine;

namespace SolraRo;

/// <summary>
/// Routes a placement click with the road tool to the road builder. The
/// ghost's position is the clicked point.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
internal static class Player_TryPlacePiece_Patch
{
    private static bool Prefix(Player __instance, Piece piece, ref bool __result)
    {
        // Anything but a hoe tool falls through to normal placement.
        if (!HoeContent.TryGetTool(piece, out var tool)) return true;
        if (tool.Kind != HoeContent.Kind.Road) return true; // rock pieces place normally

        var ghost = __instance.m_placementGhost;
        if (!ghost || __instance != Player.m_localPlayer)
        {
            __result = false; // nothing to build against, or it's not our ghost
            return false;
        }
        // Returning false skips normal placement; the result is true only when this click finished
        // a road.
        __result = RoadBuilder.Click(__instance, ghost.transform.position, tool,
            Utils.GetPrefabName(piece.gameObject));
        return false;
    }
}

/// <summary>
/// While the hoe is held, only the rocks it placed can be removed.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
internal static class Player_RemovePiece_Patch
{
    private static bool Prefix(Player __instance, ref bool __result)
    {
        if (!HoeContent.IsHoldingHoe(__instance)) return true;

        // Only ever removes the hoe's own rocks: the vanilla tools take care of
        // everything else, including anything you built yourself.
        var cam = GameCamera.instance;
        // Looks 50 m along the camera, using the player's remove mask.
        if (cam && Physics.Raycast(cam.transform.position, cam.transform.forward,
                out var hit, 50f, __instance.m_removeRayMask))
        {
            var piece = hit.collider.GetComponentInParent<Piece>();
            // Returning true lets the normal removal run, but only for the hoe's own rocks.
            if (piece && Rocks.IsRock(piece.gameObject)) return true;
            if (piece)
                __instance.Message(MessageHud.MessageType.Center,
                    "The hoe can only remove rocks it placed");
        }
        // Skips normal removal, so looking at nothing or at another piece removes nothing.
        __result = false; // nothing removed either way
        return false;
    }
}
