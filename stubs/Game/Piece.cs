// Stand-in of the game's Piece: a buildable object, its cost and its placement rules.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        BuildingWorkbench,
        BuildingStonecutter,
        Furniture,
        Max,
        All = 100,
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        /// <summary>The amount needed for that quality (pieces: level 1).</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    /// <summary>Every piece in the live world.</summary>
    public static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public bool m_enabled = true;
    public string m_dlc = "";
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_canBeRemoved = true;

    public Heightmap.Biome m_onlyInBiome;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_vegetationGroundOnly;
    public bool m_allowedInDungeons;
    public bool m_onlyInTeleportArea;
    public bool m_notOnWood;
    public bool m_notOnTiltingSurface;
    public bool m_inCeilingOnly;
    public bool m_notOnFloor;
    public bool m_noInWater;
    public bool m_requireDeepSnow;
    public bool m_allowedInDeepSnow = true;
    public ZNetView m_mustConnectTo;
    public bool m_mustBeAboveConnected;
    public float m_blockRadius;
    public List<Piece> m_blockingPieces = new List<Piece>();

    [NonSerialized] private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void OnEnable() => s_allPieces.Add(this);

    private void OnDisable() => s_allPieces.Remove(this);

    /// <summary>Records the player who built it.</summary>
    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
        }
    }

    public long GetCreator() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) : 0L;
}
