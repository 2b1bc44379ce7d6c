// Stand-in for the game's network layer: one local peer that owns what it creates, object ids,
// the scene of networked objects, and keyboard input.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public override string ToString() => UserID + ":" + ID;
}

public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>The local peer's id: it owns what it creates and is the local player's id.</summary>
    public static long GetUID() => 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set while ghosts are made, so they get no network object.</summary>
    public static bool m_forceDisableInit;

    public bool m_persistent;

    /// <summary>Null while the object is not loaded on this peer.</summary>
    [System.NonSerialized] public ZDO m_zdo;

    private void Awake()
    {
        if (m_forceDisableInit || !ZNetScene.instance) return;
        m_zdo = new ZDO { m_uid = ZNetScene.instance.NextId(), m_owner = ZNet.GetUID() };
        ZNetScene.instance.m_instances[m_zdo.m_uid] = this;
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.m_instances.Remove(m_zdo.m_uid);
    }

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == ZNet.GetUID();
    public ZDO GetZDO() => m_zdo;

    public void ClaimOwnership()
    {
        if (m_zdo != null) m_zdo.m_owner = ZNet.GetUID();
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    internal readonly Dictionary<ZDOID, ZNetView> m_instances = new Dictionary<ZDOID, ZNetView>();
    private uint _nextId;

    private void Awake()
    {
        instance = this;
    }

    internal ZDOID NextId() => new ZDOID(ZNet.GetUID(), ++_nextId);

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);

    public GameObject FindInstance(ZDOID id) =>
        m_instances.TryGetValue(id, out ZNetView view) && view ? view.gameObject : null;

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.m_zdo != null) m_instances.Remove(view.m_zdo.m_uid);
        Object.Destroy(go);
    }
}

public class ZInput
{
    public static ZInput instance;

    public static bool GetKey(KeyCode key, bool logUsage = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logUsage = true) => Input.GetKeyDown(key);
    public static float GetMouseScrollWheel() => Internal_GetMouseScrollWheel();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static float Internal_GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}
