// Stand-in of the game's Player: the local player's loop (input, building with a piece table, hotbar), cheats, stamina, eitr and skills.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public enum PlacementStatus
    {
        Valid,
        Invalid,
        BlockedbyPlayer,
        NoBuildZone,
        PrivateZone,
        MoreSpace,
        NoTeleportArea,
        ExtensionMissingStation,
        WrongBiome,
        NeedCultivated,
        NeedDirt,
        NotInDungeon,
        NoRayHits,
    }

    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxStamina = 100f;
    public float m_maxEitr = 100f;
    /// <summary>How far in front of the player the placement ghost stands.</summary>
    public float m_placeDistance = 3f;
    /// <summary>How far the player reaches to remove or use things.</summary>
    public float m_maxInteractDistance = 8f;
    public float m_runSpeed = 7f;
    /// <summary>The player's id (who built a piece, who owns a ward).</summary>
    public long m_playerID = 1L;

    [NonSerialized] private float m_stamina;
    [NonSerialized] private float m_eitr;
    [NonSerialized] private Skills m_skills;
    [NonSerialized] private bool m_godMode;
    [NonSerialized] private bool m_ghostMode;
    [NonSerialized] private bool m_debugFly;
    [NonSerialized] private bool m_noPlacementCost;
    [NonSerialized] private PieceTable m_buildPieces;
    [NonSerialized] private GameObject m_placementGhost;
    [NonSerialized] private GameObject m_placementGhostSource;
    [NonSerialized] private bool m_placementGhostValid;
    [NonSerialized] private PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    [NonSerialized] private int m_placeRayMask;
    [NonSerialized] private int m_removeRayMask;
    [NonSerialized] private int m_interactMask;

    protected override void Awake()
    {
        base.Awake();
        m_skills = new Skills(this);
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
        m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain");
        m_interactMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "item", "character");
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_placementGhost != null)
        {
            Destroy(m_placementGhost);
        }
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    /// <summary>Host-facing: makes this the local player.</summary>
    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    public long GetPlayerID() => m_playerID;

    /// <summary>Called once the player has spawned in the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
    }

    protected override void SetupMaxHealth()
    {
        // This stub sets the maximum health to the current m_health, while the game works it out
        // from the foods the player has eaten.
        SetMaxHealth(m_health);
    }

    protected override void Update()
    {
        base.Update();
        if (m_localPlayer != this || IsDead())
        {
            return;
        }
        bool takeInput = TakeInput();
        if (m_debugFly)
        {
            UpdateDebugFly(takeInput);
        }
        else if (takeInput)
        {
            UpdateWalk();
        }
        if (InPlaceMode())
        {
            UpdatePlacementGhost(false);
        }
        if (!takeInput)
        {
            return;
        }
        if (InPlaceMode())
        {
            if (ZInput.GetButtonDown("Attack"))
            {
                Piece selected = m_buildPieces.GetSelectedPiece();
                if (selected != null)
                {
                    TryPlacePiece(selected);
                }
            }
            else if (ZInput.GetButtonDown("Remove"))
            {
                RemovePiece();
            }
        }
        else if (ZInput.GetButtonDown("Use"))
        {
            GameObject hovered = FindHoverObject();
            if (hovered != null)
            {
                Interact(hovered, false, false);
            }
        }
        for (int i = 0; i < 8; i++)
        {
            if (ZInput.GetKeyDown(KeyCode.Alpha1 + i, true))
            {
                UseHotbarItem(i + 1);
            }
        }
    }

    /// <summary>Whether the player may act on input now: no text field, menu, inventory, map or piece selection is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        bool busy = (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || TextInput.IsVisible()
            || Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen() || StoreGui.IsVisible()
            || Hud.IsPieceSelectionVisible() || GameCamera.InFreeFly();
        return !busy;
    }

    // ------------------------------------------------------------------ moving

    private Vector3 MoveInput()
    {
        Vector3 forward = transform.forward;
        forward.y = 0f;
        forward = forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
        Vector3 right = new Vector3(forward.z, 0f, -forward.x);
        Vector3 dir = Vector3.zero;
        if (ZInput.GetButton("Forward")) dir += forward;
        if (ZInput.GetButton("Backward")) dir -= forward;
        if (ZInput.GetButton("Right")) dir += right;
        if (ZInput.GetButton("Left")) dir -= right;
        return dir;
    }

    private void UpdateWalk()
    {
        // This stub moves the transform straight along the input, with no rigidbody, collisions,
        // gravity or stamina use, unlike the game's character movement.
        transform.position += MoveInput() * (m_runSpeed * Time.deltaTime);
    }

    private void UpdateDebugFly(bool takeInput)
    {
        if (!takeInput)
        {
            return;
        }
        Vector3 dir = MoveInput();
        if (ZInput.GetButton("Jump")) dir += Vector3.up;
        if (ZInput.GetButton("Crouch")) dir -= Vector3.up;
        transform.position += dir * (m_debugFlySpeed * Time.deltaTime);
    }

    /// <summary>Host-facing: where the player's eyes are.</summary>
    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;

    // ------------------------------------------------------------------ cheats

    public void SetGodMode(bool godMode) => m_godMode = godMode;

    public bool InGodMode() => m_godMode;

    public void SetGhostMode(bool ghostmode) => m_ghostMode = ghostmode;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InGhostMode() => m_ghostMode;

    protected override bool IsImmune() => m_godMode;

    public bool NoCostCheat() => m_noPlacementCost;

    public void SetNoPlacementCost(bool value)
    {
        m_noPlacementCost = value;
        if (m_buildPieces != null)
        {
            m_buildPieces.UpdateAvailable(this);
        }
    }

    public void ToggleNoPlacementCost() => SetNoPlacementCost(!m_noPlacementCost);

    public bool IsDebugFlying() => m_debugFly;

    /// <summary>Turns the debug fly on or off (mirrored in the ZDO).</summary>
    public void SetDebugFly(bool fly)
    {
        m_debugFly = fly;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_debugFly, fly);
        }
    }

    public void ToggleDebugFly() => SetDebugFly(!m_debugFly);

    /// <summary>No building or crafting cost: the no-cost cheat or a world with the NoBuildCost key.</summary>
    private bool NoBuildCost()
    {
        return m_noPlacementCost || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost));
    }

    // ------------------------------------------------------------------ stamina, eitr, skills, messages

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public void AddStamina(float v) => m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);

    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);

    public Skills GetSkills() => m_skills;

    public Heightmap.Biome GetCurrentBiome() => Heightmap.FindBiome(transform.position);

    /// <summary>Shows a message on the local player's screen.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }

    // ------------------------------------------------------------------ equipment and hotbar

    public override bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (!base.EquipItem(item, triggerEquipEffects))
        {
            return false;
        }
        if (GetRightItem() == item && item.m_shared.m_buildPieces != null)
        {
            SetPlaceMode(item.m_shared.m_buildPieces);
        }
        return true;
    }

    public override void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        bool tool = item != null && GetRightItem() == item && item.m_shared.m_buildPieces != null;
        base.UnequipItem(item, triggerEquipEffects);
        if (tool)
        {
            SetPlaceMode(null);
        }
    }

    /// <summary>Uses the item in hotbar slot index (1-8: the first row of the inventory).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null)
        {
            UseItem(m_inventory, item, false);
        }
    }

    /// <summary>Crafts one recipe: its station must stand nearby and its resources are taken, both unless no-cost; false when it can't.</summary>
    public bool CraftItem(Recipe recipe, int quality = 1)
    {
        if (recipe == null || recipe.m_item == null)
        {
            return false;
        }
        bool free = NoBuildCost();
        if (!free && recipe.m_craftingStation != null && !CraftingStation.HaveBuildStationInRange(recipe.m_craftingStation.m_name, transform.position))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingstation");
            return false;
        }
        if (!free && !HaveRequirements(recipe.m_resources, quality))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        ItemDrop.ItemData made = m_inventory.AddItem(recipe.m_item.name, recipe.m_amount, quality, 0, m_playerID, name);
        if (made == null)
        {
            Message(MessageHud.MessageType.Center, "$inventory_full");
            return false;
        }
        if (!free)
        {
            ConsumeResources(recipe.m_resources, quality);
        }
        return true;
    }

    private bool HaveRequirements(Piece.Requirement[] resources, int quality)
    {
        foreach (Piece.Requirement req in resources ?? new Piece.Requirement[0])
        {
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(quality))
            {
                return false;
            }
        }
        return true;
    }

    private void ConsumeResources(Piece.Requirement[] resources, int quality)
    {
        foreach (Piece.Requirement req in resources ?? new Piece.Requirement[0])
        {
            if (req.m_resItem != null)
            {
                m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(quality));
            }
        }
    }

    // ------------------------------------------------------------------ building

    public bool InPlaceMode() => m_buildPieces != null;

    /// <summary>Uses that piece table for building (null leaves place mode).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        if (m_buildPieces != null)
        {
            m_buildPieces.UpdateAvailable(this);
        }
        SetupPlacementGhost();
    }

    public PieceTable GetBuildPieces() => m_buildPieces;

    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    public void SetSelectedPiece(Piece piece)
    {
        if (m_buildPieces != null && m_buildPieces.SetSelected(piece))
        {
            SetupPlacementGhost();
        }
    }

    public PlacementStatus GetPlacementStatus() => m_placementStatus;

    public GameObject GetPlacementGhost() => m_placementGhost;

    /// <summary>Makes the ghost: a disabled copy of the selected piece (no ZDO, no colliders, no scripts running).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupPlacementGhost()
    {
        if (m_placementGhost != null)
        {
            Destroy(m_placementGhost);
            m_placementGhost = null;
        }
        m_placementGhostSource = null;
        Piece piece = m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
        if (piece == null)
        {
            return;
        }
        GhostPose(out Vector3 pos, out Quaternion rot, out Collider unused);
        ZNetView.m_forceDisableInit = true;
        try
        {
            m_placementGhost = Instantiate(piece.gameObject, pos, rot);
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
        m_placementGhost.name = piece.gameObject.name;
        m_placementGhostSource = piece.gameObject;
        foreach (MonoBehaviour behaviour in m_placementGhost.GetComponentsInChildren<MonoBehaviour>(true))
        {
            behaviour.enabled = false;
        }
        foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = false;
        }
        m_placementGhost.SetActive(true);
    }

    /// <summary>Where the ghost stands: m_placeDistance in front of the player, on whatever surface lies below that point.</summary>
    private void GhostPose(out Vector3 pos, out Quaternion rot, out Collider surface)
    {
        Vector3 forward = transform.forward;
        forward.y = 0f;
        forward = forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
        pos = transform.position + forward * m_placeDistance;
        rot = Quaternion.LookRotation(forward);
        surface = null;
        if (Physics.Raycast(pos + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 4f, m_placeRayMask) && hit.collider != null)
        {
            pos = hit.point;
            surface = hit.collider;
        }
    }

    /// <summary>Moves the ghost and rates the spot by the piece's own rules.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        Piece piece = m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
        if (piece == null)
        {
            if (m_placementGhost != null)
            {
                m_placementGhost.SetActive(false);
            }
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        if (m_placementGhost == null || m_placementGhostSource != piece.gameObject)
        {
            SetupPlacementGhost();
        }
        GhostPose(out Vector3 pos, out Quaternion rot, out Collider surface);
        m_placementGhost.transform.position = pos;
        m_placementGhost.transform.rotation = rot;
        m_placementGhost.SetActive(true);

        Heightmap.Biome biome = Heightmap.FindBiome(pos);
        Piece surfacePiece = surface != null ? surface.GetComponentInParent<Piece>() : null;
        if (Location.IsInsideNoBuildLocation(pos))
        {
            m_placementStatus = PlacementStatus.NoBuildZone;
        }
        else if (!PrivateArea.CheckAccess(pos, 0f, flashGuardStone, false))
        {
            m_placementStatus = PlacementStatus.PrivateZone;
        }
        else if (piece.m_onlyInBiome != 0 && (piece.m_onlyInBiome & biome) == 0)
        {
            m_placementStatus = PlacementStatus.WrongBiome;
        }
        else if (piece.m_cultivatedGroundOnly && !Heightmap.IsCultivated(pos))
        {
            m_placementStatus = PlacementStatus.NeedCultivated;
        }
        else if (piece.m_groundOnly && surfacePiece != null)
        {
            m_placementStatus = PlacementStatus.Invalid;
        }
        else if (piece.m_inCeilingOnly || piece.m_requireDeepSnow || piece.m_onlyInTeleportArea)
        {
            // This stub rates any piece with one of these three flags as Invalid wherever it
            // stands, while the game places such pieces where the condition holds: under a
            // ceiling, in deep snow or inside a teleport area.
            m_placementStatus = PlacementStatus.Invalid;
        }
        else if (piece.m_craftingStation != null && !NoBuildCost()
            && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, pos))
        {
            m_placementStatus = PlacementStatus.ExtensionMissingStation;
        }
        else
        {
            m_placementStatus = PlacementStatus.Valid;
        }
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPlacementGhostValid(bool valid)
    {
        m_placementGhostValid = valid;
    }

    public bool IsPlacementGhostValid() => m_placementGhostValid;

    /// <summary>Places the piece where the ghost stands when the spot is valid and the cost is there (taken unless no-cost).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryPlacePiece(Piece piece)
    {
        if (piece == null || m_placementGhost == null || !m_placementGhost.activeSelf || m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
            return false;
        }
        bool free = NoBuildCost();
        if (!free && !HaveRequirements(piece.m_resources, 1))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true, true);
        if (!free)
        {
            ConsumeResources(piece.m_resources, 1);
        }
        return true;
    }

    /// <summary>Makes the piece's prefab at pos/rot, built by this player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool triggerEffects)
    {
        // This stub only instantiates the prefab and records the creator. It ignores doAttack and
        // triggerEffects, while the game plays the placing attack and the piece's place effects
        // when they are set.
        GameObject placed = Instantiate(piece.gameObject, pos, rot);
        Piece placedPiece = placed.GetComponent<Piece>();
        if (placedPiece != null)
        {
            placedPiece.SetCreator(m_playerID);
        }
    }

    /// <summary>The piece the player aims at (only in place mode).</summary>
    public Piece GetHoveringPiece()
    {
        return InPlaceMode() ? FindAimedPiece() : null;
    }

    private Piece FindAimedPiece()
    {
        if (Physics.Raycast(GetEyePoint(), transform.forward, out RaycastHit hit, m_maxInteractDistance, m_removeRayMask) && hit.collider != null)
        {
            return hit.collider.GetComponentInParent<Piece>();
        }
        return null;
    }

    /// <summary>Removes the aimed piece when the table allows removing and the player has access there; its recoverable resources come back.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool RemovePiece()
    {
        if (m_buildPieces == null || !m_buildPieces.m_canRemovePieces)
        {
            return false;
        }
        Piece piece = FindAimedPiece();
        if (piece == null || !piece.m_canBeRemoved || !PrivateArea.CheckAccess(piece.transform.position, 0f, true, false))
        {
            return false;
        }
        if (!NoBuildCost())
        {
            // This stub puts the recovered resources straight into the inventory, while the game
            // drops them at the removed piece.
            foreach (Piece.Requirement req in piece.m_resources ?? new Piece.Requirement[0])
            {
                if (req.m_recover && req.m_resItem != null)
                {
                    m_inventory.AddItem(req.m_resItem.name, req.m_amount, 1, 0, 0L, string.Empty);
                }
            }
        }
        ZNetView nview = piece.GetComponent<ZNetView>();
        if (nview != null)
        {
            nview.ClaimOwnership();
        }
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(piece.gameObject);
        }
        else
        {
            Destroy(piece.gameObject);
        }
        return true;
    }

    // ------------------------------------------------------------------ interacting

    /// <summary>The item, pickable or other object the player aims at.</summary>
    public GameObject FindHoverObject()
    {
        foreach (RaycastHit hit in Physics.RaycastAll(GetEyePoint(), transform.forward, m_maxInteractDistance, m_interactMask))
        {
            if (hit.collider == null || hit.collider.transform.IsChildOf(transform))
            {
                continue;
            }
            ItemDrop drop = hit.collider.GetComponentInParent<ItemDrop>();
            if (drop != null) return drop.gameObject;
            Pickable pickable = hit.collider.GetComponentInParent<Pickable>();
            if (pickable != null) return pickable.gameObject;
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>Host-facing: uses an object as the Use button does (picks an item up, picks a pickable).</summary>
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null)
        {
            return false;
        }
        ItemDrop drop = go.GetComponentInParent<ItemDrop>();
        if (drop != null)
        {
            return drop.Interact(this, hold, alt);
        }
        Pickable pickable = go.GetComponentInParent<Pickable>();
        return pickable != null && pickable.Interact(this, hold, alt);
    }
}
