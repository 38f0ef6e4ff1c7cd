// Stand-in of the game's Container: a chest with its own inventory.
using System;
using UnityEngine;

public partial class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 4;
    public int m_height = 2;

    [NonSerialized] private Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
}
