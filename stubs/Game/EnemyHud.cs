// Stand-in of the game's EnemyHud: one HUD (name, health bar, level stars) per creature near the local player.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps one copy of m_baseHud per living creature within m_maxShowDistance of the local player.
/// The base HUD holds the children "Name" (TMP text), "Health" (with a "bar" child scaled to the
/// health fraction), "level_2" (one star) and "level_3" (two stars).
/// </summary>
public partial class EnemyHud : MonoBehaviour
{
    private class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public RectTransform m_level2;
        public RectTransform m_level3;
        public TMP_Text m_name;
        public RectTransform m_healthBar;
    }

    public static EnemyHud instance;

    public GameObject m_baseHud;
    public float m_maxShowDistance = 30f;

    private readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake()
    {
        instance = this;
        if (m_baseHud != null) m_baseHud.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        UpdateHuds(Player.m_localPlayer, Time.deltaTime);
    }

    /// <summary>Host-facing: the HUD object of a creature, or null.</summary>
    public GameObject GetHudObject(Character character)
    {
        return character != null && m_huds.TryGetValue(character, out HudData data) ? data.m_gui : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHuds(Player player, float dt)
    {
        var gone = new List<Character>();
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            if (!Wanted(player, pair.Key)) gone.Add(pair.Key);
        }
        foreach (Character character in gone)
        {
            HudData data = m_huds[character];
            if (data.m_gui != null) Destroy(data.m_gui);
            m_huds.Remove(character);
        }
        if (player == null || m_baseHud == null) return;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == player || !Wanted(player, character)) continue;
            if (!m_huds.TryGetValue(character, out HudData data))
            {
                data = NewHud(character);
                m_huds[character] = data;
            }
            Show(data);
        }
    }

    private bool Wanted(Player player, Character character)
    {
        // Every Player is skipped here, so no HUD ever appears over another player; in the game,
        // other players get their own name HUD above them.
        if (player == null || character == null || character.IsDead() || character is Player) return false;
        return Vector3.Distance(player.transform.position, character.transform.position) <= m_maxShowDistance;
    }

    private HudData NewHud(Character character)
    {
        GameObject gui = Instantiate(m_baseHud, transform, false);
        gui.name = "hud_" + character.name;
        gui.SetActive(true);
        Transform name = gui.transform.Find("Name");
        Transform bar = gui.transform.Find("Health/bar");
        return new HudData
        {
            m_character = character,
            m_gui = gui,
            m_level2 = gui.transform.Find("level_2") as RectTransform,
            m_level3 = gui.transform.Find("level_3") as RectTransform,
            m_name = name != null ? name.GetComponent<TMP_Text>() : null,
            m_healthBar = bar as RectTransform,
        };
    }

    private static void Show(HudData data)
    {
        Character character = data.m_character;
        int level = character.GetLevel();
        bool boss = character.IsBoss();
        if (data.m_level2 != null) data.m_level2.gameObject.SetActive(!boss && level == 2);
        if (data.m_level3 != null) data.m_level3.gameObject.SetActive(!boss && level == 3);
        if (data.m_name != null) data.m_name.text = Localization.instance.Localize(character.m_name);
        if (data.m_healthBar != null)
        {
            float max = character.GetMaxHealth();
            float fraction = max > 0f ? Mathf.Clamp01(character.GetHealth() / max) : 0f;
            data.m_healthBar.localScale = new Vector3(fraction, 1f, 1f);
        }
    }
}
