// Stand-in of the game's LevelEffects: a creature's look per star level (scale, colour shift, extra parts).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class LevelEffects : MonoBehaviour
{
    [Serializable]
    public partial class LevelSetup
    {
        public float m_scale = 1f;
        public float m_hue;
        public float m_saturation;
        public float m_value;
        public GameObject m_enableObject;
    }

    public Renderer m_mainRender;
    public GameObject m_baseEnableObject;
    public List<LevelSetup> m_levelSetups = new List<LevelSetup>();

    [NonSerialized] private Character m_character;
    [NonSerialized] private Vector3 m_baseScale;
    [NonSerialized] private LevelSetup m_currentSetup;
    [NonSerialized] private Material[] m_baseMaterials;

    private void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_baseScale = transform.localScale;
        m_baseMaterials = m_mainRender != null ? m_mainRender.sharedMaterials : null;
    }

    private void Start()
    {
        if (m_character != null && m_character.GetLevel() > 1)
        {
            SetupLevelVisualization(m_character.GetLevel());
        }
    }

    /// <summary>Level 2 uses the first setup, level 3 the second... (the last one above that).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLevelVisualization(int level)
    {
        if (level <= 1 || m_levelSetups.Count == 0)
        {
            return;
        }
        m_currentSetup = m_levelSetups[Mathf.Min(level - 2, m_levelSetups.Count - 1)];
        transform.localScale = m_baseScale * m_currentSetup.m_scale;
        if (m_mainRender != null && m_baseMaterials != null && m_baseMaterials.Length > 0 && m_baseMaterials[0] != null)
        {
            float hue = 0f;
            float saturation = 0f;
            float value = 0f;
            GetColorChanges(ref hue, ref saturation, ref value);
            Material[] materials = (Material[])m_baseMaterials.Clone();
            Material shifted = new Material(materials[0]);
            shifted.SetFloat("_Hue", hue);
            shifted.SetFloat("_Saturation", saturation);
            shifted.SetFloat("_Value", value);
            materials[0] = shifted;
            m_mainRender.sharedMaterials = materials;
        }
        if (m_baseEnableObject != null)
        {
            m_baseEnableObject.SetActive(false);
        }
        foreach (LevelSetup setup in m_levelSetups)
        {
            if (setup.m_enableObject != null)
            {
                setup.m_enableObject.SetActive(setup == m_currentSetup);
            }
        }
    }

    /// <summary>The colour shift of the current level setup.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetColorChanges(ref float hue, ref float saturation, ref float value)
    {
        if (m_currentSetup != null)
        {
            hue = m_currentSetup.m_hue;
            saturation = m_currentSetup.m_saturation;
            value = m_currentSetup.m_value;
        }
    }
}
