/*
 * Does the hosts' part, and no more: BepInEx loads the plug-in, the game loads a few items and
 * spawns a fabricator whose terminal is opened, and VoidManager shows the plug-in's declaration
 * and opens its defaults menu once.
 */
using System;
using System.Linq;
using CG.Objects;
using CG.Ship.Modules;
using CG.Ship.Object;
using Client.Player.Interactions;
using Gameplay.Factory;
using Photon.Pun;
using ResourceAssets;
using UI.Fabricator;
using UnityEngine;
using VoidCrewAutoRecycle;

// BepInEx: the plug-in is a component on the loader's GameObject.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game's loader: crafting rules, carryables and upgrade chains.
CraftingDataContainer.Instance = new CraftingDataContainer();
CarryableContainer.Instance = new CarryableContainer();
CompositeWeaponDataContainer.Instance = new CompositeWeaponDataContainer();
UpgradableAssetDataTable.Instance = new UpgradableAssetDataTable();
CarryableObject Item(string id, string header, PurchasableItemSubCategory category, CarryableObject asset = null)
{
    var guid = new GUIDUnion(id);
    asset = asset ?? new CarryableObject();
    asset.assetGuid = guid;
    var rule = new CraftableItemDef { AssetGuid = guid };
    rule.CraftingRules.CanBeRecycled = true;
    rule.CraftingRules.Recycle.Amount = 5;
    CraftingDataContainer.Instance.AssetDescriptions.Add(rule);
    CarryableContainer.Instance.AssetDescriptions.Add(new CarryableDef { AssetGuid = guid, Asset = asset, Category = category, ContextInfo = new ContextInfo { HeaderText = header } });
    return asset;
}
var lasers = new[] { "Mk I", "Mk II", "Mk III" }.Select((mk, i) => Item("laser-" + (i + 1), "Mining Laser " + mk, PurchasableItemSubCategory.ModsOffensive)).ToArray();
var turret = new AssetDescription { AssetGuid = new GUIDUnion("turret") };
var turretBox = Item("turret-box", "Turret Build Box", PurchasableItemSubCategory.Other, new BuildBox { moduleRef = turret });
UpgradableAssetDataTable.Instance.UpgradableAssets = new[]
{
    new UpgradableAsset { Assets = lasers.Select(l => new AssetDescription { AssetGuid = l.assetGuid }).ToArray() },
    new UpgradableAsset { Assets = new[] { turret, new AssetDescription { AssetGuid = new GUIDUnion("turret-2") } } },
};
var rifle = new CompositeWeaponDataDef { AssetGuid = new GUIDUnion("rifle"), Category = PurchasableItemSubCategory.ModsOffensive, ContextInfo = new ContextInfo { HeaderText = "Pulse Rifle" } };
CompositeWeaponDataContainer.Instance.AssetDescriptions.Add(rifle);
var rifleBox = Item("rifle-box", "Pulse Rifle Box", PurchasableItemSubCategory.ModsOffensive, new CompositeWeaponBuildBox { WeaponDataRef = rifle });
var crate = Item("blank-crate", "Blank Crate", PurchasableItemSubCategory.Other);
CarryableFactoryUtils.BlankCrates.Add(crate.assetGuid);
var ammo = Item("ammo", "Ammo Pack", PurchasableItemSubCategory.ResourceAmmunition);

// VoidManager: the declaration, then the defaults menu, where the player clicks "Select all".
var declaration = VoidManager.PluginHandler.Declaration(typeof(Plugin).Assembly);
Console.WriteLine("VoidManager: " + declaration.MPType + " mod by " + declaration.Author + ": " + declaration.Description);
var menu = VoidManager.PluginHandler.Menus(typeof(Plugin).Assembly).Single();
menu.OnOpen();
GUILayout.Click("Select all");
Console.WriteLine("Menu \"" + menu.Name() + "\":\n  " + string.Join("\n  ", GUILayout.Frame(menu.Draw)));

// The game spawns an upgraded fabricator that this client controls, and its terminal.
var ship = new GameObject("Fabricator");
ship.AddComponent<PhotonView>().AmController = true;
ship.AddComponent<CarryableFactoryLogicPUN>();
var logic = ship.AddComponent<CarryableFactoryLogic>();
ship.AddComponent<FabricatorModule>().CurrentTier = 1;
ship.GetComponent<PhotonView>().ViewID = 1;
var terminal = ship.AddComponent<FabricatorTerminal>();
terminal.Fabricator = ship.GetComponent<FabricatorModule>();
terminal.SetupNewTabs();
Console.WriteLine("Terminal tabs: " + string.Join(", ", terminal.UIDoc.rootVisualElement.Descendants().OfType<UI.Core.TabsRibbon>().Single().Headers.Select(h => ((UnityEngine.UIElements.Label)h).text)));

foreach (var item in lasers.Concat(new[] { turretBox, rifleBox, crate, ammo }))
    Console.WriteLine("Put in " + item.assetGuid + ": " + (logic.TryAutoRecycle(item) ? "recycled" : "kept"));
