// Stand-in of the game's Character: a living creature or player with health, a level and status effects; it dies into a ragdoll.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    /// <summary>Speed of the debug fly (console "fly").</summary>
    public static int m_debugFlySpeed = 20;

    public string m_name = "";
    public bool m_boss;
    /// <summary>Global key set when this boss dies.</summary>
    public string m_defeatSetGlobalKey = "";
    /// <summary>Base health (per level for creatures).</summary>
    public float m_health = 10f;
    public GameObject m_ragdollPrefab;

    [NonSerialized] protected ZNetView m_nview;
    [NonSerialized] protected SEMan m_seman;
    [NonSerialized] private int m_level = 1;
    [NonSerialized] private float m_maxHealth;
    [NonSerialized] private float m_currentHealth;
    [NonSerialized] private bool m_dead;
    [NonSerialized] private bool m_tamed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        if (m_nview != null && m_nview.IsValid())
        {
            m_level = m_nview.GetZDO().GetInt(ZDOVars.s_level, 1);
            m_tamed = m_nview.GetZDO().GetBool(ZDOVars.s_tamed, false);
        }
        SetupMaxHealth();
        m_currentHealth = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_maxHealth) : m_maxHealth;
        s_characters.Add(this);
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    protected virtual void Update()
    {
        m_seman.Update(Time.deltaTime);
    }

    /// <summary>Every live character, players included.</summary>
    public static List<Character> GetAllCharacters() => s_characters;

    /// <summary>Max health from the base health and the level (players: the base health).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void SetupMaxHealth()
    {
        SetMaxHealth(m_health * m_level);
    }

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        if (m_currentHealth > m_maxHealth)
        {
            SetHealth(m_maxHealth);
        }
    }

    public float GetMaxHealth() => m_maxHealth;

    public float GetHealth() => m_currentHealth;

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Clamp(health, 0f, m_maxHealth);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_currentHealth);
        }
        if (m_currentHealth <= 0f && !m_dead)
        {
            OnDeath();
        }
    }

    /// <summary>Whether hits leave this character unharmed (a player in god mode).</summary>
    protected virtual bool IsImmune() => false;

    /// <summary>Takes the hit's damage from health; at 0 the character dies.</summary>
    public void Damage(HitData hit)
    {
        if (m_dead || hit == null || IsImmune())
        {
            return;
        }
        SetHealth(m_currentHealth - hit.GetTotalDamage());
    }

    public bool IsDead() => m_dead || m_currentHealth <= 0f;

    /// <summary>Dies: the ragdoll and the drops appear, a boss sets its defeat key, the object goes.</summary>
    protected virtual void OnDeath()
    {
        m_dead = true;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_dead, true);
        }
        if (m_ragdollPrefab != null)
        {
            GameObject go = Instantiate(m_ragdollPrefab, transform.position, transform.rotation);
            Ragdoll ragdoll = go.GetComponent<Ragdoll>();
            if (ragdoll != null)
            {
                OnRagdollCreated(ragdoll);
            }
        }
        foreach (CharacterDrop drop in GetComponents<CharacterDrop>())
        {
            drop.OnDeath();
        }
        if (m_boss && !string.IsNullOrEmpty(m_defeatSetGlobalKey) && ZoneSystem.instance != null)
        {
            ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        }
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnRagdollCreated(Ragdoll ragdoll)
    {
        ragdoll.transform.localScale = transform.localScale;
    }

    public bool IsBoss() => m_boss;

    public int GetLevel() => m_level;

    /// <summary>Sets the level (stored in the ZDO), its max health and its look.</summary>
    public void SetLevel(int level)
    {
        m_level = Mathf.Max(1, level);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_level, m_level);
        }
        SetupMaxHealth();
        SetHealth(m_maxHealth);
        foreach (LevelEffects effects in GetComponentsInChildren<LevelEffects>(true))
        {
            effects.SetupLevelVisualization(m_level);
        }
    }

    public SEMan GetSEMan() => m_seman;

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
        }
    }
}
