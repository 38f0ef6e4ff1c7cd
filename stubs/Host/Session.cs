// Stand-in of the game's host program: one game session. Start builds the sample world, loads the
// plug-in the way BepInEx does, then builds the GUI and starts the world; Run carries out one command of a
// player (input) or reads what the player sees; Stop ends the game as it does (quit, destroy).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ValheimCreativeMenu;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>How the host starts: its working folder, its network role, with or without the plug-in.</summary>
    public sealed class SessionOptions
    {
        public string Folder;
        public int ServerPort;
        public int ConnectPort;
        public bool LoadPlugin = true;
        public bool ClientsAreAdmin;
    }

    /// <summary>One run of the game with the plug-in loaded, driven by text commands.</summary>
    public sealed partial class Session
    {
        private readonly SessionOptions _options;
        private GameObject _main;

        public CreativeMenuPlugin Plugin { get; private set; }
        public ObjectDB ObjectDB { get; private set; }
        public ZNetScene Scene { get; private set; }
        public ZNet Net { get; private set; }
        public Player Player => Player.m_localPlayer;

        public Session(SessionOptions options = null)
        {
            _options = options ?? new SessionOptions();
        }

        /// <summary>Builds the world, loads the plug-in, wakes the world and spawns the player.</summary>
        public void Start()
        {
            if (_options.Folder != null)
            {
                Directory.CreateDirectory(_options.Folder);
                Directory.SetCurrentDirectory(_options.Folder);
            }
            Engine.Reset();
            List<GameObject> prefabs = SampleWorld.BuildPrefabs();

            if (_options.LoadPlugin)
            {
                var manager = new GameObject("BepInEx_Manager");
                Object.DontDestroyOnLoad(manager);
                Plugin = manager.AddComponent<CreativeMenuPlugin>();
            }
            // The game's GUI wakes once the plug-ins are loaded, as it does when a world loads.
            SampleGui.Build();

            // The world's managers wake in the game's order once their data is set.
            _main = new GameObject("_GameMain");
            _main.SetActive(false);
            ObjectDB = _main.AddComponent<ObjectDB>();
            SampleWorld.FillObjectDB(ObjectDB, prefabs);
            Scene = _main.AddComponent<ZNetScene>();
            Scene.m_prefabs.AddRange(prefabs);
            Net = _main.AddComponent<ZNet>();
            _main.SetActive(true);
            SampleWorld.AddModItem(ObjectDB, Scene);

            if (_options.ServerPort > 0) Net.StartServer(_options.ServerPort, _options.ClientsAreAdmin);
            else if (_options.ConnectPort > 0) Net.Connect(_options.ConnectPort);
            if (_options.ServerPort == 0) SpawnPlayer();
            Frames(2);
        }

        /// <summary>Spawns the local player as the game does, then tells it so (OnSpawned).</summary>
        public Player SpawnPlayer()
        {
            GameObject go = Object.Instantiate(Scene.GetPrefab("Player"), Vector3.zero, Quaternion.identity);
            Player player = go.GetComponent<Player>();
            player.SetLocalPlayer();
            player.OnSpawned();
            return player;
        }

        /// <summary>Ends the game as it does: OnApplicationQuit, then OnDestroy of every object.</summary>
        public void Stop()
        {
            Engine.Quit();
        }

        /// <summary>Runs frames of 1/60 s.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public void Wait(float seconds)
        {
            Frames(Math.Max(1, (int)Math.Ceiling(seconds * 60f)));
        }
    }
}
