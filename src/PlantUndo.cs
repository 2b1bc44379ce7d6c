using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Remembers the plants placed through the hoe's menu, with their cost,
    /// so a wrong pick can be pulled up again. Plants are found again by
    /// their identifier among the objects still loaded.
    /// </summary>
    internal static class PlantUndo
    {
        private sealed class Planted
        {
            public ZDOID Id;
            public string PrefabName;
            /// <summary>
            /// The cost is captured at placement, so the refund matches what was paid then.
            /// </summary>
            public List<KeyValuePair<GameObject, int>> Refund;
        }

        /// <summary>True while a hoe placement of a plant piece is running.</summary>
        internal static bool Recording;

        private static readonly LinkedList<Planted> Steps = new LinkedList<Planted>();

        public static void Clear()
        {
            Steps.Clear();
        }

        /// <summary>
        /// Called when a plant piece is placed. Records it and its cost.
        /// </summary>
        public static void Record(Piece piece)
        {
            ZNetView nview = piece.GetComponent<ZNetView>();
            if (!nview || !nview.IsValid())
            {
                return;
            }

            var refund = new List<KeyValuePair<GameObject, int>>();
            Player player = Player.m_localPlayer;
            // No refund under the no-cost cheat; null or zero-amount requirements are skipped.
            if (player && !player.NoCostCheat() && piece.m_resources != null)
            {
                foreach (Piece.Requirement requirement in piece.m_resources)
                {
                    if (requirement != null && requirement.m_resItem && requirement.m_amount > 0)
                    {
                        refund.Add(new KeyValuePair<GameObject, int>(
                            requirement.m_resItem.gameObject, requirement.m_amount));
                    }
                }
            }

            Steps.AddLast(new Planted
            {
                Id = nview.GetZDO().m_uid,
                PrefabName = Utils.GetPrefabName(piece.gameObject),
                Refund = refund
            });

            // The oldest steps are dropped beyond UndoSteps; a limit of zero or less keeps none.
            while (Steps.Count > HoeConfig.UndoSteps.Value)
            {
                Steps.RemoveFirst();
            }
        }

        public static string Undo()
        {
            Player player = Player.m_localPlayer;

            // Steps whose plant is gone, no longer has a Plant, or carries another prefab name are
            // discarded, and the next older step is tried. One plant is removed per call.
            while (Steps.Count > 0)
            {
                Planted step = Steps.Last.Value;
                Steps.RemoveLast();

                GameObject plant = ZNetScene.instance
                    ? ZNetScene.instance.FindInstance(step.Id) : null;
                if (!plant || !plant.GetComponent<Plant>()
                    || Utils.GetPrefabName(plant) != step.PrefabName)
                {
                    continue;
                }

                ZNetView nview = plant.GetComponent<ZNetView>();
                if (!nview || !nview.IsValid())
                {
                    continue;
                }
                // Ownership is claimed first, so this client owns the plant it destroys.
                if (!nview.IsOwner())
                {
                    nview.ClaimOwnership();
                }

                ZNetScene.instance.Destroy(plant);

                bool dropped = false;
                if (player)
                {
                    foreach (KeyValuePair<GameObject, int> part in step.Refund)
                    {
                        // Once one item overflows to the ground, the message says so.
                        dropped |= Give(player, part.Key, part.Value);
                    }
                }

                string remaining = string.Format("{0} left", Steps.Count);
                return dropped
                    ? "Plant removed; inventory full, seeds dropped at your feet. " + remaining
                    : "Plant removed. " + remaining;
            }

            return "No plants to undo";
        }

        /// <summary>
        /// Back into the inventory, or dropped at the feet when it is full.
        /// </summary>
        private static bool Give(Player player, GameObject itemPrefab, int amount)
        {
            Inventory inventory = player.GetInventory();
            // Space is checked before adding; otherwise the items are dropped.
            if (inventory.CanAddItem(itemPrefab, amount) && inventory.AddItem(itemPrefab, amount))
            {
                return false;
            }

            // Half a metre in front of the player and one metre up.
            Vector3 dropPoint = player.transform.position
                + player.transform.forward * 0.5f + Vector3.up;
            ItemDrop dropped = Object.Instantiate(
                itemPrefab, dropPoint, Quaternion.identity).GetComponent<ItemDrop>();
            if (dropped)
            {
                dropped.SetStack(amount);
            }
            return true;
        }
    }

    /// <summary>
    /// Marks a placement of a plant piece by the local player through the
    /// hoe's menu; the finalizer clears the mark, also after a failed placement.
    /// </summary>
    [HarmonyPatch(typeof(Player), "PlacePiece")]
    internal static class Player_PlacePiece_Patch
    {
        private static void Prefix(Player __instance, Piece piece)
        {
            PlantUndo.Recording = __instance == Player.m_localPlayer
                && HoeContent.IsHoldingHoe(__instance) && Planting.IsPlantPiece(piece);
        }

        /// <summary>
        /// A finalizer runs even when PlacePiece throws, so the flag is never left set.
        /// </summary>
        private static void Finalizer()
        {
            PlantUndo.Recording = false;
        }
    }

    /// <summary>Records the placed plant while a marked placement runs.</summary>
    [HarmonyPatch(typeof(Piece), "SetCreator")]
    internal static class Piece_SetCreator_Patch
    {
        private static void Postfix(Piece __instance)
        {
            if (PlantUndo.Recording)
            {
                PlantUndo.Record(__instance);
            }
        }
    }
}
