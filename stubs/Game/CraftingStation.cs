// Stand-in of the game's CraftingStation: a workbench-like station that building and crafting need nearby.
using System.Collections.Generic;
using UnityEngine;

public partial class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    public Sprite m_icon;
    public float m_rangeBuild = 20f;

    private void OnEnable() => s_allStations.Add(this);

    private void OnDisable() => s_allStations.Remove(this);

    /// <summary>Whether a live station of that name stands within its build range of the point.</summary>
    public static bool HaveBuildStationInRange(string name, Vector3 point)
    {
        return GetCraftingStation(name, point) != null;
    }

    public static CraftingStation GetCraftingStation(string name, Vector3 point)
    {
        foreach (CraftingStation station in s_allStations)
        {
            if (station != null && station.m_name == name
                && Vector3.Distance(station.transform.position, point) <= station.m_rangeBuild)
            {
                return station;
            }
        }
        return null;
    }
}
