// Stand-in of the game's ZDO: an object's network data, typed values kept by int hash (string keys use their stable hash).
using System.Collections.Generic;
using UnityEngine;

public partial class ZDO
{
    private static long s_nextID;

    /// <summary>The id of the local peer; objects it creates or claims are owned by it.</summary>
    public static long s_localOwner = 1L;

    public long m_uid;
    /// <summary>Stable hash of the prefab name the object was made from.</summary>
    public int m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    public long m_owner;
    /// <summary>True once ZNetScene.Destroy removed the object for good.</summary>
    public bool m_destroyed;

    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();

    public ZDO()
    {
        m_uid = ++s_nextID;
        m_owner = s_localOwner;
    }

    public bool IsOwner() => m_owner == s_localOwner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsValid() => !m_destroyed;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);

    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);

    /// <summary>Whether any value is stored under the hash.</summary>
    public bool Has(int hash)
    {
        return m_ints.ContainsKey(hash) || m_floats.ContainsKey(hash) || m_longs.ContainsKey(hash);
    }

    public override string ToString() => "ZDO " + m_uid;
}
