// Stand-in for the Unity engine: colliders and simple AABB-based physics queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
    public Transform transform => collider is null ? null : collider.transform;
}

public class Collider : Component
{
    [SerializeField] bool m_Enabled = true;
    [SerializeField] bool m_IsTrigger;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    /// <summary>
    /// Unity reports the world-space box around the collider's actual shape, but this base class
    /// gives a zero-size box at the transform's position.
    /// </summary>
    public virtual Bounds bounds => new(transform.position, Vector3.zero);
}

public class BoxCollider : Collider
{
    [SerializeField] Vector3 m_Center;
    [SerializeField] Vector3 m_Size = Vector3.one;
    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 size { get => m_Size; set => m_Size = value; }

    public override Bounds bounds
    {
        get
        {
            var b = new Bounds(transform.TransformPoint(m_Center - m_Size * 0.5f), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(m_Center + Vector3.Scale(m_Size, corner)));
            }
            return b;
        }
    }
}

public static class Physics
{
    public const int AllLayers = ~0;

    static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) =>
        Object.s_All.OfType<Collider>().Where(c => Object.Alive(c) && c.enabled && c.gameObject is not null
            && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0
            && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        int count = 0;
        foreach (var c in Candidates(layerMask, queryTriggerInteraction))
        {
            if (count >= results.Length) break;
            var b = c.bounds;
            // The sphere is tested against the collider's axis-aligned bounds rather than its
            // shape, as Unity does, so a rotated box can count as overlapping where Unity would
            // not report it.
            var closest = Vector3.Max(b.min, Vector3.Min(b.max, position));
            if ((closest - position).sqrMagnitude <= radius * radius) results[count++] = c;
        }
        return count;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
        int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        hitInfo = default;
        var dir = direction.normalized;
        if (dir == Vector3.zero) return false;
        bool hit = false;
        // Hits are found on each collider's axis-aligned bounds rather than its true shape, so
        // hits on rotated boxes differ from Unity's.
        foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            if (RayBox(origin, dir, c.bounds, out float t) && t <= maxDistance && (!hit || t < hitInfo.distance))
            {
                hit = true;
                hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
            }
        return hit;
    }

    // Slab test; a ray starting inside a box does not hit it (as with the engine's colliders).
    static bool RayBox(Vector3 origin, Vector3 dir, Bounds b, out float t)
    {
        float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
        Vector3 lo = b.min, hi = b.max;
        float[] mn = { lo.x, lo.y, lo.z }, mx = { hi.x, hi.y, hi.z };
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        t = 0f;
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < mn[i] || o[i] > mx[i]) return false;
                continue;
            }
            float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
        }
        if (far < near || near < 0f) return false;
        t = near;
        return true;
    }
}
