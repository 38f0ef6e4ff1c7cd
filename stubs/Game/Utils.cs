// Stand-in of the game's Utils: small helpers on prefab names.
using UnityEngine;

public partial class Utils
{
    /// <summary>The object's name without the "(Clone)" that instantiation appends.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        return GetPrefabName(gameObject.name);
    }

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }
}
