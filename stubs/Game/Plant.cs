// Stand-in of the game's Plant: a sapling that grows into one of its grown prefabs after m_growTime seconds while healthy.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSun,
        NotEnoughSpace,
        WrongBiome,
        NotCultivated,
        TooHot,
        TooCold,
    }

    public string m_name = "Plant";
    /// <summary>Seconds from planting to grown.</summary>
    public float m_growTime = 10f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public bool m_needCultivatedGround;
    public bool m_tolerateCold;
    public bool m_tolerateHeat;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private Status m_status;
    [NonSerialized] private float m_updateTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && !m_nview.GetZDO().Has(ZDOVars.s_plantTime))
        {
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, Time.time);
        }
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 1f)
        {
            return;
        }
        m_updateTimer = 0f;
        float planted = TimeSincePlanted();
        UpdateHealth(planted);
        if (m_status == Status.Healthy && planted >= m_growTime)
        {
            Grow();
        }
    }

    private float TimeSincePlanted() => Time.time - m_nview.GetZDO().GetFloat(ZDOVars.s_plantTime, Time.time);

    /// <summary>Checks where the plant stands: its biome, its ground and the climate.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHealth(double timeSincePlanted)
    {
        // This stub never sets NoSun or NotEnoughSpace, while the game checks for a roof and for
        // room around the plant.
        Vector3 at = transform.position;
        Heightmap.Biome biome = Heightmap.FindBiome(at);
        if ((m_biome & biome) == 0)
        {
            m_status = Status.WrongBiome;
        }
        else if (m_needCultivatedGround && !Heightmap.IsCultivated(at))
        {
            m_status = Status.NotCultivated;
        }
        else if (!m_tolerateCold && (biome == Heightmap.Biome.Mountain || biome == Heightmap.Biome.DeepNorth))
        {
            m_status = Status.TooCold;
        }
        else if (!m_tolerateHeat && biome == Heightmap.Biome.AshLands)
        {
            m_status = Status.TooHot;
        }
        else
        {
            m_status = Status.Healthy;
        }
    }

    public Status GetStatus() => m_status;

    /// <summary>Replaces the plant with its grown prefab.</summary>
    public GameObject Grow()
    {
        if (m_grownPrefabs == null || m_grownPrefabs.Length == 0)
        {
            return null;
        }
        GameObject grown = Instantiate(m_grownPrefabs[UnityEngine.Random.Range(0, m_grownPrefabs.Length)], transform.position, transform.rotation);
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        return grown;
    }

    public string GetHoverText() => m_name + " (" + m_status + ")";
}
