// Stand-in of the game's GUI scene for the host: the canvas with the HUD, inventory, map, messages, chat and
// enemy HUD, plus the main camera, the environment, the world's keys, the DLCs, the raid events and the EventSystem.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Builds the game's GUI scene (ZNet is the Session's own).</summary>
    internal static class SampleGui
    {
        /// <summary>
        /// Builds the scene and returns the GUI root (with its Canvas). The tree is assembled
        /// inactive and switched on at the end, so each part wakes with its fields set.
        /// </summary>
        internal static GameObject Build()
        {
            Sprite frame = BlankSprite("parchment", new Color(0.82f, 0.72f, 0.52f, 1f));
            Sprite slot = BlankSprite("slot", new Color(0.2f, 0.18f, 0.15f, 0.8f));
            Sprite plain = BlankSprite("plain", Color.white);
            TMP_FontAsset titleFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
            titleFont.name = "TitleFont";
            TMP_FontAsset bodyFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
            bodyFont.name = "BodyFont";

            var root = new GameObject("GUI", typeof(RectTransform));
            root.SetActive(false);
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            // HUD: the root of the in-game HUD, the secondary stamina bar, the build-selection icons and the piece-selection window.
            Hud hud = Node("Hud", root.transform, Stretch).AddComponent<Hud>();
            hud.m_rootObject = Node("hudroot", hud.transform, Stretch);
            hud.m_staminaBar2Root = Rect(Node("staminapanel2", hud.m_rootObject.transform, Anchor(0.5f, 0f, 0f, 150f, 300f, 12f)));
            hud.m_buildSelection = AddImage(Node("BuildSelection", hud.m_rootObject.transform, Anchor(0.5f, 0f, 0f, 230f, 380f, 64f)), plain);
            hud.m_buildSelection.gameObject.SetActive(false);
            hud.m_pieceSelectionWindow = Node("PieceSelection", hud.m_rootObject.transform, Anchor(0.5f, 0.5f, 0f, 0f, 900f, 600f));
            AddImage(hud.m_pieceSelectionWindow, frame);
            hud.m_pieceListText = Text("PieceList", hud.m_pieceSelectionWindow.transform, Anchor(0.5f, 0.5f, 0f, 0f, 860f, 560f), "", 18f, bodyFont);

            // Inventory: the parchment frame, a grid of 8 x 4 slots, the title and a weight line, and the UI click.
            InventoryGui inventory = Node("InventoryGui", root.transform, Stretch).AddComponent<InventoryGui>();
            GameObject inventoryRoot = Node("root", inventory.transform, Anchor(0.5f, 0.5f, 0f, 0f, 1200f, 700f));
            inventory.m_inventoryRoot = Rect(inventoryRoot);
            GameObject player = Node("Player", inventoryRoot.transform, Anchor(0.5f, 0.5f, -260f, 0f, 600f, 380f));
            AddImage(player, frame);
            Text("Title", player.transform, Anchor(0.5f, 1f, 0f, -24f, 400f, 40f), "Inventory", 28f, titleFont);
            Text("Weight", player.transform, Anchor(0.5f, 0f, 0f, 16f, 300f, 24f), "0/300", 16f, bodyFont);
            for (int i = 0; i < 32; i++)
            {
                float x = -245f + (i % 8) * 70f, y = 100f - (i / 8) * 70f;
                AddImage(Node("slot" + i, player.transform, Anchor(0.5f, 0.5f, x, y, 64f, 64f)), slot);
            }
            AudioSource click = inventory.gameObject.AddComponent<AudioSource>();
            click.clip = new AudioClip { name = "click" };

            // Map: the small map in the top-right corner and the large one over the whole screen.
            Minimap minimap = Node("Minimap", root.transform, Stretch).AddComponent<Minimap>();
            minimap.m_smallRoot = Node("small", minimap.transform, Anchor(1f, 1f, -140f, -140f, 240f, 240f));
            AddImage(minimap.m_smallRoot, plain);
            minimap.m_largeRoot = Node("large", minimap.transform, Stretch);
            AddImage(minimap.m_largeRoot, plain);

            // Messages: the centre line and the top-left lines.
            MessageHud messages = Node("MessageHud", root.transform, Stretch).AddComponent<MessageHud>();
            messages.m_messageCenterText = Text("CenterMessage", messages.transform, Anchor(0.5f, 0.5f, 0f, 200f, 1200f, 60f), "", 32f, titleFont);
            messages.m_messageText = Text("TopLeftMessages", messages.transform, Anchor(0f, 1f, 320f, -120f, 600f, 200f), "", 18f, bodyFont);

            Node("Chat", root.transform, Anchor(0f, 0f, 300f, 200f, 560f, 300f)).AddComponent<Chat>();

            // Enemy HUD: the base HUD copied for each creature nearby.
            EnemyHud enemyHud = Node("EnemyHud", root.transform, Stretch).AddComponent<EnemyHud>();
            GameObject baseHud = Node("BaseHud", enemyHud.transform, Anchor(0.5f, 0.5f, 0f, 0f, 200f, 60f));
            Text("Name", baseHud.transform, Anchor(0.5f, 1f, 0f, -10f, 200f, 20f), "", 16f, bodyFont);
            GameObject health = Node("Health", baseHud.transform, Anchor(0.5f, 0.5f, 0f, 0f, 120f, 8f));
            AddImage(Node("bar", health.transform, Stretch), plain);
            GameObject level2 = Node("level_2", baseHud.transform, Anchor(0.5f, 0f, -50f, 8f, 16f, 16f));
            AddImage(Node("star", level2.transform, Anchor(0.5f, 0.5f, 0f, 0f, 16f, 16f)), plain);
            GameObject level3 = Node("level_3", baseHud.transform, Anchor(0.5f, 0f, -41f, 8f, 34f, 16f));
            AddImage(Node("star", level3.transform, Anchor(0.5f, 0.5f, -9f, 0f, 16f, 16f)), plain);
            AddImage(Node("star (1)", level3.transform, Anchor(0.5f, 0.5f, 9f, 0f, 16f, 16f)), plain);
            enemyHud.m_baseHud = baseHud;

            // The main camera, the world's systems and the EventSystem.
            var cameraObject = new GameObject("_GameCamera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<GameCamera>();

            var systems = new GameObject("_GameSystems");
            systems.SetActive(false);
            EnvMan env = systems.AddComponent<EnvMan>();
            foreach (string name in new[] { "Clear", "Rain", "Misty", "ThunderStorm", "Snow" })
            {
                env.m_environments.Add(new EnvSetup { m_name = name });
            }
            systems.AddComponent<ZoneSystem>();
            systems.AddComponent<DLCMan>().m_installed.Add("DecorPack");
            RandEventSystem events = systems.AddComponent<RandEventSystem>();
            events.m_events.Add(new RandomEvent { m_name = "army_wolves", m_duration = 90f, m_startMessage = "The wolves are coming!", m_endMessage = "The wolves are gone." });
            events.m_events.Add(new RandomEvent { m_name = "army_skeletons", m_duration = 90f, m_startMessage = "The dead rise!", m_endMessage = "The dead rest again." });
            systems.SetActive(true);

            new GameObject("EventSystem", typeof(EventSystem));

            root.SetActive(true);
            return root;
        }

        private static readonly Action<RectTransform> Stretch = rt =>
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        };

        /// <summary>Anchored at one point of the parent, centred on (x, y) from it, w x h.</summary>
        private static Action<RectTransform> Anchor(float ax, float ay, float x, float y, float w, float h)
        {
            return rt =>
            {
                rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(w, h);
                rt.anchoredPosition = new Vector2(x, y);
            };
        }

        private static GameObject Node(string name, Transform parent, Action<RectTransform> layout)
        {
            var go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = Rect(go);
            rt.SetParent(parent, false);
            layout(rt);
            return go;
        }

        private static RectTransform Rect(GameObject go) => go.GetComponent<RectTransform>();

        private static Image AddImage(GameObject go, Sprite sprite)
        {
            Image image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.type = Image.Type.Sliced;
            return image;
        }

        private static TMP_Text Text(string name, Transform parent, Action<RectTransform> layout, string text, float size, TMP_FontAsset font)
        {
            TextMeshProUGUI label = Node(name, parent, layout).AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.fontSize = size;
            label.text = text;
            label.alignment = TextAlignmentOptions.Center;
            return label;
        }

        /// <summary>A plain sprite of one colour, with 8-pixel borders for slicing.</summary>
        private static Sprite BlankSprite(string name, Color color)
        {
            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            var pixels = new Color[32 * 32];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            texture.SetPixels(pixels);
            texture.Apply(false, false);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(8f, 8f, 8f, 8f));
            sprite.name = name;
            return sprite;
        }
    }
}
