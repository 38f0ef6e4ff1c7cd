// Stand-in of the game's GlobalKeys: world-wide settings held as global keys.

public enum GlobalKeys
{
    NoBuildCost,
    NoCraftCost,
}
