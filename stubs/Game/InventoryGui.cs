// Stand-in of the game's InventoryGui: the inventory screen, opened and closed with the Inventory button (Tab) and closed with Escape.
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The inventory screen: a root that is shown or hidden.</summary>
public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_inventoryRoot;

    private bool m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_visible = false;
        if (m_inventoryRoot != null) m_inventoryRoot.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (m_visible)
        {
            if (ZInput.GetButtonDown("Inventory") || ZInput.GetButtonDown("JoyButtonB")) Hide();
        }
        else if (Player.m_localPlayer != null && ZInput.GetButtonDown("Inventory"))
        {
            Show(null);
        }
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>Shows the inventory; the container is not shown here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        if (m_inventoryRoot != null) m_inventoryRoot.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        if (m_inventoryRoot != null) m_inventoryRoot.gameObject.SetActive(false);
    }
}
