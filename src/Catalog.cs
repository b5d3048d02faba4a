/*
 * Builds, once and on first use, the list of recyclable items the menu offers, and a lookup from
 * each item's asset GUID to its selection key and rank. Build walks the crafting data and keeps
 * items that recycle for a positive amount, have a carryable definition and a non-blank header,
 * and are not blank crates, Animus or Special items. AddWeapons then adds composite weapons. Items
 * in one upgrade chain share a key, so one entry stands for the whole chain, and every other item
 * gets its own key. Entries end sorted by their category's place in Groups, then by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CG.Objects;
using CG.Ship.Object;
using ResourceAssets;

namespace VoidCrewAutoRecycle
{
    /// <summary>
    /// One menu row; Key is the string matched against the selected keys, and Name is the label
    /// shown.
    /// </summary>
    internal sealed class Entry
    {
        public string Key;
        public string Name;
        public PurchasableItemSubCategory Category;
        public bool Ranked;
    }

    internal static class Catalog
    {
        static readonly Regex SizeWord = new Regex(@"\b(Small|Medium|Large|Minor)\b\s*", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches an Mk suffix with any spaces or hyphens before it, in Roman numerals up to V or
        /// in digits; "Laser-Mk.3" loses "-Mk.3".
        /// </summary>
        static readonly Regex MkSuffix = new Regex(@"[\s\-]*\bMk\.?\s*(IV|I{1,3}|V|\d+)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Lookup result per GUID; Key ties the GUID back to its entry.
        /// </summary>
        struct Info
        {
            public string Key;
            public int Rank; // 1..3, or 0 otherwise
            public bool Ranked;
        }

        static List<Entry> entries;
        /// <summary>
        /// Add fills this for every GUID passed to it, even when the key already had an entry, so
        /// TryGet resolves each member of a chain.
        /// </summary>
        static readonly Dictionary<GUIDUnion, Info> byGuid = new Dictionary<GUIDUnion, Info>();

        /// <summary>
        /// The first read triggers Build; later reads return the same list.
        /// </summary>
        public static List<Entry> Entries { get { if (entries == null) Build(); return entries; } }

        /// <summary>
        /// Reports whether the item was listed. On a miss, every out gets its default and the
        /// result is false. A chain item at position 0 comes back with rank 1.
        /// </summary>
        public static bool TryGet(GUIDUnion guid, out string key, out int rank, out bool ranked)
        {
            if (entries == null) Build();
            Info info;
            if (byGuid.TryGetValue(guid, out info)) { key = info.Key; rank = info.Rank; ranked = info.Ranked; return true; }
            key = null; rank = 0; ranked = false;
            return false;
        }

        /// <summary>
        /// Finds the first upgrade chain that has at least two assets and contains the GUID, and
        /// reports the chain index and the position in it. One-asset chains never count as ranked.
        /// With no match, both outs are -1.
        /// </summary>
        static bool Chain(GUIDUnion guid, out int chain, out int pos)
        {
            var chains = DataTable<UpgradableAssetDataTable>.Instance.UpgradableAssets;
            for (int c = 0; c < chains.Length; c++)
            {
                if (chains[c].Assets.Length < 2) continue;
                for (int i = 0; i < chains[c].Assets.Length; i++)
                    if (chains[c].Assets[i].AssetGuid == guid) { chain = c; pos = i; return true; }
            }
            chain = pos = -1;
            return false;
        }

        static void Build()
        {
            // Set first, so any later Entries or TryGet call sees a non-null list and does not
            // build again.
            entries = new List<Entry>();
            // Maps key to entry, so later members of a chain only record their GUID.
            var byKey = new Dictionary<string, Entry>();

            var carryables = ResourceAssetContainer<CarryableContainer, CarryableObject, CarryableDef>.Instance;
            foreach (var craftable in ResourceAssetContainer<CraftingDataContainer, UnityEngine.Object, CraftableItemDef>.Instance.AssetDescriptions)
            {
                // A failure on one item is logged and skipped, so the rest still get listed.
                try
                {
                    var rules = craftable.CraftingRules;
                    // Items that yield nothing when recycled are left out.
                    if (!rules.CanBeRecycled || rules.Recycle.Amount <= 0) continue;

                    var guid = craftable.AssetGuid;
                    if (Gameplay.Factory.CarryableFactoryUtils.IsBlankCrate(guid)) continue;

                    CarryableDef def = null;
                    if (!carryables.TryGetByGuid(guid, ref def)) continue;
                    // Composite weapon build boxes are listed from the weapon data instead.
                    if (def.Asset is CompositeWeaponBuildBox) continue;
                    var cat = def.Category;
                    if (cat == PurchasableItemSubCategory.Animus || cat == PurchasableItemSubCategory.Special) continue;

                    var header = (def.ContextInfo as Client.Player.Interactions.ContextInfo)?.HeaderText;
                    // The header text becomes the label, so items without one are left out.
                    if (string.IsNullOrWhiteSpace(header)) continue;

                    int chain; int pos;
                    bool ranked = Chain(guid, out chain, out pos);
                    if (!ranked)
                    {
                        // A module's build box is ranked through the module it builds.
                        var module = def.Asset as BuildBox;
                        // pos is then the module's position in its chain, which becomes the box's
                        // rank, and the box shares the module's chain key.
                        if (module != null) ranked = Chain(module.moduleRef.AssetGuid, out chain, out pos);
                    }

                    string key = ranked ? "c:" + chain : "i:" + guid; // unranked items are keyed by their guid
                    Add(byKey, guid, key, ranked, pos, header, cat);
                }
                catch (Exception e) { Plugin.Log.LogWarning("Skipped an item while building the list: " + e.Message); }
            }

            AddWeapons(byKey);

            // Categories missing from Groups get order 100 and sort last; names break ties within
            // a category.
            entries = entries.OrderBy(e => CategoryOrder(e.Category)).ThenBy(e => e.Name).ToList();
            Plugin.Log.LogInfo("Auto-recycle list built: " + entries.Count + " entries (" + entries.Count(e => e.Ranked) + " ranked)");
        }

        // Everything in a tier marks the whole tier; the first member seen supplies the label
        // ("Small Shield" -> "Shield", "Mining Laser Mk II" -> "Mining Laser").
        static void Add(Dictionary<string, Entry> byKey, GUIDUnion guid, string key, bool ranked, int pos, string name, PurchasableItemSubCategory category)
        {
            // Rank is pos+1 for the first three chain positions: pos 0 gives 1, pos 2 gives 3, and
            // pos 3 or later gives 0, which Has never matches. Unranked items also get 0.
            byGuid[guid] = new Info { Key = key, Ranked = ranked, Rank = (ranked && pos < 3) ? pos + 1 : 0 };
            if (byKey.ContainsKey(key)) return;

            if (ranked)
            {
                // The Mk suffix goes first, then size words, then runs of spaces collapse: "Large
                // Pulse Laser Mk III" becomes "Large Pulse Laser", then "Pulse Laser".
                string family = SizeWord.Replace(MkSuffix.Replace(name, ""), "");
                family = Regex.Replace(family, @"\s{2,}", " ").Trim();
                // If stripping leaves nothing, as with a header that is only "Small", the original
                // header is kept.
                if (family.Length > 0) name = family;
            }
            var entry = new Entry { Key = key, Name = name, Category = category, Ranked = ranked };
            byKey[key] = entry;
            entries.Add(entry);
        }

        // Composite weapons are listed from their weapon data.
        static void AddWeapons(Dictionary<string, Entry> byKey)
        {
            try
            {
                // One failure here stops the rest of the weapon listing, but entries already added
                // stay.
                var weapons = ResourceAssetContainer<CompositeWeaponDataContainer, Gameplay.CompositeWeapons.CompositeWeaponData, CompositeWeaponDataDef>.Instance;
                foreach (var def in weapons.AssetDescriptions)
                {
                    var header = (def.ContextInfo as Client.Player.Interactions.ContextInfo)?.HeaderText;
                    if (string.IsNullOrWhiteSpace(header)) continue;
                    int chain; int pos;
                    bool ranked = Chain(def.AssetGuid, out chain, out pos);
                    // A weapon in a chain that already has an entry only gets its GUID recorded;
                    // otherwise it gets its own entry under its data category.
                    Add(byKey, def.AssetGuid, ranked ? "c:" + chain : "i:" + def.AssetGuid, ranked, pos, header, def.Category);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not list composite weapons: " + e.Message); }
        }

        /// <summary>
        /// Position of the category in Groups.All, or 100 for any category not there.
        /// </summary>
        public static int CategoryOrder(PurchasableItemSubCategory c)
        {
            int i = Groups.IndexOf(c);
            return i >= 0 ? i : 100;
        }
    }
}
