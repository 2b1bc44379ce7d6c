// Stand-in for the Jotunn library: a small working replacement of the managers the mod calls
// (prefabs, piece tables and pieces, items with recipes, console commands, icon rendering),
// its config and entity classes, and its logger.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        /// <summary>Starts the library afresh, as when the game starts.</summary>
        public static void Init()
        {
            PrefabManager.Init();
            PieceManager.Instance = new PieceManager();
            ItemManager.Instance = new ItemManager();
            CommandManager.Instance = new CommandManager();
            RenderManager.Instance = new RenderManager();
        }
    }

    public static class Logger
    {
        /// <summary>
        /// Unlike Jotunn's logger, which writes through a BepInEx log source, these go straight to
        /// Debug.LogHandler with the level as a text prefix.
        /// </summary>
        public static void LogDebug(object data) => Debug.LogHandler("[Debug] " + data);
        public static void LogInfo(object data) => Debug.LogHandler("[Info] " + data);
        public static void LogWarning(object data) => Debug.LogHandler("[Warning] " + data);
        public static void LogError(object data) => Debug.LogHandler("[Error] " + data);
    }
}

namespace Jotunn.Extensions
{
    /// <summary>Extension methods on the engine's objects; the mod calls none of them.</summary>
    public static class ObjectExtensions
    {
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }

    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Configs
{
    public class PieceTableConfig
    {
        public bool CanRemovePieces { get; set; } = true;
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount = 1, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        /// <summary>The requirement with its item resolved to the game's item, or null for an unknown item.</summary>
        internal Piece.Requirement Resolve()
        {
            ItemDrop item = PrefabManager.Instance.GetPrefab(Item)?.GetComponent<ItemDrop>();
            if (!item) Logger.LogWarning($"Item '{Item}' of a requirement is not in the game");
            return item ? new Piece.Requirement { m_resItem = item, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover } : null;
        }

        internal static Piece.Requirement[] Resolve(IEnumerable<RequirementConfig> configs) =>
            configs.Select(c => c.Resolve()).Where(r => r != null).ToArray();
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public string PieceTable { get; set; }
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public Sprite Icon { get; set; }
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }
}

namespace Jotunn.Entities
{
    public class CustomPieceTable
    {
        public CustomPieceTable(string name, PieceTableConfig config)
        {
            PieceTablePrefab = new GameObject(name);
            PieceTablePrefab.transform.SetParent(PrefabManager.Container.transform, false);
            PieceTable = PieceTablePrefab.AddComponent<PieceTable>();
            PieceTable.m_canRemovePieces = config.CanRemovePieces;
        }

        public GameObject PieceTablePrefab { get; }
        public PieceTable PieceTable { get; }
    }

    public class CustomItem
    {
        /// <summary>A new item cloned from the game's item named basePrefabName.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, PrefabManager.Instance.GetPrefab(basePrefabName));
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemConfig = itemConfig;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }
    }

    public class CustomPiece
    {
        /// <summary>
        /// fixReference is ignored here. In Jotunn, true has the prefab's mock references replaced
        /// by the game's real objects when the piece is registered.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            PieceConfig = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig PieceConfig { get; }
    }

    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public virtual string Help => "";
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        /// <summary>Raised once, when the game's own prefabs exist.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Inactive holder of the prefabs made here, so they never wake.</summary>
        internal static GameObject Container { get; private set; }

        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        internal static void Init()
        {
            Instance = new PrefabManager();
            OnVanillaPrefabsAvailable = null;
            if (Container) UnityEngine.Object.DestroyImmediate(Container);
            Container = new GameObject("_JotunnPrefabs");
            Container.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(Container);
        }

