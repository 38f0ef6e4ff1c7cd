// Stand-in of the game's Chat: only whether its input field has focus.
using UnityEngine;

/// <summary>The chat window; HasFocus is true while the player types in it.</summary>
public partial class Chat : MonoBehaviour
{
    public static Chat instance;

    private bool m_focused;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool HasFocus() => m_focused;

    /// <summary>Host-facing: gives or takes the chat input focus.</summary>
    public void SetFocus(bool focused)
    {
        m_focused = focused;
    }
}
