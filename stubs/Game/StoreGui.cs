// Stand-in of the game's trader window: only whether it is shown.

/// <summary>Shown or not; the host sets it.</summary>
public partial class StoreGui
{
    private static bool s_visible;

    public static bool IsVisible() => s_visible;

    /// <summary>Host-facing: shows or hides it.</summary>
    public static void SetVisible(bool visible)
    {
        s_visible = visible;
    }
}
