/*
 * Turns a comma-separated list of world rock prefabs from the config into placeable building
 * pieces, each with its own build-menu icon. Create looks up each name, and CreateRock clones the
 * prefab, strips its mining, destruction and hover components, and measures its horizontal size.
 * The piece is then registered with a stone cost that scales with that size. Pieces whose icon
 * can't be rendered yet wait in a shared list that EnsureIcons retries at most every five seconds,
 * and IsRock recognises the clones by their name prefix.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace SolraRo;

/// <summary>
/// Small rocks you can place anywhere (the Landscaping tab) for walls, paths
/// and raised borders. They're plain pieces you can stack, and removing them
/// gives the stone back.
/// </summary>
internal static class Rocks
{
    /// <summary>
    /// CreateRock names every clone with this prefix and IsRock tests for it with an ordinal
    /// comparison, so the two are tied together.
    /// </summary>
    public const string RockPrefix = "VUH_Rock_";
    private const string Category = "Landscaping";

    /// <summary>
    /// Pieces registered before their icon could be rendered; EnsureIcons drops each one once it
    /// succeeds.
    /// </summary>
    private static readonly List<Piece> NeedIcons = [];
    /// <summary>
    /// Unscaled time before which EnsureIcons does nothing; it starts at zero, so the first call
    /// tries at once.
    /// </summary>
    private static float _nextIconTry;

    public static bool IsRock(GameObject go) =>
        go && Utils.GetPrefabName(go).StartsWith(RockPrefix, System.StringComparison.Ordinal);

    /// <summary>Makes one placeable piece out of each configured rock.</summary>
    public static void Create(string table)
    {
        // With rocks turned off, nothing is registered and no summary is logged.
        if (!HoeConfig.EnableRocks.Value) return;
        var made = 0;
        // Empty items from doubled or trailing commas are dropped, and each name is trimmed, so
        // "a, b" gives "a" and "b".
        foreach (var raw in HoeConfig.RockPrefabs.Value
                     .Split([','], System.StringSplitOptions.RemoveEmptyEntries))
        {
            var name = raw.Trim();
            var source = PrefabManager.Instance.GetPrefab(name);
            if (!source)
            {
                Jotunn.Logger.LogWarning($"Rock '{name}' isn't in the game; skipping it.");
                continue;
            }
            // A failure on one rock is logged and the loop moves on; made counts only the rocks
            // that were actually registered.
            try
            {
                if (CreateRock(source, table)) made++;
            }
            catch (System.Exception e)
            {
                Jotunn.Logger.LogWarning($"Couldn't make a placeable rock from '{name}': {e.Message}");
            }
        }
        Jotunn.Logger.LogInfo($"Added {made} placeable rocks.");
    }

    private static bool CreateRock(GameObject source, string table)
    {
        var go = PrefabManager.Instance.CreateClonedPrefab(RockPrefix + source.name, source);

        // Strip mining, destruction and hover logic.
        foreach (var r in go.GetComponentsInChildren<MineRock5>(true)) Object.DestroyImmediate(r);
        foreach (var r in go.GetComponentsInChildren<MineRock>(true)) Object.DestroyImmediate(r);
        foreach (var d in go.GetComponentsInChildren<Destructible>(true)) Object.DestroyImmediate(d);
        foreach (var d in go.GetComponentsInChildren<DropOnDestroyed>(true)) Object.DestroyImmediate(d);
        foreach (var h in go.GetComponentsInChildren<HoverText>(true)) Object.DestroyImmediate(h);

        // The clone is given a network view if the source had none, and it is marked persistent.
        var nview = go.GetComponent<ZNetView>();
        if (!nview) nview = go.AddComponent<ZNetView>();
        nview.m_persistent = true;

        // A rock with no measurable mesh (0.01 m or less across) is destroyed and not counted by
        // Create.
        var size = Size(go);
        if (size <= 0.01f)
        {
            Object.DestroyImmediate(go);
            return false;
        }

        var piece = go.GetComponent<Piece>();
        if (!piece) piece = go.AddComponent<Piece>();
        // Free placement on or off the ground, stacking, rotation and removal are all allowed.
        piece.m_groundPiece = false;
        piece.m_groundOnly = false;
        piece.m_clipGround = true;
        piece.m_canRotate = true;
        piece.m_canBeRemoved = true;
        piece.m_allowRotatedOverlap = true;
        piece.m_noClipping = false;
        piece.m_randomInitBuildRotation = true;

        // The stone's icon stands in until the rock's own icon is rendered.
        var stoneItem = PrefabManager.Instance.GetPrefab("Stone");
        var stone = stoneItem ? stoneItem.GetComponent<ItemDrop>() : null;
        var cfg = new Jotunn.Configs.PieceConfig
        {
            Name = Pretty(source.name),
            Description = $"A rock from the world, about {size:0.#} m across. Remove it again with the hoe.",
            PieceTable = table,
            Category = Category,
            Icon = stone ? stone.m_itemData.GetIcon() : piece.m_icon,
        };
        if (HoeConfig.RocksCostStone.Value)
        {
            // The cost is size times stone per metre, rounded and held between 1 and 50; e.g. 2.4
            // m at 5 per metre gives 12 stone.
            var amount = Mathf.Clamp(
                Mathf.RoundToInt(size * HoeConfig.RockStonePerMetre.Value), 1, 50);
            cfg.AddRequirement(new Jotunn.Configs.RequirementConfig("Stone", amount, 0, true));
        }

        var custom = new CustomPiece(go, false, cfg);
        if (!PieceManager.Instance.AddPiece(custom)) return false;
        // Whether or not the icon renders now, the rock still counts as created; a failed render
        // is only queued.
        if (!TryRenderIcon(piece)) NeedIcons.Add(piece);
        return true;
    }

    /// <summary>
    /// Tries to show each rock in the build menu. Rendering can fail before the
    /// game is ready for it, so it's retried every few seconds.
    /// </summary>
    public static void EnsureIcons()
    {
        if (NeedIcons.Count == 0 || Time.unscaledTime < _nextIconTry) return;
        // The next attempt is scheduled before trying, so a failing render waits five seconds
        // rather than retrying every call.
        _nextIconTry = Time.unscaledTime + 5f;
        // Walking backwards keeps RemoveAt from skipping the entry after a removed one.
        for (var i = NeedIcons.Count - 1; i >= 0; i--)
            if (TryRenderIcon(NeedIcons[i])) NeedIcons.RemoveAt(i);
    }

    private static bool TryRenderIcon(Piece piece)
    {
        // A destroyed piece reports success, so it leaves the retry list.
        if (!piece) return true; // gone anyway
        try
        {
            var icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(piece.gameObject)
            {
                Rotation = RenderManager.IsometricRotation,
                UseCache = true,
            });
            if (!icon) return false;
            piece.m_icon = icon;
            return true;
        }
        catch (System.Exception e)
        {
            Jotunn.Logger.LogDebug($"Icon for {piece.name} not rendered yet: {e.Message}");
            return false;
        }
    }

    /// <summary>Horizontal extent of the rock's visible geometry, in metres.</summary>
    private static float Size(GameObject go)
    {
        var root = go.transform;
        var any = false;
        var min = Vector3.zero;
        var max = Vector3.zero;
        foreach (var f in go.GetComponentsInChildren<MeshFilter>(true))
        {
            if (!f.sharedMesh) continue;
            if (f.GetComponent<ParticleSystemRenderer>()) continue; // particles aren't part of the rock

            // Measure the mesh's own bounds rather than the renderer's.
            var local = f.sharedMesh.bounds;
            // The bits of i pick the sign per axis: bit 0 for x, bit 1 for y, bit 2 for z; e.g. i
            // = 5 gives (+, -, +).
            for (var i = 0; i < 8; i++)
            {
                var corner = local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                // Each corner goes to world space and back into the root's space, so child
                // offsets, rotations and scales all count in one frame.
                var p = root.InverseTransformPoint(f.transform.TransformPoint(corner));
                if (!any) { min = max = p; any = true; }
                else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
        }
        if (!any) return 0f;
        // The root's own scale is applied here because InverseTransformPoint removed it; height is
        // ignored and the wider of x and z wins.
        var d = Vector3.Scale(max - min, root.lossyScale);
        return Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.z));
    }

    /// <summary>"rf_hugerock_ice_large" to "Rock: Rf Hugerock Ice Large".</summary>
    private static string Pretty(string prefabName)
    {
        var words = new List<string>();
        // Repeated underscores leave empty words, which are dropped; only the first letter of each
        // word is raised, and the rest stays as it was.
        foreach (var w in prefabName.Replace('_', ' ').Split(' '))
            if (w.Length > 0) words.Add(char.ToUpperInvariant(w[0]) + w.Substring(1));
        return "Rock: " + string.Join(" ", words);
    }
}
