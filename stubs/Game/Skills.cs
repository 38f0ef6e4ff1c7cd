// Stand-in of the game's Skills: the player's skill levels (0-100).
using System;
using System.Collections.Generic;

public partial class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Blocking,
        Axes,
        Bows,
        ElementalMagic,
        BloodMagic,
        Unarmed,
        Pickaxes,
        WoodCutting,
        Crossbows,
        Jump,
        Sneak,
        Run,
        Swim,
        Fishing,
        Ride,
    }

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public Skills(Player player)
    {
    }

    /// <summary>Every skill but None.</summary>
    public static IEnumerable<SkillType> AllSkills()
    {
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
        {
            if (type != SkillType.None)
            {
                yield return type;
            }
        }
    }

    public float GetSkillLevel(SkillType type) => m_levels.TryGetValue(type, out float level) ? level : 0f;

    public void SetSkillLevel(SkillType type, float level) => m_levels[type] = Math.Max(0f, Math.Min(100f, level));

    /// <summary>
    /// Here value adds straight to the level; the game adds progress, raising the level only once
    /// enough builds up.
    /// </summary>
    public void RaiseSkill(SkillType type, float value = 1f) => SetSkillLevel(type, GetSkillLevel(type) + value);

    /// <summary>Raises the named skill ("all": every skill) by value, capped at 100.</summary>
    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        // showMessage is ignored here; the game shows the player a message.
        foreach (SkillType type in Matching(name))
        {
            RaiseSkill(type, value);
        }
    }

    /// <summary>Puts the named skill ("all": every skill) back to 0.</summary>
    public void CheatResetSkill(string name)
    {
        foreach (SkillType type in Matching(name))
        {
            m_levels[type] = 0f;
        }
    }

    private static IEnumerable<SkillType> Matching(string name)
    {
        foreach (SkillType type in AllSkills())
        {
            if (string.Equals(name, "all", StringComparison.OrdinalIgnoreCase) || string.Equals(name, type.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                yield return type;
            }
        }
    }
}
