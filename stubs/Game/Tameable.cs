// Stand-in of the game's Tameable: a creature that can be tamed.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Tameable : MonoBehaviour
{
    [NonSerialized] private Character m_character;
    [NonSerialized] private ZNetView m_nview;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    public bool IsTamed() => m_character != null && m_character.IsTamed();

    /// <summary>Tames the creature now.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Tame()
    {
        if (m_character == null || m_character.IsTamed())
        {
            return;
        }
        if (m_nview != null)
        {
            m_nview.ClaimOwnership();
        }
        // Unlike the game's Tame, no tame effect or message follows here.
        m_character.SetTamed(true);
    }
}
