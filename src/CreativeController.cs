/*
 * Runs once per frame as the creative mode's driver. It subscribes once to user-data changes to
 * redraw the hotbar views, then flushes user data. It then runs each service in its own try block
 * so one failure leaves the others working. Hotkeys are handled only when the menu is allowed and
 * the creative hammer is equipped with no UI holding focus. UseCreativeHotbar serves slot keys 1–8
 * and tells the caller whether the game should still handle the slot.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    internal static class CreativeController
    {
        /// <summary>
        /// Never reset, so the change handler is added only once for the life of the process.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// One bit per service step (0–7), so each service logs only its first error.
        /// </summary>
        private static int _loggedErrors;

        internal static void Update()
        {
            if (!_subscribed)
            {
                _subscribed = true;
                UserData.Changed += delegate { CreativeMenuUI.RefreshHotbar(); CreativeHotbarHud.Refresh(); };
            }

            // Runs before the player check, so pending data is still saved in menus where no local
            // player exists.
            try { UserData.Flush(false); }
            catch (System.Exception e) { Fail(0, "sauvegarde", e); }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // Chaque service est isolé : s'il plante, les autres continuent à fonctionner.
            try { ServerSync.Update(); } catch (System.Exception e) { Fail(1, "serveur", e); }
            try { CreativeMenuUI.Tick(); } catch (System.Exception e) { Fail(2, "menu", e); }
            try { CreativeHotbarHud.Update(); } catch (System.Exception e) { Fail(3, "barre rapide", e); }
            try { StatusHud.Update(); } catch (System.Exception e) { Fail(4, "panneau d'état", e); }
            try { PlayerCheats.Update(player); } catch (System.Exception e) { Fail(5, "onglet Joueur", e); }
            try { PhotoMode.Update(player); } catch (System.Exception e) { Fail(6, "mode photo", e); }

            try
            {
                // Losing menu access reverts any creative build in progress before the hotkeys are
                // skipped.
                if (!Access.MenuAllowed)
                {
                    CreativeBuild.RevertIfActive(player);
                    return;
                }

                // Skipped while chat, console, menus, inventory, map, store or piece selection are
                // open, so typed keys do not trigger removal or undo.
                if (CreativeHammer.IsEquippedByLocalPlayer() && !SomeUiHasFocus())
                {
                    HandleHotkeys(player);
                }
            }
            catch (System.Exception e) { Fail(7, "raccourcis", e); }
        }

        private static void Fail(int step, string name, System.Exception ex)
        {
            // Step 3 gives mask 8. Once bit 8 is set, later "barre rapide" errors are silently
            // dropped.
            int mask = 1 << step;
            if ((_loggedErrors & mask) != 0)
            {
                return;
            }

            _loggedErrors |= mask;
            CreativeMenuPlugin.Log.LogError("Erreur (" + name + ") : " + ex);
        }

        private static void HandleHotkeys(Player player)
        {
            // Supprimer le décor visé par le joueur (bouton « Remove »).
            if (ZInput.GetButtonDown("Remove"))
            {
                CreativeDecor.TryRemoveAimed();
            }

            // Remove works without Ctrl; undo and redo need either Ctrl key held.
            bool ctrl = ZInput.GetKey(KeyCode.LeftControl) || ZInput.GetKey(KeyCode.RightControl);
            if (!ctrl)
            {
                return;
            }

            // The else-if means undo wins when both keys go down in the same frame.
            if (ZInput.GetKeyDown(CreativeMenuPlugin.UndoKey.Value))
            {
                History.Undo(player);
            }
            else if (ZInput.GetKeyDown(CreativeMenuPlugin.RedoKey.Value))
            {
                History.Redo(player);
            }
        }

        private static bool SomeUiHasFocus()
        {
            return (Chat.instance != null && Chat.instance.HasFocus())
                || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
                || InventoryGui.IsVisible() || Minimap.IsOpen() || StoreGui.IsVisible()
                || Hud.IsPieceSelectionVisible();
        }

        // Lance l'emplacement 1–8 comme le menu de base. Retourne true si l'action a été prise
        // en charge, false pour laisser le jeu construire cet emplacement.
        internal static bool UseCreativeHotbar(int index)
        {
            Player player = Player.m_localPlayer;
            if (player == null || !CreativeHammer.IsEquippedByLocalPlayer() || !Access.MenuAllowed)
            {
                return false;
            }

            // Slot keys are 1-based and hotbar cells are 0-based, so key 1 reads cell 0.
            int cell = index - 1;
            string prefabName = UserData.GetHotbar(cell);
            if (prefabName == null)
            {
                return false; // emplacement vide : laisser le jeu construire les pièces de base
            }

            CatalogEntry entry = CreativeCatalog.Find(prefabName);
            if (entry != null)
            {
                // Creatures return false, so the slot is left to the game.
                if (entry.Kind == EntryKind.Creature)
                {
                    return false;
                }

                // Le bouton reprend les options choisies dans le menu pour cette entrée ;
                // un objet est posé comme décor.
                ActionOptions options = CreativeMenuUI.CurrentOptions(entry);
                // Items from the hotbar are always placed as decor; pieces and plants keep the
                // menu's setting.
                options.PlaceAsDecor = entry.Kind == EntryKind.Item;
                CreativeActions.Activate(entry, options);
            }
            else
            {
                // Prefab hors catalogue : on le construit directement.
                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
                if (prefab == null)
                {
                    return false;
                }

                CreativeBuild.Start(player, prefab, prefabName, null);
            }

            // Highlights the slot only when the action was taken over here.
            CreativeHotbarHud.SetActive(cell);
            return true;
        }
    }
}
