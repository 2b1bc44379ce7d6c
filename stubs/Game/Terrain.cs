// Stand-in for the game's terrain: zones of 64 m, each a Heightmap with a TerrainComp that keeps
// level, smooth and paint edits; terrain operations; ground height.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TerrainModifier
{
    public enum PaintType { Dirt, Cultivate, Paved, Reset, ClearVegetation }
}

public class Heightmap : MonoBehaviour
{
    public static readonly Color m_paintMaskDirt = new Color(1f, 0f, 0f, 1f);
    public static readonly Color m_paintMaskCultivated = new Color(0f, 1f, 0f, 1f);
    public static readonly Color m_paintMaskPaved = new Color(0f, 0f, 1f, 1f);
    public static readonly Color m_paintMaskNothing = new Color(0f, 0f, 0f, 1f);

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    public bool m_isDistantLod;

    private void Awake() => s_heightmaps.Add(this);
    private void OnDestroy() => s_heightmaps.Remove(this);

    /// <summary>The ground as the world made it: a gentle slope with low swells.</summary>
    public static float BaseHeight(float x, float z) =>
        10f + 0.05f * x + 0.03f * z + 0.8f * Mathf.Sin(x * 0.15f) * Mathf.Cos(z * 0.12f);

    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap hm in s_heightmaps)
        {
            float half = hm.m_width * hm.m_scale / 2f;
            Vector3 c = hm.transform.position;
            float dx = Mathf.Max(Mathf.Abs(point.x - c.x) - half, 0f);
            float dz = Mathf.Max(Mathf.Abs(point.z - c.z) - half, 0f);
            if (dx * dx + dz * dz <= radius * radius) heightmaps.Add(hm);
        }
    }

    public static Heightmap FindHeightmap(Vector3 point) => s_heightmaps.Find(hm => hm.Contains(point));

    private bool Contains(Vector3 point)
    {
        float half = m_width * m_scale / 2f;
        Vector3 c = transform.position;
        return Mathf.Abs(point.x - c.x) <= half && Mathf.Abs(point.z - c.z) <= half;
    }

    public TerrainComp GetAndCreateTerrainCompiler()
    {
        TerrainComp tc = GetComponent<TerrainComp>();
        return tc ? tc : gameObject.AddComponent<TerrainComp>();
    }

    public void WorldToVertex(Vector3 worldPos, out int x, out int y)
    {
        Vector3 local = worldPos - transform.position;
        x = Mathf.RoundToInt(local.x / m_scale) + m_width / 2;
        y = Mathf.RoundToInt(local.z / m_scale) + m_width / 2;
    }

    /// <summary>Paint vertices lie on the same grid as height vertices.</summary>
    public void WorldToVertexMask(Vector3 worldPos, out int x, out int y) => WorldToVertex(worldPos, out x, out y);

    internal Vector3 VertexPosition(int x, int z) =>
        transform.position + new Vector3((x - m_width / 2) * m_scale, 0f, (z - m_width / 2) * m_scale);

    /// <summary>Height of a vertex, relative to this heightmap's origin.</summary>
    public float GetHeight(int x, int z)
    {
        // In this stub the base height comes from the fixed BaseHeight formula, not from the
        // generated world terrain the game's heightmap reads.
        Vector3 p = VertexPosition(x, z);
        float height = BaseHeight(p.x, p.z) - transform.position.y;
        TerrainComp tc = GetComponent<TerrainComp>();
        if (tc && tc.m_initialized)
        {
            int i = z * (m_width + 1) + x;
            height += tc.m_levelDelta[i] + tc.m_smoothDelta[i];
        }
        return height;
    }

    /// <summary>World height of the ground at a point, between the four vertices around it.</summary>
    public float GetWorldHeight(Vector3 worldPos)
    {
        Vector3 local = worldPos - transform.position;
        float fx = Mathf.Clamp(local.x / m_scale + m_width / 2, 0f, m_width);
        float fz = Mathf.Clamp(local.z / m_scale + m_width / 2, 0f, m_width);
        int x = Mathf.Min(Mathf.FloorToInt(fx), m_width - 1), z = Mathf.Min(Mathf.FloorToInt(fz), m_width - 1);
        float tx = fx - x, tz = fz - z;
        float a = Mathf.Lerp(GetHeight(x, z), GetHeight(x + 1, z), tx);
        float b = Mathf.Lerp(GetHeight(x, z + 1), GetHeight(x + 1, z + 1), tx);
        return transform.position.y + Mathf.Lerp(a, b, tz);
    }

    /// <summary>The paint at a point: grass where nothing is painted.</summary>
    public string GetPaintName(Vector3 worldPos)
    {
        TerrainComp tc = GetComponent<TerrainComp>();
        WorldToVertexMask(worldPos, out int x, out int y);
        int i = y * (m_width + 1) + x;
        if (!tc || !tc.m_initialized || !tc.m_modifiedPaint[i]) return "grass";
        Color c = tc.m_paintMask[i];
        return c == m_paintMaskDirt ? "dirt" : c == m_paintMaskCultivated ? "cultivated"
            : c == m_paintMaskPaved ? "paved" : "cleared";
    }

    public bool IsCultivated(Vector3 worldPos) => GetPaintName(worldPos) == "cultivated";

    /// <summary>Asks for the mesh to be rebuilt from the edits; nothing is drawn here.</summary>
    public void Poke(bool delayed, bool clearCache)
    {
    }
}

