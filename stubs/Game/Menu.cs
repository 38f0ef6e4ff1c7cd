// Stand-in of the game's pause menu: only whether it is shown.

/// <summary>Never shown here.</summary>
public partial class Menu
{
    public static bool IsVisible() => false;
}
