// Stand-in of the game's ZNetView: ties a GameObject to its ZDO and carries its named RPCs (delivered locally).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    /// <summary>RPC target meaning every peer.</summary>
    public static long Everybody = 0L;
    /// <summary>Set by ZNetScene.CreateObject: the next ZNetView to wake adopts this ZDO.</summary>
    public static ZDO m_initZDO;
    /// <summary>While true, waking ZNetViews get no ZDO (placement ghosts).</summary>
    public static bool m_forceDisableInit;

    [NonSerialized] private ZDO m_zdo;
    [NonSerialized] private Dictionary<int, Delegate> m_functions;

    private void Awake()
    {
        m_functions = new Dictionary<int, Delegate>();
        if (m_forceDisableInit)
        {
            return;
        }
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
            transform.position = m_zdo.m_position;
            transform.rotation = m_zdo.m_rotation;
        }
        else
        {
            m_zdo = new ZDO
            {
                m_prefab = Utils.GetPrefabName(gameObject).GetStableHashCode(),
                m_position = transform.position,
                m_rotation = transform.rotation,
            };
        }
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.AddInstance(m_zdo, this);
        }
    }

    private void OnDestroy()
    {
        if (m_zdo == null)
        {
            return;
        }
        if (!m_zdo.m_destroyed)
        {
            // Unloaded, not removed: the ZDO keeps where the object stood.
            m_zdo.m_position = transform.position;
            m_zdo.m_rotation = transform.rotation;
        }
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.RemoveInstance(m_zdo, this);
        }
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid())
        {
            m_zdo.SetOwner(ZDO.s_localOwner);
        }
    }

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;

    /// <summary>Runs the named RPC of this object with the local peer as sender (every target is local here).</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid() || m_functions == null || !m_functions.TryGetValue(method.GetStableHashCode(), out Delegate f))
        {
            return;
        }
        object[] args = new object[parameters.Length + 1];
        args[0] = ZDO.s_localOwner;
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        f.DynamicInvoke(args);
    }
}
