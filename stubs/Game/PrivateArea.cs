// Stand-in of the game's PrivateArea: a ward; inside an active ward only its builder may build or remove.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public string m_name = "Guard stone";
    public float m_radius = 32f;
    public bool m_enabledByDefault = true;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private Piece m_piece;
    [NonSerialized] private bool m_enabled;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_enabled = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetBool(ZDOVars.s_enabled, m_enabledByDefault) : m_enabledByDefault;
    }

    private void OnEnable() => s_allAreas.Add(this);

    private void OnDisable() => s_allAreas.Remove(this);

    public void SetEnabled(bool enabled)
    {
        m_enabled = enabled;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);
        }
    }

    /// <summary>Whether the player may use this ward's area: its builder (or a ward no one built).</summary>
    public bool HaveAccess(long playerID)
    {
        long creator = m_piece != null ? m_piece.GetCreator() : 0L;
        return creator == 0L || creator == playerID;
    }

    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 d = point - transform.position;
        d.y = 0f;
        return d.magnitude <= m_radius + radius;
    }

    /// <summary>False when the point lies inside an active ward the local player has no access to.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        foreach (PrivateArea area in s_allAreas)
        {
            if (area != null && area.m_enabled && area.IsInside(point, radius) && !area.HaveAccess(me))
            {
                return false;
            }
        }
        return true;
    }
}
