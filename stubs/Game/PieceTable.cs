// Stand-in of the game's PieceTable: the pieces a building tool offers, by category, and the selected one.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();
    public bool m_canRemovePieces = true;

    public List<Piece> m_availablePieces = new List<Piece>();
    private List<List<Piece>> m_availablePiecesByCategory = new List<List<Piece>>();
    private int m_selectedCategory;
    private List<int> m_selectedPiece = new List<int>();

    /// <summary>The categories in tab order: m_categories, or every category when none is given.</summary>
    public List<Piece.PieceCategory> GetCategories()
    {
        if (m_categories != null && m_categories.Count > 0)
        {
            return m_categories;
        }
        List<Piece.PieceCategory> all = new List<Piece.PieceCategory>();
        for (Piece.PieceCategory c = Piece.PieceCategory.Misc; c < Piece.PieceCategory.Max; c++)
        {
            all.Add(c);
        }
        return all;
    }

    /// <summary>Rebuilds the available pieces (every enabled piece of m_pieces), flat and by category.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(Player player)
    {
        List<Piece.PieceCategory> categories = GetCategories();
        m_availablePieces = new List<Piece>();
        m_availablePiecesByCategory = new List<List<Piece>>();
        foreach (Piece.PieceCategory unused in categories)
        {
            m_availablePiecesByCategory.Add(new List<Piece>());
        }
        while (m_selectedPiece.Count < categories.Count)
        {
            m_selectedPiece.Add(0);
        }
        // The player argument is ignored in this stub, so every enabled piece is listed. The game
        // lists only the pieces the player has learned, or all of them under the no-cost cheat.
        foreach (GameObject prefab in m_pieces)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null || !piece.m_enabled)
            {
                continue;
            }
            m_availablePieces.Add(piece);
            int index = categories.IndexOf(piece.m_category);
            m_availablePiecesByCategory[index >= 0 ? index : 0].Add(piece);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Piece> GetPiecesInSelectedCategory()
    {
        return m_selectedCategory < m_availablePiecesByCategory.Count ? m_availablePiecesByCategory[m_selectedCategory] : new List<Piece>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Piece GetSelectedPiece()
    {
        List<Piece> pieces = GetPiecesInSelectedCategory();
        int index = m_selectedCategory < m_selectedPiece.Count ? m_selectedPiece[m_selectedCategory] : 0;
        return index >= 0 && index < pieces.Count ? pieces[index] : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject GetSelectedPrefab()
    {
        Piece piece = GetSelectedPiece();
        return piece != null ? piece.gameObject : null;
    }

    /// <summary>Selects that piece (its category becomes the selected one); false when it is not available.</summary>
    public bool SetSelected(Piece piece)
    {
        for (int c = 0; c < m_availablePiecesByCategory.Count; c++)
        {
            int index = m_availablePiecesByCategory[c].IndexOf(piece);
            if (index >= 0)
            {
                m_selectedCategory = c;
                m_selectedPiece[c] = index;
                return true;
            }
        }
        return false;
    }
}
