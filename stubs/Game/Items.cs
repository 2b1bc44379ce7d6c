// Stand-in for the game's items: item data, inventories, the item database with its recipes,
// skills, and the cheat flags that loot reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Skills
{
    public enum SkillType { None, Farming }
}

[Serializable]
public class Attack
{
    public float m_attackStamina = 5f;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public void SetStack(int amount) => m_itemData.m_stack = amount;

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public bool m_cheated;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        /// <summary>
        /// Always the first icon in this stub; the game's item data picks its icon by the item's
        /// variant index.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public Attack m_attack = new Attack();
            public PieceTable m_buildPieces;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_slots;

    public Inventory(int width, int height) => m_slots = width * height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    /// <summary>Room for that many: free space in stacks of the same item, then empty slots.</summary>
    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        if (stack < 0) stack = 1;
        int room = m_inventory.Where(i => i.m_shared.m_name == shared.m_name)
            .Sum(i => shared.m_maxStackSize - i.m_stack) + (m_slots - m_inventory.Count) * shared.m_maxStackSize;
        return room >= stack;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab, amount)) return false;
        ItemDrop.ItemData template = prefab.GetComponent<ItemDrop>().m_itemData;
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == template.m_shared.m_name))
        {
            int add = Math.Min(amount, template.m_shared.m_maxStackSize - item.m_stack);
            item.m_stack += add;
            amount -= add;
        }
        while (amount > 0)
        {
            ItemDrop.ItemData item = template.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Math.Min(amount, template.m_shared.m_maxStackSize);
            item.m_durability = item.GetMaxDurability();
            amount -= item.m_stack;
            m_inventory.Add(item);
        }
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Count >= m_slots) return false;
        m_inventory.Add(item);
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i && i.name == name);
}

public static class CheatUtils
{
    public static bool IsCheated(ZDO zdo) => false;
}

public class PlayerProfile
{
    public static bool s_bypassCheatChecks;
}

public static class Utils
{
    /// <summary>The prefab's name: the object's name without the "(Clone)" that instantiating adds.</summary>
    public static string GetPrefabName(GameObject go)
    {
        string name = go.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }
}
