/*
 * Turns a button into a two-click confirmation: the first click swaps its label to the confirm
 * text and opens a three-second window, and a second click inside that window restores the label
 * and runs the action. Every instance joins a static list that TickAll walks to revert expired
 * prompts and drop buttons whose Unity object is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

internal sealed class ConfirmButton
{
    private static readonly List<ConfirmButton> All = new List<ConfirmButton>();

    private readonly Button _button;
    private readonly string _label;
    private readonly System.Action _action;
    private float _until = -1f;

    internal ConfirmButton(Button button, string label, System.Action action)
    {
        _button = button;
        _label = label;
        _action = action;
        // A fresh click event discards listeners added earlier, so OnClick is the only handler.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(OnClick);
        All.Add(this);
    }

    private void OnClick()
    {
        UiKit.PlayClick();
        if (_until > 0f && Time.unscaledTime <= _until) { Reset(); _action(); return; }
        _until = Time.unscaledTime + 3f;
        UiKit.SetLabel(_button, Lang.Get("clear_confirm"));
    }

    private void Reset()
    {
        _until = -1f;
        if (_button != null) UiKit.SetLabel(_button, _label);
    }

    internal static void ClearAll() => All.Clear();

    internal static void TickAll()
    {
        for (int i = All.Count - 1; i >= 0; i--)
        {
            ConfirmButton cb = All[i];
            if (cb._button == null) { All.RemoveAt(i); continue; }
            if (cb._until > 0f && Time.unscaledTime > cb._until) cb.Reset();
        }
    }
}
