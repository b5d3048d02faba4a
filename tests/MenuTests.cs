/*
 * The VoidManager declaration, and the defaults menu as VoidManager opens it, with the settings it
 * keeps in the plug-in's config file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using ResourceAssets;
using UnityEngine;
using VoidManager;
using VoidManager.MPModChecks;
using Xunit;

namespace VoidCrewAutoRecycle.Tests
{
    /// <summary>
    /// Checks the plug-in's multiplayer declaration and its VoidManager settings menu by drawing
    /// frames through GUILayout.Frame. Each frame comes back as text lines such as "Toggle [x] Ammo
    /// Pack" or "Label: ...", and controls are clicked by their text. Results are read from those
    /// lines and, through a fresh ConfigFile on Host.ConfigFilePath, from the file itself, so a
    /// click must reach the file and not only memory. Settings and Catalog are shared between
    /// tests, so each test sets what it depends on before opening the menu.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Single() makes the constructor throw unless exactly one menu is registered for the
        /// plug-in's assembly.
        /// </summary>
        private readonly VoidManager.CustomGUI.ModSettingsMenu menu;

        public MenuTests()
        {
            // xUnit builds a new MenuTests for each test, so Host.Start and the menu lookup run
            // once per test.
            Host.Start();
            menu = PluginHandler.Menus(typeof(Plugin).Assembly).Single();
        }

        private List<string> Open()
        {
            // OnOpen runs before the draw; OpeningReloadsTheKeysFromTheSettings depends on this to
            // see keys written to Settings after an earlier open.
            menu.OnOpen();
            return GUILayout.Frame(menu.Draw);
        }

        private List<string> Click(params string[] texts)
        {
            // The clicks are handed to GUILayout first, and the lines returned are those of the
            // frame drawn after them.
            GUILayout.Click(texts);
            return GUILayout.Frame(menu.Draw);
        }

        [Fact]
        public void TheDeclarationReportsSessionAndClient()
        {
            Assert.Equal(MultiplayerType.Session | MultiplayerType.Client, PluginHandler.Declaration(typeof(Plugin).Assembly).MPType);
        }

        [Fact]
        public void ClickingAnItemWritesItsKeyToTheConfigFile()
        {
            // Clearing the selection first means one click on Ammo Pack must leave exactly
            // "i:ammo" stored.
            Settings.WriteItems(new string[0]);
            Open();
            Assert.Contains("Toggle [x] Ammo Pack", Click("Ammo Pack"));
            // The "" default applies only if the Items/Selected entry is missing from the file.
            Assert.Equal("i:ammo", new ConfigFile(Host.ConfigFilePath).Bind("Items", "Selected", "", "").Value);
        }

        [Fact]
        public void RankAndBlankCrateTogglesWriteTheirEntries()
        {
            // Both toggles start opposite to the expected result: Rank3 goes from true to false
            // and RecycleBlankCrates from false to true.
            Settings.Rank3.Value = true;
            Settings.RecycleBlankCrates.Value = false;
            Open();
            Click("Rank 3 (Mk III / Large)", "Recycle blank crates");
            var file = new ConfigFile(Host.ConfigFilePath);
            Assert.False(file.Bind("Ranks", "Rank3", true, "").Value);
            Assert.True(file.Bind("Blank crates", "RecycleBlankCrates", false, "").Value);
        }

        [Fact]
        public void SelectAllWritesEveryKeyAndUnselectAllClearsThem()
        {
            Open();
            Click("Select all");
            // Both sides are sorted, so only the set of keys is compared, not their order.
            Assert.Equal(Catalog.Entries.Select(e => e.Key).OrderBy(k => k), Settings.ReadItems().OrderBy(k => k));
            Click("Unselect all");
            Assert.Equal("", Settings.Items.Value);
        }

        [Fact]
        public void OpeningReloadsTheKeysFromTheSettings()
        {
            Open();
            Click("Select all");
            // After Select all, the settings are narrowed to the Pulse Laser chain; reopening must
            // show that and not the earlier all-ticked state.
            Settings.WriteItems(new[] { "c:0" });
            var drawn = Open();
            Assert.Contains("Toggle [x] Pulse Laser (ranked)", drawn);
            Assert.Contains("Toggle [ ] Ammo Pack", drawn);
        }

        [Fact]
        public void WithoutTheGameDataTheMenuSaysWhyAndListsNoItems()
        {
            FieldInfo entries = typeof(Catalog).GetField("entries", BindingFlags.NonPublic | BindingFlags.Static);
            var data = CraftingDataContainer.Instance;
            // Clearing the private cache and the crafting data leaves the menu with nothing to
            // list.
            entries.SetValue(null, null);
            CraftingDataContainer.Instance = null;
            try
            {
                var drawn = Open();
                Assert.StartsWith("Label: The item list is not available yet: ", drawn.Last());
                Assert.DoesNotContain(drawn, line => line.Contains("Ammo Pack"));
            }
            finally
            {
                CraftingDataContainer.Instance = data;
                // The cache is cleared again after restoring the data, so nothing built while the
                // data was missing is kept for later tests.
                entries.SetValue(null, null);
            }
        }
    }
}
