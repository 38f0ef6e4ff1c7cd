// Stand-in of the game's console: whether it is shown, and the cheat commands typed into it.

/// <summary>The console. TryRunCommand runs one cheat line on the local player or the world.</summary>
public partial class Console
{
    public static Console instance { get; } = new Console();

    public static bool IsVisible() => false;

    /// <summary>
    /// Host-facing: runs "nocost", "god", "ghost", "fly" (toggles on the local player),
    /// "setkey NAME", "removekey NAME", "event NAME" (at the local player) or "stopevent";
    /// false for an unknown command or a missing player or system.
    /// </summary>
    public bool TryRunCommand(string line)
    {
        string[] parts = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return false;
        string command = parts[0].ToLowerInvariant();
        string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        Player player = Player.m_localPlayer;
        switch (command)
        {
            case "nocost":
                if (player == null) return false;
                player.ToggleNoPlacementCost();
                return true;
            case "god":
                if (player == null) return false;
                player.SetGodMode(!player.InGodMode());
                return true;
            case "ghost":
                if (player == null) return false;
                player.SetGhostMode(!player.InGhostMode());
                return true;
            case "fly":
                if (player == null) return false;
                player.ToggleDebugFly();
                return true;
            case "setkey":
                if (ZoneSystem.instance == null || argument.Length == 0) return false;
                ZoneSystem.instance.SetGlobalKey(argument);
                return true;
            case "removekey":
                if (ZoneSystem.instance == null || argument.Length == 0) return false;
                ZoneSystem.instance.RemoveGlobalKey(argument);
                return true;
            case "event":
                if (RandEventSystem.instance == null || player == null || argument.Length == 0) return false;
                RandEventSystem.instance.SetRandomEventByName(argument, player.transform.position);
                return RandEventSystem.HaveActiveEvent();
            case "stopevent":
                if (RandEventSystem.instance == null) return false;
                RandEventSystem.instance.ResetRandomEvent();
                return true;
            default:
                return false;
        }
    }
}
