// Stand-in of the game's ZDOVars: the hashes of the ZDO keys the game's objects use.
public static partial class ZDOVars
{
    public static int s_debugFly = "DebugFly".GetStableHashCode();
    public static int s_health = "health".GetStableHashCode();
    public static int s_level = "level".GetStableHashCode();
    public static int s_tamed = "tamed".GetStableHashCode();
    public static int s_dead = "dead".GetStableHashCode();
    public static int s_picked = "picked".GetStableHashCode();
    public static int s_pickedTime = "picked_time".GetStableHashCode();
    public static int s_enabled = "enabled".GetStableHashCode();
    public static int s_plantTime = "plantTime".GetStableHashCode();
    public static int s_spawnTime = "spawntime".GetStableHashCode();
    public static int s_stack = "stack".GetStableHashCode();
    public static int s_quality = "quality".GetStableHashCode();
    public static int s_variant = "variant".GetStableHashCode();
    public static int s_creator = "creator".GetStableHashCode();
}
