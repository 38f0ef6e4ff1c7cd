// Stand-in of the game's host program: the commands it reads, one a line (listed in README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public sealed partial class Session
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public string Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return string.Empty;
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                return Execute(words[0].ToLowerInvariant(), arg);
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        private string Execute(string command, string arg)
        {
            switch (command)
            {
                case "frame": Frames(arg.Length > 0 ? int.Parse(arg) : 1); return "ok";
                case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return "ok";
                case "key": return PressKey(arg, press: true, release: true);
                case "keydown": return PressKey(arg, press: true, release: false);
                case "keyup": return PressKey(arg, press: false, release: true);
                case "button": return PressButton(arg);
                case "mouse": return PressMouse(arg);
                case "click": return Click(arg);
                case "hover": return Hover(arg);
                case "drag": return Drag(arg);
                case "slide": return Slide(arg);
                case "scroll": return ScrollUi(arg);
                case "config": return SetConfig(arg);
                case "type": return Type(arg);
                case "enter": return Enter();
                case "cheat": return Console.instance.TryRunCommand(arg) ? "ok" : "unknown cheat";
                case "craft": return Craft(arg);
                case "equip": return Equip(arg);
                case "spawn": return SpawnPrefab(arg);
                case "move": return MovePlayer(arg);
                case "ward": return PlaceWard(arg);
                case "nobuild": SampleWorld.AddNoBuildLocation(ParseVector(arg.Split(' '), 0), 10f); Frames(1); return "ok";
                case "addon": return LoadAddon(arg);
                case "reload": return ReloadObjects(arg);
                case "look": return LookText();
                case "hurt": return Hurt(arg);
                case "effect": return Player.GetSEMan().AddStatusEffect(arg.GetStableHashCode()) != null ? "ok" : "no effect " + arg;
                case "respawn": if (Player != null) return "the player lives"; SpawnPlayer(); Frames(1); return "ok";
                case "language": Localization.instance.SetLanguage(arg); return "ok";
                case "admin": return SetAdmin(arg);
                case "rpc": return SendRpc(arg);
                case "ui": return VisibleUi();
                case "messages": return string.Join("\n", MessageHud.instance.GetMessages());
                case "inventory": return InventoryText();
                case "objects": return ObjectsText(arg);
                case "player": return PlayerText();
                case "env": return EnvText();
                case "skills": return string.Join(" ", Skills.AllSkills().Select(t => t + " " + F(Player.GetSkills().GetSkillLevel(t))));
                case "map": return "mode " + Minimap.instance.GetMapMode() + " explored " + Minimap.instance.GetExploredCount() + "/" + Minimap.instance.m_textureSize * Minimap.instance.m_textureSize + " pins " + Minimap.instance.m_pins.Count;
                case "log": return LogText(arg);
                default: return "unknown command " + command;
            }
        }

        private static KeyCode ParseKey(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        /// <summary>Presses keys (a "+"-joined chord such as LeftControl+Z) for one frame, or holds/releases them.</summary>
        private string PressKey(string arg, bool press, bool release)
        {
            KeyCode[] keys = arg.Split('+').Select(ParseKey).ToArray();
            if (press)
            {
                // Input.SetKey sets a key's held state here, and later frames read that state;
                // Unity's Input has no such setter and only reports real devices.
                foreach (KeyCode key in keys) Input.SetKey(key, true);
                Frames(1);
            }
            if (release)
            {
                foreach (KeyCode key in keys) Input.SetKey(key, false);
                Frames(1);
            }
            return "ok";
        }

        /// <summary>Presses a game button (ZInput's name, e.g. BuildMenu, Attack, Remove) for one frame.</summary>
        private string PressButton(string name)
        {
            ZInput.SetButton(name, true);
            Frames(1);
            ZInput.SetButton(name, false);
            Frames(1);
            return "ok";
        }

        /// <summary>"mouse left|right|middle [x y]": a mouse click at that screen point, outside the UI.</summary>
        private string PressMouse(string arg)
        {
            string[] parts = arg.Split(' ');
            int button = ButtonIndex(parts[0]);
            if (parts.Length >= 3)
                Input.mousePosition = new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), 0f);
            // Input.SetMouseButton holds a mouse button down here; Unity's Input has no such
            // method.
            Input.SetMouseButton(button, true);
            Frames(1);
            Input.SetMouseButton(button, false);
            Frames(1);
            return "ok";
        }

        private static int ButtonIndex(string name)
        {
            switch (name)
            {
                case "right": return 1;
                case "middle": return 2;
                default: return 0;
            }
        }

        /// <summary>"click TARGET [left|right|middle|double]": a pointer click on a UI object.</summary>
        private string Click(string arg)
        {
            string how = "left";
            foreach (string suffix in new[] { " left", " right", " middle", " double" })
            {
                if (arg.EndsWith(suffix, StringComparison.Ordinal))
                {
                    how = suffix.Trim();
                    arg = arg.Substring(0, arg.Length - suffix.Length);
                }
            }
            GameObject target = FindUi(arg);
            if (target == null) return "no UI object " + arg;
            PointerEventData.InputButton button = how == "right" ? PointerEventData.InputButton.Right
                : how == "middle" ? PointerEventData.InputButton.Middle : PointerEventData.InputButton.Left;
            // EventSystem.Click here sends the click straight to the object. Unity's EventSystem
            // has no Click, Hover, Drag or Scroll methods; there, such events go through
            // ExecuteEvents or a raycaster.
            EventSystem.current.Click(target, button, how == "double" ? 2 : 1);
            Frames(1);
            return "ok";
        }

        private string Hover(string arg)
        {
            GameObject target = FindUi(arg);
            if (target == null) return "no UI object " + arg;
            EventSystem.current.Hover(target);
            Frames(1);
            return "ok";
        }

        /// <summary>"drag SOURCE -> TARGET": drags a UI object and drops it on another.</summary>
        private string Drag(string arg)
        {
            string[] parts = arg.Split(new[] { "->" }, StringSplitOptions.None);
            GameObject source = FindUi(parts[0].Trim());
            GameObject target = parts.Length > 1 ? FindUi(parts[1].Trim()) : null;
            if (source == null || target == null) return "no UI object " + arg;
            EventSystem.current.Drag(source, target);
            Frames(1);
            return "ok";
        }

        /// <summary>"slide SLIDER VALUE": drags a slider (named, or a child of it) to that value, as a player does.</summary>
        private string Slide(string arg)
        {
            int space = arg.LastIndexOf(' ');
            GameObject target = space < 0 ? null : FindUi(arg.Substring(0, space));
            Slider slider = target != null ? target.GetComponentInParent<Slider>() : null;
            if (slider == null) return "no slider " + arg;
            if (slider.IsInteractable()) slider.value = float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture);
            Frames(1);
            return "ok";
        }

        /// <summary>"admin ID on|off" (server): puts a client id on the admin list or takes it off.</summary>
        private string SetAdmin(string arg)
        {
            string[] parts = arg.Split(' ');
            Net.SetAdmin(parts[0], parts.Length < 2 || parts[1] != "off");
            Frames(1);
            return "ok";
        }

        /// <summary>"rpc NAME [TEXT]": a routed RPC to everybody, with the text as its one argument.</summary>
        private string SendRpc(string arg)
        {
            int space = arg.IndexOf(' ');
            if (space < 0) ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, arg);
            else ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, arg.Substring(0, space), arg.Substring(space + 1));
            Frames(1);
            return "ok";
        }

        /// <summary>"scroll TARGET DELTA": turns the mouse wheel over a UI object (a negative delta scrolls down).</summary>
        private string ScrollUi(string arg)
        {
            int space = arg.LastIndexOf(' ');
            GameObject target = space < 0 ? null : FindUi(arg.Substring(0, space));
            if (target == null) return "no UI object " + arg;
            EventSystem.current.Scroll(target, float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture));
            Frames(1);
            return "ok";
        }

        /// <summary>"config SECTION.KEY VALUE": edits that line of the plug-in's config file, then the plug-in reloads it.</summary>
        private string SetConfig(string arg)
        {
            string[] parts = arg.Split(new[] { ' ' }, 2);
            int dot = parts[0].IndexOf('.');
            if (parts.Length < 2 || dot < 0 || Plugin == null) return "error: config SECTION.KEY VALUE";
            string section = "[" + parts[0].Substring(0, dot) + "]", key = parts[0].Substring(dot + 1);
            string[] lines = File.ReadAllLines(Plugin.Config.ConfigFilePath);
            bool inSection = false, found = false;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("[")) inSection = lines[i].Trim() == section;
                else if (inSection && lines[i].Split('=')[0].Trim() == key) { lines[i] = key + " = " + parts[1].Trim(); found = true; }
            }
            if (!found) return "error: no setting " + parts[0];
            File.WriteAllLines(Plugin.Config.ConfigFilePath, lines);
            Plugin.Config.Reload();
            Frames(1);
            return "ok";
        }

        /// <summary>"type FIELD text": focuses an input field and types the text into it.</summary>
        private string Type(string arg)
        {
            int space = arg.IndexOf(' ');
            string name = space < 0 ? arg : arg.Substring(0, space);
            string text = space < 0 ? string.Empty : arg.Substring(space + 1);
            GameObject target = FindUi(name);
            TMP_InputField field = target != null ? target.GetComponentInParent<TMP_InputField>() : null;
            if (field == null) return "no input field " + name;
            field.ActivateInputField();
            _focused = field;
            Frames(1);
            field.Type(text);
            Frames(1);
            return "ok";
        }

        private TMP_InputField _focused;

        /// <summary>Enter in the field last typed into.</summary>
        private string Enter()
        {
            if (_focused == null) return "no field has focus";
            _focused.Submit();
            _focused = null;
            Frames(1);
            return "ok";
        }

        /// <summary>Finds an active UI object by its name, a Parent/Child path, or its label text.</summary>
        public GameObject FindUi(string what)
        {
            List<GameObject> active = Engine.AllObjects.Where(go => go != null && go.activeInHierarchy && go.GetComponentInParent<Canvas>() != null).ToList();
            string[] path = what.Split('/');
            foreach (GameObject go in active)
            {
                if (go.name == path[path.Length - 1] && MatchesPath(go.transform.parent, path, path.Length - 2)) return go;
            }
            foreach (GameObject go in active)
            {
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text != null && Tags.Replace(text.text ?? string.Empty, string.Empty).Trim() == what) return go;
            }
            return null;
        }

        private static bool MatchesPath(Transform parent, string[] path, int index)
        {
            for (; index >= 0; index--)
            {
                while (parent != null && parent.name != path[index]) parent = parent.parent;
                if (parent == null) return false;
                parent = parent.parent;
            }
            return true;
        }

        private string Craft(string name)
        {
            Recipe recipe = ObjectDB.m_recipes.FirstOrDefault(r => r.m_item != null && r.m_item.name == name);
            if (recipe == null) return "no recipe for " + name;
            return Player.CraftItem(recipe) ? "crafted " + name : "cannot craft " + name;
        }

        private string Equip(string name)
        {
            ItemDrop.ItemData item = Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name == name);
            if (item == null) return "no " + name + " in the inventory";
            if (Player.IsItemEquiped(item)) Player.UnequipItem(item);
            else Player.EquipItem(item);
            Frames(1);
            return Player.IsItemEquiped(item) ? "equipped " + name : "unequipped " + name;
        }

        /// <summary>"spawn PREFAB [x y z]": puts a prefab in the world (in front of the player by default).</summary>
        private string SpawnPrefab(string arg)
        {
            string[] parts = arg.Split(' ');
            GameObject prefab = Scene.GetPrefab(parts[0]);
            if (prefab == null) return "no prefab " + parts[0];
            Vector3 pos = parts.Length >= 4 ? ParseVector(parts, 1) : Player.transform.position + Player.transform.forward * 3f;
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            Frames(1);
            return "spawned " + go.name;
        }

        /// <summary>"move x y z [yaw]": puts the player there, looking along the yaw in degrees.</summary>
        private string MovePlayer(string arg)
        {
            string[] parts = arg.Split(' ');
            Player.transform.position = ParseVector(parts, 0);
            if (parts.Length > 3) Player.transform.rotation = Quaternion.Euler(parts.Length > 4 ? float.Parse(parts[4], CultureInfo.InvariantCulture) : 0f, float.Parse(parts[3], CultureInfo.InvariantCulture), 0f);
            Frames(1);
            return "ok";
        }

        /// <summary>"ward x y z [other]": an active ward built there by the player, or by another player.</summary>
        private string PlaceWard(string arg)
        {
            string[] parts = arg.Split(' ');
            SampleWorld.PlaceWard(ParseVector(parts, 0), Player.GetPlayerID() + (parts.Length > 3 && parts[3] == "other" ? 1 : 0));
            Frames(1);
            return "ok";
        }

        /// <summary>"addon groundwork|skipplace": starts a stand-in add-on (stubs/Addons) as BepInEx starts a plug-in.</summary>
        private string LoadAddon(string name)
        {
            GameObject go = new GameObject("Addon_" + name);
            Object.DontDestroyOnLoad(go);
            if (name == "groundwork") go.AddComponent<Groundwork.CultivationSystem>();
            else if (name == "skipplace") go.AddComponent<OtherPlugin.PlacementSkipper>();
            else { Object.DestroyImmediate(go); return "no add-on " + name; }
            return "ok";
        }

        /// <summary>"reload FILTER": unloads the live objects whose name holds the filter and loads them again from their ZDO.</summary>
        private string ReloadObjects(string filter)
        {
            int count = 0;
            foreach (ZNetView view in Object.FindObjectsOfType<ZNetView>())
            {
                if (view.gameObject.activeInHierarchy && view.GetZDO() != null && view.gameObject.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    && Scene.Reload(view.gameObject) != null) count++;
            }
            Frames(1);
            return "reloaded " + count;
        }

        /// <summary>The object the player aims at and its hover text.</summary>
        private string LookText()
        {
            GameObject go = Player.FindHoverObject();
            if (go == null) return "nothing";
            ItemDrop drop = go.GetComponent<ItemDrop>();
            Pickable pickable = go.GetComponent<Pickable>();
            Plant plant = go.GetComponentInParent<Plant>();
            string hover = drop != null ? drop.GetHoverText() : plant != null ? plant.GetHoverText()
                : pickable != null ? pickable.GetHoverName() + (pickable.CanBePicked() ? " (ripe)" : " (not ripe)") : string.Empty;
            return go.name + ": " + Tags.Replace(hover, string.Empty);
        }

        /// <summary>"hurt N": a hit of N damage on the player, as a creature's blow.</summary>
        private string Hurt(string arg)
        {
            var hit = new HitData();
            hit.m_damage.m_damage = float.Parse(arg, CultureInfo.InvariantCulture);
            Player.Damage(hit);
            Frames(1);
            return Player != null ? "ok" : "the player died";
        }

        private static Vector3 ParseVector(string[] parts, int start)
        {
            return new Vector3(float.Parse(parts[start], CultureInfo.InvariantCulture), float.Parse(parts[start + 1], CultureInfo.InvariantCulture), float.Parse(parts[start + 2], CultureInfo.InvariantCulture));
        }

        /// <summary>Every visible text of the UI, one a line, with the name of the object that shows it.</summary>
        public string VisibleUi()
        {
            var sb = new StringBuilder();
            foreach (GameObject go in Engine.AllObjects)
            {
                if (go == null || !go.activeInHierarchy) continue;
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text == null || !text.enabled || string.IsNullOrEmpty(text.text) || go.GetComponentInParent<Canvas>() == null || Faded(go.transform)) continue;
                sb.Append('[').Append(go.name).Append("] ").AppendLine(Tags.Replace(text.text, string.Empty));
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>True when a CanvasGroup above the object (up to one that ignores its parents) has alpha 0.</summary>
        private static bool Faded(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group == null) continue;
                if (group.alpha <= 0f) return true;
                if (group.ignoreParentGroups) return false;
            }
            return false;
        }

        public string InventoryText()
        {
            var sb = new StringBuilder();
            foreach (ItemDrop.ItemData item in Player.GetInventory().GetAllItems())
            {
                sb.Append(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name)
                    .Append(" x").Append(item.m_stack).Append(" q").Append(item.m_quality).Append(" v").Append(item.m_variant)
                    .AppendLine(item.m_equipped ? " equipped" : string.Empty);
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>The objects in the world (not UI, not prefabs) whose name holds the filter.</summary>
        public string ObjectsText(string filter)
        {
            var sb = new StringBuilder();
            foreach (ZNetView view in Object.FindObjectsOfType<ZNetView>())
            {
                GameObject go = view.gameObject;
                if (!go.activeInHierarchy || (filter.Length > 0 && go.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)) continue;
                Vector3 p = go.transform.position;
                sb.Append(go.name).Append(" at ").Append(F(p.x)).Append(' ').Append(F(p.y)).Append(' ').Append(F(p.z))
                    .Append(" scale ").Append(F(go.transform.localScale.x));
                Character character = go.GetComponent<Character>();
                if (character != null) sb.Append(" level ").Append(character.GetLevel()).Append(" health ").Append(F(character.GetHealth()))
                    .Append(go.GetComponent<Tameable>() != null && go.GetComponent<Tameable>().IsTamed() ? " tamed" : string.Empty);
                sb.AppendLine();
            }
            return sb.ToString().TrimEnd();
        }

        private static string F(float v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        public string PlayerText()
        {
            Player p = Player;
            if (p == null) return "no player";
            Vector3 pos = p.transform.position;
            return "position " + F(pos.x) + " " + F(pos.y) + " " + F(pos.z)
                + "\nhealth " + F(p.GetHealth()) + "/" + F(p.GetMaxHealth()) + " stamina " + F(p.GetStamina()) + "/" + F(p.GetMaxStamina())
                + " eitr " + F(p.GetEitr()) + "/" + F(p.GetMaxEitr())
                + "\ngod " + p.InGodMode() + " ghost " + p.InGhostMode() + " fly " + p.IsDebugFlying() + " nocost " + p.NoCostCheat()
                + "\neffects " + string.Join(", ", p.GetSEMan().GetStatusEffects().Select(e => e.name))
                + "\nselected piece " + (p.GetSelectedPiece() != null ? p.GetSelectedPiece().name : "none");
        }

        public string EnvText()
        {
            EnvMan env = EnvMan.instance;
            return "environment " + env.GetCurrentEnvironment().m_name + " forced " + (env.m_debugEnv ?? string.Empty)
                + "\ntime " + F(env.GetDayFraction()) + " locked " + env.m_debugTimeOfDay
                + "\nwind " + env.GetWindDir() + " " + F(env.GetWindIntensity());
        }

        private static string LogText(string arg)
        {
            int count = arg.Length > 0 ? int.Parse(arg) : 20;
            // ManualLogSource.Lines is a static list of logged lines in this stub; BepInEx's
            // ManualLogSource has no such list and hands its entries to log listeners instead.
            lock (ManualLogSource.Lines)
            {
                return string.Join("\n", ManualLogSource.Lines.Skip(Math.Max(0, ManualLogSource.Lines.Count - count)));
            }
        }
    }
}