public class TerrainComp : MonoBehaviour
{
    public Heightmap m_hmap;
    public ZNetView m_nview;
    public bool m_initialized;
    public int m_width;
    public bool[] m_modifiedHeight;
    public float[] m_levelDelta;
    public float[] m_smoothDelta;
    public bool[] m_modifiedPaint;
    public Color[] m_paintMask;

    private void Awake()
    {
        m_hmap = GetComponent<Heightmap>();
        m_nview = GetComponent<ZNetView>();
        m_width = m_hmap.m_width;
        int count = (m_width + 1) * (m_width + 1);
        m_modifiedHeight = new bool[count];
        m_levelDelta = new float[count];
        m_smoothDelta = new float[count];
        m_modifiedPaint = new bool[count];
        m_paintMask = new Color[count];
        m_initialized = true;
    }

    public static TerrainComp FindTerrainCompiler(Vector3 pos)
    {
        Heightmap hm = Heightmap.FindHeightmap(pos);
        return hm ? hm.GetComponent<TerrainComp>() : null;
    }

    /// <summary>Stores the edits with the zone; the arrays are the stored state here.</summary>
    public void Save(bool force)
    {
    }

    /// <summary>Applies an operation at a point: smooth, level, raise and paint, each within its radius.</summary>
    public void DoOperation(Vector3 pos, Vector3 rotation, TerrainOp.Settings s)
    {
        // This stub ignores the rotation argument and the settings m_smoothPower, m_paintStrength,
        // m_paintHeightCheck and m_rotation. In the game's operation these shape the smoothing
        // falloff, set how strongly paint is applied, limit paint by height and turn square areas.
        int verts = m_width + 1;
        float origin = m_hmap.transform.position.y;
        // Smoothing goes first, so a raise still moves the centre by its full amount.
        foreach (int pass in new[] { 2, 0, 1, 3 })
        {
            float radius = pass == 0 ? (s.m_level ? s.m_levelRadius : -1f) : pass == 1 ? (s.m_raise ? s.m_raiseRadius : -1f)
                : pass == 2 ? (s.m_smooth ? s.m_smoothRadius : -1f) : (s.m_paintCleared ? s.m_paintRadius : -1f);
            if (radius <= 0f) continue;
            float[] before = new float[verts * verts];
            if (pass == 2)
                for (int i = 0; i < before.Length; i++) before[i] = m_hmap.GetHeight(i % verts, i / verts);
            for (int z = 0; z < verts; z++)
                for (int x = 0; x < verts; x++)
                {
                    Vector3 v = m_hmap.VertexPosition(x, z);
                    float dx = Mathf.Abs(v.x - pos.x), dz = Mathf.Abs(v.z - pos.z);
                    float d = s.m_square ? Mathf.Max(dx, dz) : Mathf.Sqrt(dx * dx + dz * dz);
                    if (d > radius) continue;
                    int i = z * verts + x;
                    if (pass == 3)
                    {
                        Paint(i, s.m_paintType);
                        continue;
                    }
                    if (pass == 0)
                    {
                        m_levelDelta[i] = pos.y + s.m_levelOffset - origin - Heightmap.BaseHeight(v.x, v.z);
                        m_smoothDelta[i] = 0f;
                    }
                    else if (pass == 1)
                    {
                        m_levelDelta[i] += s.m_raiseDelta * (1f - Mathf.Pow(d / radius, s.m_raisePower));
                    }
                    else
                    {
                        float sum = 0f;
                        int n = 0;
                        for (int nz = Math.Max(z - 1, 0); nz <= Math.Min(z + 1, m_width); nz++)
                            for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, m_width); nx++, n++)
                                sum += before[nz * verts + nx];
                        m_smoothDelta[i] += (sum / n - before[i]) * (1f - d / radius);
                    }
                    m_levelDelta[i] = Mathf.Clamp(m_levelDelta[i], -8f, 8f);
                    m_modifiedHeight[i] = true;
                }
        }
    }

    private void Paint(int i, TerrainModifier.PaintType type)
    {
        m_modifiedPaint[i] = type != TerrainModifier.PaintType.Reset;
        // This stub writes the full mask colour at once, where the game blends toward it by the
        // paint strength.
        m_paintMask[i] = type switch
        {
            TerrainModifier.PaintType.Dirt => Heightmap.m_paintMaskDirt,
            TerrainModifier.PaintType.Cultivate => Heightmap.m_paintMaskCultivated,
            TerrainModifier.PaintType.Paved => Heightmap.m_paintMaskPaved,
            TerrainModifier.PaintType.ClearVegetation => Heightmap.m_paintMaskNothing,
            _ => Color.clear,
        };
    }
}

