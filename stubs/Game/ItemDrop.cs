// Stand-in of the game's ItemDrop: an item lying in the world (or an item prefab), with its ItemData and shared data.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    /// <summary>Every item lying in the live world.</summary>
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    /// <summary>Seconds an item lies on the ground before it despawns.</summary>
    public float m_despawnTime = 3600f;
    public GameObject m_pieceEnableObj;
    public GameObject m_pieceDisabledObj;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private Rigidbody m_body;
    [NonSerialized] private float m_slowUpdateTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        }
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        if (!zdo.Has(ZDOVars.s_spawnTime))
        {
            zdo.Set(ZDOVars.s_spawnTime, Time.time);
            zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
            zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
            zdo.Set(ZDOVars.s_variant, m_itemData.m_variant);
        }
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_variant = zdo.GetInt(ZDOVars.s_variant, m_itemData.m_variant);
    }

    private void OnEnable() => s_instances.Add(this);

    private void OnDisable() => s_instances.Remove(this);

    private void Update()
    {
        m_slowUpdateTimer += Time.deltaTime;
        if (m_slowUpdateTimer >= 1f)
        {
            m_slowUpdateTimer = 0f;
            SlowUpdate();
        }
    }

    /// <summary>Once a second: an item that lay long enough despawns (pieces never do).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SlowUpdate()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || IsPiece())
        {
            return;
        }
        float spawned = m_nview.GetZDO().GetFloat(ZDOVars.s_spawnTime, Time.time);
        if (Time.time - spawned >= m_despawnTime && ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
    }

    /// <summary>Whether the item is part of a built piece.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsPiece()
    {
        return GetComponent<Piece>() != null;
    }

    /// <summary>
    /// autoPickupDelay is ignored in this stub; in the game, passing true keeps an item that has
    /// just spawned from being picked up for a short while.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanPickup(bool autoPickupDelay = true)
    {
        return m_nview != null && m_nview.IsValid() && !IsPiece();
    }

    /// <summary>Picks the item up into the character's inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || character == null)
        {
            return false;
        }
        return character.Pickup(gameObject);
    }

    /// <summary>
    /// Gives only the localized name and the stack count; the game's hover text also shows the
    /// quality and a pick-up prompt with the use key.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string name = Localization.instance != null ? Localization.instance.Localize(m_itemData.m_shared.m_name) : m_itemData.m_shared.m_name;
        return m_itemData.m_stack > 1 ? name + " x" + m_itemData.m_stack : name;
    }

    /// <summary>Drops an item into the world in front of a point; returns the new object.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item.m_dropPrefab == null)
        {
            return null;
        }
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        if (drop == null)
        {
            return null;
        }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount > 0 ? amount : item.m_stack;
        drop.m_itemData.m_equipped = false;
        if (drop.m_nview != null && drop.m_nview.IsValid())
        {
            drop.m_nview.GetZDO().Set(ZDOVars.s_stack, drop.m_itemData.m_stack);
            drop.m_nview.GetZDO().Set(ZDOVars.s_quality, drop.m_itemData.m_quality);
            drop.m_nview.GetZDO().Set(ZDOVars.s_variant, drop.m_itemData.m_variant);
        }
        return drop;
    }

    [Serializable]
    public partial class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public long m_crafterID;
        public string m_crafterName = "";
        [NonSerialized] public GameObject m_dropPrefab;

        /// <summary>A copy of the item (the shared data stays shared).</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow:
                case ItemType.Shield:
                case ItemType.Helmet:
                case ItemType.Chest:
                case ItemType.Legs:
                case ItemType.Shoulder:
                case ItemType.Utility:
                case ItemType.Tool:
                case ItemType.Torch:
                case ItemType.Attach_Atgeir:
                case ItemType.Trinket:
                case ItemType.Ammo:
                    return true;
                default:
                    return false;
            }
        }

        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        public override string ToString() => m_shared.m_name + " x" + m_stack;

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Ammo,
            Customization,
            Legs,
            Hands,
            Trophy,
            TwoHandedWeapon,
            Torch,
            Misc,
            Shoulder,
            Utility,
            Tool,
            Attach_Atgeir,
            Fish,
            TwoHandedWeaponLeft,
            AmmoNonEquipable,
            Trinket,
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public string m_dlc = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_useDurability;
            public int m_variants;
            public string m_setName = "";
            public int m_setSize;
            public PieceTable m_buildPieces;
            public float m_food;
            public StatusEffect m_consumeStatusEffect;
        }
    }
}
