/*
 * Keeps the player's quick-bar slots, favourites and recents between game starts, in one
 * "key = value" text file beside the language files. The data loads itself on first use; a missing
 * or damaged file gives empty lists. Every change bumps a version number and raises Changed.
 * Flush(false) runs each frame: with nothing new it only compares two numbers, otherwise it hands a
 * text snapshot to a background write. Flush(true) waits for that write and saves what is still
 * pending before it returns. A failed write logs a warning and leaves the data pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using BepInEx;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Player data kept on disk: BepInEx/config/ValheimCreativeMenu/UserData.txt, with the lines
    /// "hotbar = a,,b,...", "favorites = a,b" and "recents = a,b" (prefab names, most recent first).
    /// </summary>
    internal static class UserData
    {
        private const int HotbarSlots = 8;
        private const int MaxRecents = 30;

        /// <summary>Raised after a quick-bar slot, a favourite or a recent changes.</summary>
        internal static event Action Changed;

        private static string[] _hotbar;
        private static HashSet<string> _favorites;
        private static List<string> _recents;

        /// <summary>
        /// _version counts changes; _saved is the version on disk and _failed the last version
        /// whose write failed, which the per-frame flush does not retry until the next change.
        /// </summary>
        private static int _version, _saved, _failed = -1;

        /// <summary>The background write in flight, if any, and the version it writes.</summary>
        private static Task<bool> _write;
        private static int _writeVersion;

        private static string FilePath => Path.Combine(Path.Combine(Paths.ConfigPath, "ValheimCreativeMenu"), "UserData.txt");

        /// <summary>Prefab name on a 0-based slot, or null for an empty or out-of-range slot.</summary>
        internal static string GetHotbar(int slot)
        {
            Load();
            return slot >= 0 && slot < HotbarSlots ? _hotbar[slot] : null;
        }

        /// <summary>
        /// Writes a 0-based slot, or clears it with null. The caller first clears the entry's old
        /// slot, so this does not look for one.
        /// </summary>
        internal static void SetHotbar(int slot, string prefabName)
        {
            Load();
            if (slot < 0 || slot >= HotbarSlots) return;
            if (string.IsNullOrEmpty(prefabName)) prefabName = null;
            if (_hotbar[slot] == prefabName) return;
            _hotbar[slot] = prefabName;
            MarkChanged();
        }

        /// <summary>1-based number of the slot holding the prefab, or 0 when it is on none.</summary>
        internal static int HotbarNumberOf(string prefabName)
        {
            Load();
            if (string.IsNullOrEmpty(prefabName)) return 0;
            return Array.IndexOf(_hotbar, prefabName) + 1;
        }

        internal static bool IsFavorite(string prefabName)
        {
            Load();
            return prefabName != null && _favorites.Contains(prefabName);
        }

        /// <summary>Adds the prefab to the favourites, or removes it when it is already there.</summary>
        internal static void ToggleFavorite(string prefabName)
        {
            Load();
            if (string.IsNullOrEmpty(prefabName)) return;
            if (!_favorites.Remove(prefabName)) _favorites.Add(prefabName);
            MarkChanged();
        }

        /// <summary>Recently used prefab names, most recent first, without repeats.</summary>
        internal static IReadOnlyList<string> Recents
        {
            get
            {
                Load();
                return _recents;
            }
        }

        /// <summary>Moves or inserts the prefab at the front of the recents and caps their number.</summary>
        internal static void PushRecent(string prefabName)
        {
            Load();
            if (string.IsNullOrEmpty(prefabName)) return;
            if (_recents.Count > 0 && _recents[0] == prefabName) return;
            _recents.Remove(prefabName);
            _recents.Insert(0, prefabName);
            if (_recents.Count > MaxRecents) _recents.RemoveRange(MaxRecents, _recents.Count - MaxRecents);
            MarkChanged();
        }

        /// <summary>
        /// Saves pending changes. Without wait the write runs in the background and a running write
        /// is left to finish first; with wait everything pending is on disk (or has failed) on return.
        /// </summary>
        internal static void Flush(bool wait)
        {
            if (_write != null)
            {
                if (!wait && !_write.IsCompleted) return;
                if (_write.Result) _saved = _writeVersion;
                else _failed = _writeVersion;
                _write = null;
            }

            if (_version == _saved || (!wait && _version == _failed)) return;
            int version = _version;
            string path = FilePath;
            string text = Snapshot();
            if (wait)
            {
                if (Write(path, text)) _saved = version;
                else _failed = version;
            }
            else
            {
                _writeVersion = version;
                _write = Task.Run(() => Write(path, text));
            }
        }

        private static void MarkChanged()
        {
            _version++;
            Changed?.Invoke();
        }

        /// <summary>Reads the file once; lines without '=' and unknown keys are skipped.</summary>
        private static void Load()
        {
            if (_hotbar != null) return;
            _hotbar = new string[HotbarSlots];
            _favorites = new HashSet<string>();
            _recents = new List<string>();
            try
            {
                string path = FilePath;
                if (!File.Exists(path)) return;
                foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int eq = raw.IndexOf('=');
                    if (eq <= 0 || raw.TrimStart().StartsWith("#")) continue;
                    string key = raw.Substring(0, eq).Trim();
                    string[] names = raw.Substring(eq + 1).Split(',');
                    for (int i = 0; i < names.Length; i++)
                    {
                        string name = names[i].Trim();
                        if (name.Length == 0) continue;
                        if (key == "hotbar" && i < HotbarSlots) _hotbar[i] = name;
                        else if (key == "favorites") _favorites.Add(name);
                        else if (key == "recents" && !_recents.Contains(name) && _recents.Count < MaxRecents) _recents.Add(name);
                    }
                }
            }
            catch (Exception ex)
            {
                CreativeMenuPlugin.Log.LogWarning("Lecture des données impossible : " + ex.Message);
                Array.Clear(_hotbar, 0, HotbarSlots);
                _favorites.Clear();
                _recents.Clear();
            }
        }

        private static string Snapshot()
        {
            var sb = new StringBuilder();
            sb.AppendLine("# Creative Menu - user data");
            sb.AppendLine("hotbar = " + string.Join(",", Array.ConvertAll(_hotbar, n => n ?? string.Empty)));
            sb.AppendLine("favorites = " + string.Join(",", _favorites));
            sb.AppendLine("recents = " + string.Join(",", _recents));
            return sb.ToString();
        }

        /// <summary>Writes the text as UTF-8 without a byte order mark, like the language files.</summary>
        private static bool Write(string path, string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text, new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                CreativeMenuPlugin.Log.LogWarning("Sauvegarde des données impossible : " + ex.Message);
                return false;
            }
        }
    }
}
