// Stand-in of the game's ZInput: named buttons bound to keys or mouse buttons, read through UnityEngine.Input.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Static input layer: game buttons by name, plus raw keys and mouse buttons.</summary>
public partial class ZInput
{
    /// <summary>Buttons bound to a keyboard key.</summary>
    private static readonly Dictionary<string, KeyCode> s_keys = new Dictionary<string, KeyCode>
    {
        { "Inventory", KeyCode.Tab },
        { "JoyButtonB", KeyCode.Escape },
        { "Map", KeyCode.M },
        { "Hide", KeyCode.R },
        { "Use", KeyCode.E },
        { "Forward", KeyCode.W },
        { "Backward", KeyCode.S },
        { "Left", KeyCode.A },
        { "Right", KeyCode.D },
        { "Jump", KeyCode.Space },
        { "Crouch", KeyCode.C },
        { "Run", KeyCode.LeftShift },
        { "AltPlace", KeyCode.LeftShift },
    };

    /// <summary>Buttons bound to a mouse button (0 left, 1 right, 2 middle).</summary>
    private static readonly Dictionary<string, int> s_mouse = new Dictionary<string, int>
    {
        { "Attack", 0 },
        { "BuildMenu", 1 },
        { "Remove", 2 },
    };

    /// <summary>The pointer on screen, in pixels.</summary>
    public static Vector3 pointerPosition => Input.mousePosition;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name)
    {
        if (name != null && s_keys.TryGetValue(name, out KeyCode key)) return Input.GetKeyDown(key);
        return name != null && s_mouse.TryGetValue(name, out int button) && Input.GetMouseButtonDown(button);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name)
    {
        if (name != null && s_keys.TryGetValue(name, out KeyCode key)) return Input.GetKey(key);
        return name != null && s_mouse.TryGetValue(name, out int button) && Input.GetMouseButton(button);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonUp(string name)
    {
        if (name != null && s_keys.TryGetValue(name, out KeyCode key)) return Input.GetKeyUp(key);
        return name != null && s_mouse.TryGetValue(name, out int button) && Input.GetMouseButtonUp(button);
    }

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

    /// <summary>Host-facing: presses (down) or releases a game button through the key or mouse button bound to it; false for an unknown name.</summary>
    public static bool SetButton(string name, bool down)
    {
        if (name != null && s_keys.TryGetValue(name, out KeyCode key)) { Input.SetKey(key, down); return true; }
        if (name != null && s_mouse.TryGetValue(name, out int button)) { Input.SetMouseButton(button, down); return true; }
        return false;
    }

    /// <summary>Readable name of the key or mouse button bound to a button, or "" when it has none.</summary>
    public static string GetBoundKeyName(string name)
    {
        if (name != null && s_keys.TryGetValue(name, out KeyCode key)) return key.ToString();
        if (name != null && s_mouse.TryGetValue(name, out int button)) return button == 0 ? "LMB" : button == 1 ? "RMB" : "MMB";
        return string.Empty;
    }
}
