// Stand-in of the game's Inventory: a grid of item stacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>Called after every change.</summary>
    public Action m_onChanged;

    /// <summary>
    /// The name and background sprite are ignored in this stub, while the game's Inventory keeps
    /// them as its name and grid background.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>Adds stack items of the ObjectDB prefab of that name: they top up matching stacks, then fill empty slots; when they don't all fit nothing is added and null is returned.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool isNew = false)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || stack <= 0)
        {
            return null;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_durability = item.GetMaxDurability();
        item.m_equipped = false;
        return AddItem(item) ? m_lastAdded : null;
    }

    /// <summary>Adds the item (in stacks of at most its stack size); false, adding nothing, when it doesn't fit.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        int left = item.m_stack;
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (left > 0 && Stacks(other, item) && other.m_stack < max)
            {
                int moved = Math.Min(max - other.m_stack, left);
                other.m_stack += moved;
                left -= moved;
                m_lastAdded = other;
            }
        }
        while (left > 0)
        {
            Vector2i slot = FindEmptySlot();
            ItemDrop.ItemData added = item.Clone();
            added.m_stack = Math.Min(max, left);
            added.m_gridPos = slot;
            added.m_equipped = false;
            m_inventory.Add(added);
            left -= added.m_stack;
            m_lastAdded = added;
        }
        Changed();
        return true;
    }

    private ItemDrop.ItemData m_lastAdded;

    /// <summary>Whether stack items like this one fit (stack &lt; 0: the item's own stack).</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack < 0)
        {
            stack = item.m_stack;
        }
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        int room = GetEmptySlots() * max;
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (Stacks(other, item))
            {
                room += Math.Max(0, max - other.m_stack);
            }
        }
        return stack <= room;
    }

    private static bool Stacks(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        return a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_variant == b.m_variant
            && a.m_shared.m_maxStackSize > 1;
    }

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        if (removed)
        {
            Changed();
        }
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        Changed();
        return true;
    }

    /// <summary>Removes amount items of that shared name (e.g. "$item_wood"), taking from the smallest stacks first.</summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1)
    {
        List<ItemDrop.ItemData> stacks = m_inventory.FindAll(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality));
        stacks.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (ItemDrop.ItemData item in stacks)
        {
            if (amount <= 0)
            {
                break;
            }
            int taken = Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0)
            {
                m_inventory.Remove(item);
            }
        }
        Changed();
    }

    /// <summary>How many items of that shared name the inventory holds.</summary>
    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if ((name == null || item.m_shared.m_name == name) && (quality < 0 || item.m_quality == quality))
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// <summary>
    /// Only invokes m_onChanged here; the game's Inventory also recomputes its total weight on each
    /// change, which this stub does not track.
    /// </summary>
    private void Changed()
    {
        m_onChanged?.Invoke();
    }
}
