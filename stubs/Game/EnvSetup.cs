// Stand-in of the game's EnvSetup: one environment (weather) by name.
using System;

[Serializable]
public partial class EnvSetup
{
    public string m_name = string.Empty;
}
