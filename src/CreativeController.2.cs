/*
 * Drives the creative tool each frame and handles its hotbar slots. Update subscribes the hotbar
 * refresh handlers once, flushes user data, then for the local player ticks sync, menu and HUD.
 * When the menu is not allowed it reverts any active build; otherwise it reads hotkeys while the
 * creative tool is equipped and no other UI has focus. UseCreativeHotbar turns a one-based slot
 * into a catalogue action, and its false result leaves the press to the vanilla hotbar.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// Commandes de partie (touches, raccourcis de la barre rapide, saisie).
    internal static class CreativeController
    {
        /// <summary>
        /// Makes sure the UserData.Changed handler is added only once across frames.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// Only the first exception is logged; later ones are swallowed so a fault that repeats
        /// every frame does not flood the log.
        /// </summary>
        private static bool _errorLogged;

        internal static void Update()
        {
            try
            {
                if (!_subscribed)
                {
                    _subscribed = true;
                    UserData.Changed += () => { CreativeMenuUI.RefreshHotbar(); CreativeHotbarHud.Refresh(); };
                }

                // Runs before the player check, so saved data is still flushed when no player
                // exists.
                UserData.Flush(false);

                Player player = Player.m_localPlayer;
                if (player == null)
                {
                    return;
                }
                ServerSync.Update();
                CreativeMenuUI.Tick();
                CreativeHotbarHud.Update();

                // Once access is withdrawn, any active build is reverted every frame and hotkeys
                // are ignored.
                if (!Access.MenuAllowed)
                {
                    CreativeBuild.RevertIfActive(player);
                    return;
                }
                if (CreativeHammer.IsEquippedByLocalPlayer() && !SomeUiHasFocus())
                {
                    HandleHotkeys(player);
                }
            }
            catch (System.Exception e)
            {
                if (!_errorLogged)
                {
                    _errorLogged = true;
                    CreativeMenuPlugin.Log.LogError("Erreur du contrôleur créatif : " + e);
                }
            }
        }

        /// Hors chat/console/inventaire/menus : sans ça, un focus resté sur une InputField avalerait [E] et les raccourcis dans n'importe quel menu.
        private static bool SomeUiHasFocus()
        {
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return true;
            }
            return Console.IsVisible()
                || TextInput.IsVisible()
                || Menu.IsVisible()
                || InventoryGui.IsVisible()
                || Minimap.IsOpen()
                || StoreGui.IsVisible()
                || Hud.IsPieceSelectionVisible();
        }

        private static void HandleHotkeys(Player player)
        {
            if (ZInput.GetButtonDown("Remove"))
            {
                CreativeDecor.TryRemoveAimed(); // [E] : supprime le décor visé
            }

            if (!ZInput.GetKey(KeyCode.LeftControl, false) && !ZInput.GetKey(KeyCode.RightControl, false))
            {
                return; // Ctrl requis pour annuler/rétablir
            }
            // Undo is checked first, so if both keys go down in the same frame only undo runs.
            if (ZInput.GetKeyDown(CreativeMenuPlugin.UndoKey.Value, false))
            {
                History.Undo(player);
            }
            else if (ZInput.GetKeyDown(CreativeMenuPlugin.RedoKey.Value, false))
            {
                History.Redo(player);
            }
        }

        /// <summary>
        /// The index is one-based, so index 1 reads slot 0. It returns true only when the press was
        /// consumed by a creative action.
        /// </summary>
        internal static bool UseCreativeHotbar(int index)
        {
            Player player = Player.m_localPlayer;
            if (player == null || !CreativeHammer.IsEquippedByLocalPlayer() || !Access.MenuAllowed)
            {
                return false;
            }
            int slot = index - 1;
            string prefabName = UserData.GetHotbar(slot);
            if (prefabName == null)
            {
                return false;
            }
            CatalogEntry entry = CreativeCatalog.Find(prefabName);
            if (entry != null)
            {
                if (entry.Kind == EntryKind.Creature)
                {
                    return false; // créatures : barre vanilla
                }
                ActionOptions options = CreativeMenuUI.CurrentOptions(entry);
                // Items from the hotbar are always placed as decor; pieces are not.
                options.PlaceAsDecor = entry.Kind == EntryKind.Item;
                CreativeActions.Activate(entry, options);
            }
            else
            {
                // A saved name that is not in the catalogue but still exists as a scene prefab is
                // built directly, with no catalogue options.
                GameObject fallback = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
                if (fallback == null)
                {
                    return false; // prefab disparu (mod retiré) : barre vanilla
                }
                CreativeBuild.Start(player, fallback, prefabName, null);
            }
            // The HUD marks the slot only after an action actually started.
            CreativeHotbarHud.SetActive(slot);
            return true;
        }
    }
}
