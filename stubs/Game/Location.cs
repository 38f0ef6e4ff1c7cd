// Stand-in of the game's Location: a place in the world (dungeon entrance, altar...), some of which forbid building around them.
using System.Collections.Generic;
using UnityEngine;

public partial class Location : MonoBehaviour
{
    private static readonly List<Location> s_allLocations = new List<Location>();

    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    private void OnEnable() => s_allLocations.Add(this);

    private void OnDisable() => s_allLocations.Remove(this);

    /// <summary>Whether the point lies within a no-build location's radius.</summary>
    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in s_allLocations)
        {
            if (location == null || !location.m_noBuild)
            {
                continue;
            }
            Vector3 d = point - location.transform.position;
            d.y = 0f;
            if (d.magnitude <= location.m_exteriorRadius)
            {
                return true;
            }
        }
        return false;
    }
}
