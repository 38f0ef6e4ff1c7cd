// Stand-in of the game's Heightmap: the biome flags, and the biome found at a point of the sample world.
using System.Collections.Generic;
using UnityEngine;

public partial class Heightmap
{
    [System.Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }

    private struct Area
    {
        public Vector3 Center;
        public float Radius;
        public Biome Biome;
    }

    /// <summary>The biome wherever no area says otherwise (host-facing).</summary>
    public static Biome m_defaultBiome = Biome.Meadows;
    private static readonly List<Area> s_areas = new List<Area>();

    /// <summary>Host-facing: the ground within radius (x/z) of center belongs to biome; the latest area wins.</summary>
    public static void AddBiomeArea(Vector3 center, float radius, Biome biome)
    {
        s_areas.Add(new Area { Center = center, Radius = radius, Biome = biome });
    }

    /// <summary>Host-facing: forgets every area (a new world).</summary>
    public static void ClearBiomeAreas()
    {
        s_areas.Clear();
    }

    /// <summary>The biome at a point.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        for (int i = s_areas.Count - 1; i >= 0; i--)
        {
            Vector3 d = point - s_areas[i].Center;
            if (d.x * d.x + d.z * d.z <= s_areas[i].Radius * s_areas[i].Radius)
            {
                return s_areas[i].Biome;
            }
        }
        return m_defaultBiome;
    }

    /// <summary>Whether the ground at a point is cultivated (the sample world has no cultivated ground).</summary>
    public static bool IsCultivated(Vector3 point)
    {
        return false;
    }
}
