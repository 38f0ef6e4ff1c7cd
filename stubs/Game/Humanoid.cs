// Stand-in of the game's Humanoid: a character with an inventory and equipment slots.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Humanoid : Character
{
    [NonSerialized] protected Inventory m_inventory;
    [NonSerialized] private ItemDrop.ItemData m_rightItem;
    [NonSerialized] private ItemDrop.ItemData m_leftItem;
    [NonSerialized] private ItemDrop.ItemData m_chestItem;
    [NonSerialized] private ItemDrop.ItemData m_legItem;
    [NonSerialized] private ItemDrop.ItemData m_helmetItem;
    [NonSerialized] private ItemDrop.ItemData m_shoulderItem;
    [NonSerialized] private ItemDrop.ItemData m_utilityItem;

    protected override void Awake()
    {
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_inventory.m_onChanged = OnInventoryChanged;
        base.Awake();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Equipped items that left the inventory are unequipped.</summary>
    private void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem })
        {
            if (item != null && !m_inventory.ContainsItem(item))
            {
                UnequipItem(item, false);
            }
        }
    }

    /// <summary>Puts the item in its slot (replacing what was there); false when it can't be equipped.</summary>
    public virtual bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // This stub ignores triggerEquipEffects and never plays an equip effect, unlike the game's
        // Humanoid, which plays the item's equip effects when the argument is true.
        if (item == null || !item.IsEquipable())
        {
            return false;
        }
        if (IsItemEquiped(item))
        {
            return true;
        }
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem, false);
                if (m_rightItem != null && IsTwoHanded(m_rightItem))
                {
                    UnequipItem(m_rightItem, false);
                }
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
            case ItemDrop.ItemData.ItemType.Trinket:
                UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            default:
                UnequipItem(m_rightItem, false);
                if (IsTwoHanded(item))
                {
                    UnequipItem(m_leftItem, false);
                }
                m_rightItem = item;
                break;
        }
        item.m_equipped = true;
        return true;
    }

    private static bool IsTwoHanded(ItemDrop.ItemData item)
    {
        return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
            || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Attach_Atgeir;
    }

    public virtual void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // This stub ignores triggerEquipEffects, so no unequip effect plays, unlike the game's
        // Humanoid, which plays the item's unequip effects when the argument is true.
        if (item == null)
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        item.m_equipped = false;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && (m_rightItem == item || m_leftItem == item || m_chestItem == item || m_legItem == item
            || m_helmetItem == item || m_shoulderItem == item || m_utilityItem == item);
    }

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    /// <summary>Equips the item, or unequips it when it is equipped.</summary>
    public void ToggleEquipped(ItemDrop.ItemData item)
    {
        if (IsItemEquiped(item))
        {
            UnequipItem(item);
        }
        else
        {
            EquipItem(item);
        }
    }

    /// <summary>Uses an inventory item: equipment toggles, a consumable is eaten (one taken).</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item == null)
        {
            return;
        }
        if (item.IsEquipable())
        {
            ToggleEquipped(item);
        }
        else if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            ConsumeItem(inventory ?? m_inventory, item);
        }
    }

    protected virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_consumeStatusEffect != null)
        {
            m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect.NameHash(), true);
        }
        inventory.RemoveItem(item, 1);
        return true;
    }

    /// <summary>Picks an item lying in the world up into the inventory; false when it can't be picked up or doesn't fit.</summary>
    public bool Pickup(GameObject go)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null || !drop.CanPickup() || !m_inventory.CanAddItem(drop.m_itemData))
        {
            return false;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        if (item.m_dropPrefab == null && ObjectDB.instance != null)
        {
            item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(go));
        }
        m_inventory.AddItem(item);
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(go);
        }
        else
        {
            Destroy(go);
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnRagdollCreated(Ragdoll ragdoll)
    {
        base.OnRagdollCreated(ragdoll);
    }
}