public class TerrainOp : MonoBehaviour
{
    /// <summary>Set while a ghost is made, so its operation does nothing.</summary>
    public static bool m_forceDisableTerrainOps;

    public Settings m_settings = new Settings();
    public GameObject m_spawnOnPlaced;

    [Serializable]
    public class Settings
    {
        public bool m_level;
        public float m_levelRadius = 2f;
        public float m_levelOffset;
        public bool m_raise;
        public float m_raiseRadius = 2f;
        public float m_raisePower = 1f;
        public float m_raiseDelta;
        public bool m_smooth;
        public float m_smoothRadius = 2f;
        public float m_smoothPower = 3f;
        public bool m_paintCleared;
        public bool m_paintHeightCheck;
        public TerrainModifier.PaintType m_paintType;
        public float m_paintRadius = 2f;
        public float m_paintStrength = 1f;
        public bool m_square;
        public bool m_rotation;

        /// <summary>The largest radius of the operations that are on.</summary>
        public float GetRadius()
        {
            float r = 0f;
            if (m_level) r = Mathf.Max(r, m_levelRadius);
            if (m_raise) r = Mathf.Max(r, m_raiseRadius);
            if (m_smooth) r = Mathf.Max(r, m_smoothRadius);
            if (m_paintCleared) r = Mathf.Max(r, m_paintRadius);
            return r;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (m_forceDisableTerrainOps) return;
        var list = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, m_settings.GetRadius(), list);
        foreach (Heightmap hm in list)
        {
            TerrainComp tc = hm.GetAndCreateTerrainCompiler();
            // In this stub, a heightmap whose TerrainComp has no owned network view is skipped. In
            // the game, a client that does not own the terrain sends the operation to the owner to
            // apply.
            if (tc.m_nview && tc.m_nview.IsOwner()) tc.DoOperation(transform.position, Vector3.zero, m_settings);
        }
        OnPlaced();
        Destroy(gameObject);
    }

    public void OnPlaced()
    {
        if (m_spawnOnPlaced) Instantiate(m_spawnOnPlaced, transform.position, Quaternion.identity);
    }
}

public class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance;

    private void Awake() => instance = this;

    /// <summary>Grass is regrown from the paint when drawn; nothing is drawn here.</summary>
    public void ResetGrass(Vector3 center, float radius)
    {
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    private void Awake() => instance = this;

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        Heightmap hm = Heightmap.FindHeightmap(p);
        height = hm ? hm.GetWorldHeight(p) : p.y;
        return hm;
    }
}
