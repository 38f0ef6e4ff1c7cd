// Stand-in of the game's Minimap: small and large map roots, the explored cells, pins, and the large map's middle click.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The map. The world is cut into m_textureSize x m_textureSize cells of m_pixelSize metres
/// centred on the origin; a cell is explored once the local player has been within
/// m_exploreRadius of it. The Map button switches between the small and the large map; on the
/// large map, a point at the centre of m_largeRoot is m_mapCenter and one UI unit is m_largeZoom metres.
/// </summary>
public partial class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large,
    }

    public static Minimap instance;

    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public float m_exploreRadius = 100f;
    public float m_largeZoom = 8f;
    public Vector3 m_mapCenter;

    /// <summary>Host-facing: the pins added on the map.</summary>
    public readonly List<Vector3> m_pins = new List<Vector3>();

    private bool[] m_explored;
    private MapMode m_mode = MapMode.None;

    private void Awake()
    {
        instance = this;
        m_explored = new bool[m_textureSize * m_textureSize];
        SetMapMode(MapMode.Small);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player != null) Explore(player.transform.position, m_exploreRadius);
        if (ZInput.GetButtonDown("Map")) SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        else if (m_mode == MapMode.Large && ZInput.GetKeyDown(KeyCode.Escape)) SetMapMode(MapMode.Small);
        else if (m_mode == MapMode.Large && ZInput.GetMouseButtonDown(2)) OnMapMiddleClick();
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public MapMode GetMapMode() => m_mode;

    /// <summary>Shows the small map, the large one (centred on the local player) or none.</summary>
    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        if (mode == MapMode.Large && Player.m_localPlayer != null) m_mapCenter = Player.m_localPlayer.transform.position;
        if (m_smallRoot != null) m_smallRoot.SetActive(mode == MapMode.Small);
        if (m_largeRoot != null) m_largeRoot.SetActive(mode == MapMode.Large);
    }

    /// <summary>Marks every cell within radius of a point as explored.</summary>
    public void Explore(Vector3 point, float radius)
    {
        int cells = Mathf.CeilToInt(radius / m_pixelSize);
        WorldToCell(point, out int cx, out int cy);
        for (int y = cy - cells; y <= cy + cells; y++)
        {
            for (int x = cx - cells; x <= cx + cells; x++)
            {
                if (x < 0 || y < 0 || x >= m_textureSize || y >= m_textureSize) continue;
                float dx = (x - cx) * m_pixelSize, dy = (y - cy) * m_pixelSize;
                if (dx * dx + dy * dy <= radius * radius) m_explored[y * m_textureSize + x] = true;
            }
        }
    }

    /// <summary>Host-facing: the number of explored cells (of m_textureSize squared).</summary>
    public int GetExploredCount()
    {
        int count = 0;
        foreach (bool cell in m_explored) if (cell) count++;
        return count;
    }

    public void ExploreAll()
    {
        for (int i = 0; i < m_explored.Length; i++) m_explored[i] = true;
    }

    /// <summary>Forgets every explored cell.</summary>
    public void Reset()
    {
        for (int i = 0; i < m_explored.Length; i++) m_explored[i] = false;
    }

    public void AddPin(Vector3 point)
    {
        m_pins.Add(point);
    }

    /// <summary>The large map's middle click: a pin at the world point under the pointer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapMiddleClick()
    {
        AddPin(ScreenToWorldPoint(ZInput.pointerPosition));
    }

    private void WorldToCell(Vector3 point, out int x, out int y)
    {
        x = Mathf.FloorToInt(point.x / m_pixelSize) + m_textureSize / 2;
        y = Mathf.FloorToInt(point.z / m_pixelSize) + m_textureSize / 2;
    }

    /// <summary>The world point (y = 0) under a screen point on the large map.</summary>
    private Vector3 ScreenToWorldPoint(Vector3 screenPoint)
    {
        RectTransform rect = m_largeRoot != null ? m_largeRoot.GetComponent<RectTransform>() : null;
        Vector2 local = Vector2.zero;
        if (rect != null) RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, new Vector2(screenPoint.x, screenPoint.y), null, out local);
        return new Vector3(m_mapCenter.x + local.x * m_largeZoom, 0f, m_mapCenter.z + local.y * m_largeZoom);
    }

    /// <summary>Moves the local player to a map point, onto the ground found below it when there is one.</summary>
    private void DebugTeleport(Vector3 point)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Vector3 target = new Vector3(point.x, player.transform.position.y, point.z);
        int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
        if (Physics.Raycast(new Vector3(point.x, 5000f, point.z), Vector3.down, out RaycastHit hit, 10000f, mask)) target.y = hit.point.y;
        player.transform.position = target;
    }
}
