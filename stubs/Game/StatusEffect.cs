// Stand-in of the game's StatusEffect: a named effect on a character that ends after m_ttl seconds (0 = no end).
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_ttl;

    protected float m_time;
    protected Character m_character;

    public int NameHash() => name.GetStableHashCode();

    public virtual void Setup(Character character)
    {
        m_character = character;
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone() => m_ttl > 0f && m_time >= m_ttl;

    public void ResetTime() => m_time = 0f;

    /// <summary>A fresh copy of this effect (keeps the name, so its hash stays the same).</summary>
    public StatusEffect Clone()
    {
        StatusEffect copy = Object.Instantiate(this);
        copy.name = name;
        copy.m_time = 0f;
        return copy;
    }
}
