using System.Collections.Generic;
using UnityEngine;

namespace SolraRo;

/// <summary>
/// Remembers what terrain looked like before each command, so it can be taken
/// back. Undo assumes the change is the newest thing happening around those
/// spots, which is exactly the "oops" case it's for.
/// </summary>
internal static class TerrainEditor
{
    /// <summary>Everything a command changed inside one circle, tile by tile.</summary>
    internal sealed class Snapshot
    {
        public readonly List<Patch> Patches = [];
        public Vector3 Center;
        public float Radius;
    }

    internal sealed class Patch
    {
        /// <summary>
        /// Tiles are looked up again by this position at restore time rather than by reference.
        /// </summary>
        public Vector3 HeightmapPos;
        /// <summary>
        /// The arrays run in parallel: entry d of HeightIdx pairs with Modified, Level and Smooth
        /// at d, and PaintIdx pairs the same way with PaintModified and Paint.
        /// </summary>
        public int[] HeightIdx = null!;
        public bool[] Modified = null!;
        public bool[] PaintModified = null!;
        public int[] PaintIdx = null!;
        public Color[] Paint = null!;
        public float[] Level = null!;
        public float[] Smooth = null!;
    }

    /// <summary>Records the terrain state of every vertex inside the circle.</summary>
    public static Snapshot Capture(Vector3 center, float radius)
    {
        var snap = new Snapshot { Center = center, Radius = radius };
        // Runs in create mode, so tiles with no edits yet get a compiler and their untouched state
        // is recorded too.
        foreach (var tc in Compilers(center, radius))
        {
            var p = new Patch { HeightmapPos = tc.m_hmap.transform.position };
            // Height and paint use separate vertex grids, so each gets its own index list.
            var heights = Indices(tc, center, radius, paint: false);
            var paints = Indices(tc, center, radius, paint: true);
            p.HeightIdx = [.. heights];
            p.Modified = new bool[heights.Count];
            p.Level = new float[heights.Count];
            p.Smooth = new float[heights.Count];
            for (var d = 0; d < heights.Count; d++)
            {
                var i = heights[d];
                p.Modified[d] = tc.m_modifiedHeight[i];
                p.Level[d] = tc.m_levelDelta[i];
                p.Smooth[d] = tc.m_smoothDelta[i];
            }
            p.PaintIdx = [.. paints];
            p.PaintModified = new bool[paints.Count];
            p.Paint = new Color[paints.Count];
            for (var d = 0; d < paints.Count; d++)
            {
                var i = paints[d];
                p.PaintModified[d] = tc.m_modifiedPaint[i];
                p.Paint[d] = tc.m_paintMask[i];
            }
            snap.Patches.Add(p);
        }
        return snap;
    }

    /// <summary>
    /// Puts the terrain back like it was. Returns how many tiles were out of
    /// reach; those stay in the snapshot so a later undo can finish them.
    /// </summary>
    public static int Restore(Snapshot snap)
    {
        var later = new List<Patch>();
        foreach (var p in snap.Patches)
        {
            var tc = TerrainComp.FindTerrainCompiler(p.HeightmapPos);
            // Out-of-reach tiles are kept for a later try instead of being dropped.
            if (!Writable(tc))
            {
                later.Add(p);
                continue;
            }
            for (var d = 0; d < p.HeightIdx.Length; d++)
            {
                var i = p.HeightIdx[d];
                tc.m_modifiedHeight[i] = p.Modified[d];
                tc.m_levelDelta[i] = p.Level[d];
                tc.m_smoothDelta[i] = p.Smooth[d];
            }
            for (var d = 0; d < p.PaintIdx.Length; d++)
            {
                var i = p.PaintIdx[d];
                tc.m_modifiedPaint[i] = p.PaintModified[d];
                tc.m_paintMask[i] = p.Paint[d];
            }
            Commit(tc);
        }
        ClutterSystem.instance?.ResetGrass(snap.Center, snap.Radius);

        // The snapshot now holds only the unfinished tiles, so the next undo retries just those.
        snap.Patches.Clear();
        snap.Patches.AddRange(later);
        return later.Count;
    }

    /// <summary>Drops all terrain changes inside the radius. Returns how many tiles were out of reach.</summary>
    public static int Reset(Vector3 center, float radius)
    {
        var skipped = 0;
        // Doesn't create compilers, because a tile without one has nothing to reset.
        foreach (var tc in Compilers(center, radius, create: false))
        {
            if (!Writable(tc)) { skipped++; continue; }
            foreach (var i in Indices(tc, center, radius, paint: false))
            {
                tc.m_modifiedHeight[i] = false;
                tc.m_levelDelta[i] = 0f;
                tc.m_smoothDelta[i] = 0f;
            }
            foreach (var i in Indices(tc, center, radius, paint: true))
                tc.m_modifiedPaint[i] = false;
            Commit(tc);
        }
        ClutterSystem.instance?.ResetGrass(center, radius);
        return skipped;
    }

