// Stand-in for the game's world objects: build pieces and their tables, crafting stations,
// plants, pickables, wards, creatures' drops, containers, and the kinds of wild clutter.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public string m_category = "Misc";
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_clipGround;
    public bool m_canRotate;
    public bool m_canBeRemoved = true;
    public bool m_allowRotatedOverlap;
    public bool m_noClipping;
    public bool m_randomInitBuildRotation;
    [NonSerialized] public long m_creator;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    public Skills.SkillType m_skill;
    [NonSerialized] public int m_selectedPiece;

    public Piece GetSelectedPiece()
    {
        GameObject go = m_selectedPiece < m_pieces.Count ? m_pieces[m_selectedPiece] : null;
        return go ? go.GetComponent<Piece>() : null;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Plant : MonoBehaviour
{
    public float m_growRadius = 0.5f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
}

/// <summary>A ward: inside its radius only its builder may build or change anything.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public float m_radius = 8f;

    private void Awake() => m_allAreas.Add(this);
    private void OnDestroy() => m_allAreas.Remove(this);

    /// <summary>
    /// In this stub, flash and wardCheck are ignored, and only the ward's builder gets access. The
    /// game's ward also admits the players it permits, and it flashes when it refuses access with
    /// flash set.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0;
        foreach (PrivateArea area in m_allAreas)
        {
            Piece piece = area.GetComponent<Piece>();
            if (area.isActiveAndEnabled && (!piece || piece.m_creator != me)
                && Vector3.Distance(new Vector3(point.x, 0f, point.z), new Vector3(area.transform.position.x, 0f, area.transform.position.z)) <= area.m_radius + radius)
                return false;
        }
        return true;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier = true;
        public bool m_dontScale;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class Container : MonoBehaviour
{
    public List<GameObject> m_defaultItems = new List<GameObject>();
    [NonSerialized] public ZNetView m_nview;
    private Inventory m_inventory;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // This stub always uses a 4 by 2 grid, while the game's container sizes its inventory from
        // its own width and height fields.
        m_inventory = new Inventory(4, 2);
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) AddDefaultItems();
    }

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddDefaultItems()
    {
        foreach (GameObject item in m_defaultItems) m_inventory.AddItem(item, 1);
    }
}

public class Character : MonoBehaviour { }
public class TreeBase : MonoBehaviour { }
public class TreeLog : MonoBehaviour { }
public class MineRock : MonoBehaviour { }
public class MineRock5 : MonoBehaviour { }
public class Destructible : MonoBehaviour { }
public class DropOnDestroyed : MonoBehaviour { }
public class HoverText : MonoBehaviour { }
public class Ship : MonoBehaviour { }
public class RuneStone : MonoBehaviour { }
public class Vegvisir : MonoBehaviour { }
public class Teleport : MonoBehaviour { }
public class LocationProxy : MonoBehaviour { }
public class Location : MonoBehaviour { }
public class WearNTear : MonoBehaviour { }
public class SpawnArea : MonoBehaviour { }
public class CreatureSpawner : MonoBehaviour { }
public class OfferingBowl : MonoBehaviour { }
