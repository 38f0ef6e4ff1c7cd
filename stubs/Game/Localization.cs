// Stand-in of the game's Localization: $tokens shown as "[token]", the selected language and bound-key names.
using System.Text;

/// <summary>Has no word table: every "$token" shows as "[token]", as an unknown token does.</summary>
public partial class Localization
{
    private static Localization s_instance;

    private string m_language = "English";

    public static Localization instance => s_instance ?? (s_instance = new Localization());

    public string GetSelectedLanguage() => m_language;

    /// <summary>Host-facing: selects the game's language (e.g. "French").</summary>
    public void SetLanguage(string language)
    {
        m_language = string.IsNullOrEmpty(language) ? "English" : language;
    }

    /// <summary>Replaces every $token (letters, digits, '_') with "[token]".</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        var sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            int end = i + 1;
            while (text[i] == '$' && end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
            if (text[i] != '$' || end == i + 1)
            {
                sb.Append(text[i]);
                i++;
                continue;
            }
            string token = text.Substring(i + 1, end - i - 1);
            sb.Append("[" + token + "]");
            i = end;
        }
        return sb.ToString();
    }

    /// <summary>Name of the key bound to a game button; empty when unbound and emptyNoKey, else the button name.</summary>
    public string GetBoundKeyString(string buttonName, bool emptyNoKey = false)
    {
        string key = ZInput.GetBoundKeyName(buttonName);
        return key.Length > 0 || emptyNoKey ? key : buttonName;
    }
}
