// Stand-in for the game's networking, written from the plug-in's calls: ZDOs (the shared state
// of a networked object), net views with RPCs, network time and the scene of prefabs and
// instances. Peers live in one process: each view belongs to the peer that made it, and an RPC
// runs on the views it is addressed to, as that peer (its local player).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public Player m_player;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    // The world has run a while before anyone builds, as a saved world has.
    public double m_netTime = 2000.0;
    private ZNetPeer m_current;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        m_netTime += Time.deltaTime;
    }

    public double GetTimeSeconds() => m_netTime;

    public ZNetPeer GetCurrentPeer() => m_current;

    public ZNetPeer AddPeer(string playerName)
    {
        var peer = new ZNetPeer { m_uid = m_peers.Count + 1, m_playerName = playerName };
        m_peers.Add(peer);
        return peer;
    }

    // Makes the code that follows run as this peer; returns the peer it replaces.
    public ZNetPeer SwitchTo(ZNetPeer peer)
    {
        ZNetPeer previous = m_current;
        m_current = peer;
        Player.m_localPlayer = peer?.m_player;
        return previous;
    }
}

public class ZDO
{
    public long m_uid;
    public long m_owner;
    public string m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation;
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, long> m_longs = new Dictionary<string, long>();

    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out int v) ? v : defaultValue;

    public long GetLong(string name, long defaultValue = 0L) => m_longs.TryGetValue(name, out long v) ? v : defaultValue;

    public void Set(string name, int value) => m_ints[name] = value;

    public void Set(string name, long value) => m_longs[name] = value;
}

public class ZDOMan
{
    public static ZDOMan instance;

    private readonly List<ZDO> m_objects = new List<ZDO>();
    private long m_nextUid = 1;

    public ZDO CreateNewZDO(Vector3 position, Quaternion rotation, long owner, string prefab)
    {
        var zdo = new ZDO { m_uid = m_nextUid++, m_owner = owner, m_prefab = prefab, m_position = position, m_rotation = rotation };
        m_objects.Add(zdo);
        return zdo;
    }

    public void DestroyZDO(ZDO zdo) => m_objects.Remove(zdo);

    public List<ZDO> GetObjects() => new List<ZDO>(m_objects);
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // Set by ZNetScene while it recreates an object for a ZDO that already exists.
    internal static ZDO s_initZDO;

    private ZDO m_zdo;
    private ZNetPeer m_peer;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        m_peer = ZNet.instance != null ? ZNet.instance.GetCurrentPeer() : null;
        m_zdo = s_initZDO ?? ZDOMan.instance?.CreateNewZDO(transform.position, transform.rotation, m_peer != null ? m_peer.m_uid : 0L, Utils.GetPrefabName(gameObject));
        s_initZDO = null;
        if (m_zdo != null) ZNetScene.instance?.AddInstance(this);
    }

    private void OnDestroy()
    {
        ZNetScene.instance?.RemoveInstance(this);
    }

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo != null && m_peer != null && m_zdo.m_owner == m_peer.m_uid;

    public ZDO GetZDO() => m_zdo;

    public ZNetPeer GetPeer() => m_peer;

    public void ResetZDO() => m_zdo = null;

    public void ClaimOwnership()
    {
        if (m_zdo != null && m_peer != null) m_zdo.m_owner = m_peer.m_uid;
    }

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    // To the owner of the object.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_zdo != null) InvokeRPC(m_zdo.m_owner, method, parameters);
    }

    public void InvokeRPC(long targetPeerID, string method, params object[] parameters)
    {
        if (m_zdo == null || ZNetScene.instance == null) return;
        long sender = m_peer != null ? m_peer.m_uid : 0L;
        foreach (ZNetView view in ZNetScene.instance.GetInstances(m_zdo))
        {
            if (targetPeerID == Everybody || (view.m_peer != null && view.m_peer.m_uid == targetPeerID))
                view.HandleRPC(sender, method, parameters);
        }
    }

    private void HandleRPC(long sender, string method, object[] parameters)
    {
        if (!m_functions.TryGetValue(method, out Delegate f)) return;
        object[] args = new object[parameters.Length + 1];
        args[0] = sender;
        parameters.CopyTo(args, 1);
        ZNetPeer previous = ZNet.instance.SwitchTo(m_peer);
        try
        {
            f.DynamicInvoke(args);
        }
        finally
        {
            ZNet.instance.SwitchTo(previous);
        }
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly List<ZNetView> m_instances = new List<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    internal void AddInstance(ZNetView view) => m_instances.Add(view);

    internal void RemoveInstance(ZNetView view) => m_instances.Remove(view);

    public List<ZNetView> GetInstances(ZDO zdo) => m_instances.Where(v => v != null && v.GetZDO() == zdo).ToList();

    public List<ZNetView> GetInstances(ZNetPeer peer) => m_instances.Where(v => v != null && v.IsValid() && v.GetPeer() == peer).ToList();

    // Loads, for this peer, every object of the world it has no instance of yet.
    public void CreateObjects(ZNetPeer peer)
    {
        ZNetPeer previous = ZNet.instance.SwitchTo(peer);
        try
        {
            foreach (ZDO zdo in ZDOMan.instance.GetObjects())
            {
                GameObject prefab = GetPrefab(zdo.m_prefab);
                if (prefab == null || GetInstances(zdo).Any(v => v.GetPeer() == peer)) continue;
                ZNetView.s_initZDO = zdo;
                Object.Instantiate(prefab, zdo.m_position, zdo.m_rotation);
            }
        }
        finally
        {
            ZNet.instance.SwitchTo(previous);
        }
    }

    // The peer leaves the area: its instances go, the ZDOs stay. The view is reset first, so the
    // object's own OnDestroy sees it as no longer valid.
    public void RemoveObjects(ZNetPeer peer)
    {
        foreach (ZNetView view in GetInstances(peer))
        {
            view.ResetZDO();
            Object.Destroy(view.gameObject);
        }
    }

    // Removes a networked object from the world: the other peers' instances are unloaded, the
    // ZDO is dropped, and this instance's view is reset too before it is destroyed.
    public void Destroy(GameObject go)
    {
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.IsValid())
        {
            ZDO zdo = nview.GetZDO();
            foreach (ZNetView other in GetInstances(zdo))
            {
                other.ResetZDO();
                if (other != nview) Object.Destroy(other.gameObject);
            }
            ZDOMan.instance.DestroyZDO(zdo);
        }
        Object.Destroy(go);
    }
}

public static class StringExtensionMethods
{
    // A hash that is the same on every machine and run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str)
                hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}
