using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Aligns hoed farm plots (carrots, turnips, berries and any other pickable with a grow-radius)
    /// on a common, evenly spaced grid while the hoe is holding a piece, and greys the placement out
    /// when it would crowd an existing plant.
    ///
    /// The grid is anchored on the crop nearest to the cursor; the direction to that crop's own nearest
    /// neighbour sets the grid's facing, so new rows follow the rows already planted.
    /// </summary>
    internal static class FarmGrid
    {
        // Footprint assumed for a plant whose own footprint hasn't been measured yet - the measured ones are
        // memorised per prefab below.
        private const float DefaultExtent = 0.25f;

        /// <summary>
        /// Filled by FindCrops from measured growing plants and kept for the session, so a ghost
        /// can use the footprint measured on an earlier plant of the same prefab.
        /// </summary>
        private static readonly Dictionary<string, float> ExtentByName = new Dictionary<string, float>();

        /// <summary>One plant as the scan sees it. Extent is 0 unless the crop is still a growing plant.</summary>
        private struct Crop
        {
            public Vector3 Pos;
            public float Radius;
            public float Extent;
        }

        /// <summary>
        /// Shared scratch buffers. OverlapSphereNonAlloc stops at 256 colliders and drops any
        /// beyond that. Crops holds the result of the last FindCrops, which Nearest and Crowded
        /// read.
        /// </summary>
        private static readonly Collider[] Hits = new Collider[256];
        private static readonly List<Crop> Crops = new List<Crop>();
        private static readonly HashSet<GameObject> Seen = new HashSet<GameObject>();

        /// <summary>Minimum distance between crop centres while planting: each one's grow radius clear of the
        /// other's body.</summary>
        private static float Gap(float rA, float extA, float rB, float extB)
        {
            // Example: rA 0.5, extA 0.25, rB 0.5, extB 0.1 gives max(0.6, 0.75) = 0.75 m.
            return Mathf.Max(rA + extB, rB + extA);
        }

        public static void UpdateGhost(Player player, GameObject ghost)
        {
            if (!HoeConfig.EnableFarmGrid.Value || !Planting.IsPlantPiece(ghost))
            {
                GridLines.Hide();
                return;
            }

            // Only take over when the game's own verdict is about soil or spacing; wards, blocked spots and the
            // like stay the game's.
            Player.PlacementStatus status = player.m_placementStatus;
            if (status != Player.PlacementStatus.Valid
                && status != Player.PlacementStatus.MoreSpace
                && status != Player.PlacementStatus.NeedCultivated)
            {
                GridLines.Hide();
                return;
            }

            string prefabName = Utils.GetPrefabName(ghost);
            // 0.5 m is the grow radius used when the ghost's prefab has none recorded.
            float myRadius = Planting.TryGetGrowRadius(prefabName, out float ghostGrowRadius) ? ghostGrowRadius : 0.5f;
            float myExtent = ExtentByName.TryGetValue(prefabName, out float storedExtent) ? storedExtent : DefaultExtent;
            float extraSpacing = HoeConfig.ExtraSpacing.Value;

            Vector3 target = ghost.transform.position;
            // The search goes past the grid radius by the ghost's radius plus 2 m. The snap can
            // move the ghost away from the cursor, and Crowded must still see the crops around the
            // snapped spot.
            FindCrops(target, HoeConfig.GridSearchRadius.Value + myRadius + 2f, ghost);

            // The grid's reference crop: the nearest one around the cursor.
            int referenceIndex = Nearest(target, -1, HoeConfig.GridSearchRadius.Value);
            Vector3 axis = Vector3.right;
            float spacing = myRadius + myExtent + extraSpacing;
            if (referenceIndex >= 0)
            {
                Crop reference = Crops[referenceIndex];
                // The reference footprint is never taken below DefaultExtent, so a crop that isn't
                // a growing plant (extent 0) still counts as having a body.
                spacing = Gap(myRadius, myExtent, reference.Radius, Mathf.Max(reference.Extent, DefaultExtent)) + extraSpacing;

                // Its nearest neighbour gives the direction the rows run in.
                int second = Nearest(reference.Pos, referenceIndex, spacing * 2.5f);
                if (second >= 0)
                {
                    Vector3 awayFromCenter = Crops[second].Pos - reference.Pos;
                    awayFromCenter.y = 0f;
                    // Two crops at almost the same spot give no usable direction, and normalizing
                    // a near-zero vector would be meaningless, so the axis stays as it is.
                    if (awayFromCenter.sqrMagnitude > 0.0001f)
                    {
                        axis = awayFromCenter.normalized;
                    }
                }

                // The axis turned 90° in the horizontal plane.
                Vector3 across = new Vector3(-axis.z, 0f, axis.x);
                Vector3 offset = target - reference.Pos;
                // Example: with a spacing of 1.0, an offset of 2.4 along the axis rounds to 2,
                // which gives 2.0 m.
                float along = Mathf.Round(Vector3.Dot(offset, axis) / spacing) * spacing;
                float side = Mathf.Round(Vector3.Dot(offset, across) / spacing) * spacing;
                target = reference.Pos + axis * along + across * side;

                // Without a ground height, the snapped spot keeps the cursor's height.
                if (ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(target, out float groundHeight))
                {
                    target.y = groundHeight;
                }
                ghost.transform.position = target;
            }

            // Re-check the soil at the snapped position, then the spacing to the crops around it.
            var plantStatus = Player.PlacementStatus.Valid;
            var piece = ghost.GetComponent<Piece>();
            if (piece && piece.m_cultivatedGroundOnly)
            {
                var heightmap = Heightmap.FindHeightmap(target);
                if (!heightmap || !heightmap.IsCultivated(target))
                {
                    plantStatus = Player.PlacementStatus.NeedCultivated;
                }
            }

            // Crowding is checked only when the soil is fine, so NeedCultivated takes priority
            // over MoreSpace.
            if (plantStatus == Player.PlacementStatus.Valid && Crowded(target, myRadius, myExtent))
            {
                plantStatus = Player.PlacementStatus.MoreSpace;
            }

            player.m_placementStatus = plantStatus;
            player.SetPlacementGhostValid(plantStatus == Player.PlacementStatus.Valid);

            // The grid only means something next to crops.
            if (HoeConfig.ShowGridLines.Value && referenceIndex >= 0)
            {
                GridLines.Show(target, axis, spacing, HoeConfig.GridLineCells.Value);
            }
            else
            {
                GridLines.Hide();
            }
        }

        /// <summary>
        /// Collects the plantable crops around the cursor: their positions, their grow radius (for spacing) and,
        /// for growing plants, their footprint (how far the plant's own colliders reach). Also memorises each
        /// measured footprint under its prefab name.
        /// </summary>
        private static void FindCrops(Vector3 center, float radius, GameObject ghost)
        {
            Crops.Clear();
            Seen.Clear();
            // Trigger colliders are included.
            int hits = Physics.OverlapSphereNonAlloc(center, radius, Hits, Physics.AllLayers, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits; i++)
            {
                Collider c = Hits[i];
                if (!c)
                {
                    continue;
                }
                var root = c.transform.root.gameObject;
                if (root == ghost)
                {
                    continue;
                }
                // GetComponentInParent: the collider is normally a child of the crop carrying the ZNetView, not top.
                ZNetView nview = c.GetComponentInParent<ZNetView>();
                // Seen keeps a crop with several colliders from being added more than once.
                if (!nview || !Seen.Add(nview.gameObject))
                {
                    continue;
                }
                string prefab = Utils.GetPrefabName(nview.gameObject);
                if (!Planting.TryGetGrowRadius(prefab, out float growRadius))
                {
                    continue;
                }
                // Non-growing crops keep extent 0, which makes Crowded use the grow-radius-only
                // rule for them.
                float extent = 0f;
                if (nview.GetComponent<Plant>())
                {
                    extent = ColliderReach(nview.gameObject);
                    if (extent > 0f)
                    {
                        // Only positive reaches are stored, so a plant with no enabled colliders
                        // doesn't overwrite a good measurement.
                        ExtentByName[prefab] = extent;
                    }
                }
                Crops.Add(new Crop { Pos = nview.transform.position, Radius = growRadius, Extent = extent });
            }
        }

        /// <summary>Furthest any enabled collider of the crop reaches from its pivot, on the ground, capped at 2 m. 0 if it has none.</summary>
        private static float ColliderReach(GameObject go)
        {
            float reach = 0f;
            Vector3 p = go.transform.position;
            Collider[] all = go.GetComponentsInChildren<Collider>();
            for (int i = 0; i < all.Length; i++)
            {
                if (!all[i].enabled)
                {
                    continue;
                }
                Bounds b = all[i].bounds;
                // Distance to the farthest corner of the box in XZ. Example: dx 0.3 and dz 0.4
                // give a reach of 0.5.
                float dx = Mathf.Max(Mathf.Abs(b.min.x - p.x), Mathf.Abs(b.max.x - p.x));
                float dz = Mathf.Max(Mathf.Abs(b.min.z - p.z), Mathf.Abs(b.max.z - p.z));
                reach = Mathf.Max(reach, Mathf.Sqrt(dx * dx + dz * dz));
            }
            return Mathf.Min(reach, 2f);
        }

        private static int Nearest(Vector3 from, int exclude, float maxDistance)
        {
            int best = -1;
            // Squared distances are compared. A distance exactly at maxDistance still counts, and
            // on ties the later crop wins. Returns -1 if nothing is in range.
            float bestDist = maxDistance * maxDistance;
            for (int i = 0; i < Crops.Count; i++)
            {
                if (i == exclude)
                {
                    continue;
                }
                Vector3 d = Crops[i].Pos - from;
                d.y = 0f;
                float dist = d.sqrMagnitude;
                if (dist <= bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>True if the spot is too close to any plant to be worth planting on right now.</summary>
        private static bool Crowded(Vector3 pos, float myRadius, float myExtent)
        {
            for (int i = 0; i < Crops.Count; i++)
            {
                Crop c = Crops[i];
                Vector3 d = c.Pos - pos;
                d.y = 0f;
                // A growing plant needs the full body-and-radius gap. Other crops only need the
                // larger of the two grow radii.
                float gap = c.Extent > 0f
                    ? Gap(myRadius, myExtent, c.Radius, c.Extent)
                    : Mathf.Max(myRadius, c.Radius);
                // The small tolerance lets a crop sitting exactly at the gap, which is where the
                // snap puts it, count as clear despite float error.
                if (d.sqrMagnitude < gap * gap - 0.0004f)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
