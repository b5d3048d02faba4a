/*
 * Holds the config entries that seed each fabricator's selection: three rank switches, the
 * blank-crate switch, and the selected item keys as one semicolon-separated string.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace VoidCrewAutoRecycle
{
    internal static class Settings
    {
        public static ConfigEntry<bool> Rank1, Rank2, Rank3, RecycleBlankCrates;
        public static ConfigEntry<string> Items;

        public static void Bind(ConfigFile c)
        {
            Rank1 = c.Bind("Ranks", "Rank1", true, "Auto-recycle Rank 1 items (Mk I / Small) that are ticked in Items.");
            Rank2 = c.Bind("Ranks", "Rank2", true, "Auto-recycle Rank 2 items (Mk II / Medium) that are ticked in Items.");
            Rank3 = c.Bind("Ranks", "Rank3", true, "Auto-recycle Rank 3 items (Mk III / Large) that are ticked in Items.");
            RecycleBlankCrates = c.Bind("Blank crates", "RecycleBlankCrates", false, "Also auto-recycle blank crates.");
            Items = c.Bind("Items", "Selected", "", "Items to auto-recycle, separated by semicolons. Easiest to edit in Void Manager's menu (F5 > Auto Recycle Tiers).");
        }

        /// <summary>
        /// Index 0 gives Rank1, 1 gives Rank2, and any other index gives Rank3.
        /// </summary>
        public static ConfigEntry<bool> RankEntry(int i) { return i == 0 ? Rank1 : (i == 1 ? Rank2 : Rank3); }

        /// <summary>
        /// Empty pieces are dropped and duplicates merge, so "c:4;;i:x;c:4" reads as {c:4, i:x}; an
        /// empty value gives an empty set.
        /// </summary>
        public static HashSet<string> ReadItems() { return new HashSet<string>(Items.Value.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)); }
        /// <summary>
        /// Keys are written in the enumeration order they arrive in.
        /// </summary>
        public static void WriteItems(IEnumerable<string> k) { Items.Value = string.Join(";", k); }
    }
}