        /// <summary>Called by the game once its prefabs are made.</summary>
        public static void InvokeVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (_prefabs.TryGetValue(name, out GameObject prefab) && prefab) return prefab;
            GameObject game = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
            return game ? game : ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        }

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            GameObject clone = UnityEngine.Object.Instantiate(prefab, Container.transform);
            clone.name = name;
            _prefabs[name] = clone;
            return clone;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; internal set; } = new PieceManager();

        private readonly Dictionary<string, PieceTable> _tables = new Dictionary<string, PieceTable>();

        public void AddPieceTable(CustomPieceTable table) => _tables[table.PieceTablePrefab.name] = table.PieceTable;

        /// <summary>A table added here, or the game's table of that name.</summary>
        internal PieceTable GetPieceTable(string name) =>
            _tables.TryGetValue(name, out PieceTable table) ? table
                : ObjectDB.instance.m_items.Select(i => i.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces)
                    .FirstOrDefault(t => t && t.gameObject.name == name);

        /// <summary>Puts the piece into its table under its category and applies its config to it.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            // Jotunn keeps added pieces and puts them into their tables, and their prefabs into
            // ZNetScene, once the game's data has loaded. This puts the piece into the table at
            // once and never registers the prefab with ZNetScene, so the table must already exist
            // when it is called.
            PieceConfig cfg = customPiece.PieceConfig;
            PieceTable table = GetPieceTable(cfg.PieceTable);
            if (!table || !customPiece.Piece)
            {
                Logger.LogWarning($"Piece table '{cfg.PieceTable}' of {customPiece.PiecePrefab.name} is not there; skipping it.");
                return false;
            }
            Piece piece = customPiece.Piece;
            piece.m_name = cfg.Name ?? piece.m_name;
            piece.m_description = cfg.Description ?? piece.m_description;
            piece.m_category = cfg.Category ?? piece.m_category;
            if (cfg.Icon) piece.m_icon = cfg.Icon;
            piece.m_resources = RequirementConfig.Resolve(cfg.Requirements);
            if (!table.m_pieces.Contains(customPiece.PiecePrefab)) table.m_pieces.Add(customPiece.PiecePrefab);
            return true;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; internal set; } = new ItemManager();

        /// <summary>Puts the item into the game with a recipe from its requirements and the named piece table.</summary>
        public bool AddItem(CustomItem item)
        {
            // Jotunn registers added items once ObjectDB loads. This writes the prefab into
            // ObjectDB and ZNetScene and adds its recipe at once, so both must already exist when
            // it is called.
            ItemConfig cfg = item.ItemConfig;
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = cfg.Name ?? shared.m_name;
            shared.m_description = cfg.Description ?? shared.m_description;
            if (cfg.PieceTable != null) shared.m_buildPieces = PieceManager.Instance.GetPieceTable(cfg.PieceTable);
            ObjectDB.instance.m_items.Add(item.ItemPrefab);
            ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(new Recipe
            {
                m_item = item.ItemDrop,
                m_craftingStation = PrefabManager.Instance.GetPrefab(cfg.CraftingStation ?? "")?.GetComponent<CraftingStation>(),
                m_resources = RequirementConfig.Resolve(cfg.Requirements),
            });
            return true;
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; internal set; } = new CommandManager();

        public void AddConsoleCommand(ConsoleCommand command) => Console.m_commands[command.Name] = command.Run;
    }

    /// <summary>The renderer's stand-in: a blank icon once a world is loaded, none before.</summary>
    public class RenderManager
    {
        public static RenderManager Instance { get; internal set; } = new RenderManager();

        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        public Sprite Render(RenderRequest request)
        {
            // Rotation and UseCache are ignored and nothing is drawn. The sprite wraps a new blank
            // 128 by 128 texture named after the target, where Jotunn renders the target's model
            // into the image.
            if (!ZNet.instance) return null;
            Sprite sprite = Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
            sprite.name = request.Target.name;
            return sprite;
        }

        public class RenderRequest
        {
            public RenderRequest(GameObject target) => Target = target;

            public GameObject Target { get; }
            public Quaternion Rotation { get; set; }
            public bool UseCache { get; set; }
        }
    }
}
