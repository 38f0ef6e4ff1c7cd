/*
 * Keeps a bounded undo list and a redo list of placements and removals. Each entry stores the
 * prefab name, position, rotation and, while it exists, the live instance. Recording a new action
 * clears redo. Undo and Redo pop the newest usable action, check access at its position, then
 * destroy or respawn the object and move the action to the other list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValheimCreativeMenu;

internal static class History
{
    private sealed class HistoryAction
    {
        public bool Placed;
        public string PrefabName;
        public Vector3 Position;
        public Quaternion Rotation;
        /// <summary>
        /// Live object for placements and respawned removals; null once the object is destroyed or
        /// when spawning failed.
        /// </summary>
        public GameObject Instance;
    }

    private static readonly List<HistoryAction> UndoStack = new List<HistoryAction>();
    private static readonly List<HistoryAction> RedoStack = new List<HistoryAction>();

    internal static void RecordPlaced(GameObject instance, string prefabName, Vector3 pos, Quaternion rot)
    {
        Push(new HistoryAction { Placed = true, PrefabName = prefabName, Position = pos, Rotation = rot, Instance = instance });
    }

    internal static void RecordRemoved(string prefabName, Vector3 pos, Quaternion rot)
    {
        Push(new HistoryAction { Placed = false, PrefabName = prefabName, Position = pos, Rotation = rot });
    }

    internal static void Clear()
    {
        UndoStack.Clear();
        RedoStack.Clear();
    }

    internal static void Undo(Player player)
    {
        HistoryAction action = Pop(UndoStack);
        if (action == null)
        {
            player.Message(MessageHud.MessageType.TopLeft, Lang.Get("undo_empty"));
            return;
        }
        // A refused action goes back on top of its own stack, and no message is shown.
        if (!HasAccess(action))
        {
            UndoStack.Add(action); // nothing was done: keep the action for later
            return;
        }
        if (action.Placed)
        {
            DestroyInstance(action);
        }
        else
        {
            // When no prefab is found, Instance stays null, so Pop later drops this entry from the
            // redo stack.
            action.Instance = Spawn(action);
        }
        RedoStack.Add(action);
        player.Message(MessageHud.MessageType.TopLeft, Lang.Get("undo_done"));
    }

    internal static void Redo(Player player)
    {
        HistoryAction action = Pop(RedoStack);
        if (action == null)
        {
            player.Message(MessageHud.MessageType.TopLeft, Lang.Get("redo_empty"));
            return;
        }
        if (!HasAccess(action))
        {
            RedoStack.Add(action);
            return;
        }
        if (action.Placed)
        {
            action.Instance = Spawn(action);
        }
        else
        {
            DestroyInstance(action);
        }
        UndoStack.Add(action);
        player.Message(MessageHud.MessageType.TopLeft, Lang.Get("redo_done"));
    }

    private static bool HasAccess(HistoryAction action)
    {
        return PrivateArea.CheckAccess(action.Position, 0f, true, false);
    }

    private static void Push(HistoryAction action)
    {
        UndoStack.Add(action);
        RedoStack.Clear();
        // A HistorySize below 1 still keeps one action; the oldest entries at index 0 go first, so
        // a limit of 3 with 4 entries removes the first one.
        int limit = Mathf.Max(1, CreativeMenuPlugin.HistorySize.Value);
        while (UndoStack.Count > limit)
        {
            UndoStack.RemoveAt(0);
        }
    }

    // Pops the top action, skipping ones whose instance no longer exists.
    private static HistoryAction Pop(List<HistoryAction> stack)
    {
        while (stack.Count > 0)
        {
            HistoryAction action = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            // Placed entries in the undo stack and removed ones in the redo stack need a live instance.
            if (!(ReferenceEquals(stack, UndoStack) ? action.Placed : !action.Placed) || action.Instance != null)
            {
                return action;
            }
        }
        return null;
    }

    private static GameObject Spawn(HistoryAction action)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(action.PrefabName) : null;
        if (prefab == null)
        {
            return null;
        }
        GameObject instance = CreativeDecor.Spawn(prefab, action.Position, action.Rotation);
        // FinishPlaced runs on the new instance before it is returned and stored in the action.
        CreativeBuild.FinishPlaced(instance);
        return instance;
    }

    private static void DestroyInstance(HistoryAction action)
    {
        GameObject go = action.Instance;
        // Instance is cleared before destroying, so the action never keeps a reference to the
        // destroyed object.
        action.Instance = null;
        if (go == null)
        {
            return;
        }
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.IsValid() && ZNetScene.instance != null)
        {
            // Networked objects are claimed first so that this peer owns them when ZNetScene
            // destroys them; anything else is destroyed locally.
            nview.ClaimOwnership();
            ZNetScene.instance.Destroy(go);
        }
        else
        {
            UnityEngine.Object.Destroy(go);
        }
    }
}
