// Stand-in of the game's Chat: only whether its input field has focus.
using UnityEngine;

/// <summary>The chat window; nobody types in it here, so HasFocus is false.</summary>
public partial class Chat : MonoBehaviour
{
    public static Chat instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool HasFocus() => false;
}
