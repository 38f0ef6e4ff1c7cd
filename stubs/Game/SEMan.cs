// Stand-in of the game's SEMan: the status effects running on a character.
using System.Collections.Generic;
using UnityEngine;

public partial class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    /// <summary>
    /// This stub ignores the ZNetView, so effects stay local; the game's SEMan syncs them over the
    /// network through it.
    /// </summary>
    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
    }

    /// <summary>Adds a copy of the ObjectDB effect of that name hash; an effect already running is returned (its time reset when asked).</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect running = GetStatusEffect(nameHash);
        if (running != null)
        {
            if (resetTime)
            {
                running.ResetTime();
            }
            return running;
        }
        StatusEffect prefab = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (prefab == null)
        {
            return null;
        }
        // itemLevel and skillLevel are ignored here; the game's SEMan gives them to the new
        // effect.
        StatusEffect effect = prefab.Clone();
        effect.Setup(m_character);
        m_statusEffects.Add(effect);
        return effect;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_statusEffects)
        {
            if (effect != null && effect.NameHash() == nameHash)
            {
                return effect;
            }
        }
        return null;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null)
        {
            return false;
        }
        m_statusEffects.Remove(effect);
        Object.Destroy(effect);
        return true;
    }

    public List<StatusEffect> GetStatusEffects() => new List<StatusEffect>(m_statusEffects);

    /// <summary>Ticks every effect and removes those that are done.</summary>
    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect effect = m_statusEffects[i];
            effect.UpdateStatusEffect(dt);
            if (effect.IsDone())
            {
                m_statusEffects.RemoveAt(i);
                Object.Destroy(effect);
            }
        }
    }
}
