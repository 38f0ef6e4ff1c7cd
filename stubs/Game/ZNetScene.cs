// Stand-in of the game's ZNetScene: the registry of network prefabs by name hash and of live objects by ZDO.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    private Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_namedPrefabs = new Dictionary<int, GameObject>();
        m_instances = new Dictionary<ZDO, ZNetView>();
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    /// <summary>Removes the object for good: its ZDO is destroyed with it.</summary>
    public void Destroy(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null)
        {
            ZDO zdo = nview.GetZDO();
            zdo.m_destroyed = true;
            m_instances.Remove(zdo);
        }
        Object.Destroy(go);
    }

    internal void AddInstance(ZDO zdo, ZNetView nview) => m_instances[zdo] = nview;

    internal void RemoveInstance(ZDO zdo, ZNetView nview)
    {
        if (m_instances.TryGetValue(zdo, out ZNetView known) && ReferenceEquals(known, nview))
        {
            m_instances.Remove(zdo);
        }
    }

    /// <summary>Host-facing: makes the object of a ZDO again from its prefab, the ZDO attached ("loaded again").</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = zdo != null && !zdo.m_destroyed ? GetPrefab(zdo.m_prefab) : null;
        if (prefab == null)
        {
            return null;
        }
        ZNetView.m_initZDO = zdo;
        try
        {
            return Object.Instantiate(prefab, zdo.m_position, zdo.m_rotation);
        }
        finally
        {
            ZNetView.m_initZDO = null;
        }
    }

    /// <summary>Host-facing: unloads the object now, keeping its ZDO, and loads it again; returns the new object.</summary>
    public GameObject Reload(GameObject go)
    {
        ZNetView nview = go != null ? go.GetComponent<ZNetView>() : null;
        ZDO zdo = nview != null ? nview.GetZDO() : null;
        if (zdo == null)
        {
            return null;
        }
        Object.DestroyImmediate(go);
        return CreateObject(zdo);
    }
}
