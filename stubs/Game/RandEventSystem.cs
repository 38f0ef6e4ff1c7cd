// Stand-in of the game's RandEventSystem: the raid events and the one that runs.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the raid events (m_events). One runs at a time, a copy of its event placed at a
/// position, until its m_duration has passed or ResetRandomEvent stops it.
/// </summary>
public partial class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;

    public List<RandomEvent> m_events = new List<RandomEvent>();

    private RandomEvent m_randomEvent;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (m_randomEvent == null) return;
        m_randomEvent.m_time += Time.deltaTime;
        if (m_randomEvent.m_time >= m_randomEvent.m_duration) ResetRandomEvent();
    }

    public static bool HaveActiveEvent() => instance != null && instance.m_randomEvent != null;

    /// <summary>The running event (null: none).</summary>
    public RandomEvent GetActiveEvent() => m_randomEvent;

    public RandomEvent GetEvent(string name) => m_events.Find(e => e != null && e.m_name == name);

    /// <summary>Starts the named event at a position (ending the one that runs); an unknown name does nothing.</summary>
    public void SetRandomEventByName(string name, Vector3 pos)
    {
        RandomEvent template = GetEvent(name);
        if (template == null) return;
        if (m_randomEvent != null) ResetRandomEvent();
        m_randomEvent = template.Clone();
        m_randomEvent.m_pos = pos;
        m_randomEvent.m_time = 0f;
        Announce(m_randomEvent.m_startMessage);
    }

    /// <summary>Ends the running event.</summary>
    public void ResetRandomEvent()
    {
        RandomEvent ended = m_randomEvent;
        m_randomEvent = null;
        if (ended != null) Announce(ended.m_endMessage);
    }

    private static void Announce(string text)
    {
        if (!string.IsNullOrEmpty(text) && MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
    }
}
