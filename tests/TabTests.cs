/*
 * The fabricator terminal's auto-recycle tab, and the selection kept in step over Photon.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine.UIElements;
using Xunit;

namespace VoidCrewAutoRecycle.Tests
{
    /// <summary>
    /// Drives the auto-recycle tab added to the fabricator terminal, reaching its ribbon, toggles
    /// and buttons through Host helpers that find them by text. Toggles and buttons write to the
    /// fabricator's TierSelection. TierSelection.Request carries a selection to every fabricator
    /// copy sharing a PhotonView ID, and their tabs follow it. The tests also cover when the tab
    /// header is built rather than only shown or hidden, and how selecting it leaves the terminal's
    /// own SelectedTab alone. They also check that a player who joins late receives only the last
    /// selection, and that a new selection starts from Settings.
    /// </summary>
    public class TabTests
    {
        public TabTests() { Host.Start(); }

        [Fact]
        public void TickingAnItemOnTheTabChangesWhatTheFabricatorRecycles()
        {
            var logic = Host.Fabricator();
            var terminal = Host.Terminal(logic);
            // The added header comes after the vanilla ones, so it is the last in the ribbon.
            Assert.Equal("AUTO RECYCLE", ((Label)Host.Ribbon(terminal).Headers.Last()).text);
            var ammo = Host.Toggle(terminal, "Ammo Pack");
            // In UI Toolkit, assigning value raises a ChangeEvent when the value changes, so this
            // acts like a player's click.
            ammo.value = false;
            Assert.False(logic.TryAutoRecycle(Host.Items["ammo"]));
            ammo.value = true;
            Assert.True(logic.TryAutoRecycle(Host.Items["ammo"]));
        }

        [Fact]
        public void ARequestReachesEachCopyWithTheSameViewIdAndItsTab()
        {
            var mine = Host.Fabricator();
            // A second fabricator shares mine's view ID, and only that copy gets a terminal.
            var theirs = Host.Terminal(Host.Fabricator(viewId: mine.GetComponent<PhotonView>().ViewID));
            // Rank 1 plus the blank flag, with only c:0, should tick Rank 1, blank crates and
            // Pulse Laser on the other tab, and leave Rank 2 and Ammo Pack unticked.
            TierSelection.For(mine.Fabricator).Request(1 | TierSelection.RecycleBlank, new[] { "c:0" });
            // Tab labels carry two spaces before the bracket, unlike the menu's "Pulse Laser
            // (ranked)".
            Assert.True(Host.Toggle(theirs, "Pulse Laser  (ranked)").value);
            Assert.False(Host.Toggle(theirs, "Ammo Pack").value);
            Assert.True(Host.Toggle(theirs, "Rank 1  (Mk I / Small)").value);
            Assert.False(Host.Toggle(theirs, "Rank 2  (Mk II / Medium)").value);
            Assert.True(Host.Toggle(theirs, "Recycle blank crates").value);
        }

        [Fact]
        public void TheTabIsBuiltOnlyOnATierThatAllowsItAndThenOnlyShownOrHidden()
        {
            var logic = Host.Fabricator(tier: 0);
            var terminal = Host.Terminal(logic);
            var headers = Host.Ribbon(terminal).Headers;
            // At tier 0 the terminal shows only its four vanilla headers.
            Assert.Equal(4, headers.Count);

            logic.Fabricator.CurrentTier = 1;
            terminal.SetupNewTabs();
            // Raising the tier and rebuilding adds a fifth header, at index 4, with the
            // tabs-header class.
            Assert.Equal(new[] { "tabs-header" }, headers[4].GetClasses());
            logic.Fabricator.CurrentTier = 0;
            terminal.SetupNewTabs();
            // Dropping back to tier 0 keeps five headers and hides the added one with
            // DisplayStyle.None instead of removing it.
            Assert.Equal(5, headers.Count);
            Assert.Equal(DisplayStyle.None, headers[4].style.display);
            logic.Fabricator.CurrentTier = 1;
            terminal.SetupNewTabs();
            Assert.Equal(DisplayStyle.Flex, headers[4].style.display);
        }

        [Fact]
        public void SelectingTheAddedTabShowsItsPageWithoutTheVanillaHandler()
        {
            var terminal = Host.Terminal(Host.Fabricator());
            Host.Ribbon(terminal).Select(1);
            Assert.Equal(1, terminal.SelectedTab);
            // Selecting index 4, the added tab, leaves SelectedTab at 1, which shows the vanilla
            // handler was not run.
            Host.Ribbon(terminal).Select(4);
            Assert.Equal(1, terminal.SelectedTab);
            var root = terminal.UIDoc.rootVisualElement;
            Assert.Equal(DisplayStyle.Flex, root.Q("AutoRecycleTiersTab").style.display);
            Assert.Equal(DisplayStyle.None, root.Q("RecycleTab").style.display);
        }

        [Fact]
        public void SelectAllAndUnselectAllSetEveryItem()
        {
            var logic = Host.Fabricator();
            var terminal = Host.Terminal(logic);
            var sel = TierSelection.For(logic.Fabricator);
            Host.Button(terminal, "Select all").Click();
            Assert.Equal(Catalog.Entries.Select(e => e.Key).OrderBy(k => k), sel.Keys.OrderBy(k => k));
            Assert.True(Host.Toggle(terminal, "Ammo Pack").value);
            Host.Button(terminal, "Unselect all").Click();
            Assert.Empty(sel.Keys);
            Assert.False(Host.Toggle(terminal, "Ammo Pack").value);
        }

        [Fact]
        public void APlayerWhoJoinsLaterGetsOnlyTheLatestSelection()
        {
            var first = Host.Fabricator();
            var sel = TierSelection.For(first.Fabricator);
            // Two requests are sent; the joiner must end up with only the second, rank 2 with c:0.
            sel.Request(1, new[] { "i:ammo" });
            sel.Request(2, new[] { "c:0" });

            var joiner = Host.Spawn();
            var joined = TierSelection.For(joiner.Fabricator);
            int changes = 0;
            joined.Changed += () => changes++;
            // Setting the view ID is what links the joiner; one Changed event means the latest
            // selection arrives in a single update, not a replay of both requests.
            joiner.GetComponent<PhotonView>().ViewID = first.GetComponent<PhotonView>().ViewID;
            Assert.Equal(1, changes);
            Assert.Equal(2, joined.Flags);
            Assert.Equal(new[] { "c:0" }, joined.Keys);
        }

        [Fact]
        public void ANewSelectionStartsFromTheLocalSettings()
        {
            Settings.Rank1.Value = Settings.Rank3.Value = Settings.RecycleBlankCrates.Value = true;
            Settings.Rank2.Value = false;
            Settings.WriteItems(new[] { "i:ammo", "c:1" });
            var sel = TierSelection.For(Host.Fabricator().Fabricator);
            // Rank 1, Rank 3 and blank crates give 1 | 4 | 8 = 13, with Rank 2's bit 2 left out.
            Assert.Equal(1 | 4 | 8, sel.Flags);
            Assert.Equal(new[] { "c:1", "i:ammo" }, sel.Keys.OrderBy(k => k));
        }
    }
}
