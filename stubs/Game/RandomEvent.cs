// Stand-in of the game's RandomEvent: one raid event, as configured and while it runs.
using System;
using UnityEngine;

[Serializable]
public partial class RandomEvent
{
    public string m_name = string.Empty;
    public float m_duration = 60f;
    public string m_startMessage = string.Empty;
    public string m_endMessage = string.Empty;

    /// <summary>While running: where it runs and for how long it has run.</summary>
    public Vector3 m_pos;
    public float m_time;

    public RandomEvent Clone() => (RandomEvent)MemberwiseClone();

    public Vector3 GetPosition() => m_pos;
}
