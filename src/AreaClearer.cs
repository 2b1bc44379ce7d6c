/*
 * Finds the networked objects whose colliders lie in the sphere and keeps those whose components
 * mark them as wild clutter. It then destroys each one the player's ward access allows and counts
 * the rest as protected. Gathering and destroying are separate passes, so the target set is fixed
 * before anything is removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Removes wild clutter (trees, logs, rocks, destructibles and wild pickables) in a radius, leaving
    /// buildings, crops, creatures, containers, items and world locations alone and respecting wards.
    /// </summary>
    internal static class AreaClearer
    {
        /// <summary>
        /// Shared query buffer. Colliders beyond its 2048 slots are not returned by the overlap, so
        /// a very large radius can leave some objects in place.
        /// </summary>
        private static readonly Collider[] Hits = new Collider[2048];

        /// <summary>Clears the area and returns a message describing what happened.</summary>
        public static string Clear(Vector3 center, float radius)
        {
            // A set, because an object with several colliders is hit once per collider but must be
            // destroyed and counted only once.
            var targets = new HashSet<ZNetView>();
            int hits = Physics.OverlapSphereNonAlloc(center, radius, Hits, Physics.AllLayers, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits; i++)
            {
                Collider c = Hits[i];
                if (!c)
                {
                    continue;
                }
                ZNetView nview = c.GetComponentInParent<ZNetView>();
                if (nview && nview.IsValid() && IsClearable(nview.gameObject))
                {
                    targets.Add(nview);
                }
            }

            int cleared = 0;
            int protectedCount = 0;
            foreach (ZNetView nview in targets)
            {
                if (!nview || !nview.IsValid())
                {
                    continue;
                }
                // Only flash the ward for the first protected object.
                if (!PrivateArea.CheckAccess(nview.transform.position, 0f, protectedCount == 0, false))
                {
                    protectedCount++;
                    continue;
                }
                if (!nview.IsOwner())
                {
                    nview.ClaimOwnership();
                }
                ZNetScene.instance.Destroy(nview.gameObject);
                cleared++;
            }

            // For example, 3 cleared and 1 protected gives "Cleared 3 objects; 1 protected by a
            // ward".
            string message = cleared == 0
                ? "Nothing to clear here"
                : string.Format("Cleared {0} object{1}", cleared, cleared == 1 ? "" : "s");
            if (protectedCount > 0)
            {
                message += string.Format("; {0} protected by a ward", protectedCount);
            }
            return message;
        }

        private static bool IsClearable(GameObject go)
        {
            // Exclusions are tested first, so an object carrying both a keep-component and a
            // clutter component is kept. An example is a built piece that is also destructible.
            if (go.GetComponent<Piece>() || go.GetComponent<Plant>() || go.GetComponent<Character>()
                || go.GetComponent<Container>() || go.GetComponent<ItemDrop>() || go.GetComponent<Ship>()
                || go.GetComponent<RuneStone>() || go.GetComponent<Vegvisir>() || go.GetComponent<Teleport>()
                || go.GetComponent<LocationProxy>() || go.GetComponentInParent<Location>()
                || go.GetComponent<WearNTear>() || go.GetComponent<SpawnArea>()
                || go.GetComponent<CreatureSpawner>() || go.GetComponent<OfferingBowl>())
            {
                return false;
            }
            // Pickables are only clutter when they aren't crops.
            if (go.GetComponent<Pickable>())
            {
                // A pickable with a known grow radius counts as a planted crop and is kept; any
                // other pickable is cleared.
                return !Planting.TryGetGrowRadius(Utils.GetPrefabName(go), out _);
            }
            return go.GetComponent<TreeBase>() || go.GetComponent<TreeLog>() || go.GetComponent<MineRock>()
                || go.GetComponent<MineRock5>() || go.GetComponent<Destructible>();
        }
    }
}
