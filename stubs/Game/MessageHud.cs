// Stand-in of the game's MessageHud: shows centre and top-left messages and keeps the recent ones.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Messages on screen: a centre message that fades after m_centerShowTime + m_fadeTime seconds and
/// top-left lines that last m_topLeftShowTime seconds. Every message shown is kept in m_recent.
/// </summary>
public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    /// <summary>One message as it was shown (text already localized).</summary>
    public partial class ShownMessage
    {
        public MessageType m_type;
        public string m_text;
        public int m_amount;
        public Sprite m_icon;
        public float m_time;
    }

    public static MessageHud instance;

    public TMP_Text m_messageCenterText;
    public TMP_Text m_messageText;
    public float m_centerShowTime = 4f;
    public float m_fadeTime = 1f;
    public float m_topLeftShowTime = 5f;
    public int m_maxRecent = 50;

    /// <summary>Host-facing: the recent messages, oldest first.</summary>
    public readonly List<ShownMessage> m_recent = new List<ShownMessage>();

    private ShownMessage m_center;

    private void Awake()
    {
        instance = this;
        Refresh();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        Refresh();
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        string shown = Localization.instance.Localize(text ?? string.Empty);
        if (amount > 1) shown += " x" + amount;
        var message = new ShownMessage { m_type = type, m_text = shown, m_amount = amount, m_icon = icon, m_time = Time.unscaledTime };
        m_recent.Add(message);
        if (m_recent.Count > m_maxRecent) m_recent.RemoveAt(0);
        if (type == MessageType.Center) m_center = message;
        Refresh();
    }

    /// <summary>Host-facing: the messages still on screen, each "Center: text" or "TopLeft: text", newest last.</summary>
    public IEnumerable<string> GetMessages()
    {
        var shown = new List<string>();
        foreach (ShownMessage message in m_recent)
        {
            bool onScreen = message.m_type == MessageType.Center
                ? message == m_center && CenterAlpha() > 0f
                : Time.unscaledTime - message.m_time < m_topLeftShowTime;
            if (onScreen) shown.Add(message.m_type + ": " + message.m_text);
        }
        return shown;
    }

    /// <summary>Host-facing: the top-left lines still on screen, oldest first.</summary>
    public List<string> GetTopLeftTexts()
    {
        var lines = new List<string>();
        foreach (ShownMessage message in m_recent)
        {
            if (message.m_type == MessageType.TopLeft && Time.unscaledTime - message.m_time < m_topLeftShowTime) lines.Add(message.m_text);
        }
        return lines;
    }

    private float CenterAlpha()
    {
        if (m_center == null) return 0f;
        float age = Time.unscaledTime - m_center.m_time;
        return Mathf.Clamp01((m_centerShowTime + m_fadeTime - age) / m_fadeTime);
    }

    private void Refresh()
    {
        if (m_messageCenterText != null)
        {
            float alpha = CenterAlpha();
            bool on = alpha > 0f;
            if (m_messageCenterText.gameObject.activeSelf != on) m_messageCenterText.gameObject.SetActive(on);
            if (on)
            {
                m_messageCenterText.text = m_center.m_text;
                m_messageCenterText.alpha = alpha;
            }
        }
        if (m_messageText != null)
        {
            List<string> lines = GetTopLeftTexts();
            bool on = lines.Count > 0;
            if (m_messageText.gameObject.activeSelf != on) m_messageText.gameObject.SetActive(on);
            if (on) m_messageText.text = string.Join("\n", lines);
        }
    }
}
