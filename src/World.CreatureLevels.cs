/*
 * Makes creatures above the game's own star levels look different and shows their extra stars.
 * Non-boss creatures with LevelEffects get a scale step and a tinted first material for each star
 * beyond their level setups. Bosses, and creatures without LevelEffects, get a scale relative to
 * the prefab, and every renderer gets cached tinted copies of its materials. OnRagdollCreated
 * writes the corpse's scale and star count into its ZDO, and OnRagdollStart reads them back on
 * each peer. UpdateStars reads the EnemyHud's private per-character data through reflection and
 * adds star copies or a boss star row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

internal static class CreatureLevels
{
    /// <summary>
    /// Star counts are clamped to MaxLevel - 1, so there are at most six stars.
    /// </summary>
    internal const int MaxLevel = 7;
    /// <summary>
    /// Scale added for each star beyond the last level setup, and for each star of a non-boss
    /// custom visual; for example, three such stars add 0.36.
    /// </summary>
    private const float ScalePerExtraStar = 0.12f;
    private const float BossScalePerStar = 0.1f;
    /// <summary>
    /// Seconds of unscaled time between two UpdateStars passes.
    /// </summary>
    private const float StarsInterval = 0.2f;

    // Hue offsets per EXTRA star: creative star n uses entry n-1.
    private static readonly Vector3[] ExtraColors =
    {
        new Vector3(-0.15f, 0.20f, 0.05f),
        new Vector3(0.25f, 0.25f, 0.10f),
        new Vector3(-0.35f, 0.30f, 0.15f),
        new Vector3(0.45f, 0.35f, 0.20f),
    };

    /// <summary>
    /// Tinted first-slot materials for ApplyColor, keyed by prefab name plus level, so every
    /// creature of one prefab and level shares one material.
    /// </summary>
    private static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();

    // Hue/saturation/value offsets per extra boss star; gaps avoid near-duplicates.
    private static readonly Vector3[] BossColors =
    {
        new Vector3(0.08f, 0.15f, 0.05f),
        new Vector3(-0.12f, 0.20f, 0.08f),
        new Vector3(0.22f, 0.25f, 0.10f),
        new Vector3(-0.30f, 0.30f, 0.12f),
        new Vector3(0.40f, 0.35f, 0.15f),
        new Vector3(-0.48f, 0.40f, 0.20f),
    };

    /// <summary>
    /// Tinted copies made by TintedFor, keyed by the original material's instance ID and the star
    /// count; TintedToOriginal maps each copy back to its source.
    /// </summary>
    private static readonly Dictionary<long, Material> TintedMaterials = new Dictionary<long, Material>();
    private static readonly Dictionary<Material, Material> TintedToOriginal = new Dictionary<Material, Material>();

    // Ragdoll scale and boss stars are stored in the ragdoll's ZDO so every peer applies them.
    private static readonly int RagdollScaleKey = "CreativeMenu_ragdollScale".GetStableHashCode();

    /// <summary>
    /// The star count is stored as a float under this key and rounded back to an int when read.
    /// </summary>
    private static readonly int RagdollBossStarsKey = "CreativeMenu_ragdollBossStars".GetStableHashCode();
    /// <summary>
    /// Harmony accessor for Ragdoll's m_nview, used to reach the ragdoll's ZDO.
    /// </summary>
    private static readonly AccessTools.FieldRef<Ragdoll, ZNetView> RagdollView =
        AccessTools.FieldRefAccess<Ragdoll, ZNetView>("m_nview");

    /// <summary>
    /// Built through SafeRef, so this and the two HudData accessors below are null when a field or
    /// inner type can't be found, and UpdateStars then does nothing.
    /// </summary>
    private static readonly AccessTools.FieldRef<EnemyHud, IDictionary> Huds =
        SafeRef(() => AccessTools.FieldRefAccess<EnemyHud, IDictionary>("m_huds"));

    private static readonly Type HudDataType = AccessTools.Inner(typeof(EnemyHud), "HudData");

    private static readonly AccessTools.FieldRef<object, GameObject> HudGui =
        HudDataType != null ? SafeRef(() => AccessTools.FieldRefAccess<GameObject>(HudDataType, "m_gui")) : null;

    private static readonly AccessTools.FieldRef<object, RectTransform> HudLevel2 =
        HudDataType != null ? SafeRef(() => AccessTools.FieldRefAccess<RectTransform>(HudDataType, "m_level2")) : null;

    /// <summary>
    /// Copies of the level2 star, keyed by the HUD transform (level2's parent), so SetExtraStars
    /// can tell whether a rebuild is needed.
    /// </summary>
    private static readonly Dictionary<Transform, List<GameObject>> HudExtraStars = new Dictionary<Transform, List<GameObject>>();
    /// <summary>
    /// Boss star row, keyed by the HUD's gui object.
    /// </summary>
    private static readonly Dictionary<GameObject, GameObject> BossStars = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Reused scratch lists for PruneDestroyed, which can't remove dictionary entries while it
    /// enumerates them.
    /// </summary>
    private static readonly List<Transform> DeadKeys = new List<Transform>();
    private static readonly List<GameObject> DeadBossKeys = new List<GameObject>();
    private static float _nextStarsUpdate;
    /// <summary>
    /// Cached star image from the base HUD; while it is still null it is looked up again on each
    /// call.
    /// </summary>
    private static Image _starTemplate;
    private const string StarPrefix = "CreativeStar";
    private const string BossStarsName = "CreativeBossStars";
    private const float BossStarScale = 1.7f;

    // Huds is private: resolve defensively so an engine change cannot break the whole plugin.
    private static TField SafeRef<TField>(Func<TField> create) where TField : class
    {
        // Any exception from the accessor factory is logged as a warning and turned into null,
        // which callers treat as the feature being unavailable.
        try { return create(); }
        catch (Exception e)
        {
            CreativeMenuPlugin.Log.LogWarning("Étoiles du HUD indisponibles : " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Acts only on non-boss creatures whose level goes past the last LevelEffects setup. For
    /// example, level 5 with two setups gives extra = 5 - 1 - 2 = 2; if the top setup's scale is
    /// 1.1, the scale becomes 1.1 + 0.12 * 2 = 1.34. The scale is set absolutely, so calling this
    /// again does not compound it. The top setup's enable object is switched on in place of the
    /// base one, and then the first material is tinted.
    /// </summary>
    internal static void ApplyVisual(LevelEffects effects, int level)
    {
        if (effects == null || level <= 1)
        {
            return;
        }
        Character character = effects.GetComponentInParent<Character>();
        if (character != null && character.IsBoss())
        {
            return;
        }
        int baseCount = effects.m_levelSetups != null ? effects.m_levelSetups.Count : 0;
        int extra = level - 1 - baseCount;
        if (extra <= 0)
        {
            return;
        }

        LevelEffects.LevelSetup top = baseCount > 0 ? effects.m_levelSetups[baseCount - 1] : null;
        // A setup scale of zero or below, or no setups at all, falls back to 1.
        float baseScale = top != null && top.m_scale > 0f ? top.m_scale : 1f;
        effects.transform.localScale = Vector3.one * (baseScale + ScalePerExtraStar * extra);

        if (top != null && top.m_enableObject != null)
        {
            if (effects.m_baseEnableObject != null)
            {
                effects.m_baseEnableObject.SetActive(false);
            }
            top.m_enableObject.SetActive(true);
        }

        ApplyColor(effects, level, extra);
    }

    /// <summary>
    /// Number of stars beyond the level setups, never negative; for example, level 3 with two
    /// setups gives 0.
    /// </summary>
    private static int ExtraStars(LevelEffects effects, int level)
    {
        int baseCount = effects.m_levelSetups != null ? effects.m_levelSetups.Count : 0;
        return Mathf.Max(0, level - 1 - baseCount);
    }

    /// <summary>
    /// Extra 1 picks the first entry, and any count past the table reuses the last entry; for
    /// example, extra 6 gets the same colour as extra 4.
    /// </summary>
    private static Vector3 ExtraColor(int extra)
    {
        return ExtraColors[Mathf.Clamp(extra - 1, 0, ExtraColors.Length - 1)];
    }

    /// <summary>
    /// True for bosses and for non-player creatures with no LevelEffects among their children;
    /// these take the prefab-scale and renderer-tint path instead of ApplyVisual.
    /// </summary>
    private static bool UsesCustomVisual(Character character)
    {
        if (character == null || character is Player)
        {
            return false;
        }
        return character.IsBoss() || character.GetComponentInChildren<LevelEffects>() == null; // non-boss without LevelEffects keeps none of the effects
    }

    /// <summary>
    /// Factor applied on top of the prefab scale: three stars give 1.3 for a boss and 1.36
    /// otherwise.
    /// </summary>
    private static float CustomScale(Character character, int stars)
    {
        return 1f + (character.IsBoss() ? BossScalePerStar : ScalePerExtraStar) * stars; // bosses get a smaller step
    }

    internal static void ApplyCustomVisual(Character character)
    {
        if (character == null)
        {
            return;
        }
        // Level 1 gives zero stars and returns early; levels above MaxLevel are capped at six
        // stars.
        int stars = Mathf.Clamp(character.GetLevel() - 1, 0, MaxLevel - 1);
        if (stars <= 0 || !UsesCustomVisual(character))
        {
            return;
        }
        // Based on the prefab's scale rather than the current one, so repeated calls leave the
        // creature at the same size.
        character.transform.localScale = PrefabScale(character.gameObject) * CustomScale(character, stars);
        ApplyBossColor(character.gameObject, stars);
    }

    /// <summary>
    /// Used for every custom-visual creature and ragdoll, bosses or not, and includes inactive
    /// children.
    /// </summary>
    private static void ApplyBossColor(GameObject go, int stars)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer is ParticleSystemRenderer)
            {
                continue;
            }
            // The edited array is assigned back only when at least one slot actually changed.
            Material[] mats = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < mats.Length; i++)
            {
                // Null from TintedFor means the material has no _Hue property, so it stays as it
                // is.
                Material tinted = TintedFor(mats[i], stars);
                if (tinted != null && tinted != mats[i])
                {
                    mats[i] = tinted;
                    changed = true;
                }
            }
            if (changed)
            {
                renderer.sharedMaterials = mats;
            }
        }
    }

    private static Material TintedFor(Material material, int stars)
    {
        if (material == null)
        {
            return null;
        }
        // An already tinted material is traced back to its original so tints never stack.
        if (!TintedToOriginal.TryGetValue(material, out Material original))
        {
            original = material;
        }
        if (!original.HasProperty("_Hue"))
        {
            return null;
        }
        // Packs the original's instance ID into the high bits and the star count into the low 8
        // bits; for example, ID 100 with 3 stars gives 25600 | 3 = 25603.
        long key = ((long)original.GetInstanceID() << 8) | (uint)stars;
        // A cached copy that has since been destroyed compares equal to null under Unity's
        // equality, so it is rebuilt.
        if (TintedMaterials.TryGetValue(key, out Material cached) && cached != null)
        {
            return cached;
        }
        // One star uses the first BossColors entry, and counts past the table reuse the last
        // entry.
        Vector3 color = BossColors[Mathf.Clamp(stars - 1, 0, BossColors.Length - 1)];
        cached = new Material(original) { name = original.name + "_stars" + stars };
        cached.SetFloat("_Hue", color.x);
        // _Hue was checked on the original; saturation and value are set only when the shader has
        // them.
        if (cached.HasProperty("_Saturation"))
        {
            cached.SetFloat("_Saturation", color.y);
        }
        if (cached.HasProperty("_Value"))
        {
            cached.SetFloat("_Value", color.z);
        }
        TintedMaterials[key] = cached;
        TintedToOriginal[cached] = original;
        return cached;
    }

    private static Vector3 PrefabScale(GameObject instance)
    {
        // Falls back to unit scale when there is no ZNetScene or no prefab is registered under the
        // instance's prefab name.
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(Utils.GetPrefabName(instance)) : null;
        return prefab != null ? prefab.transform.localScale : Vector3.one;
    }

    // Tints the first material of the creature's main renderer.
    private static void ApplyColor(LevelEffects effects, int level, int extra)
    {
        Renderer main = effects.m_mainRender;
        if (main == null || main.sharedMaterials.Length == 0 || main.sharedMaterials[0] == null)
        {
            return;
        }
        Character owner = effects.GetComponentInParent<Character>();
        // The key is the prefab name plus the level, so prefab X at level 5 gives X_creative5; the
        // first creature to build a key supplies the base material that all later ones with that
        // key share.
        string key = (owner != null ? Utils.GetPrefabName(owner.gameObject) : effects.name) + "_creative" + level;
        Material[] mats = main.sharedMaterials;
        if (!Materials.TryGetValue(key, out Material material) || material == null)
        {
            Vector3 color = ExtraColor(extra);
            material = new Material(mats[0]) { name = mats[0].name + "_creative" + level };
            if (material.HasProperty("_Hue"))
            {
                material.SetFloat("_Hue", color.x);
            }
            if (material.HasProperty("_Saturation"))
            {
                material.SetFloat("_Saturation", color.y);
            }
            if (material.HasProperty("_Value"))
            {
                material.SetFloat("_Value", color.z);
            }
            Materials[key] = material;
        }
        mats[0] = material;
        main.sharedMaterials = mats;
    }

    // Synced through the ZDO: the owner writes it before the synced spawn, every peer reads it.
    internal static void OnRagdollCreated(Character character, Ragdoll ragdoll)
    {
        if (character == null || ragdoll == null)
        {
            return;
        }
        if (UsesCustomVisual(character))
        {
            int stars = Mathf.Clamp(character.GetLevel() - 1, 0, MaxLevel - 1);
            if (stars <= 0)
            {
                return;
            }
            float scale = CustomScale(character, stars);
            ZNetView view = RagdollView(ragdoll);
            if (view != null && view.IsValid())
            {
                view.GetZDO().Set(RagdollScaleKey, scale);
                // Stored as a float and rounded back in OnRagdollStart.
                view.GetZDO().Set(RagdollBossStarsKey, (float)stars);
            }
            ApplyRagdollScale(ragdoll, scale);   // immediate, without waiting for the ZDO
            ApplyBossColor(ragdoll.gameObject, stars);
            return;
        }
        if (ragdoll.GetComponent<LevelEffects>() != null)
        {
            return; // current game versions copy the LevelEffects scale by themselves
        }
        LevelEffects effects = character.GetComponentInChildren<LevelEffects>();
        if (effects == null || ExtraStars(effects, character.GetLevel()) <= 0)
        {
            return;
        }
        // Reads only x, taking the uniform scale that ApplyVisual set.
        float visible = effects.transform.localScale.x;
        ZNetView nview = RagdollView(ragdoll);
        if (nview != null && nview.IsValid())
        {
            nview.GetZDO().Set(RagdollScaleKey, visible);
        }
        ApplyRagdollScale(ragdoll, visible);
    }

    /// <summary>
    /// Runs on every peer; a stored value of 0, the default, means nothing was written, so the
    /// ragdoll keeps its prefab look.
    /// </summary>
    internal static void OnRagdollStart(Ragdoll ragdoll)
    {
        ZNetView view = RagdollView(ragdoll);
        if (view == null || !view.IsValid())
        {
            return;
        }
        float scale = view.GetZDO().GetFloat(RagdollScaleKey, 0f);
        if (scale > 0f)
        {
            ApplyRagdollScale(ragdoll, scale);
        }
        int stars = Mathf.RoundToInt(view.GetZDO().GetFloat(RagdollBossStarsKey, 0f));
        if (stars > 0)
        {
            ApplyBossColor(ragdoll.gameObject, stars);
        }
    }

    /// <summary>
    /// Multiplies the prefab scale, not the current one, so applying it on creation and again at
    /// start gives the same size; for example, prefab scale 1.2 and factor 1.36 give 1.632.
    /// </summary>
    private static void ApplyRagdollScale(Ragdoll ragdoll, float scale)
    {
        GameObject prefab = ZNetScene.instance != null
            ? ZNetScene.instance.GetPrefab(Utils.GetPrefabName(ragdoll.gameObject)) : null;
        Vector3 baseScale = prefab != null ? prefab.transform.localScale : Vector3.one;
        ragdoll.transform.localScale = baseScale * scale;
    }

    // Hue + saturation + value offsets per EXTRA creative star.
    internal static void ColorChanges(LevelEffects effects, ref float hue, ref float saturation, ref float value)
    {
        Character character = effects.GetComponentInParent<Character>();
        if (character == null)
        {
            return;
        }
        int extra = ExtraStars(effects, character.GetLevel());
        if (extra <= 0)
        {
            return;
        }
        Vector3 color = ExtraColor(extra);
        hue = color.x;
        saturation = color.y;
        value = color.z;
    }

    /// <summary>
    /// Star width inside the level2 hierarchy: the first Image's rect width times its own scale,
    /// times level2's scale when the image is a child. For example, width 16, image scale 1 and
    /// level2 scale 1.5 give 24. Returns 16 when no image is found or the result is 1 or less.
    /// </summary>
    private static float StarWidth(RectTransform level2)
    {
        Image image = level2.GetComponentInChildren<Image>(true);
        if (image == null)
        {
            return 16f;
        }
        RectTransform rt = image.rectTransform;
        float width = rt.rect.width * Mathf.Abs(rt.localScale.x);
        if (rt != level2)
        {
            width *= Mathf.Abs(level2.localScale.x);
        }
        return width > 1f ? width : 16f;
    }

    /// <summary>
    /// Keeps exactly count copies of level2 under the same parent. A matching count with no
    /// destroyed copy leaves them as they are; otherwise all copies are destroyed and rebuilt. Copy
    /// i sits i * (star width + 2) to the right of level2's own anchored position, and a count of 0
    /// removes the entry.
    /// </summary>
    private static void SetExtraStars(RectTransform level2, int count)
    {
        Transform hud = level2.parent;
        if (hud == null)
        {
            return;
        }
        HudExtraStars.TryGetValue(hud, out List<GameObject> stars);

        // A null list with a count of 0 also returns here.
        if ((stars?.Count ?? 0) == count && (stars == null || AllAlive(stars)))
        {
            return;
        }

        if (stars != null)
        {
            foreach (GameObject star in stars)
            {
                if (star != null)
                {
                    UnityEngine.Object.Destroy(star);
                }
            }
            stars.Clear();
        }

        if (count <= 0)
        {
            HudExtraStars.Remove(hud);
            return;
        }
        if (stars == null)
        {
            HudExtraStars[hud] = stars = new List<GameObject>(count);
        }

        float advance = StarWidth(level2) + 2f;
        Vector2 origin = level2.anchoredPosition;
        for (int i = 0; i < count; i++)
        {
            GameObject star = UnityEngine.Object.Instantiate(level2.gameObject, hud, false);
            star.name = StarPrefix + i;
            star.SetActive(true);
            ((RectTransform)star.transform).anchoredPosition = origin + new Vector2(i * advance, 0f);
            stars.Add(star);
        }
    }

    /// <summary>
    /// A copy destroyed along with its HUD reads as null, which forces a rebuild.
    /// </summary>
    private static bool AllAlive(List<GameObject> stars)
    {
        for (int i = 0; i < stars.Count; i++)
        {
            if (stars[i] == null)
            {
                return false;
            }
        }
        return true;
    }

    // Boss stars go under the health bar, a level_2-like center lane the boss HUD lacks.
    private static Image StarTemplate(EnemyHud hud)
    {
        if (_starTemplate != null)
        {
            return _starTemplate;
        }
        if (hud.m_baseHud == null)
        {
            return null;
        }
        Transform level2 = hud.m_baseHud.transform.Find("level_2");
        _starTemplate = level2 != null ? level2.GetComponentInChildren<Image>(true) : null;
        return _starTemplate;
    }

    /// <summary>
    /// Rebuilds the row only when its child count differs from stars, and lays the stars out
    /// centred. With 3 stars and a template too small to use, size becomes 18 * 1.7 = 30.6, and the
    /// x positions are (i - 1) * 34.6, giving -34.6, 0 and 34.6 in a row 103.8 wide.
    /// </summary>
    private static void UpdateBossStars(EnemyHud hud, GameObject gui, int stars)
    {
        if (gui == null)
        {
            return;
        }
        BossStars.TryGetValue(gui, out GameObject row);
        if (row != null && row.transform.childCount == stars)
        {
            return; // stable between checks, no flicker
        }
        if (row != null)
        {
            // Unity defers Destroy to the end of the frame, so the entry is dropped from BossStars
            // right away and the new row is built under a fresh object.
            UnityEngine.Object.Destroy(row);
        }
        BossStars.Remove(gui);
        if (stars <= 0)
        {
            return;
        }

        Image template = StarTemplate(hud);
        if (template == null)
        {
            return;
        }
        Vector2 size = template.rectTransform.rect.size;
        if (size.x < 2f || size.y < 2f)
        {
            size = new Vector2(18f, 18f);
        }
        size *= BossStarScale;

        // The row hangs under the health bar when there is one, else under the HUD itself.
        Transform healthBar = gui.transform.Find("Health");
        GameObject host = new GameObject(BossStarsName, typeof(RectTransform));
        RectTransform rowRt = (RectTransform)host.transform;
        rowRt.SetParent(healthBar != null ? healthBar : gui.transform, false);
        // Anchored at the bottom centre of its parent with a top pivot, so the row's top edge sits
        // 6 units below that edge.
        rowRt.anchorMin = rowRt.anchorMax = new Vector2(0.5f, 0f);
        rowRt.pivot = new Vector2(0.5f, 1f);
        rowRt.sizeDelta = new Vector2(stars * (size.x + 4f), size.y);
        rowRt.anchoredPosition = new Vector2(0f, -6f); // just under the bar
        for (int i = 0; i < stars; i++)
        {
            GameObject star = UnityEngine.Object.Instantiate(template.gameObject, rowRt, false);
            star.name = "Star" + i;
            star.SetActive(true);
            RectTransform starRt = (RectTransform)star.transform;
            starRt.pivot = new Vector2(0.5f, 0.5f);
            starRt.anchorMin = starRt.anchorMax = new Vector2(0.5f, 0.5f);
            starRt.localScale = Vector3.one; // drop the template scale
            starRt.sizeDelta = size;
            starRt.anchoredPosition = new Vector2((i - (stars - 1) / 2f) * (size.x + 4f), -size.y / 2f);
        }
        BossStars[gui] = host;
    }

    // Throttled to StarsInterval; destroyed HUDs are pruned before each pass.
    internal static void UpdateStars(EnemyHud hud)
    {
        // Any member that could not be resolved disables the stars.
        if (Huds == null || HudGui == null || HudLevel2 == null || Time.unscaledTime < _nextStarsUpdate)
        {
            return;
        }
        // The next slot is reserved before the HUD map is read, so the early returns below still
        // count as a pass.
        _nextStarsUpdate = Time.unscaledTime + StarsInterval;
        IDictionary huds = Huds(hud);
        if (huds == null)
        {
            return;
        }
        PruneDestroyed();
        if (huds.Count == 0)
        {
            return;
        }
        foreach (DictionaryEntry entry in huds)
        {
            Character character = entry.Key as Character;
            if (character == null)
            {
                continue;
            }
            object data = entry.Value;
            if (data == null)
            {
                continue;
            }
            int stars = Mathf.Clamp(character.GetLevel() - 1, 0, MaxLevel - 1);
            if (character.IsBoss())
            {
                // Bosses get a separate star row instead of level2 copies.
                UpdateBossStars(hud, HudGui(data), stars);
                continue;
            }
            RectTransform level2 = HudLevel2(data);
            if (level2 != null)
            {
                // Non-boss HUDs get copies only from three stars up; below that, any existing
                // copies are removed.
                SetExtraStars(level2, stars >= 3 ? stars : 0);
            }
        }
    }

    // Dictionary keys are GameObjects too, and comparing a destroyed key back to null uses Unity's equality.
    private static void PruneDestroyed()
    {
        // Finds extra-star entries whose HUD transform is gone, and boss entries whose gui or row
        // is gone, then removes them after each loop, because a Dictionary can't change while it
        // is being enumerated.
        foreach (KeyValuePair<Transform, List<GameObject>> hud in HudExtraStars)
        {
            if (hud.Key == null)
            {
                DeadKeys.Add(hud.Key);
            }
        }
        foreach (Transform key in DeadKeys)
        {
            HudExtraStars.Remove(key);
        }
        DeadKeys.Clear();
        foreach (KeyValuePair<GameObject, GameObject> boss in BossStars)
        {
            if (boss.Key == null || boss.Value == null)
            {
                DeadBossKeys.Add(boss.Key);
            }
        }
        foreach (GameObject key in DeadBossKeys)
        {
            BossStars.Remove(key);
        }
        DeadBossKeys.Clear();
    }
}
