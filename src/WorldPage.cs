/*
 * Builds the world page and keeps its controls in step with PlayerCheats and the world. Build
 * creates three cards once and stores their controls in static fields. The weather, time and wind
 * controls call PlayerCheats setters and redraw from its state; the World card sends its requests
 * through WorldActions and is faded for a player who is neither admin nor host. Refresh rewrites
 * the controls without firing their handlers, and Tick re-reads the admin status and the bosses'
 * defeat keys twice a second while the page is visible. Forget drops the references so that
 * Refresh and Tick return early until the next Build.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// The world page: weather, time and wind seen by the player alone, and the World card that
    /// acts on the whole server.
    /// </summary>
    internal static class WorldPage
    {
        /// <summary>
        /// Bounds and starting value of the radius slider, in metres.
        /// </summary>
        private const int RadiusMin = 5, RadiusMax = 100, RadiusDefault = 30;

        private static GameObject _root;
        private static UiSwitch _timeLocked;
        private static UiSwitch _windForced;
        private static Slider _hour;
        private static Slider _windAngle;
        private static Slider _windForce;
        private static TextMeshProUGUI _hourValue;
        private static TextMeshProUGUI _windAngleValue;
        private static TextMeshProUGUI _windForceValue;
        private static TextMeshProUGUI _radiusValue;
        private static TextMeshProUGUI _adminNote;
        /// <summary>
        /// Holds every control of the World card below its note, so fading it leaves the note
        /// readable.
        /// </summary>
        private static CanvasGroup _worldControls;
        /// <summary>
        /// Kept across rebuilds, like the other choices a page remembers.
        /// </summary>
        private static int _radius = RadiusDefault;
        /// <summary>
        /// Unscaled time of the next poll of the admin status and the defeat keys.
        /// </summary>
        private static float _nextTick;

        private static readonly List<KeyValuePair<string, Button>> WeatherButtons = new List<KeyValuePair<string, Button>>();
        private static readonly List<KeyValuePair<string, UiSwitch>> BossSwitches = new List<KeyValuePair<string, UiSwitch>>();

        internal static void Forget()
        {
            _root = null;
            _timeLocked = null;
            _windForced = null;
            _hour = null;
            _windAngle = null;
            _windForce = null;
            _hourValue = null;
            _windAngleValue = null;
            _windForceValue = null;
            _radiusValue = null;
            _adminNote = null;
            _worldControls = null;
            WeatherButtons.Clear();
            BossSwitches.Clear();
        }

        internal static void SetVisible(bool visible)
        {
            // Only changes the active state when it differs; showing the page also redraws it.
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
            RectTransform page = PageKit.NewPage("WorldPage", window, width, height, Lang.Get("world_hint"));
            _root = page.gameObject;
            BuildWeather(PageKit.Card(page, "CardWeather", 0, Lang.Get("card_weather")));
            BuildTimeWind(PageKit.Card(page, "CardTimeWind", 1, Lang.Get("card_time_wind")));
            BuildWorld(PageKit.Card(page, "CardWorld", 2, Lang.Get("card_world")));
            // The page is built hidden; SetVisible shows it.
            _root.SetActive(false);
        }

        private static void BuildWeather(RectTransform card)
        {
            PageKit.Note(card, "WeatherDesc", 60f, 38f, Lang.Get("weather_desc"));
            // The list runs from 106 down to 576, leaving a margin of 16 at the card's bottom.
            RectTransform list = UiControls.NewScrollList("Weathers", card, new Vector2(16f, 106f), new Vector2(PageKit.Inner - 32f, 470f), out _);
            float rowTop = 4f;
            // The null key matches a null Weather, so Automatic shows as selected while nothing is
            // forced.
            WeatherButtons.Add(new KeyValuePair<string, Button>(null, PageKit.ListButton(list, Lang.Get("weather_auto"), null, ref rowTop,
                () => { PlayerCheats.SetWeather(null); RefreshWeather(); })));
            foreach (string weather in PlayerCheats.Weathers())
            {
                WeatherButtons.Add(new KeyValuePair<string, Button>(weather, PageKit.ListButton(list, PageKit.Pretty(weather), null, ref rowTop,
                    () => { PlayerCheats.SetWeather(weather); RefreshWeather(); })));
            }
            UiControls.SetContentHeight(list, rowTop + 4f);
        }

        private static void BuildTimeWind(RectTransform card)
        {
            // Switch rows take 88 and each gap after a separator 14, as on the player page.
            float y = 62f;
            _timeLocked = PageKit.SwitchRow(card, "TimeLocked", y, Lang.Get("time_locked"), Lang.Get("time_locked_desc"),
                delegate(bool on) { PlayerCheats.SetTimeLocked(on); Refresh(); });
            PageKit.Separator(card, y += 88f);
            // Sliders are whole numbers, so the hour goes from 0 to 23 and SetTimeOfDay gets it
            // as a fraction of the day.
            _hourValue = PageKit.SliderRow(card, "Hour", y += 14f, Lang.Get("time_of_day"), 0f, 23f, Hour(),
                delegate(float v) { PlayerCheats.SetTimeOfDay(v / 24f); RefreshTimeWind(); }, out _hour);
            PageKit.Separator(card, y += 66f);
            _windForced = PageKit.SwitchRow(card, "WindForced", y += 14f, Lang.Get("wind_forced"), Lang.Get("wind_forced_desc"),
                delegate(bool on) { PlayerCheats.SetWind(on, PlayerCheats.WindAngle, PlayerCheats.WindForce); Refresh(); });
            PageKit.Separator(card, y += 88f);
            _windAngleValue = PageKit.SliderRow(card, "WindDirection", y += 14f, Lang.Get("wind_direction"), 0f, 360f, PlayerCheats.WindAngle,
                delegate(float v) { PlayerCheats.SetWind(PlayerCheats.WindForced, v, PlayerCheats.WindForce); RefreshTimeWind(); }, out _windAngle);
            // The strength is shown in percent and kept by PlayerCheats as 0..1.
            _windForceValue = PageKit.SliderRow(card, "WindForce", y += 64f, Lang.Get("wind_force"), 0f, 100f, PlayerCheats.WindForce * 100f,
                delegate(float v) { PlayerCheats.SetWind(PlayerCheats.WindForced, PlayerCheats.WindAngle, v / 100f); RefreshTimeWind(); }, out _windForce);
            PageKit.Separator(card, y += 66f);
            PageKit.Note(card, "TimeWindNote", y + 12f, 60f, Lang.Get("time_wind_note"));
        }

        private static void BuildWorld(RectTransform card)
        {
            _adminNote = PageKit.Note(card, "AdminNote", 60f, 38f, Lang.Get("world_admin_note"));
            // Everything below the note sits on one full-card layer that can be faded as a block.
            RectTransform body = UiKit.NewRect("WorldControls", card, Vector2.zero, new Vector2(PageKit.CardW, PageKit.CardH));
            _worldControls = body.gameObject.AddComponent<CanvasGroup>();

            _radiusValue = PageKit.SliderRow(body, "Radius", 104f, Lang.Get("radius"), RadiusMin, RadiusMax, _radius,
                delegate(float v) { _radius = Mathf.RoundToInt(v); RefreshRadius(); }, out _);
            // Three equal buttons across the inner width, with gaps of 6.
            float width = (PageKit.Inner - 32f - 12f) / 3f;
            WorldButton(body, "Kill", 0, width, Lang.Get("kill_enemies"), WorldActions.Kill);
            WorldButton(body, "Tame", 1, width, Lang.Get("tame_all"), WorldActions.TameAll);
            WorldButton(body, "Clean", 2, width, Lang.Get("remove_drops"), WorldActions.Clean);

            PageKit.Separator(body, 212f);
            PageKit.Heading(body, "BossesLabel", 222f, Lang.Get("bosses_defeated"));
            RectTransform bosses = UiControls.NewScrollList("Bosses", body, new Vector2(16f, 252f), new Vector2(PageKit.Inner - 32f, 140f), out _);
            float rowTop = 4f;
            foreach (KeyValuePair<string, string> boss in WorldActions.Bosses())
            {
                string key = boss.Value;
                BossSwitches.Add(new KeyValuePair<string, UiSwitch>(key, PageKit.ListSwitch(bosses, boss.Key, null, ref rowTop,
                    delegate(bool on) { WorldActions.Request(on ? WorldActions.BossOn : WorldActions.BossOff, _radius, key); })));
            }
            UiControls.SetContentHeight(bosses, rowTop + 4f);

            PageKit.Separator(body, 404f);
            PageKit.Heading(body, "RaidsLabel", 414f, Lang.Get("raids"));
            RectTransform raids = UiControls.NewScrollList("Raids", body, new Vector2(16f, 444f), new Vector2(PageKit.Inner - 32f, 88f), out _);
            rowTop = 4f;
            foreach (string raid in WorldActions.Raids())
            {
                PageKit.ListButton(raids, PageKit.Pretty(raid), null, ref rowTop, () => WorldActions.Request(WorldActions.RaidStart, _radius, raid));
            }
            UiControls.SetContentHeight(raids, rowTop + 4f);
            UiKit.NewButton("RaidStop", body, new Vector2(16f, 540f), new Vector2(PageKit.Inner - 32f, 36f), Lang.Get("raid_stop"), 14f).onClick.AddListener(delegate
            {
                UiKit.PlayClick();
                WorldActions.Request(WorldActions.RaidStop, _radius, null);
            });
        }

        /// <summary>One of the three buttons under the radius, sending its action to the server.</summary>
        private static void WorldButton(Transform parent, string name, int index, float width, string label, string action)
        {
            UiKit.NewButton(name, parent, new Vector2(16f + index * (width + 6f), 164f), new Vector2(width, 36f), label, 14f).onClick.AddListener(delegate
            {
                UiKit.PlayClick();
                WorldActions.Request(action, _radius, null);
            });
        }

        internal static void Refresh()
        {
            // Every control is written without notification, so redrawing never feeds back.
            if (_root == null) return;
            if (_timeLocked != null) _timeLocked.SetWithoutNotify(PlayerCheats.TimeLocked, false);
            if (_windForced != null) _windForced.SetWithoutNotify(PlayerCheats.WindForced, false);
            if (_hour != null) _hour.SetValueWithoutNotify(Hour());
            if (_windAngle != null) _windAngle.SetValueWithoutNotify(PlayerCheats.WindAngle);
            if (_windForce != null) _windForce.SetValueWithoutNotify(PlayerCheats.WindForce * 100f);
            RefreshWeather();
            RefreshTimeWind();
            RefreshRadius();
            RefreshWorld();
        }

        // The admin status and the defeat keys can change elsewhere, so they are polled twice a second.
        internal static void Tick()
        {
            if (_root == null || !_root.activeInHierarchy)
            {
                return;
            }

            if (Time.unscaledTime >= _nextTick)
            {
                _nextTick = Time.unscaledTime + 0.5f;
                RefreshWorld();
            }
        }

        /// <summary>The chosen time of day as a whole hour, 0 to 23.</summary>
        private static float Hour()
        {
            return Mathf.Floor(PlayerCheats.TimeOfDay * 24f);
        }

        private static void RefreshWeather()
        {
            foreach (KeyValuePair<string, Button> weather in WeatherButtons)
            {
                UiKit.SetSelected(weather.Value, weather.Key == PlayerCheats.Weather);
            }
        }

        private static void RefreshTimeWind()
        {
            if (_hourValue != null) _hourValue.text = Hour() + ":00";
            if (_windAngleValue != null) _windAngleValue.text = Mathf.RoundToInt(PlayerCheats.WindAngle).ToString();
            if (_windForceValue != null) _windForceValue.text = Mathf.RoundToInt(PlayerCheats.WindForce * 100f).ToString();
        }

        private static void RefreshRadius()
        {
            if (_radiusValue != null) _radiusValue.text = _radius.ToString();
        }

        private static void RefreshWorld()
        {
            // Without a network every player counts as admin, as in Access.
            bool admin = ZNet.instance == null || ZNet.instance.LocalPlayerIsAdminOrHost();
            if (_adminNote != null) _adminNote.text = Lang.Get(admin ? "world_admin_note" : "world_not_admin");
            PageKit.SetEnabled(_worldControls, admin);
            foreach (KeyValuePair<string, UiSwitch> boss in BossSwitches)
            {
                bool defeated = ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(boss.Key);
                // Animated only when it actually changes, for instance after the server's answer.
                if (boss.Value.IsOn != defeated) boss.Value.SetWithoutNotify(defeated, false);
            }
        }
    }
}
