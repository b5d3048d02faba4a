/*
 * Loading the plug-in, the item catalog built from the game's data, and the fabricator's recycle
 * check as the patched game runs it.
 */
using System.Collections.Generic;
using System.Linq;
using CG.Objects;
using Gameplay.Factory;
using HarmonyLib;
using Photon.Pun;
using ResourceAssets;
using Xunit;

namespace VoidCrewAutoRecycle.Tests
{
    /// <summary>
    /// Checks that loading binds the settings, patches CarryableFactoryLogic.CanAutoRecycleItem and
    /// marks the session modded. It also checks which items Catalog.Entries lists, and how
    /// TryAutoRecycle answers for items looked up by id in Host.Items. Each recycle test takes a
    /// fabricator from Host.Fabricator, writes that fabricator's TierSelection directly through
    /// Select, then calls Put. Flags hold rank bits 1, 2 and 4, with 7 ticking all three, plus
    /// TierSelection.RecycleBlank. Keys use "c:" for ranked chains and "i:" for single items, as
    /// the catalog test shows.
    /// </summary>
    public class RecycleTests
    {
        public RecycleTests() { Host.Start(); }

        private static void Select(CarryableFactoryLogic logic, int flags, params string[] keys)
        {
            // Flags and Keys are set directly on the selection rather than through Request.
            var sel = TierSelection.For(logic.Fabricator);
            sel.Flags = flags;
            sel.Keys = new HashSet<string>(keys);
        }

        private static bool Put(CarryableFactoryLogic logic, string id) { return logic.TryAutoRecycle(Host.Items[id]); }

        [Fact]
        public void LoadingBindsTheSettingsAndPatchesTheFabricator()
        {
            Assert.All(new object[] { Settings.Rank1, Settings.Rank2, Settings.Rank3, Settings.RecycleBlankCrates, Settings.Items }, Assert.NotNull);
            // The patch on CanAutoRecycleItem must list Plugin.Id among its owners.
            Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(CarryableFactoryLogic), "CanAutoRecycleItem")).Owners);
            Assert.True(ModdingUtils.IsCurrentSessionModded());
        }

        [Fact]
        public void CatalogListsAChainOnceByFamilyNameSortedByCategoryThenName()
        {
            // Scrap, Relic, Animus, Gift, the nameless item, Ghost, the crate and the rifle's box are left out.
            Assert.Equal(new[] { "i:ammo Ammo Pack", "c:1 Drill ranked", "c:0 Pulse Laser ranked", "i:rifle Pulse Rifle", "c:2 Turret Box ranked" },
                Catalog.Entries.Select(e => e.Key + " " + e.Name + (e.Ranked ? " ranked" : "")));
        }

        [Fact]
        public void FabricatorRecyclesAnItemWhoseKeyAndRankAreTicked()
        {
            var logic = Host.Fabricator();
            // Only rank 2 is ticked: laser-2 passes on its chain key c:0, while ammo is refused
            // because i:ammo is not selected.
            Select(logic, 2, "c:0");
            Assert.True(Put(logic, "laser-2"));
            Assert.False(Put(logic, "ammo"));
        }

        [Fact]
        public void AnUntickedRankIsKeptButAChainPositionPastThreePassesOnItsKey()
        {
            var logic = Host.Fabricator();
            // Ranks 1 and 2 are ticked, so laser-3 and drill-3 are kept for their unticked rank,
            // while drill-4 passes on its key c:1 alone.
            Select(logic, 1 | 2, "c:0", "c:1");
            Assert.False(Put(logic, "laser-3"));
            Assert.False(Put(logic, "drill-3"));
            Assert.True(Put(logic, "drill-4"));
        }

        [Fact]
        public void BuildBoxesCountAsWhatTheyBuild()
        {
            var logic = Host.Fabricator();
            // The turret box passes on its chain key c:2 and the rifle box on i:rifle, the keys of
            // what they build.
            Select(logic, 2, "c:2", "i:rifle");
            Assert.True(Put(logic, "turret-box"));
            Assert.True(Put(logic, "rifle-box"));
            // Asked outside TryAutoRecycle, the box is not taken for its weapon.
            Assert.False(logic.CanAutoRecycleItem(Host.Items["rifle-box"].assetGuid));
            // With only rank 1 ticked the turret box is refused, so it is not judged as rank 1.
            Select(logic, 1, "c:2");
            Assert.False(Put(logic, "turret-box"));
        }

        [Fact]
        public void BlankCratesFollowTheirFlagAlone()
        {
            var logic = Host.Fabricator();
            Select(logic, TierSelection.RecycleBlank);
            Assert.True(Put(logic, "crate"));
            // All ranks and every key, even "i:crate", are ticked, but without the blank flag the
            // crate is still kept.
            Select(logic, 7, Catalog.Entries.Select(e => e.Key).Append("i:crate").ToArray());
            Assert.False(Put(logic, "crate"));
        }

        [Fact]
        public void EachGateKeepsTheVanillaAnswer()
        {
            var logic = Host.Fabricator();
            // This first call returns true. Each gate below is then flipped alone and restored
            // before the next, so every false answer comes from one gate.
            Select(logic, 7, "i:ammo");
            Assert.True(Put(logic, "ammo"));

            logic.Fabricator.CurrentTier = 0;
            Assert.False(Put(logic, "ammo"));
            logic.Fabricator.CurrentTier = 1;

            logic.PrintState = FactoryPrintState.Printing;
            Assert.False(Put(logic, "ammo"));
            logic.PrintState = FactoryPrintState.Idle;

            logic.GetComponent<PhotonView>().AmController = false;
            Assert.False(Put(logic, "ammo"));
            logic.GetComponent<PhotonView>().AmController = true;

            // SessionModded is static, so the finally block puts it back for the tests that
            // follow.
            ModdingUtils.SessionModded = false;
            try { Assert.False(Put(logic, "ammo")); }
            finally { ModdingUtils.SessionModded = true; }
        }
    }
}
