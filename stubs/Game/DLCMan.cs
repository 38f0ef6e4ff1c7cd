// Stand-in of the game's DLCMan: which DLCs are installed.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Holds the names of the installed DLCs (host-facing list m_installed).</summary>
public partial class DLCMan : MonoBehaviour
{
    public static DLCMan instance;

    public List<string> m_installed = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsDLCInstalled(string name)
    {
        return !string.IsNullOrEmpty(name) && m_installed.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }
}
