// Stand-in of the game's StringExtensionMethods: the stable string hash every name-keyed table uses.
public static partial class StringExtensionMethods
{
    /// <summary>A deterministic hash of the string (the same on every run and machine).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str ?? string.Empty)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
