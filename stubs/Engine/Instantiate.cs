// Stand-in for the Unity engine: Object.Instantiate, copying hierarchies the way serialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine;

public partial class Object
{
    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null, false);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        (T)Clone(original, position, rotation, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent, true);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        (T)Clone(original, position, rotation, parent, false);

    static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool keepLocal)
    {
        if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is not GameObject && original is not Component)
        {
            // MemberwiseClone copies every field, serialized or not, unlike Unity's serialization
            // copy; only Texture pixels and Material ints are copied deeply.
            var copy = (Object)original.MemberwiseClone();
            copy.m_Id = ++s_NextId;
            copy.m_DontDestroy = false;
            s_All.Add(copy);
            if (copy is Texture tex) tex.m_Pixels = (Color32[])tex.m_Pixels.Clone();
            if (copy is Material mat) mat.m_Ints = new Dictionary<string, int>(mat.m_Ints);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        var srcRoot = original as GameObject ?? ((Component)original).m_GameObject;
        var map = new Dictionary<Object, Object>();
        var pairs = new List<(Component src, Component dst)>();
        var root = CloneTree(srcRoot, parent, map, pairs);
        root.name = srcRoot.name + "(Clone)";
        Transform st = srcRoot.transform, rt = root.transform;
        if (!keepLocal)
        {
            rt.position = position ?? st.position;
            rt.rotation = rotation ?? st.rotation;
        }
        foreach (var (src, dst) in pairs)
        {
            CopyFields(src, dst, src.GetType(), map, 0);
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
        }
        root.AwakeTree();
        return map[original];
    }

    static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        var dst = new GameObject(src.name) { layer = src.layer, m_Active = src.m_Active };
        map[src] = dst;
        Transform s = src.transform, d = dst.transform;
        map[s] = d;
        d.SetParentRaw(parent);
        d.localPosition = s.localPosition;
        d.localRotation = s.localRotation;
        d.localScale = s.localScale;
        foreach (var c in src.m_Components)
        {
            if (c is Transform) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true);
            dst.Attach(copy, false);
            map[c] = copy;
            pairs.Add((c, copy));
        }
        foreach (var child in s.m_Children.ToArray()) CloneTree(child.gameObject, d, map, pairs);
        return dst;
    }

    static bool IsEngineBase(Type t) =>
        t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

    static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t is not null && !IsEngineBase(t); t = t.BaseType)
            foreach (var f in t.GetFields(flags))
            {
                if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                if (!IsSerializable(f.FieldType)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
            }
    }

    static bool IsSerializable(Type t)
    {
        // Any struct passes here, while Unity copies only built-in or [Serializable] structs.
        if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
        if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
        if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
        return IsPlainSerializable(t);
    }

    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && t.IsSerializable
        && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t)
        && !(t.Namespace ?? "").StartsWith("System");

    static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
    {
        // A null plain-class field stays null in the clone here; Unity's serializer cannot store
        // null for such classes and gives the clone a new instance.
        if (value is null) return null;
        if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
        if (type.IsValueType || type == typeof(string)) return value;
        if (type.IsArray)
        {
            var src = (Array)value;
            var et = type.GetElementType();
            var arr = Array.CreateInstance(et, src.Length);
            for (int i = 0; i < src.Length; i++) arr.SetValue(CopyValue(src.GetValue(i), et, map, depth), i);
            return arr;
        }
        if (IsList(type))
        {
            var et = type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(type);
            foreach (var item in (IList)value) list.Add(CopyValue(item, et, map, depth));
            return list;
        }
        if (depth >= 10) return null;
        var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null
            ? Activator.CreateInstance(type, nonPublic: true)
            : FormatterServices.GetUninitializedObject(type);
        CopyFields(value, copy, type, map, depth + 1);
        return copy;
    }
}
