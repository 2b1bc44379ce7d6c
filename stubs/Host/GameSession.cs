// The stand-in game's session: start-up in the game's order, one frame after each script line,
// and the script lines a player's actions are typed as (see HOST.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host;

/// <summary>
/// Unlike crafting in the game, no crafting station has to be in reach: any recipe whose item
/// prefab has this name is used, and its station is only named in the output.
/// </summary>
public sealed class GameSession : IDisposable
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly TextWriter _out;
    private readonly string[] _plugins;
    private readonly List<GameObject> _spawned = new();

    public GameSession(string gameDir, IEnumerable<string> pluginPaths, TextWriter output)
    {
        _out = output;
        _plugins = pluginPaths.ToArray();
        Paths.GameRootPath = gameDir;
        Debug.LogHandler = line => _out.WriteLine(line);
    }

    public static Player Player => Player.m_localPlayer;

    /// <summary>Start-up in the game's order: plug-ins, the game's prefabs, then the world.</summary>
    public void Start()
    {
        LoadPlugins();
        CreatePrefabs();
        Jotunn.Managers.PrefabManager.InvokeVanillaPrefabsAvailable();
        GameContent.LoadWorld();
    }

    public void LoadPlugins()
    {
        UnityEngine.Random.InitState(0);
        global::Console.m_commands.Clear();
        global::Console.m_commands["spawn"] = Spawn;
        ZInput.instance = new ZInput();
        Jotunn.Main.Init();
        Chainloader.Plugins.Clear();
        Chainloader.Load(_plugins.Select(Assembly.LoadFrom));
    }

    public void CreatePrefabs() => GameContent.Create();

    public void RunScript(TextReader script)
    {
        for (string line; (line = script.ReadLine()) != null;) Run(line);
        // Lets the messages still queued come on screen.
        for (int i = 0; i < 200 && MessageHud.instance && MessageHud.instance.m_msgQeue.Count > 0; i++) EngineLoop.Frame();
    }

    /// <summary>Plays one script line, then one frame (frame N plays N).</summary>
    public void Run(string line)
    {
        string text = line.Trim();
        if (text.Length == 0 || text.StartsWith("#")) return;
        _out.WriteLine("> " + text);
        string[] a = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1;
        try
        {
            frames = Do(a, text);
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
        {
            _out.WriteLine($"Bad line '{text}': {e.Message}");
        }
        for (int i = 0; i < frames; i++) EngineLoop.Frame();
        foreach (GameObject go in _spawned) Describe(go);
        _spawned.Clear();
    }

    private int Do(string[] a, string text)
    {
        Player p = Player;
        switch (a[0])
        {
            case "give":
                GameObject prefab = ObjectDB.instance.GetItemPrefab(a[1]);
                if (!prefab) _out.WriteLine($"No item {a[1]}");
                else if (!p.GetInventory().AddItem(prefab, a.Length > 2 ? int.Parse(a[2]) : 1)) _out.WriteLine("Inventory full");
                break;
            case "craft": Craft(a[1]); break;
            case "equip":
                ItemDrop.ItemData item = p.GetInventory().GetAllItems().Find(i => i.m_dropPrefab && i.m_dropPrefab.name == a[1]);
                if (item == null) _out.WriteLine($"No {a[1]} in the inventory");
                else p.EquipItem(p.GetRightItem() == item ? null : item);
                break;
            case "select":
                int index = p.m_buildPieces ? p.m_buildPieces.m_pieces.FindIndex(g => g && g.name == a[1]) : -1;
                if (index < 0) _out.WriteLine($"No piece {a[1]} in the held tool");
                else p.SelectPiece(index);
                break;
            case "aim": Aim(Float(a[1]), Float(a[2])); break;
            case "click": Input.Press(KeyCode.Mouse0); break;
            case "remove": Input.Press(KeyCode.Mouse2); break;
            case "key": foreach (string k in a[1].Split('+')) Input.Press(Key(k)); break;
            case "hold": Input.Hold(Key(a[1])); break;
            case "release": Input.Release(Key(a[1])); break;
            case "wheel": Input.Scroll(Float(a[1])); break;
            case "frame": return a.Length > 1 ? int.Parse(a[1]) : 1;
            case "console": global::Console.instance.TryRunCommand(text.Substring("console".Length).Trim()); break;
            case "rejoin": Rejoin(); break;
            case "ground":
                var at = new Vector3(Float(a[1]), 0f, Float(a[2]));
                Heightmap hm = Heightmap.FindHeightmap(at);
                _out.WriteLine(hm ? $"Ground at {a[1]} {a[2]}: height {F(hm.GetWorldHeight(at))}, {hm.GetPaintName(at)}" : "No ground there");
                break;
            case "ghost": PrintGhost(p); break;
            case "pieces": PrintPieces(p); break;
            case "inventory": PrintInventory(p); break;
            case "overlays": PrintOverlays(); break;
            default: _out.WriteLine($"Unknown line '{text}'"); break;
        }
        return 1;
    }

    private static float Float(string s) => float.Parse(s, Inv);
    private static string F(float f) => f.ToString("0.00", Inv);
    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name);

    private void Aim(float x, float z)
    {
        Player.m_aimPoint = new Vector3(x, 0f, z);
        ZoneSystem.instance.GetGroundHeight(Player.m_aimPoint, out float height);
        Transform cam = GameCamera.instance.transform;
        cam.position = new Vector3(x, height + 20f, z);
        cam.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
    }

    /// <summary>Crafts at the workbench: the recipe's resources are taken, the item given.</summary>
    private void Craft(string name)
    {
        Recipe recipe = ObjectDB.instance.m_recipes.Find(r => r.m_item && r.m_item.name == name);
        if (recipe == null) _out.WriteLine($"No recipe for {name}");
        else if (!Player.HaveRequirements(recipe.m_resources)) _out.WriteLine($"Missing requirements for {name}");
        else
        {
            Player.ConsumeResources(recipe.m_resources);
            Player.GetInventory().AddItem(recipe.m_item.gameObject, recipe.m_amount);
            _out.WriteLine($"Crafted {recipe.m_item.m_itemData.m_shared.m_name} at the {(recipe.m_craftingStation ? recipe.m_craftingStation.m_name : "hand")}");
        }
    }

    /// <summary>The game's spawn command: spawn PREFAB [X Z], at the aim point by default.</summary>
    private void Spawn(string[] args)
    {
        // Unlike the game's spawn command, whose later arguments are an amount and a level, here
        // the second and third are X and Z. The height always comes from the ground, and each
        // spawned object is recorded so that Run describes its container contents or drops after
        // the line's frames.
        GameObject prefab = args.Length > 0 ? ZNetScene.instance.GetPrefab(args[0]) : null;
        if (!prefab)
        {
            global::Console.instance.Print("Usage: spawn PREFAB [X Z]");
            return;
        }
        Vector3 at = args.Length > 2 ? new Vector3(Float(args[1]), 0f, Float(args[2])) : Player.m_aimPoint;
        ZoneSystem.instance.GetGroundHeight(at, out at.y);
        _spawned.Add(Object.Instantiate(prefab, at, Quaternion.identity));
        global::Console.instance.Print($"Spawned {args[0]} at {at}");
    }

    private void Describe(GameObject go)
    {
        if (!go) return;
        if (go.GetComponent<Container>() is Container c && c)
            _out.WriteLine($"{Utils.GetPrefabName(go)} holds: {string.Join(", ", c.GetInventory().GetAllItems().Select(Item))}");
        if (go.GetComponent<CharacterDrop>() is CharacterDrop d && d)
            _out.WriteLine($"{Utils.GetPrefabName(go)} drops: " + string.Join(", ", d.m_drops.Select(x =>
                $"{x.m_prefab.name} {x.m_amountMin}-{x.m_amountMax} at {x.m_chance * 100f:0.#}%")));
    }

    private static string Item(ItemDrop.ItemData i) => i.m_shared.m_maxStackSize > 1
        ? $"{i.m_shared.m_name} x{i.m_stack}"
        : $"{i.m_shared.m_name} ({i.m_dropPrefab?.name}) quality {i.m_quality}, durability {i.m_durability:0.#}/{i.GetMaxDurability():0.#}";

    /// <summary>Leaves the world and joins it again; the player keeps the inventory.</summary>
    private void Rejoin()
    {
        // The game would load the inventory again from the saved player profile. Here the item
        // objects are collected before the world is unloaded and added back to the new player
        // afterwards, and the right-hand item is equipped again.
        List<ItemDrop.ItemData> items = Player.GetInventory().GetAllItems().ToList();
        ItemDrop.ItemData right = Player.GetRightItem();
        EngineLoop.UnloadScene();
        GameContent.LoadWorld();
        foreach (ItemDrop.ItemData i in items) Player.GetInventory().AddItem(i);
        if (right != null) Player.EquipItem(right);
        _out.WriteLine("Joined the world");
    }

    private void PrintGhost(Player p)
    {
        GameObject g = p.m_placementGhost;
        if (!g) _out.WriteLine("No ghost");
        else _out.WriteLine($"Ghost {Utils.GetPrefabName(g)} at {g.transform.position}, scale {g.transform.localScale}, " +
                            $"status {p.m_placementStatus}, skill {p.m_buildPieces.m_skill}");
    }

    private void PrintPieces(Player p)
    {
        if (!p.m_buildPieces)
        {
            _out.WriteLine("Not in place mode");
            return;
        }
        foreach (var group in p.m_buildPieces.m_pieces.Where(g => g).Select(g => g.GetComponent<Piece>()).GroupBy(x => x.m_category))
        {
            _out.WriteLine($"[{group.Key}]");
            foreach (Piece piece in group)
                _out.WriteLine($"  {piece.m_name} ({piece.name}), icon {(piece.m_icon ? piece.m_icon.name : "none")}: " + (piece.m_resources.Length == 0 ? "free"
                    : string.Join(", ", piece.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.m_itemData.m_shared.m_name}"))));
        }
    }

    private void PrintInventory(Player p)
    {
        foreach (ItemDrop.ItemData i in p.GetInventory().GetAllItems()) _out.WriteLine("  " + Item(i));
        _out.WriteLine($"Stamina {p.m_stamina:0.#}");
    }

    private void PrintOverlays()
    {
        foreach (var set in Object.FindObjectsOfType<LineRenderer>().Where(l => l.enabled).GroupBy(l => l.transform.root.name))
            _out.WriteLine($"{set.Key}: {set.Count()} strips, {set.Sum(l => l.positionCount)} points, colour {set.First().startColor}");
    }

    /// <summary>Quits: the plug-ins are destroyed (removing their patches), then the game's objects.</summary>
    public void Dispose()
    {
        foreach (BaseUnityPlugin plugin in Chainloader.Plugins) if (plugin) Object.DestroyImmediate(plugin.gameObject);
        Chainloader.Plugins.Clear();
        Object.DestroyImmediate(GameContent.Prefabs);
        Object.DestroyImmediate(GameContent.Main);
        EngineLoop.UnloadScene();
        Debug.LogHandler = System.Console.WriteLine;
    }
}
