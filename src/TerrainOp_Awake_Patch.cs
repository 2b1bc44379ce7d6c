/*
 * Prefix that stands in for TerrainOp.Awake on the hoe's tool pieces. It returns true, so the
 * game's own Awake runs, when terrain ops are force-disabled or the object is not a hoe tool.
 * Otherwise it scales the operation radii by the brush radius, sets the raise delta by shape, and
 * acts by tool kind. Each handled case ends in the Road case, which calls OnPlaced, destroys the
 * object and returns false, so the original Awake is skipped.
 */
using HarmonyLib;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Runs the hoe's tool operations in place of TerrainOp.Awake, with the
    /// brush radius applied to the operation's radii.
    /// </summary>
    [HarmonyPatch(typeof(TerrainOp), "Awake")]
    internal static class TerrainOp_Awake_Patch
    {
        private static bool Prefix(TerrainOp __instance)
        {
            if (TerrainOp.m_forceDisableTerrainOps)
            {
                return true;
            }

            if (!HoeContent.TryGetTool(__instance.gameObject, out HoeContent.ToolInfo tool))
            {
                return true;
            }

            float radius = HoeConfig.BrushRadius.Value;

            TerrainOp.Settings settings = __instance.m_settings;
            // The prefab radii are multiplied by the brush radius, so a raise radius of 1.5 with a
            // 3 m brush becomes 4.5 m.
            settings.m_levelRadius *= radius;
            settings.m_raiseRadius *= radius;
            settings.m_smoothRadius *= radius;
            settings.m_paintRadius *= radius;

            if (tool.Shape == HoeContent.Shape.Raise)
            {
                settings.m_raiseDelta = HoeConfig.RaiseAmount.Value;
            }
            else if (tool.Shape == HoeContent.Shape.Lower)
            {
                settings.m_raiseDelta = -HoeConfig.RaiseAmount.Value;
            }

            Vector3 origin = __instance.transform.position;

            switch (tool.Kind)
            {
                case HoeContent.Kind.Reset:
                    // The area is captured before the reset, so undo can restore it.
                    UndoHistory.Push(TerrainEditor.Capture(origin, radius));
                    int skipped = TerrainEditor.Reset(origin, radius);
                    if (skipped > 0)
                    {
                        HoeInput.Message("Part of the ground could not be reset");
                    }
                    // This jump shares the Road case's placement and cleanup.
                    goto case HoeContent.Kind.Road;

                case HoeContent.Kind.Clear:
                    HoeInput.Message(AreaClearer.Clear(origin, radius));
                    goto case HoeContent.Kind.Road;

                default:
                {
                    float operationRadius = settings.GetRadius();
                    // The capture reaches one metre beyond the operation radius.
                    UndoHistory.Push(TerrainEditor.Capture(origin, operationRadius + 1f));
                    Vector3 rotation = settings.m_rotation ? __instance.transform.forward : Vector3.zero;
                    // With create: true, compilers are made where none exist yet; those that fail
                    // the Writable check are left untouched.
                    foreach (TerrainComp comp in TerrainEditor.Compilers(origin, operationRadius, create: true))
                    {
                        if (TerrainEditor.Writable(comp))
                        {
                            comp.DoOperation(origin, rotation, settings);
                        }
                    }
                    goto case HoeContent.Kind.Road;
                }

                case HoeContent.Kind.Road:
                    // The stone piece of a road plan: nothing of its own to do.
                    __instance.OnPlaced();
                    Object.Destroy(__instance.gameObject);
                    return false;
            }
        }
    }
}
