/*
 * Holds the chosen player and world cheats as static state and enforces them from a per-frame
 * Update, while the setters mostly just record a choice. Each power has a chosen flag and a
 * private applied flag. Update pushes a power to the game only when the two differ, and TurnOff
 * uses the applied flags to undo exactly what was set. The rested bonus and a boss power are
 * restored every two seconds. Weather, time and wind are written to the environment manager and
 * re-written when its values differ. A new player object, or the menu becoming disallowed, clears
 * every choice and redraws both pages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// The cheats the game has no menu for: god mode, ghost mode, flying, weather,
    /// time of day and wind, a rested bonus, boss powers, and teleporting from the map.
    /// </summary>
    internal static class PlayerCheats
    {
        /// <summary>
        /// Starting values for TimeOfDay and WindForce. Both are kept as fractions in 0..1, by
        /// Mathf.Repeat and Mathf.Clamp01 respectively.
        /// </summary>
        internal const float DefaultTimeOfDay = 0.5f;
        internal const float DefaultWindForce = 0.5f;

        internal static bool God { get; private set; }
        internal static bool Ghost { get; private set; }
        internal static bool Fly { get; private set; }
        /// <summary>
        /// Bounds for FlySpeed, used by SetFlySpeed, DefaultFlySpeed and the page's slider.
        /// FlySpeed is 0 until SetFlySpeed or ResetChoices first assigns it.
        /// </summary>
        internal const int FlySpeedMin = 2, FlySpeedMax = 120;
        internal static int FlySpeed { get; private set; }
        // Sky, set now and held from there for as long as it applies.
        internal static bool TimeLocked { get; private set; }
        internal static float TimeOfDay { get; private set; } = DefaultTimeOfDay;
        internal static bool WindForced { get; private set; }
        internal static float WindAngle { get; private set; }
        internal static float WindForce { get; private set; } = DefaultWindForce;
        /// <summary>
        /// Whether each state is currently written into the game. Comparing these with the chosen
        /// flags lets Update call the game only on a change, and TurnOff and UndoEnvironment revert
        /// only what these mark.
        /// </summary>
        private static bool _godApplied, _ghostApplied, _flyApplied, _weatherApplied, _timeApplied, _windApplied;
        internal static bool RestedForever { get; private set; }
        /// <summary>Status effect of the boss power to keep on, none if empty.</summary>
        internal static string ActivePower { get; private set; }
        internal static bool MapTeleport { get; private set; }
        /// <summary>Environment to keep, none if empty.</summary>
        internal static string Weather { get; private set; }

        /// <summary>
        /// Stable hash of ActivePower, or 0 when there is none. SetPower reads the old value to
        /// remove the previous power.
        /// </summary>
        private static int _activePowerHash;
        /// <summary>
        /// Player passed to the last Update. A different object, including null, triggers a full
        /// reset.
        /// </summary>
        private static Player _player;
        /// <summary>
        /// Unscaled time of the next rested and power check; the checks are spaced 2 seconds apart.
        /// </summary>
        private static float _nextEffectCheck;

        /// <summary>
        /// Key for the ghost flag on the player's network object. SetGhostState writes it and
        /// RemoteGhost reads it for other players.
        /// </summary>
        internal static readonly int GhostKey = "CreativeMenu_ghost".GetStableHashCode();
        private static readonly int RestedHash = "Rested".GetStableHashCode();
        /// <summary>
        /// Hashes of the status effects that Heal strips.
        /// </summary>
        private static readonly int[] BadEffects =
        {
            "Burning".GetStableHashCode(), "Poison".GetStableHashCode(), "Frost".GetStableHashCode(),
            "Lightning".GetStableHashCode(), "Wet".GetStableHashCode(), "Smoked".GetStableHashCode(),
            "Tared".GetStableHashCode(), "Spirit".GetStableHashCode(),
        };
        /// <summary>
        /// Harmony AccessTools bindings to private game members, resolved once by name. A FieldRef
        /// returns a reference, so assigning to the call, as in SetFlyState, writes the field.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, bool> DebugFly =
            AccessTools.FieldRefAccess<Player, bool>("m_debugFly");
        private static readonly AccessTools.FieldRef<Character, ZNetView> NView =
            AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<StatusEffect, float> SeTime =
            AccessTools.FieldRefAccess<StatusEffect, float>("m_time");
        /// <summary>
        /// Open-instance delegates to private Minimap methods: the map instance is passed as the
        /// first argument.
        /// </summary>
        private static readonly Func<Minimap, Vector3, Vector3> ScreenToWorld =
            (Func<Minimap, Vector3, Vector3>)Delegate.CreateDelegate(typeof(Func<Minimap, Vector3, Vector3>),
                AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint"));
        private static readonly Action<Minimap, Vector3> DebugTeleport =
            (Action<Minimap, Vector3>)Delegate.CreateDelegate(typeof(Action<Minimap, Vector3>),
                AccessTools.Method(typeof(Minimap), "DebugTeleport"));

        /// <summary>
        /// True while any choice is on. Only a free camera opened from this menu counts. Update
        /// combines this with AnyApplied to skip all work when idle.
        /// </summary>
        internal static bool AnyActive
        {
            get { return God || Ghost || Fly || RestedForever || ActivePower != null || MapTeleport || Weather != null || TimeLocked || WindForced || OurFreeCameraActive; }
        }
        /// <summary>
        /// Covers only states that need undoing; rested and power are not tracked here.
        /// </summary>
        private static bool AnyApplied { get { return _godApplied || _ghostApplied || _flyApplied || _weatherApplied || _timeApplied || _windApplied; } }

        /// <summary>
        /// These setters only record the choice; the next Update applies it.
        /// </summary>
        internal static void SetGod(bool on) { God = on; }
        internal static void SetGhost(bool on) { Ghost = on; }
        internal static void SetFly(bool on) { Fly = on; }
        internal static void SetFlySpeed(int speed)
        {
            // Clamps the value, so 200 becomes 120 and 0 becomes 2. It is also written straight
            // into the game's static fly speed.
            FlySpeed = Mathf.Clamp(speed, FlySpeedMin, FlySpeedMax);
            Character.m_debugFlySpeed = FlySpeed;
        }
        private static int _defaultFlySpeed = -1;
        internal static int DefaultFlySpeed
        {
            get
            {
                // Captured from the game's fly speed on first read, clamped and cached for good.
                // The value -1 marks it as not yet read.
                if (_defaultFlySpeed < 0) _defaultFlySpeed = Mathf.Clamp(Character.m_debugFlySpeed, FlySpeedMin, FlySpeedMax);
                return _defaultFlySpeed;
            }
        }
        /// <summary>
        /// Reports whether another player has ghost mode on, from the flag SetGhostState writes. It
        /// is always false for the local player, and false when the network object is missing or
        /// invalid.
        /// </summary>
        internal static bool RemoteGhost(Player player)
        {
            if (player == Player.m_localPlayer)
            {
                return false;
            }

            ZNetView view = NView(player);
            return view != null && view.IsValid() && view.GetZDO().GetBool(GhostKey);
        }

        // Both states are also written to the player's network object, so that
        // the other clients can see them.
        private static void SetGhostState(Player player, bool on)
        {
            player.SetGhostMode(on);
            ZNetView view = NView(player);
            // Only the owner of the network object writes the shared flag.
            if (view != null && view.IsValid() && view.IsOwner())
            {
                view.GetZDO().Set(GhostKey, on);
            }
        }

        private static void SetFlyState(Player player, bool on)
        {
            // Writes the private fly flag through the field reference, then mirrors it into the
            // network object's debug-fly entry.
            DebugFly(player) = on;
            ZNetView view = NView(player);
            if (view != null && view.IsValid())
            {
                view.GetZDO().Set(ZDOVars.s_debugFly, on);
            }
        }

        // ------------------------------------------------------- rested and power
        internal static void SetRested(int minutes)
        {
            // 0 removes the bonus. A positive count sets that many minutes, so 15 gives a
            // 900-second duration. A negative count makes it endless with a duration of 0, which
            // Update keeps alive.
            RestedForever = minutes < 0;
            Player player = Player.m_localPlayer;
            // The choice is recorded even without a player; only the effect waits for one.
            if (player == null) return;
            if (minutes == 0) player.GetSEMan().RemoveStatusEffect(RestedHash, true);
            else ApplyEffect(player, RestedHash, minutes < 0 ? 0f : minutes * 60f);
        }
        /// <summary>Seconds of the bonus left, negative when it is not running.</summary>
        internal static float RestedRemaining()
        {
            Player player = Player.m_localPlayer;
            StatusEffect effect = player != null ? player.GetSEMan().GetStatusEffect(RestedHash) : null;
            if (effect == null) return -1f;
            // A duration of 0 marks the endless bonus and returns 0. Otherwise it returns the
            // duration minus the elapsed time, so 900 with 300 elapsed gives 600. A running bonus
            // never reports below 1, which keeps 0 reserved for endless.
            if (effect.m_ttl <= 0f) return 0f;
            return Mathf.Max(1f, effect.m_ttl - SeTime(effect));
        }
        internal static void SetPower(string statusEffectName)
        {
            // Keeping the old hash means the previous power is removed only when a different one,
            // or none, is chosen. Picking the same power just restarts it.
            int previous = _activePowerHash;
            ActivePower = String.IsNullOrEmpty(statusEffectName) ? null : statusEffectName;
            _activePowerHash = ActivePower != null ? ActivePower.GetStableHashCode() : 0;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            if (previous != 0 && previous != _activePowerHash) player.GetSEMan().RemoveStatusEffect(previous, true);
            // Duration 0 is the endless marker that KeepEffect maintains.
            if (_activePowerHash != 0) ApplyEffect(player, _activePowerHash, 0f);
        }
        // Adds the effect when it is missing, then sets its duration and restarts its timer.
        private static void ApplyEffect(Player player, int hash, float ttl)
        {
            SEMan seMan = player.GetSEMan();
            // Reuses the effect already on the player, or else adds it. A null result leaves
            // everything unchanged.
            StatusEffect effect = seMan.GetStatusEffect(hash) ?? seMan.AddStatusEffect(hash, true);
            if (effect == null) return;
            effect.m_ttl = ttl;
            // Zeroing the elapsed time restarts the countdown from the full duration.
            SeTime(effect) = 0f;
        }

        private static void KeepEffect(Player player, int hash)
        {
            StatusEffect effect = player.GetSEMan().GetStatusEffect(hash);
            // Re-adds the effect when it is gone, and turns it back to endless when it carries a
            // positive duration.
            if (effect == null || effect.m_ttl > 0f) ApplyEffect(player, hash, 0f);
        }

        /// <summary>The game's own boss powers, found by their name prefix.</summary>
        internal static List<StatusEffect> BossPowers()
        {
            var result = new List<StatusEffect>();
            if (ObjectDB.instance == null) return result;
            foreach (var effect in ObjectDB.instance.m_StatusEffects)
            {
                // Ordinal prefix match on the object name.
                if (effect != null && effect.name.StartsWith("GP_", StringComparison.Ordinal))
                {
                    result.Add(effect);
                }
            }

            return result;
        }
        // ------------------------------------------- heal, skills, map, teleport
        internal static void Heal()
        {
            Player player = Player.m_localPlayer;
            // Does nothing for a missing or dead player.
            if (player == null || player.IsDead()) return;
            player.SetHealth(player.GetMaxHealth());
            player.AddStamina(player.GetMaxStamina());
            player.AddEitr(player.GetMaxEitr());
            SEMan seMan = player.GetSEMan();
            // Every listed hash is removed, whether or not it is present.
            foreach (int hash in BadEffects) seMan.RemoveStatusEffect(hash, true);
        }

        internal static void RaiseSkills()
        {
            Player player = Player.m_localPlayer;
            if (player != null) player.GetSkills().CheatRaiseSkill("all", 100f, false);
        }

        internal static void ResetSkills()
        {
            Player player = Player.m_localPlayer;
            if (player != null) player.GetSkills().CheatResetSkill("all");
        }

        internal static void RevealMap()
        {
            // Both map calls do nothing while there is no map.
            if (Minimap.instance != null) Minimap.instance.ExploreAll();
        }

        internal static void HideMap()
        {
            if (Minimap.instance != null) Minimap.instance.Reset();
        }

        internal static void SetMapTeleport(bool on) { MapTeleport = on; }

        internal static bool TryMapTeleport(Minimap map)
        {
            // Returns false without teleporting unless the toggle is on, the menu is allowed and a
            // local player exists.
            if (!MapTeleport || !Access.MenuAllowed || Player.m_localPlayer == null) return false;
            // Either control key, so a left button is still free to drag the map.
            if (!ZInput.GetKey(KeyCode.LeftControl, false) && !ZInput.GetKey(KeyCode.RightControl, false)) return false;
            // Converts the pointer's screen position to a world point on the map, then teleports
            // there with the map's own debug teleport.
            DebugTeleport(map, ScreenToWorld(map, ZInput.pointerPosition));
            return true;
        }

        // -------------------------------------------------------- free camera
        // A fly camera we switched on ourselves, so that closing the menu also turns it off again (and never switches one off that existed before us).
        private static bool _freeCameraByUs;

        /// <summary>
        /// Reports any free-fly camera, including one the game opened itself. OurFreeCameraActive
        /// also requires that this code switched it on.
        /// </summary>
        internal static bool FreeCamera { get { return GameCamera.InFreeFly(); } }
        internal static bool OurFreeCameraActive { get { return _freeCameraByUs && GameCamera.InFreeFly(); } }
        internal static void SetFreeCamera(bool on)
        {
            // The game offers only a toggle, so it is called just when the current state differs
            // from the request. A camera that was already open stays the game's own.
            _freeCameraByUs = on && (_freeCameraByUs || !GameCamera.InFreeFly());
            if (GameCamera.instance != null && GameCamera.InFreeFly() != on)
                GameCamera.instance.ToggleFreeFly();
        }

        private static void StopOurFreeCamera()
        {
            // A camera opened by other means is left alone.
            if (_freeCameraByUs) SetFreeCamera(false);
        }

        // ---------------------------------------------------------- environment
        internal static void SetWeather(string env)
        {
            // An empty name is stored as null, meaning no forced weather.
            Weather = String.IsNullOrEmpty(env) ? null : env;
            ApplyWeather();
        }

        internal static void SetTimeLocked(bool on) { TimeLocked = on; ApplyTime(); }
        /// <summary>
        /// Wrapped into 0..1, so 1.25 becomes 0.25 and -0.25 becomes 0.75.
        /// </summary>
        internal static void SetTimeOfDay(float fraction) { TimeOfDay = Mathf.Repeat(fraction, 1f); ApplyTime(); }
        internal static void SetWind(bool forced, float angle, float force)
        {
            WindForced = forced;
            // The angle is wrapped into 0..360, so 370 becomes 10. The force is clamped to 0..1.
            WindAngle = Mathf.Repeat(angle, 360f);
            WindForce = Mathf.Clamp01(force);
            ApplyWind();
        }

        private static void ApplyWeather()
        {
            EnvMan environment = EnvMan.instance;
            if (environment == null) { return; }
            // The value is cleared only if this code set it, so a debug environment set elsewhere
            // survives.
            if (Weather != null) { environment.m_debugEnv = Weather; _weatherApplied = true; }
            else if (_weatherApplied) { environment.m_debugEnv = String.Empty; _weatherApplied = false; }
        }

        private static void ApplyTime()
        {
            EnvMan environment = EnvMan.instance;
            if (environment == null) { return; }
            // As with weather, the game's time lock is released only if this code locked it.
            if (TimeLocked) { environment.m_debugTimeOfDay = true; environment.m_debugTime = TimeOfDay; _timeApplied = true; }
            else if (_timeApplied) { environment.m_debugTimeOfDay = false; _timeApplied = false; }
        }

        private static void ApplyWind()
        {
            EnvMan environment = EnvMan.instance;
            if (environment == null) { return; }
            // Wind is reset only if this code forced it.
            if (WindForced) { environment.SetDebugWind(WindAngle, WindForce); _windApplied = true; }
            else if (_windApplied) { environment.ResetDebugWind(); _windApplied = false; }
        }

        /// <summary>The game's environments by name, for the weather page.</summary>
        internal static List<string> Weathers()
        {
            var names = new List<string>();
            if (EnvMan.instance == null || EnvMan.instance.m_environments == null) return names;
            foreach (EnvSetup environment in EnvMan.instance.m_environments)
            {
                // Skips nulls, empty names and duplicates, and keeps the first occurrence in game
                // order.
                if (environment != null && !String.IsNullOrEmpty(environment.m_name) && !names.Contains(environment.m_name))
                    names.Add(environment.m_name);
            }
            return names;
        }
        // ------------------------------------------------------------ applying
        internal static void Update(Player player)
        {
            // The applied flags refer to the old character, so a different player object drops
            // every choice and undoes everything applied.
            if (player != _player)
            {
                _player = player;
                // Must run before ResetChoices, which clears the applied flags this reads.
                UndoEnvironment();
                StopOurFreeCamera();
                PhotoMode.Forget();
                ResetChoices();
                RefreshPages();
            }
            if (player == null) return;
            // The exit key only closes a camera this code opened.
            if (_freeCameraByUs && ZInput.GetKeyDown(CreativeMenuPlugin.FreeCameraExitKey.Value, false)) { StopOurFreeCamera(); RefreshPages(); }
            // Nothing chosen and nothing left to undo.
            if (!AnyActive && !AnyApplied) return;
            // Once the menu is no longer allowed, every power is undone and every choice cleared.
            if (!Access.MenuAllowed) { TurnOff(player); return; }

            ApplyPlayerPowers(player);
            // Uses unscaled time, so the 2-second check runs independently of the game's time
            // scale.
            if (Time.unscaledTime >= _nextEffectCheck)
            {
                _nextEffectCheck = Time.unscaledTime + 2f;
                if (RestedForever) KeepEffect(player, RestedHash);
                if (_activePowerHash != 0) KeepEffect(player, _activePowerHash);
            }

            EnvMan environment = EnvMan.instance;
            if (environment != null)
            {
                // Weather and time are re-written only when the game's value differs from the
                // choice. Wind is applied only once, while its applied flag is false.
                if (Weather != null && environment.m_debugEnv != Weather) ApplyWeather();
                if (TimeLocked && (!environment.m_debugTimeOfDay || environment.m_debugTime != TimeOfDay)) ApplyTime();
                if (WindForced && !_windApplied) ApplyWind();
            }
        }

        private static void ApplyPlayerPowers(Player player)
        {
            // God mode reaches the game only on a change. While it is on, health, stamina and eitr
            // are topped up every frame for a living player.
            if (God != _godApplied) { player.SetGodMode(God); _godApplied = God; }
            if (God && !player.IsDead())
            {
                float maxHealth = player.GetMaxHealth();
                if (player.GetHealth() < maxHealth) player.SetHealth(maxHealth);
                float maxStamina = player.GetMaxStamina();
                if (player.GetStamina() < maxStamina) player.AddStamina(maxStamina);
                float maxEitr = player.GetMaxEitr();
                if (player.GetEitr() < maxEitr) player.AddEitr(maxEitr);
            }
            if (Ghost != _ghostApplied) { SetGhostState(player, Ghost); _ghostApplied = Ghost; }
            if (Fly != _flyApplied) { SetFlyState(player, Fly); _flyApplied = Fly; }
            // Fly speed is re-written every frame while flying, which overrides other changes to
            // the static speed.
            if (Fly) Character.m_debugFlySpeed = FlySpeed;
        }

        private static void TurnOff(Player player)
        {
            // Each power is reverted only if its applied flag shows this code set it.
            if (_godApplied) player.SetGodMode(false);
            if (_ghostApplied) SetGhostState(player, false);
            if (_flyApplied) SetFlyState(player, false);
            // An endless rested bonus is removed, a timed one runs out on its own.
            SEMan seMan = player.GetSEMan();
            // An endless rested bonus is removed, and a timed one runs out on its own.
            if (RestedForever)
            {
                StatusEffect rested = seMan.GetStatusEffect(RestedHash);
                // Only a bonus with duration 0, the endless marker, is removed.
                if (rested != null && rested.m_ttl <= 0f) seMan.RemoveStatusEffect(RestedHash, true);
            }
            if (_activePowerHash != 0) seMan.RemoveStatusEffect(_activePowerHash, true);
            UndoEnvironment();
            StopOurFreeCamera();
            ResetChoices();
            RefreshPages();
        }

        /// <summary>
        /// Reverts only what the applied flags mark. The flags themselves are cleared later by
        /// ResetChoices.
        /// </summary>
        private static void UndoEnvironment()
        {
            EnvMan environment = EnvMan.instance;
            if (environment == null) { return; }
            if (_weatherApplied) environment.m_debugEnv = String.Empty;
            if (_timeApplied) environment.m_debugTimeOfDay = false;
            if (_windApplied) environment.ResetDebugWind();
        }

        private static void ResetChoices()
        {
            God = Ghost = Fly = RestedForever = MapTeleport = TimeLocked = WindForced = false;
            ActivePower = null;
            Weather = null;
            _activePowerHash = 0;
            _godApplied = _ghostApplied = _flyApplied = _weatherApplied = _timeApplied = _windApplied = false;
            // Restores the captured default both in FlySpeed and in the game's static field.
            FlySpeed = DefaultFlySpeed;
            Character.m_debugFlySpeed = FlySpeed;
        }

        private static void RefreshPages()
        {
            // Both pages show these choices and are redrawn after any reset.
            PlayerPage.Refresh();
            WorldPage.Refresh();
        }
    }
}
