/*
 * Plays the hosts for the tests: BepInEx loads the plug-in once a run, with its config in a new
 * folder; the game's loader reads the sample items; fabricators and terminals are spawned as the
 * game does. The tests share that state, so they run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using CG.Objects;
using CG.Ship.Modules;
using CG.Ship.Object;
using Client.Player.Interactions;
using Gameplay.Factory;
using Photon.Pun;
using ResourceAssets;
using UI.Core;
using UI.Fabricator;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoidCrewAutoRecycle.Tests
{
    /// <summary>
    /// Every member reaches the static state, so the first call of any of them, Start included,
    /// runs the static constructor once per test run.
    /// </summary>
    internal static class Host
    {
        public static readonly Dictionary<string, CarryableObject> Items = new Dictionary<string, CarryableObject>();
        /// <summary>
        /// Built the same way as BaseUnityPlugin's path: the config folder, then an ID and ".cfg".
        /// </summary>
        public static string ConfigFilePath { get { return Path.Combine(Paths.ConfigPath, Plugin.Id + ".cfg"); } }
        /// <summary>
        /// Incremented before use, so the first Fabricator() gets ViewID 1, the next 2, and 0 is
        /// never handed out.
        /// </summary>
        private static int lastViewId;

        static Host()
        {
            // Must come before the plug-in is added below, since BaseUnityPlugin's constructor
            // reads Paths.ConfigPath; the folder is new, so ConfigFile finds no file and Bind
            // returns the defaults.
            Paths.ConfigPath = Directory.CreateTempSubdirectory("autorecycle").FullName;
            // The containers are null until set, and Item adds to their lists, so they are set
            // before any item.
            CraftingDataContainer.Instance = new CraftingDataContainer();
            CarryableContainer.Instance = new CarryableContainer();
            CompositeWeaponDataContainer.Instance = new CompositeWeaponDataContainer();
            const PurchasableItemSubCategory mods = PurchasableItemSubCategory.ModsOffensive;

            Item("ammo", "Ammo Pack", PurchasableItemSubCategory.ResourceAmmunition);
            Item("laser-1", "Small Pulse Laser", mods);
            Item("laser-2", "Medium Pulse Laser Mk II", mods);
            Item("laser-3", "Large Pulse Laser Mk III", mods);
            // Gives the headers "Drill", "Drill Mk II", "Drill Mk III" and "Drill Mk IV" for
            // drill-1 to drill-4.
            string[] drillMk = { "", " Mk II", " Mk III", " Mk IV" };
            for (int i = 0; i < 4; i++) Item("drill-" + (i + 1), "Drill" + drillMk[i], PurchasableItemSubCategory.ResourceSupport);
            // The box refers to turret-2, the upper rank of the turret chain below; neither turret
            // ID has a carryable of its own.
            Item("turret-box", "Turret Box", PurchasableItemSubCategory.Other, new BuildBox { moduleRef = Ref("turret-2") });
            var rifle = new CompositeWeaponDataDef { AssetGuid = new GUIDUnion("rifle"), Category = mods, ContextInfo = new ContextInfo { HeaderText = "Pulse Rifle" } };
            CompositeWeaponDataContainer.Instance.AssetDescriptions.Add(rifle);
            Item("rifle-box", "Rifle Box", mods, new CompositeWeaponBuildBox { WeaponDataRef = rifle });
            CarryableFactoryUtils.BlankCrates.Add(Item("crate", "Blank Crate", PurchasableItemSubCategory.Other).assetGuid);
            // Left out of the list: no yield, not recyclable, Animus or Special, no header, no carryable.
            Rules(Item("scrap", "Scrap", mods)).Recycle.Amount = 0;
            Rules(Item("relic", "Relic", mods)).CanBeRecycled = false;
            Item("animus", "Animus Crate", PurchasableItemSubCategory.Animus);
            Item("gift", "Gift", PurchasableItemSubCategory.Special);
            Item("nameless", " ", mods);
            CraftingDataContainer.Instance.AssetDescriptions.Add(new CraftableItemDef { AssetGuid = new GUIDUnion("ghost"), CraftingRules = { CanBeRecycled = true, Recycle = new CraftingCost { Amount = 2 } } });

            // Each chain entry carries only an ID; "ammo" is a chain of one rank.
            UpgradableAssetDataTable.Instance = new UpgradableAssetDataTable
            {
                UpgradableAssets = new[]
                {
                    Chain("laser-1", "laser-2", "laser-3"), Chain("drill-1", "drill-2", "drill-3", "drill-4"),
                    Chain("turret-1", "turret-2"), Chain("ammo"),
                }
            };
            // AddComponent runs a public or private parameterless Awake at once, so all the data
            // above is in place before the plug-in's Awake, if it has one, sees it.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>Runs the static constructor: the data is read and the plug-in loaded.</summary>
        public static void Start() { }

        private static AssetDescription Ref(string id) { return new AssetDescription { AssetGuid = new GUIDUnion(id) }; }
        private static UpgradableAsset Chain(params string[] ids) { return new UpgradableAsset { Assets = ids.Select(Ref).ToArray() }; }

        /// <summary>
        /// Each item starts recyclable with a yield of 2. The rule object is kept in the container,
        /// so Rules can change it afterwards. A repeated ID would add second entries that
        /// TryGetByGuid never reaches, since it returns the first match.
        /// </summary>
        private static CarryableObject Item(string id, string header, PurchasableItemSubCategory category, CarryableObject asset = null)
        {
            asset = asset ?? new CarryableObject();
            asset.assetGuid = new GUIDUnion(id);
            var rule = new CraftableItemDef { AssetGuid = asset.assetGuid };
            rule.CraftingRules.CanBeRecycled = true;
            rule.CraftingRules.Recycle.Amount = 2;
            CraftingDataContainer.Instance.AssetDescriptions.Add(rule);
            CarryableContainer.Instance.AssetDescriptions.Add(new CarryableDef { AssetGuid = asset.assetGuid, Asset = asset, Category = category, ContextInfo = new ContextInfo { HeaderText = header } });
            return Items[id] = asset;
        }

        /// <summary>
        /// Returns the container's own rule object, so writing to it changes what the game reads;
        /// an ID without a rule leaves rule null and throws NullReferenceException.
        /// </summary>
        private static CraftingRules Rules(CarryableObject item)
        {
            CraftableItemDef rule = null;
            CraftingDataContainer.Instance.TryGetByGuid(item.assetGuid, ref rule);
            return rule.CraftingRules;
        }

        /// <summary>A fabricator that this client controls, not yet given a ViewID.</summary>
        public static CarryableFactoryLogic Spawn(int tier = 1)
        {
            var ship = new GameObject("Fabricator");
            // The view's Awake caches only the components present at that moment, itself alone;
            // the ones added below receive RPCs only after RefreshRpcMonoBehaviourCache runs.
            ship.AddComponent<PhotonView>().AmController = true;
            ship.AddComponent<CarryableFactoryLogicPUN>();
            var logic = ship.AddComponent<CarryableFactoryLogic>();
            // Tier 1, the default, is the lowest tier for which CanAutoRecycleOnTier is true;
            // Spawn(0) gives a fabricator that does not auto-recycle.
            ship.AddComponent<FabricatorModule>().CurrentTier = tier;
            return logic;
        }

        /// <summary>A fabricator with a new ViewID, or a copy of the one with that ViewID.</summary>
        public static CarryableFactoryLogic Fabricator(int tier = 1, int viewId = 0)
        {
            var logic = Spawn(tier);
            // Setting the ID replays the buffered RPCs for it; for example, after Fabricator()
            // returns view 1, Fabricator(viewId: 1) makes a second copy that gets those calls and
            // all later ones.
            logic.GetComponent<PhotonView>().ViewID = viewId != 0 ? viewId : ++lastViewId;
            return logic;
        }

        public static FabricatorTerminal Terminal(CarryableFactoryLogic logic)
        {
            var terminal = logic.gameObject.AddComponent<FabricatorTerminal>();
            terminal.Fabricator = logic.Fabricator;
            terminal.SetupNewTabs();
            return terminal;
        }

        /// <summary>
        /// Returns the first ribbon in depth-first order, or null if none was added.
        /// </summary>
        public static TabsRibbon Ribbon(FabricatorTerminal t) { return t.UIDoc.rootVisualElement.Q<TabsRibbon>(); }
        /// <summary>
        /// Single throws when no toggle or more than one has this label, so a missing or doubled
        /// toggle fails the test.
        /// </summary>
        public static Toggle Toggle(FabricatorTerminal t, string label) { return t.UIDoc.rootVisualElement.Descendants().OfType<Toggle>().Single(x => x.label == label); }
        public static Button Button(FabricatorTerminal t, string text) { return t.UIDoc.rootVisualElement.Descendants().OfType<Button>().Single(x => x.text == text); }
    }
}
