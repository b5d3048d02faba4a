/*
 * An IMGUI settings menu under VoidManager that edits the defaults a run starts with, stored
 * through Settings. Rank and blank-crate toggles write straight into their config entries on every
 * draw. The ticked item keys are kept in a set that is loaded when the menu opens and written back
 * through Settings.WriteItems when it changes. Items are listed by category, two per row, from
 * Catalog.Entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using VoidManager;
using VoidManager.CustomGUI;
using VoidManager.MPModChecks;

namespace VoidCrewAutoRecycle
{
    /// <summary>
    /// Registers the mod with the VoidManager host, declaring both Session and Client multiplayer
    /// types.
    /// </summary>
    public class AutoRecycleVoidPlugin : VoidPlugin
    {
        public override MultiplayerType MPType { get { return MultiplayerType.Session | MultiplayerType.Client; } }
        public override string Author { get { return "Bribenor"; } }
        public override string Description { get { return "Auto-recycles chosen items when they are put into the fabricator."; } }
    }

    public class DefaultsMenu : ModSettingsMenu
    {
        public override string Name() { return "Auto recycle defaults"; }

        private Vector2 scroll;
        /// <summary>
        /// Working copy of the ticked item keys, reloaded from Settings each time the menu opens.
        /// </summary>
        private HashSet<string> keys = new HashSet<string>();
        private string error;

        public override void OnOpen()
        {
            keys = Settings.ReadItems();
            error = null;
        }

        public override void Draw()
        {
            GUILayout.Label("These are the defaults each run starts with. You can still adjust them during a run "
                + "on the fabricator's Auto Recycle tab (unlocked with the fabricator upgrade).");
            GUILayout.Space(6);

            GUILayout.Label("Ranks to recycle (items that come in three ranks)");
            GUILayout.BeginHorizontal();
            string[] rankNames = { "Rank 1 (Mk I / Small)", "Rank 2 (Mk II / Medium)", "Rank 3 (Mk III / Large)" };
            for (int i = 0; i < 3; i++)
            {
                ConfigEntry<bool> e = Settings.RankEntry(i);
                // GUILayout.Toggle returns the current state on each draw, and that state is
                // stored straight into the config entry.
                e.Value = GUILayout.Toggle(e.Value, rankNames[i]);
            }
            GUILayout.EndHorizontal();
            Settings.RecycleBlankCrates.Value = GUILayout.Toggle(Settings.RecycleBlankCrates.Value, "Recycle blank crates");

            GUILayout.Space(6);

            List<Entry> entries;
            // Catalog.Entries can throw when the item list cannot be built yet; the menu then
            // shows the message and draws no item list.
            try { entries = Catalog.Entries; }
            catch (Exception e)
            {
                error = "The item list is not available yet: " + e.Message;
                entries = null;
            }

            if (entries == null)
            {
                GUILayout.Label(error);
                return;
            }

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Select all", GUILayout.Width(120)))
            {
                // Select all replaces the set with every catalog key and saves at once.
                keys = new HashSet<string>(entries.Select(e => e.Key));
                Settings.WriteItems(keys);
            }
            if (GUILayout.Button("Unselect all", GUILayout.Width(120)))
            {
                keys.Clear();
                Settings.WriteItems(keys);
            }
            GUILayout.EndHorizontal();

            scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(380));
            ResourceAssets.PurchasableItemSubCategory? last = null;
            // Counts toggles in the open horizontal group. Each group is closed after two toggles,
            // on a category change, or after the loop, so every BeginHorizontal is matched by an
            // EndHorizontal.
            int inRow = 0;
            bool changed = false;
            foreach (Entry e in entries)
            {
                if (last != e.Category)
                {
                    if (inRow != 0) { GUILayout.EndHorizontal(); inRow = 0; }
                    last = e.Category;
                    int g = Groups.IndexOf(e.Category);
                    GUILayout.Space(6);
                    GUILayout.Label("<b>" + (g >= 0 ? Groups.All[g].Value : "Other") + "</b>");
                }
                if (inRow == 0) GUILayout.BeginHorizontal();

                bool before = keys.Contains(e.Key);
                bool after = GUILayout.Toggle(before, e.Ranked ? e.Name + " (ranked)" : e.Name, GUILayout.Width(260));
                if (after != before)
                {
                    if (after) keys.Add(e.Key); else keys.Remove(e.Key);
                    changed = true;
                }

                inRow++;
                if (inRow == 2) { GUILayout.EndHorizontal(); inRow = 0; }
            }
            if (inRow != 0) GUILayout.EndHorizontal();
            GUILayout.EndScrollView();

            // Writes only in a draw pass where some item toggle flipped, rather than on every
            // repaint.
            if (changed) Settings.WriteItems(keys);
        }
    }
}
