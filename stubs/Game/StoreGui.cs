// Stand-in of the game's trader window: only whether it is shown.

/// <summary>Never shown here.</summary>
public partial class StoreGui
{
    public static bool IsVisible() => false;
}
