// Stand-in for the game's content and world: the prefabs the mod looks up by name (items with
// their piece tables and recipes, terrain tools, plants, rocks, trees, a creature, a chest, a
// ward and the workbench), and a world of 3 x 3 zones with the local player at the origin.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class GameContent
{
    /// <summary>Inactive holder of the prefabs, so they never wake.</summary>
    public static GameObject Prefabs;
    /// <summary>Holder of the prefab lists: ZNetScene and ObjectDB.</summary>
    public static GameObject Main;

    public static void Create()
    {
        Prefabs = new GameObject("_GamePrefabs");
        Prefabs.SetActive(false);
        Object.DontDestroyOnLoad(Prefabs);
        Main = new GameObject("_GameMain", typeof(ZNetScene), typeof(ObjectDB));
        Object.DontDestroyOnLoad(Main);
        ZNetScene scene = ZNetScene.instance;
        ObjectDB db = ObjectDB.instance;

        GameObject stone = Item("Stone", 50), wood = Item("Wood", 50);
        GameObject carrotSeeds = Item("CarrotSeeds", 100), turnipSeeds = Item("TurnipSeeds", 100);
        GameObject workbench = Prefab("piece_workbench", new Vector3(2f, 1f, 1f), typeof(Piece), typeof(CraftingStation));
        workbench.GetComponent<CraftingStation>().m_name = "Workbench";

        GameObject raise = TerrainTool("raise_v2", "Raise ground", MoundIcon(), s => { s.m_raise = true; s.m_raiseDelta = 0.5f; s.m_smooth = true; s.m_smoothRadius = 3f; }, stone, 2);
        GameObject level = TerrainTool("mud_road_v2", "Level ground", null, s => { s.m_level = true; s.m_smooth = true; s.m_smoothRadius = 3f; });
        GameObject paved = TerrainTool("paved_road_v2", "Paved road", null, s => { s.m_level = true; s.m_paintCleared = true; s.m_paintType = TerrainModifier.PaintType.Paved; }, stone, 2);
        GameObject path = TerrainTool("path_v2", "Pathen", null, s => { s.m_paintCleared = true; s.m_paintType = TerrainModifier.PaintType.Dirt; });
        GameObject cultivate = TerrainTool("cultivate_v2", "Cultivate", null, s => { s.m_paintCleared = true; s.m_paintType = TerrainModifier.PaintType.Cultivate; });
        GameObject replant = TerrainTool("replant_v2", "Grass", null, s => { s.m_paintCleared = true; s.m_paintType = TerrainModifier.PaintType.Reset; });

        GameObject carrot = Prefab("Pickable_Carrot", new Vector3(0.4f, 0.5f, 0.4f), typeof(Pickable));
        GameObject turnip = Prefab("Pickable_Turnip", new Vector3(0.4f, 0.5f, 0.4f), typeof(Pickable));
        GameObject sapCarrot = Sapling("sapling_carrot", "Carrot seeds", carrotSeeds, carrot);
        GameObject sapTurnip = Sapling("sapling_turnip", "Turnip seeds", turnipSeeds, turnip);

        GameObject hoe = Item("Hoe", 1, Table("_HoePieceTable", raise, level, paved, path));
        GameObject cultivator = Item("Cultivator", 1, Table("_CultivatorPieceTable", cultivate, replant, sapCarrot, sapTurnip));
        db.m_recipes.Add(Recipe(hoe, workbench, (wood, 5), (stone, 2)));
        // In the game, the cultivator is crafted from core wood and bronze at the forge, but here
        // it takes wood and stone at the workbench.
        db.m_recipes.Add(Recipe(cultivator, workbench, (wood, 5), (stone, 5)));

        Rock("rock4_forest", new Vector3(3f, 2f, 2.5f), typeof(MineRock5));
        Rock("rock1_mountain", new Vector3(4f, 3f, 2f), typeof(MineRock));
        Rock("highstone", new Vector3(1.5f, 6f, 1.5f), typeof(Destructible), typeof(HoverText));
        Prefab("Beech1", new Vector3(0.6f, 8f, 0.6f), typeof(TreeBase));
        Prefab("beech_log", new Vector3(4f, 0.6f, 0.6f), typeof(TreeLog));
        Prefab("Bush01", new Vector3(1f, 1f, 1f), typeof(Destructible));
        Prefab("Pickable_Mushroom", new Vector3(0.2f, 0.2f, 0.2f), typeof(Pickable));
        Prefab("guard_stone", new Vector3(0.5f, 2f, 0.5f), typeof(Piece), typeof(PrivateArea)).GetComponent<Piece>().m_name = "Ward";
        Prefab("Greydwarf_Elite", new Vector3(1f, 2.5f, 1f), typeof(Character), typeof(CharacterDrop))
            .GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = wood, m_amountMin = 1, m_amountMax = 2 });
        Prefab("TreasureChest_forestcrypt", new Vector3(1.5f, 1f, 1f), typeof(Container))
            .GetComponent<Container>().m_defaultItems.AddRange(new[] { stone, wood });

        foreach (Transform child in Children(Prefabs.transform))
            if (!child.GetComponent<PieceTable>()) scene.m_prefabs.Add(child.gameObject);
        db.m_items.AddRange(new[] { hoe, cultivator, stone, wood, carrotSeeds, turnipSeeds });
    }

    private static Transform[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();

    /// <summary>A prefab under the inactive holder; its components are added there, so none wakes.</summary>
    private static GameObject New(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Prefabs.transform, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    private static GameObject Prefab(string name, Vector3 size, params Type[] components)
    {
        GameObject go = New(name, new[] { typeof(ZNetView) }.Concat(components).ToArray());
        var body = new GameObject("collider", typeof(BoxCollider));
        body.transform.SetParent(go.transform, false);
        BoxCollider box = body.GetComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, size.y / 2f, 0f);
        Piece piece = go.GetComponent<Piece>();
        if (piece) piece.m_icon = BlankIcon(name);
        return go;
    }

    private static GameObject Item(string name, int stack, PieceTable table = null)
    {
        GameObject go = Prefab(name, new Vector3(0.3f, 0.3f, 0.3f), typeof(ItemDrop));
        ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = name;
        shared.m_maxStackSize = stack;
        shared.m_icons = new[] { BlankIcon(name) };
        shared.m_buildPieces = table;
        shared.m_useDurability = table;
        return go;
    }

    private static PieceTable Table(string name, params GameObject[] pieces)
    {
        PieceTable table = New(name, typeof(PieceTable)).GetComponent<PieceTable>();
        table.m_pieces.AddRange(pieces);
        return table;
    }

    private static Recipe Recipe(GameObject item, GameObject station, params (GameObject Item, int Amount)[] resources) => new Recipe
    {
        m_item = item.GetComponent<ItemDrop>(),
        m_craftingStation = station.GetComponent<CraftingStation>(),
        m_resources = resources.Select(r => new Piece.Requirement { m_resItem = r.Item.GetComponent<ItemDrop>(), m_amount = r.Amount }).ToArray(),
    };

    private static GameObject TerrainTool(string name, string title, Sprite icon, Action<TerrainOp.Settings> settings, GameObject cost = null, int amount = 0)
    {
        GameObject go = New(name, typeof(Piece), typeof(TerrainOp));
        Piece piece = go.GetComponent<Piece>();
        piece.m_name = title;
        piece.m_icon = icon ? icon : BlankIcon(name);
        if (cost) piece.m_resources = new[] { new Piece.Requirement { m_resItem = cost.GetComponent<ItemDrop>(), m_amount = amount } };
        settings(go.GetComponent<TerrainOp>().m_settings);
        return go;
    }

    private static GameObject Sapling(string name, string title, GameObject seeds, GameObject grown)
    {
        GameObject go = Prefab(name, new Vector3(0.3f, 0.4f, 0.3f), typeof(Piece), typeof(Plant));
        Piece piece = go.GetComponent<Piece>();
        piece.m_name = title;
        piece.m_cultivatedGroundOnly = true;
        piece.m_resources = new[] { new Piece.Requirement { m_resItem = seeds.GetComponent<ItemDrop>(), m_amount = 1 } };
        go.GetComponent<Plant>().m_grownPrefabs = new[] { grown };
        return go;
    }

    private static void Rock(string name, Vector3 size, params Type[] components)
    {
        GameObject go = Prefab(name, size, components);
        GameObject body = go.transform.GetChild(0).gameObject;
        body.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, size.y / 2f, 0f), size) };
        body.AddComponent<MeshRenderer>();
    }

    /// <summary>Blank art standing in for the game's icons.</summary>
    private static Sprite BlankIcon(string name)
    {
        var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>Raise ground's icon: a strip of ground with a mound standing apart above it.</summary>
    private static Sprite MoundIcon()
    {
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        var pixels = new Color32[64 * 64];
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
                if (y >= 4 && y <= 15 || y >= 30 && y <= 45 && Mathf.Abs(x - 32) <= 45 - y)
                    pixels[y * 64 + x] = new Color32(120, 90, 50, 255);
        tex.SetPixels32(pixels);
        tex.Apply(false, true);
        Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        sprite.name = "raise_v2";
        return sprite;
    }

    /// <summary>Loads the world: the network, zones, screens, camera and the local player at the origin.</summary>
    public static void LoadWorld()
    {
        new GameObject("_NetworkManager", typeof(ZNet));
        new GameObject("_ZoneSystem", typeof(ZoneSystem), typeof(ClutterSystem));
        new GameObject("_Hud", typeof(MessageHud));
        new GameObject("_Console", typeof(Console));
        for (int x = -1; x <= 1; x++)
            for (int z = -1; z <= 1; z++)
                new GameObject($"Zone {x},{z}", typeof(ZNetView), typeof(Heightmap), typeof(TerrainComp)).transform.position = new Vector3(x * 64f, 0f, z * 64f);
        new GameObject("_GameCamera", typeof(GameCamera));
        var player = new GameObject("Player", typeof(ZNetView), typeof(Player));
        player.transform.position = new Vector3(0f, Heightmap.BaseHeight(0f, 0f), 0f);
    }
}
