// Stand-in of the game's text-entry dialog (signs, names): only whether it is shown.

/// <summary>Never shown here.</summary>
public partial class TextInput
{
    public static bool IsVisible() => false;
}
