/*
 * Drives the free camera's photo mode through Update, which is meant to be called repeatedly with
 * the local player. It stops the free camera if the player is missing, dead or no longer carries
 * the creative hammer. On the first active call it hides the HUD canvases and shows an exit hint
 * that fades out. Hidden canvases are tracked so ShowUi can undo exactly what HideUi did. An open
 * menu, inventory or console brings the HUD back, and Forget resets the state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

// Free camera: hides the HUD while active (left click hides, right click shows)
// and shows a short hint with the exit key.
internal static class PhotoMode
{
    /// <summary>
    /// These three lists are parallel: index i in each describes the same hidden root canvas.
    /// </summary>
    private static readonly List<CanvasGroup> Groups = new List<CanvasGroup>();
    private static readonly List<bool> AddedByUs = new List<bool>();
    private static readonly List<float> SavedAlpha = new List<float>();
    private static bool _wasActive;
    private static bool _hidden;
    private static float _hintShownAt = -100f;
    private const float HintDuration = 5f;  // visible this long, then fades out
    private const float HintFade = 1f;      // fade time, overlapping the last part above
    private static Canvas _hintCanvas;
    private static TextMeshProUGUI _hint;

    internal static void Update(Player player)
    {
        bool photo = PlayerCheats.OurFreeCameraActive;
        if (photo && (player == null || player.IsDead() || CreativeHammer.FindInInventory(player) == null))
        {
            PlayerCheats.SetFreeCamera(false);
            photo = false;
        }

        if (!photo)
        {
            if (_hidden) ShowUi();
            _wasActive = false;
            SetHintAlpha(0f);
            return;
        }

        if (!_wasActive)
        {
            _wasActive = true;
            HideUi();
            ShowHint();
            // The first active call only hides the HUD and shows the hint; clicks are handled from
            // the next call on.
            return;
        }

        UpdateHint();

        if (_hidden && (Menu.IsVisible() || InventoryGui.IsVisible() || Console.IsVisible()))
        {
            ShowUi();
            return;
        }

        // The _hidden checks make each click act only when it changes state.
        if (ZInput.GetMouseButtonDown(0) && !_hidden) HideUi();
        else if (ZInput.GetMouseButtonDown(1) && _hidden) ShowUi();
    }

    internal static void Forget()
    {
        if (_hidden) ShowUi();
        _hidden = false;
        _wasActive = false;
    }

    private static void ShowHint()
    {
        if (_hint == null)
        {
            // The HUD canvases are hidden in photo mode, so this one is our own.
            GameObject canvasGO = new GameObject("CreativeMenu_PhotoHint", typeof(RectTransform));
            // The canvas survives scene loads, so it is built once; a null _hint is the only
            // trigger for building it.
            Object.DontDestroyOnLoad(canvasGO);
            _hintCanvas = canvasGO.AddComponent<Canvas>();
            _hintCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _hintCanvas.sortingOrder = 32000;
            CanvasScaler scaler = canvasGO.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            _hint = UiKit.NewText(
                "Hint", canvasGO.transform,
                Vector2.zero, new Vector2(1700f, 100f),
                string.Empty, 34f, new Color32(0x6E, 0xC1, 0xFF, 255),
                TextAlignmentOptions.Center, true, UiKit.TitleFont);
            RectTransform rt = _hint.rectTransform;
            // Fixed caption row in the lower part of the screen.
            Vector2 anchor = new Vector2(0.5f, 0.32f);
            rt.anchorMax = anchor;
            rt.anchorMin = anchor;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
        }

        // The localized text is a format string whose {0} receives the readable exit key name.
        _hint.text = string.Format(Lang.Get("photo_hint_exit"), KeyName(CreativeMenuPlugin.FreeCameraExitKey.Value));
        _hintShownAt = Time.unscaledTime;
        SetHintAlpha(1f);
    }

    // Localised names for common keys instead of Unity's KeyCode names.
    internal static string KeyName(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Backspace: return Lang.Get("key_backspace");
            case KeyCode.Escape: return Lang.Get("key_escape");
            case KeyCode.Return: return Lang.Get("key_enter");
            case KeyCode.Delete: return Lang.Get("key_delete");
            case KeyCode.Space: return Lang.Get("key_space");
            default: return key.ToString();
        }
    }

    private static void UpdateHint()
    {
        if (_hint == null) return;
        float age = Time.unscaledTime - _hintShownAt;
        // Worked numbers: at age 3 the alpha is clamp(2/1)=1, at age 4.5 it is 0.5, and from age 5
        // on it is 0. The hint stays solid for four seconds and fades over the last one.
        SetHintAlpha(Mathf.Clamp01((HintDuration - age) / HintFade));
    }

    private static void SetHintAlpha(float alpha)
    {
        if (_hint == null) return;
        // At zero alpha the object is deactivated rather than drawn transparent. SetActive is only
        // called when the state actually changes.
        bool wantActive = alpha > 0f;
        if (_hint.gameObject.activeSelf != wantActive) _hint.gameObject.SetActive(wantActive);
        if (wantActive) _hint.alpha = alpha;
    }

    private static void HideUi()
    {
        // Undoes any earlier hide first, so a canvas is never recorded again with 0 as its saved
        // alpha.
        ShowUi();
        // A set, because several HUD parts can share one root canvas, and each root must be hidden
        // only once.
        HashSet<Canvas> roots = new HashSet<Canvas>();
        AddRoot(roots, Hud.instance);
        AddRoot(roots, Minimap.instance);
        AddRoot(roots, MessageHud.instance);
        AddRoot(roots, Chat.instance);
        AddRoot(roots, EnemyHud.instance);
        foreach (Canvas root in roots)
        {
            CanvasGroup cg = root.GetComponent<CanvasGroup>();
            bool added = cg == null;
            if (added) cg = root.gameObject.AddComponent<CanvasGroup>();
            Groups.Add(cg);
            AddedByUs.Add(added);
            SavedAlpha.Add(cg.alpha);
            cg.alpha = 0f;
        }
        _hidden = true;
    }

    private static void ShowUi()
    {
        for (int i = 0; i < Groups.Count; i++)
        {
            CanvasGroup cg = Groups[i];
            if (cg == null) continue;
            // Groups added here are destroyed, leaving the canvas as it was. Existing groups get
            // their saved alpha back, and destroyed ones (null) are skipped.
            if (AddedByUs[i]) Object.Destroy(cg);
            else cg.alpha = SavedAlpha[i];
        }
        Groups.Clear();
        AddedByUs.Clear();
        SavedAlpha.Clear();
        _hidden = false;
    }

    private static void AddRoot(HashSet<Canvas> roots, Component ui)
    {
        if (ui == null) return;
        // Climbs to the root canvas, so one CanvasGroup hides the whole HUD tree beneath it.
        Canvas c = ui.GetComponentInParent<Canvas>();
        if (c != null && c.rootCanvas != null) roots.Add(c.rootCanvas);
    }
}
