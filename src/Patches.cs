/*
 * Harmony patches that add recycling of chosen items to the fabricator's auto-recycle check and
 * add an auto-recycle tab to the fabricator terminal. The prefix and postfix on TryAutoRecycle
 * bracket a call so that CanAutoRecycleItem can see which object is being checked, which matters
 * for composite weapon build boxes. The check and the tab both use the TierSelection returned by
 * TierSelection.For for the module. The tab's toggles write into that selection through Request,
 * and its Changed event pushes values back into the toggles. The tab prefix hides the added tab
 * index from the vanilla tab handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using CG.Objects;
using CG.Ship.Modules;
using Gameplay.Factory;
using HarmonyLib;
using Photon.Pun;
using ResourceAssets;
using UI.Core;
using UI.Fabricator;
using UnityEngine;
using UnityEngine.UIElements;

namespace VoidCrewAutoRecycle
{
    internal static class Patches
    {
        /// <summary>
        /// Holds the object passed to TryAutoRecycle only between that method's prefix and postfix;
        /// outside those calls it is null, so lookups use the queried guid unchanged.
        /// </summary>
        private static CarryableObject pending;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(FabricatorModule), "Awake")]
        private static void ModuleAwake(FabricatorModule __instance)
        {
            // Calls TierSelection.For for the module as soon as it wakes, before any recycle check
            // or tab setup asks for it.
            TierSelection.For(__instance);
        }

        // Remembers the object TryAutoRecycle is working on, for the check below.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CarryableFactoryLogic), "TryAutoRecycle")]
        private static void BeforeTryAutoRecycle(CarryableObject obj)
        {
            pending = obj;
        }

        /// <summary>
        /// Clears the remembered object so a later CanAutoRecycleItem call made outside
        /// TryAutoRecycle cannot match a stale box.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CarryableFactoryLogic), "TryAutoRecycle")]
        private static void AfterTryAutoRecycle()
        {
            pending = null;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CarryableFactoryLogic), "CanAutoRecycleItem")]
        private static void CanAutoRecycle(CarryableFactoryLogic __instance, GUIDUnion guid, ref bool __result)
        {
            // Anything the game already allows stays allowed; this patch only turns a false result
            // into true.
            if (__result) return;

            try
            {
                FabricatorModule fab = __instance.Fabricator;
                // The patch adds nothing unless the fabricator's current tier allows
                // auto-recycling and the session is modded, which matches the tab's own
                // availability test.
                if (fab == null || !fab.CanAutoRecycleOnTier(fab.CurrentTier)) return;
                if (!ModdingUtils.IsCurrentSessionModded()) return;

                CarryableFactoryLogicPUN photon = __instance.GetComponent<CarryableFactoryLogicPUN>();
                // Only the controlling side of the photon view decides, so other clients keep the
                // vanilla answer.
                if (photon == null || !photon.photonView.AmController) return;

                // An item is only considered while the fabricator is idle, not while it is
                // printing.
                if (__instance.PrintState != FactoryPrintState.Idle) return;

                TierSelection sel = TierSelection.For(fab);

                if (CarryableFactoryUtils.IsBlankCrate(guid))
                {
                    // Blank crates depend only on the RecycleBlank bit of the flags, which the tab's
                    // blank-crate toggle sets, and never on the item list.
                    __result = (sel.Flags & TierSelection.RecycleBlank) != 0;
                    return;
                }

                GUIDUnion lookup = guid;
                CompositeWeaponBuildBox box = pending as CompositeWeaponBuildBox;
                // When the box being recycled is the very object queried, the weapon's own guid is
                // looked up instead of the box's guid, so a box counts as the weapon it holds.
                if (box != null && pending.assetGuid == guid)
                    lookup = box.WeaponDataRef.AssetGuid;

                string key;
                int rank;
                bool ranked;
                // Guids with no catalog entry, or whose key is not ticked, keep the false result.
                if (!Catalog.TryGet(lookup, out key, out rank, out ranked)) return;
                if (!sel.Keys.Contains(key)) return;
                // A ranked entry with rank 1 or more also needs that rank allowed by sel.Has. For
                // example, with the key ticked and rank 2, the item is recycled only if Has(2) is
                // true. Ranked entries with rank below 1 pass on the key alone.
                if (ranked && rank >= 1 && !sel.Has(rank)) return;

                __result = true;
            }
            catch (Exception e)
            {
                // On any exception __result has not been set yet, so the item is simply not
                // recycled and a warning is logged.
                Plugin.Log.LogWarning("Auto-recycle check failed: " + e.Message);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(FabricatorTerminal), "OnTabSelected")]
        private static bool TabSelected(int tabIndex)
        {
            // Returning false from a Harmony prefix skips the original, so the vanilla handler
            // never sees the added tab's index. That index equals the header count recorded when
            // the page was built.
            return tabIndex < vanillaTabCount;
        }

        private static int vanillaTabCount = 4;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(FabricatorTerminal), "SetupNewTabs")]
        private static void SetupTabs(FabricatorTerminal __instance)
        {
            try
            {
                // The tabs field is private, so it is read through reflection.
                TabsRibbon tabs = (TabsRibbon)AccessTools.Field(typeof(FabricatorTerminal), "tabs").GetValue(__instance);
                if (tabs == null) return;
                SetupPage(tabs, __instance.UIDoc.rootVisualElement, __instance.Fabricator);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Could not set up the auto-recycle page: " + e);
            }
        }

        private const string HeaderName = "AutoRecycleTiersHeader";
        private const string PanelName = "AutoRecycleTiersTab";

        private static void SetupPage(TabsRibbon tabs, VisualElement root, FabricatorModule fab)
        {
            bool available = fab.CanAutoRecycleOnTier(fab.CurrentTier) && ModdingUtils.IsCurrentSessionModded();

            // When this setup runs again, an already built header only has its visibility updated
            // to follow availability; the page is never built twice.
            VisualElement existing = tabs.Headers.Find(h => h.name == HeaderName);
            if (existing != null)
            {
                existing.style.display = available ? DisplayStyle.Flex : DisplayStyle.None;
                return;
            }
            // When it is unavailable and not yet built, nothing is created, so a later call can
            // still build it.
            if (!available) return;

            VisualElement container = tabs.TabContainer;
            if (container == null)
            {
                // Falls back to the parent of the vanilla recycle tab when the ribbon exposes no
                // container.
                VisualElement recycle = root.Q("RecycleTab");
                container = recycle != null ? recycle.parent : null;
            }
            if (container == null) return;

            // Pads the container with hidden elements until it has one child per existing header.
            // The panel appended later then sits at the same index as the header appended after
            // it. If the container already has more children than headers, the page is not built.
            while (container.childCount < tabs.Headers.Count)
            {
                VisualElement spacer = new VisualElement();
                spacer.style.display = DisplayStyle.None;
                container.Add(spacer);
            }
            if (container.childCount != tabs.Headers.Count) return;

            // Recorded before the new header is added, so the new tab's index equals this value
            // and TabSelected rejects it.
            vanillaTabCount = tabs.Headers.Count;

            TierSelection sel = TierSelection.For(fab);

            Label header = new Label("AUTO RECYCLE");
            header.name = HeaderName;
            VisualElement ribbon = root.Q("Fabricator_Tab_Upgrade_Ribbon");
            if (ribbon != null)
                foreach (string css in ribbon.GetClasses())
                    if (css != "tabs-header__selected") header.AddToClassList(css);

            VisualElement panel = new VisualElement();
            panel.name = PanelName;
            panel.style.display = DisplayStyle.None;
            panel.style.flexDirection = FlexDirection.Row;
            panel.style.flexGrow = 1;
            panel.style.paddingLeft = panel.style.paddingRight = 32;
            panel.style.paddingTop = panel.style.paddingBottom = 16;

            VisualElement column = new VisualElement();
            column.style.width = 380;
            column.style.flexShrink = 0;
            column.style.marginRight = 32;
            panel.Add(column);

            Toggle[] rankToggles = new Toggle[3];
            Dictionary<string, Toggle> itemToggles = new Dictionary<string, Toggle>();
            Toggle blankToggle = null;

            void Apply()
            {
                // Packs the toggles into flags: rank i sets bit 1<<i, and blank crates set
                // RecycleBlank. For example, Rank 1, Rank 3 and blank crates give 1|4|8 = 13. It
                // then passes the keys of every ticked item.
                int flags = 0;
                for (int i = 0; i < 3; i++)
                    if (rankToggles[i].value) flags |= 1 << i;
                if (blankToggle.value) flags |= TierSelection.RecycleBlank;
                sel.Request(flags, itemToggles.Where(kv => kv.Value.value).Select(kv => kv.Key));
            }

            void SetAll(bool on)
            {
                // Setting values without notification stops each toggle from calling Apply; a
                // single Apply follows.
                foreach (Toggle t in itemToggles.Values) t.SetValueWithoutNotify(on);
                Apply();
            }

            column.Add(MakeLabel("AUTO RECYCLE", 30));
            column.Add(MakeLabel("Ticked items are recycled as soon as they are put into the " +
                "fabricator. Items it has just made are never recycled automatically. Changes here last " +
                "for this run; set your defaults in Void Manager (F5).", 15));

            column.Add(MakeLabel("Ranks to recycle", 20));
            column.Add(MakeLabel("Applies to items that come in three ranks.", 14));
            string[] rankNames = { "Rank 1  (Mk I / Small)", "Rank 2  (Mk II / Medium)", "Rank 3  (Mk III / Large)" };
            for (int i = 0; i < 3; i++)
            {
                Toggle t = new Toggle(rankNames[i]);
                t.value = (sel.Flags & (1 << i)) != 0;
                t = StyleToggle(t);
                t.RegisterValueChangedCallback(_ => Apply());
                rankToggles[i] = t;
                column.Add(t);
            }

            Label blankHeading = MakeLabel("Blank crates", 20);
            blankHeading.style.marginTop = 16;
            column.Add(blankHeading);
            blankToggle = new Toggle("Recycle blank crates");
            blankToggle.value = (sel.Flags & TierSelection.RecycleBlank) != 0;
            blankToggle = StyleToggle(blankToggle);
            blankToggle.RegisterValueChangedCallback(_ => Apply());
            column.Add(blankToggle);

            Label itemsHeading = MakeLabel("Items", 20);
            itemsHeading.style.marginTop = 16;
            column.Add(itemsHeading);
            VisualElement allRow = new VisualElement();
            allRow.style.flexDirection = FlexDirection.Row;
            allRow.Add(StyleButton(new Button(() => SetAll(true)) { text = "Select all" }));
            allRow.Add(StyleButton(new Button(() => SetAll(false)) { text = "Unselect all" }));
            column.Add(allRow);

            // Three columns.
            ScrollView list = new ScrollView();
            list.style.flexGrow = 1;
            list.style.flexShrink = 1;
            list.style.minHeight = 300;
            list.style.maxHeight = 780;

            VisualElement row = null;
            PurchasableItemSubCategory? last = null;
            // A heading and a new wrapping row start whenever the category differs from the
            // previous entry's, so entries of one category that are not next to each other produce
            // repeated headings.
            foreach (Entry e in Catalog.Entries)
            {
                if (last != e.Category)
                {
                    last = e.Category;
                    int g = Groups.IndexOf(e.Category);
                    // Categories not found in Groups are headed "Other".
                    Label heading = MakeLabel(g >= 0 ? Groups.All[g].Value : "Other", 20);
                    // Only the first heading in the list has no top margin.
                    heading.style.marginTop = list.childCount == 0 ? 0 : 14;
                    heading.style.paddingBottom = 4;
                    heading.style.borderBottomWidth = 1;
                    heading.style.borderBottomColor = new Color(1f, 1f, 1f, 0.25f);
                    list.Add(heading);
                    row = new VisualElement();
                    row.style.flexDirection = FlexDirection.Row;
                    row.style.flexWrap = Wrap.Wrap;
                    list.Add(row);
                }
                Toggle t = new Toggle(e.Ranked ? e.Name + "  (ranked)" : e.Name);
                t.value = sel.Keys.Contains(e.Key);
                t = StyleToggle(t);
                // A third of the row width per toggle lets the wrapping row hold three items
                // across.
                t.style.width = Length.Percent(33f);
                t.RegisterValueChangedCallback(_ => Apply());
                itemToggles[e.Key] = t;
                row.Add(t);
            }
            panel.Add(list);

            // Brings every toggle back in line with the selection without notification, so syncing
            // does not call Apply and feed back into Request.
            sel.Changed += () =>
            {
                for (int i = 0; i < 3; i++)
                    rankToggles[i].SetValueWithoutNotify((sel.Flags & (1 << i)) != 0);
                blankToggle.SetValueWithoutNotify((sel.Flags & TierSelection.RecycleBlank) != 0);
                foreach (KeyValuePair<string, Toggle> kv in itemToggles)
                    kv.Value.SetValueWithoutNotify(sel.Keys.Contains(kv.Key));
            };

            container.Add(panel);
            tabs.AddHeader(header);
        }

        private static Label MakeLabel(string text, int size)
        {
            Label l = new Label(text);
            l.style.color = Color.white;
            l.style.fontSize = size;
            l.style.whiteSpace = WhiteSpace.Normal;
            l.style.marginBottom = 8;
            return l;
        }

        private static Toggle StyleToggle(Toggle t)
        {
            t.style.marginLeft = 0;
            t.style.marginTop = t.style.marginBottom = 2;
            Label l = t.Q<Label>();
            if (l != null)
            {
                l.style.color = Color.white;
                l.style.fontSize = 15;
                l.style.flexGrow = 1;
                l.style.minWidth = 0;
                l.style.width = StyleKeyword.Auto;
                l.style.whiteSpace = WhiteSpace.Normal;
            }
            return t;
        }

        private static Button StyleButton(Button b)
        {
            b.style.color = Color.white;
            b.style.fontSize = 15;
            b.style.marginLeft = 0;
            b.style.marginRight = 8;
            b.style.paddingLeft = b.style.paddingRight = 14;
            b.style.paddingTop = b.style.paddingBottom = 6;
            b.style.backgroundColor = new Color(0.1f, 0.30f, 0.26f, 0.9f);
            b.style.borderLeftWidth = b.style.borderRightWidth = b.style.borderTopWidth = b.style.borderBottomWidth = 1;
            Color c = new Color(1f, 1f, 1f, 0.35f);
            b.style.borderLeftColor = b.style.borderRightColor = b.style.borderTopColor = b.style.borderBottomColor = c;
            return b;
        }
    }
}
