// Stand-in of the game's Hud: the HUD root, the build-selection icons and the game's own piece-selection window.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The in-game HUD. In place mode the BuildMenu button toggles the piece-selection window.</summary>
public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public Image m_buildSelection;
    public RectTransform m_staminaBar2Root;
    public GameObject m_pieceSelectionWindow;
    /// <summary>Lists the pieces of the selected category while the window is shown.</summary>
    public TMP_Text m_pieceListText;

    private void Awake()
    {
        instance = this;
        if (m_pieceSelectionWindow != null) m_pieceSelectionWindow.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        bool placing = player != null && !player.IsDead() && player.InPlaceMode();
        if (m_buildSelection != null && m_buildSelection.gameObject.activeSelf != placing) m_buildSelection.gameObject.SetActive(placing);
        if (!placing)
        {
            if (IsPieceSelectionVisible()) m_pieceSelectionWindow.SetActive(false);
            return;
        }
        if (ZInput.GetButtonDown("BuildMenu")) TogglePieceSelection();
        else if (IsPieceSelectionVisible() && ZInput.GetKeyDown(KeyCode.Escape)) m_pieceSelectionWindow.SetActive(false);
    }

    public static bool IsPieceSelectionVisible()
    {
        return instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeSelf;
    }

    /// <summary>Shows the piece-selection window (filled from the player's piece table) or hides it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TogglePieceSelection()
    {
        if (m_pieceSelectionWindow == null) return;
        bool show = !m_pieceSelectionWindow.activeSelf;
        m_pieceSelectionWindow.SetActive(show);
        if (!show || m_pieceListText == null) return;
        Player player = Player.m_localPlayer;
        PieceTable table = player != null ? player.GetBuildPieces() : null;
        var names = new List<string>();
        if (table != null)
        {
            List<Piece> pieces = table.GetPiecesInSelectedCategory();
            if (pieces != null)
            {
                foreach (Piece piece in pieces)
                {
                    if (piece != null) names.Add(Localization.instance.Localize(piece.m_name));
                }
            }
        }
        m_pieceListText.text = string.Join("\n", names);
    }
}
