/*
 * Builds the player page and keeps its controls in step with PlayerCheats. Build creates three
 * cards once and stores their controls in static fields. Every control calls a PlayerCheats setter
 * and then redraws from PlayerCheats's state; the only thing the page keeps itself is which timed
 * rested button was last pressed. Refresh rewrites the controls without firing their handlers, and
 * Tick drives the confirm buttons and the rested countdown while the page is visible. Forget drops
 * the references so that Refresh and Tick return early until the next Build.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// The player page: the personal powers, comfort effects and a few tools.
    /// </summary>
    internal static class PlayerPage
    {
        private static GameObject _root;
        private static UiSwitch _god;
        private static UiSwitch _ghost;
        private static UiSwitch _fly;
        private static UiSwitch _mapTeleport;
        private static UiSwitch _freeCamera;
        private static Slider _flySpeed;
        private static TextMeshProUGUI _flySpeedValue;
        private static TextMeshProUGUI _restedState;
        /// <summary>
        /// Index into RestedMinutes of the last pressed rested button. It is needed because the
        /// remaining time alone cannot tell which timed choice was made.
        /// </summary>
        private static int _restedChoice;
        /// <summary>
        /// Unscaled time of the next countdown redraw.
        /// </summary>
        private static float _nextTick;

        /// <summary>
        /// Minutes for each rested button. RefreshRested relies on 0 (none) coming first and -1
        /// (endless) coming last.
        /// </summary>
        private static readonly int[] RestedMinutes = { 0, 5, 15, 30, -1 };
        private static readonly List<Button> RestedButtons = new List<Button>();
        private static readonly List<KeyValuePair<string, Button>> PowerButtons = new List<KeyValuePair<string, Button>>();

        internal static void Forget()
        {
            _root = null;
            _freeCamera = null;
            _mapTeleport = null;
            _fly = null;
            _ghost = null;
            _god = null;
            _flySpeed = null;
            RestedButtons.Clear();
            PowerButtons.Clear();
            ConfirmButton.ClearAll();
        }

        internal static void SetVisible(bool visible)
        {
            // Only changes the active state when it differs. Showing the page also redraws it, so
            // it picks up choices made while it was hidden.
            if (_root != null && _root.activeSelf != visible)
            {
                _root.SetActive(visible);
            }

            if (visible)
            {
                Refresh();
            }
        }

        internal static void Build(Transform window, float width, float height)
        {
            RectTransform page = PageKit.NewPage("PlayerPage", window, width, height, Lang.Get("player_hint"));
            _root = page.gameObject;
            BuildPowers(PageKit.Card(page, "CardPowers", 0, Lang.Get("card_powers")));
            BuildComfort(PageKit.Card(page, "CardComfort", 1, Lang.Get("card_comfort")));
            BuildTools(PageKit.Card(page, "CardTools", 2, Lang.Get("card_tools")));
            // The page is built hidden; SetVisible shows it.
            _root.SetActive(false);
        }

        private static void BuildPowers(RectTransform card)
        {
            // Running vertical offset inside the card. Each switch row takes 88 and each gap after
            // a separator 14. This puts rows at 62, 164 and 266, separators at 150, 252 and 354,
            // and the slider at 372.
            float y = 62f;
            _god = PageKit.SwitchRow(card, "God", y, Lang.Get("god"), Lang.Get("god_desc"), Changed(PlayerCheats.SetGod));
            PageKit.Separator(card, y += 88f);
            _ghost = PageKit.SwitchRow(card, "Ghost", y += 14f, Lang.Get("ghost"), Lang.Get("ghost_desc"), Changed(PlayerCheats.SetGhost));
            PageKit.Separator(card, y += 88f);
            _fly = PageKit.SwitchRow(card, "Fly", y += 14f, Lang.Get("fly"), Lang.Get("fly_desc"), Changed(PlayerCheats.SetFly));
            PageKit.Separator(card, y += 88f);
            y += 18f;
            // The slider value is rounded to a whole number before SetFlySpeed clamps it.
            _flySpeedValue = PageKit.SliderRow(card, "FlySpeed", y, Lang.Get("fly_speed"),
                PlayerCheats.FlySpeedMin, PlayerCheats.FlySpeedMax, PlayerCheats.FlySpeed, delegate(float v)
                { PlayerCheats.SetFlySpeed(Mathf.RoundToInt(v)); RefreshFlySpeed(); }, out _flySpeed);
            UiKit.NewText("Slow", card, new Vector2(16f, y + 58f), new Vector2(150f, 22f), Lang.Get("fly_slow"), 13f, UiKit.TextDim, TextAlignmentOptions.MidlineLeft);
            UiKit.NewText("Fast", card, new Vector2(PageKit.Inner - 16f - 150f, y + 58f), new Vector2(150f, 22f), Lang.Get("fly_fast"), 13f, UiKit.TextDim, TextAlignmentOptions.MidlineRight);
            UiKit.NewButton("FlySpeedReset", card, new Vector2(16f, y + 92f), new Vector2(PageKit.Inner - 32f, 34f), Lang.Get("fly_speed_reset"), 14f).onClick.AddListener(
                delegate
                {
                    UiKit.PlayClick();
                    // Resets to the captured default and moves the slider without notification, so
                    // its handler is not run a second time.
                    PlayerCheats.SetFlySpeed(PlayerCheats.DefaultFlySpeed);
                    _flySpeed.SetValueWithoutNotify(PlayerCheats.FlySpeed);
                    RefreshFlySpeed();
                });
        }

        /// <summary>
        /// Wraps a setter so that each switch also redraws the whole page.
        /// </summary>
        private static System.Action<bool> Changed(System.Action<bool> apply)
        {
            return delegate (bool on)
            {
                apply(on);
                Refresh();
            };
        }

        // A rested bonus and the bosses' powers, either of which can be kept on for good.
        private static void BuildComfort(RectTransform card)
        {
            float y = 60f;
            PageKit.Heading(card, "RestedLabel", y, Lang.Get("rested"));
            float restedSpacing = 4f;
            // Five equal buttons across the inner width, less a 32 margin and four gaps of 4:
            // width = (Inner - 48) / 5.
            float restedWidth = (PageKit.Inner - 32f - restedSpacing * (RestedMinutes.Length - 1)) / RestedMinutes.Length;
            for (int r = 0; r < RestedMinutes.Length; r++)
            {
                // The index is copied so each click handler keeps its own value.
                int i = r;
                int minutes = RestedMinutes[i];
                string caption = ((minutes == 0) ? Lang.Get("rested_none")
                        : minutes < 0 ? Lang.Get("rested_infinite")
                        : string.Format(Lang.Get("minutes"), minutes));
                Button button = UiKit.NewButton("Rested" + i, card, new Vector2(16f + i * (restedWidth + restedSpacing), y + 32f), new Vector2(restedWidth, 34f), caption, 14f);
                button.onClick.AddListener(delegate
                {
                    UiKit.PlayClick();
                    // Stored before SetRested so that RefreshRested highlights this button.
                    _restedChoice = i;
                    PlayerCheats.SetRested(minutes);
                    RefreshRested();
                });
                RestedButtons.Add(button);
            }
            _restedState = UiKit.NewText("RestedState", card, new Vector2(16f, y + 72f), new Vector2(PageKit.Inner - 32f, 22f), string.Empty, 14f, UiKit.TextDim, TextAlignmentOptions.MidlineLeft);

            PageKit.Separator(card, y += 106f);
            y += 12f;
            PageKit.Heading(card, "PowersLabel", y, Lang.Get("boss_powers"));
            PageKit.Note(card, "PowersDesc", y + 28f, 38f, Lang.Get("boss_powers_desc"));
            float listTop = y + 72f;
            // The list reaches down to 589 in the card, leaving a margin of 16 below.
            RectTransform list = UiControls.NewScrollList("Powers", card, new Vector2(16f, listTop), new Vector2(PageKit.Inner - 32f, 589f - listTop - 16f), out _);
            float rowTop = 4f;
            // This entry has a null key, which matches a null ActivePower, so it shows as selected
            // while no power is on.
            PowerButtons.Add(new KeyValuePair<string, Button>(null, PageKit.ListButton(list, Lang.Get("boss_power_none"), null, ref rowTop, () => { PlayerCheats.SetPower(null); RefreshPowers(); })));
            // Only the game's own powers.
            foreach (StatusEffect power in PlayerCheats.BossPowers())
            {
                // SetPower gets the object name, which it hashes. The caption uses the localized
                // display name.
                string name = power.name;
                Button choice = PageKit.ListButton(list, CreativeCatalog.Loc(power.m_name, name), power.m_icon, ref rowTop,
                    () => { PlayerCheats.SetPower(name); RefreshPowers(); });
                PowerButtons.Add(new KeyValuePair<string, Button>(name, choice));
            }
            // Content height is the last row offset plus 4, so the list can scroll to every entry.
            UiControls.SetContentHeight(list, rowTop + 4f);
        }

        // Healing, skills, the map and the free camera.
        private static void BuildTools(RectTransform card)
        {
            float y = 60f;
            PageKit.Heading(card, "HealLabel", y, Lang.Get("heal_title"));
            UiKit.NewButton("Heal", card, new Vector2(16f, y + 30f), new Vector2(PageKit.Inner - 32f, 36f), Lang.Get("heal"), 15f).onClick.AddListener(delegate
            {
                UiKit.PlayClick();
                PlayerCheats.Heal();
                PageKit.Message(Lang.Get("healed"));
            });

            PageKit.Separator(card, y += 80f);
            PageKit.Heading(card, "SkillsLabel", y += 12f, Lang.Get("skills_title"));
            Button leftButton;
            Button rightButton;
            PageKit.TwoButtons(card, y + 30f, Lang.Get("skills_max"), delegate
            {
                PlayerCheats.RaiseSkills();
                PageKit.Message(Lang.Get("skills_maxed"));
            }, Lang.Get("skills_reset"), delegate { }, out leftButton, out rightButton);
            new ConfirmButton(rightButton, Lang.Get("skills_reset"), delegate { PlayerCheats.ResetSkills(); PageKit.Message(Lang.Get("skills_were_reset")); });

            PageKit.Separator(card, y += 80f);
            PageKit.Heading(card, "MapLabel", y += 12f, Lang.Get("map_title"));
            PageKit.TwoButtons(card, y + 30f, Lang.Get("map_reveal"), delegate
            {
                PlayerCheats.RevealMap();
                PageKit.Message(Lang.Get("map_revealed"));
            }, Lang.Get("map_hide"), delegate { }, out leftButton, out rightButton);
            new ConfirmButton(rightButton, Lang.Get("map_hide"), delegate { PlayerCheats.HideMap(); PageKit.Message(Lang.Get("map_hidden")); });
            PageKit.Separator(card, y += 80f);
            _mapTeleport = PageKit.SwitchRow(card, "MapTeleport", y += 14f, Lang.Get("map_teleport"), Lang.Get("map_teleport_desc"), Changed(PlayerCheats.SetMapTeleport));
            PageKit.Separator(card, y += 88f);
            string exit = PhotoMode.KeyName(CreativeMenuPlugin.FreeCameraExitKey.Value);
            // Switching the camera on also closes the menu through CreativeMenuUI.Close.
            _freeCamera = PageKit.SwitchRow(card, "FreeCamera", y += 14f, Lang.Get("free_camera"), string.Format(Lang.Get("photo_mode_desc"), exit), delegate(bool on)
            {
                PlayerCheats.SetFreeCamera(on);
                if (on) CreativeMenuUI.Close(true);
                Refresh();
            });
        }

        internal static void Refresh()
        {
            // Every control is written without notification, so redrawing never feeds back into
            // PlayerCheats.
            if (_root == null) return;
            if (_god != null) _god.SetWithoutNotify(PlayerCheats.God, false);
            if (_ghost != null) _ghost.SetWithoutNotify(PlayerCheats.Ghost, false);
            if (_fly != null) _fly.SetWithoutNotify(PlayerCheats.Fly, false);
            if (_mapTeleport != null) _mapTeleport.SetWithoutNotify(PlayerCheats.MapTeleport, false);
            // Reflects any free-fly camera, not only one opened from this menu.
            if (_freeCamera != null) _freeCamera.SetWithoutNotify(PlayerCheats.FreeCamera, false);
            if (_flySpeed != null) _flySpeed.SetValueWithoutNotify(PlayerCheats.FlySpeed);
            RefreshFlySpeed();
            RefreshRested();
            RefreshPowers();
        }

        // The confirm buttons tick every frame, the rested countdown twice a second.
        internal static void Tick()
        {
            // Nothing runs while the page is missing or hidden.
            if (_root == null || !_root.activeInHierarchy)
            {
                return;
            }

            ConfirmButton.TickAll();
            if (Time.unscaledTime >= _nextTick)
            {
                _nextTick = Time.unscaledTime + 0.5f;
                RefreshRested();
            }
        }

        private static void RefreshFlySpeed()
        {
            if (_flySpeedValue != null)
            {
                _flySpeedValue.text = PlayerCheats.FlySpeed.ToString();
            }
        }

        private static void RefreshRested()
        {
            // With RestedForever the endless button is highlighted. With no bonus running (-1) the
            // none button is. Otherwise the last timed button pressed is highlighted, and -1
            // highlights nothing, for example when none was picked but a bonus is still present.
            float left = PlayerCheats.RestedRemaining();
            int selected;
            if (PlayerCheats.RestedForever)
            {
                selected = RestedMinutes.Length - 1;
            }
            else if (left < 0f)
            {
                selected = 0;
            }
            else
            {
                selected = ((_restedChoice > 0 && _restedChoice < RestedMinutes.Length - 1) ? _restedChoice : -1);
            }

            for (int i = 0; i < RestedButtons.Count; i++)
            {
                UiKit.SetSelected(RestedButtons[i], i == selected);
            }

            if (_restedState != null)
            {
                // Seconds are rounded up and shown as minutes:seconds, so 125.3 becomes 126 and
                // shows 2:06. A value of 0 means endless.
                int seconds = Mathf.CeilToInt(left);
                _restedState.text = ((left < 0f) ? Lang.Get("rested_state_none")
                        : left == 0f ? Lang.Get("rested_state_forever")
                        : string.Format(Lang.Get("rested_state_left"), (seconds / 60) + ":" + (seconds % 60).ToString("00")));
            }
        }

        private static void RefreshPowers()
        {
            foreach (KeyValuePair<string, Button> power in PowerButtons)
            {
                // Matched by object name. While no power is active, the null-keyed entry matches.
                UiKit.SetSelected(power.Value, power.Key == PlayerCheats.ActivePower);
            }
        }
    }
}