    /// <summary>The terrain compilers of the tiles within the radius.</summary>
    internal static IEnumerable<TerrainComp> Compilers(Vector3 center, float radius, bool create = true)
    {
        var list = new List<Heightmap>();
        Heightmap.FindHeightmap(center, radius, list);
        foreach (var hm in list)
        {
            if (!hm || hm.m_isDistantLod) continue;
            var tc = create
                ? hm.GetAndCreateTerrainCompiler()
                : TerrainComp.FindTerrainCompiler(hm.transform.position);
            // Compilers that aren't initialised or lack height data are skipped.
            if (tc && tc.m_initialized && tc.m_modifiedHeight != null) yield return tc;
        }
    }

    /// <summary>Not our land unless we own it already, or we can take it over.</summary>
    internal static bool Writable(TerrainComp? tc)
    {
        if (!tc || !tc.m_initialized || tc.m_nview == null || !tc.m_nview.IsValid()) return false;
        // Writing needs ownership; if the claim doesn't take effect at once, the tile counts as
        // out of reach.
        if (!tc.m_nview.IsOwner()) tc.m_nview.ClaimOwnership();
        return tc.m_nview.IsOwner();
    }

    internal static void Commit(TerrainComp tc)
    {
        // Saves the edits, then pokes the heightmap so it is rebuilt from them.
        tc.Save(false);
        tc.m_hmap.Poke(true, false);
    }

    /// <summary>
    /// The paint grid can be one cell narrower than the height grid, so its rows are as wide as
    /// its own square.
    /// </summary>
    internal static int PaintWidth(TerrainComp tc) => Mathf.RoundToInt(Mathf.Sqrt(tc.m_paintMask.Length));

    /// <summary>The vertices whose centers fall inside a circle around the point.</summary>
    private static List<int> Indices(TerrainComp tc, Vector3 center, float radius, bool paint)
    {
        var hm = tc.m_hmap;
        var verts = paint ? PaintWidth(tc) : tc.m_width + 1;
        var count = paint ? tc.m_paintMask.Length : tc.m_modifiedHeight.Length;
        int cx, cz;
        if (paint) hm.WorldToVertexMask(center, out cx, out cz);
        else hm.WorldToVertex(center, out cx, out cz);
        // Converts the radius to vertex steps, and the square of ±extra is then cut down to the
        // circle. E.g. 5 m at scale 1 checks an 11 by 11 square.
        var r = radius / hm.m_scale;
        var extra = Mathf.CeilToInt(r);
        var list = new List<int>();
        for (var z = cz - extra; z <= cz + extra; z++)
        {
            // Rows and columns outside the grid are skipped rather than wrapped.
            if (z < 0 || z >= verts) continue;
            for (var x = cx - extra; x <= cx + extra; x++)
            {
                if (x < 0 || x >= verts) continue;
                float dx = x - cx, dz = z - cz;
                if (dx * dx + dz * dz > r * r) continue;
                var i = z * verts + x;
                // Paint arrays may be shorter than the grid, hence the bound.
                if (i < count) list.Add(i);
            }
        }
        return list;
    }
}

/// <summary>
/// The undo history: the last few commands, newest last.
/// </summary>
internal static class UndoHistory
{
    private static readonly LinkedList<TerrainEditor.Snapshot> Steps = new();

    public static int Count => Steps.Count;

    public static void Push(TerrainEditor.Snapshot snap)
    {
        // Null and empty snapshots aren't stored, so every step has something to restore.
        if (snap == null || snap.Patches.Count == 0) return;
        Steps.AddLast(snap);
        while (Steps.Count > HoeConfig.UndoSteps.Value) Steps.RemoveFirst();
    }

    public static void Clear() => Steps.Clear();

    /// <summary>
    /// Undoes the most recent command. Returns what to tell the player.
    /// A command stays in the history until it's undone completely.
    /// </summary>
    public static string Undo()
    {
        if (Steps.Count == 0) return "Nothing to undo";
        var snap = Steps.Last.Value;
        var size = snap.Patches.Count;
        var skipped = TerrainEditor.Restore(snap);
        // Nothing was reachable, so the step stays for another try.
        if (skipped == size)
            return "That change is too far away to undo. Move closer and try again.";
        if (skipped > 0)
            return "Partly undone; part of it is too far away. Move closer and undo again.";
        // A step is removed only once every one of its tiles has been restored.
        Steps.RemoveLast();
        return $"Undone. {Steps.Count} left";
    }
}
