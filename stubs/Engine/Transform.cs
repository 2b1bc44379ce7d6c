// Stand-in for the Unity engine: the Transform hierarchy (local values stored, world values composed).
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new();

    internal Transform() { }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => m_Parent; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t.m_Parent is not null) t = t.m_Parent; return t; } }
    public int childCount => m_Children.Count;
    /// <summary>
    /// An out-of-range index throws the list's ArgumentOutOfRangeException here, whereas Unity
    /// throws a UnityException.
    /// </summary>
    public Transform GetChild(int index) => m_Children[index];

    public Vector3 position
    {
        get => m_Parent is null ? localPosition : m_Parent.TransformPoint(localPosition);
        set => localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_Parent is null ? localRotation : m_Parent.rotation * localRotation;
        set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }
    public Vector3 lossyScale => m_Parent is null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);

    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 point)
    {
        var p = localPosition + localRotation * Vector3.Scale(localScale, point);
        return m_Parent is null ? p : m_Parent.TransformPoint(p);
    }
    public Vector3 InverseTransformPoint(Vector3 point)
    {
        if (m_Parent is not null) point = m_Parent.InverseTransformPoint(point);
        return Divide(Quaternion.Inverse(localRotation) * (point - localPosition), localScale);
    }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (ReferenceEquals(parent, m_Parent)) return;
        for (var t = parent; t is not null; t = t.m_Parent)
            if (ReferenceEquals(t, this)) { Debug.LogError($"Can't make '{name}' a child of its own descendant."); return; }
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        SetParentRaw(parent);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = Divide(scale, m_Parent is null ? Vector3.one : m_Parent.lossyScale);
        }
        gameObject?.AwakeTree();
    }

    internal void SetParentRaw(Transform parent)
    {
        m_Parent?.m_Children.Remove(this);
        m_Parent = parent;
        parent?.m_Children.Add(this);
    }

    static Vector3 Divide(Vector3 a, Vector3 b) =>
        new(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
}
