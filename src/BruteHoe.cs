/*
 * Two Harmony postfixes make the hoe obtainable as loot. One adds a 5% hoe drop to Greydwarf_Elite
 * drop tables when a CharacterDrop starts. The other gives forest crypt chests a 10% chance of a
 * quality 2 hoe when they fill their default items. Both look the hoe up in ObjectDB by
 * HoeContent.HoeName and do nothing while it is not there.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SolraRo
{
    /// <summary>Small chance of a hoe when a Greydwarf brute dies.</summary>
    [HarmonyPatch(typeof(CharacterDrop), "Start")]
    internal static class BruteHoeDrop
    {
        private static void Postfix(CharacterDrop __instance)
        {
            if (Utils.GetPrefabName(__instance.gameObject) != "Greydwarf_Elite")
            {
                return;
            }

            GameObject hoe = ObjectDB.instance?.GetItemPrefab(HoeContent.HoeName);
            // The Any check stops a second hoe entry when the list already holds one.
            if (!hoe || __instance.m_drops.Any(drop => drop.m_prefab == hoe))
            {
                return;
            }

            // The existing drops are copied into a new list with the hoe appended, so the list
            // object the component held before is left as it was.
            __instance.m_drops = new List<CharacterDrop.Drop>(__instance.m_drops)
            {
                new CharacterDrop.Drop
                {
                    m_prefab = hoe,
                    m_chance = 0.05f,
                    m_amountMin = 1,
                    m_amountMax = 1,
                    m_onePerPlayer = false,
                    m_levelMultiplier = false,
                    m_dontScale = true
                }
            };
        }
    }

    /// <summary>Chance of a hoe in a burial chamber chest's default loot.</summary>
    [HarmonyPatch(typeof(Container), "AddDefaultItems")]
    internal static class BurialChamberHoeLoot
    {
        private static void Postfix(Container __instance)
        {
            if (Utils.GetPrefabName(__instance.gameObject) != "TreasureChest_forestcrypt")
            {
                return;
            }

            // Random.value lies in 0 to 1, so this returns in about 90% of fills, for a 10% hoe
            // chance.
            if (Random.value >= 0.1f)
            {
                return;
            }

            GameObject prefab = ObjectDB.instance?.GetItemPrefab(HoeContent.HoeName);
            if (!prefab)
            {
                return;
            }

            // A quality 2 hoe at full durability.
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_quality = 2;
            item.m_durability = item.GetMaxDurability();
            // The hoe counts as cheated when the chest's ZDO is flagged as cheated, unless cheat
            // checks are bypassed.
            item.m_cheated = CheatUtils.IsCheated(__instance.m_nview.GetZDO())
                && !PlayerProfile.s_bypassCheatChecks;
            __instance.GetInventory().AddItem(item);
        }
    }
}
