// Stand-in of the game's ZSyncTransform: writes the owner's position and rotation into the object's ZDO.
using System;
using UnityEngine;

public partial class ZSyncTransform : MonoBehaviour
{
    [NonSerialized] private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void LateUpdate()
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_nview.GetZDO().SetPosition(transform.position);
            m_nview.GetZDO().SetRotation(transform.rotation);
        }
    }
}
