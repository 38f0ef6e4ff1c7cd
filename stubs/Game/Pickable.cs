// Stand-in of the game's Pickable: something that gives an item when picked (berries, grown crops) and may grow back.
using System;
using UnityEngine;

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    /// <summary>Minutes until a picked pickable grows back (0: never).</summary>
    public float m_respawnTimeMinutes;
    public GameObject m_hideWhenPicked;
    public bool m_defaultPicked;
    public bool m_defaultEnabled = true;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private bool m_picked;
    [NonSerialized] private bool m_enabled = true;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_picked = m_defaultPicked;
        m_enabled = m_defaultEnabled;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<bool>("RPC_SetPicked", RPC_SetPicked);
            m_nview.Register("RPC_Pick", RPC_Pick);
            m_picked = m_nview.GetZDO().GetBool(ZDOVars.s_picked, m_defaultPicked);
            m_enabled = m_nview.GetZDO().GetBool(ZDOVars.s_enabled, m_defaultEnabled);
        }
        UpdateVisual();
    }

    private void Update()
    {
        if (!m_picked || m_respawnTimeMinutes <= 0f || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        float pickedAt = m_nview.GetZDO().GetFloat(ZDOVars.s_pickedTime, Time.time);
        if (Time.time - pickedAt >= m_respawnTimeMinutes * 60f)
        {
            SetPicked(false);
        }
    }

    public bool GetPicked() => m_picked;

    /// <summary>Sets the picked state, stored in the ZDO by its owner.</summary>
    public void SetPicked(bool picked)
    {
        m_picked = picked;
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set(ZDOVars.s_picked, picked);
            if (picked)
            {
                m_nview.GetZDO().Set(ZDOVars.s_pickedTime, Time.time);
            }
        }
        UpdateVisual();
    }

    public void SetEnabled(bool enabled)
    {
        m_enabled = enabled;
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);
        }
        UpdateVisual();
    }

    private void RPC_SetPicked(long sender, bool picked)
    {
        SetPicked(picked);
    }

    private void RPC_Pick(long sender)
    {
        if (m_picked || !m_enabled)
        {
            return;
        }
        Drop();
        SetPicked(true);
    }

    private void UpdateVisual()
    {
        if (m_hideWhenPicked != null)
        {
            m_hideWhenPicked.SetActive(m_enabled && !m_picked);
        }
    }

    public bool CanBePicked() => m_enabled && !m_picked && m_itemPrefab != null;

    /// <summary>Picks it: the items go into the character's inventory (or fall at its feet when full).</summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || !CanBePicked() || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        // This stub adds the items straight to the character's inventory. The game instead sends
        // RPC_Pick to the owner, which drops the items at the pickable.
        ItemDrop.ItemData added = character != null
            ? character.GetInventory().AddItem(m_itemPrefab.name, m_amount, 1, 0, 0L, string.Empty, true)
            : null;
        if (added == null)
        {
            Drop();
        }
        m_nview.InvokeRPC(ZNetView.Everybody, "RPC_SetPicked", true);
        return true;
    }

    private void Drop()
    {
        ItemDrop item = m_itemPrefab.GetComponent<ItemDrop>();
        if (item != null)
        {
            ItemDrop.ItemData data = item.m_itemData.Clone();
            data.m_dropPrefab = m_itemPrefab;
            ItemDrop.DropItem(data, m_amount, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        }
    }

    public string GetHoverName() => !string.IsNullOrEmpty(m_overrideName) ? m_overrideName : (m_itemPrefab != null ? m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : name);
}
