/*
 * A plain stand-in for the co-op spaceship game that hosts the plug-in (not served by any
 * registry): the asset data the game's loader fills, the fabricator module with its factory
 * logic, the fabricator terminal with its tab ribbon, and the session's mod registry. The methods
 * the plug-in patches are real and never inlined, so Harmony's patches run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CG.Objects;
using CG.Ship.Modules;
using Client.Player.Interactions;
using ResourceAssets;
using UI.Core;
using UnityEngine;
using UnityEngine.UIElements;

public static class ModdingUtils
{
    /// <summary>Whether the session in play is marked modded.</summary>
    public static bool SessionModded;
    public static void RegisterSessionMod() { SessionModded = true; }
    public static bool IsCurrentSessionModded() { return SessionModded; }
}

namespace Client.Player.Interactions
{
    public class ContextInfo
    {
        public string HeaderText;
    }
}

namespace ResourceAssets
{
    /// <summary>An asset's ID, compared by value.</summary>
    public readonly record struct GUIDUnion(string Id)
    {
        public override string ToString() { return Id; }
    }

    public enum PurchasableItemSubCategory
    {
        Animus, Special, AnimusOffensive, AnimusDefensive, AnimusTactical, AnimusUtility,
        ResourceAmmunition, ResourceSupport, ResourceMaterials, ModsOffensive, ModsRelics, Other
    }

    public class AssetDescription
    {
        public GUIDUnion AssetGuid;
        public ContextInfo ContextInfo;
        public PurchasableItemSubCategory Category;
    }

    public class CarryableDef : AssetDescription
    {
        public CarryableObject Asset;
    }

    public struct CraftingCost
    {
        public int Amount;
    }

    public class CraftingRules
    {
        public bool CanBeRecycled;
        public CraftingCost Recycle;
    }

    public class CraftableItemDef : AssetDescription
    {
        public CraftingRules CraftingRules = new CraftingRules();
    }

    public class CompositeWeaponDataDef : AssetDescription { }

    public class ResourceAssetContainer<TContainer, TAsset, TDef>
        where TContainer : ResourceAssetContainer<TContainer, TAsset, TDef> where TDef : AssetDescription
    {
        /// <summary>Set by the game's loader once the data is read; null before that.</summary>
        public static TContainer Instance;
        public readonly List<TDef> AssetDescriptions = new List<TDef>();

        public bool TryGetByGuid(GUIDUnion guid, ref TDef def)
        {
            TDef found = AssetDescriptions.Find(d => d.AssetGuid == guid);
            if (found == null) return false;
            def = found;
            return true;
        }
    }

    public class CarryableContainer : ResourceAssetContainer<CarryableContainer, CarryableObject, CarryableDef> { }
    public class CraftingDataContainer : ResourceAssetContainer<CraftingDataContainer, UnityEngine.Object, CraftableItemDef> { }
    public class CompositeWeaponDataContainer : ResourceAssetContainer<CompositeWeaponDataContainer, Gameplay.CompositeWeapons.CompositeWeaponData, CompositeWeaponDataDef> { }

    public class DataTable<T>
    {
        public static T Instance;
    }

    /// <summary>The upgrade chains: each lists one item's ranks, lowest first.</summary>
    public class UpgradableAssetDataTable : DataTable<UpgradableAssetDataTable>
    {
        public UpgradableAsset[] UpgradableAssets = new UpgradableAsset[0];
    }

    public class UpgradableAsset
    {
        public AssetDescription[] Assets;
    }
}

namespace Gameplay.CompositeWeapons
{
    public class CompositeWeaponData : UnityEngine.Object { }
}

namespace CG.Objects
{
    public class CarryableObject : MonoBehaviour
    {
        public GUIDUnion assetGuid;
    }

    public class CompositeWeaponBuildBox : CarryableObject
    {
        public AssetDescription WeaponDataRef;
    }
}

namespace CG.Ship.Object
{
    public class BuildBox : CarryableObject
    {
        public AssetDescription moduleRef;
    }
}

namespace CG.Ship.Modules
{
    public class FabricatorModule : Photon.Pun.MonoBehaviourPun
    {
        public int CurrentTier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Awake() { }

        /// <summary>Auto-recycling comes with the fabricator's first upgrade.</summary>
        public bool CanAutoRecycleOnTier(int tier) { return tier >= 1; }
    }
}

namespace Gameplay.Factory
{
    public enum FactoryPrintState { Idle, Printing }

    public static class CarryableFactoryUtils
    {
        /// <summary>The blank crates' IDs, filled by the game's loader.</summary>
        public static readonly HashSet<GUIDUnion> BlankCrates = new HashSet<GUIDUnion>();
        public static bool IsBlankCrate(GUIDUnion guid) { return BlankCrates.Contains(guid); }
    }

    public class CarryableFactoryLogicPUN : Photon.Pun.MonoBehaviourPun { }

    public class CarryableFactoryLogic : MonoBehaviour
    {
        public FactoryPrintState PrintState;
        public FabricatorModule Fabricator { get { return GetComponent<FabricatorModule>(); } }

        /// <summary>Runs when an item is put in; true when it was recycled.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAutoRecycle(CarryableObject obj)
        {
            return CanAutoRecycleItem(obj.assetGuid);
        }

        /// <summary>The game's own list of auto-recycled items holds none of the items here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanAutoRecycleItem(GUIDUnion guid) { return false; }
    }
}

namespace UI.Core
{
    /// <summary>Tab headers in a row, and the container that holds one page a header.</summary>
    public class TabsRibbon : VisualElement
    {
        public readonly List<VisualElement> Headers = new List<VisualElement>();
        public VisualElement TabContainer { get; } = new VisualElement();
        private readonly Action<int> selected;

        public TabsRibbon(Action<int> onTabSelected) { selected = onTabSelected; }

        public void AddHeader(VisualElement header)
        {
            Headers.Add(header);
            Add(header);
        }

        /// <summary>A click on the header at this index: its page is shown and the others hidden.</summary>
        public void Select(int index)
        {
            int i = 0;
            foreach (VisualElement page in TabContainer.Children()) page.style.display = i++ == index ? DisplayStyle.Flex : DisplayStyle.None;
            selected(index);
        }
    }
}

namespace UI.Fabricator
{
    public class FabricatorTerminal : MonoBehaviour
    {
        private TabsRibbon tabs;
        public UIDocument UIDoc = new UIDocument();
        public FabricatorModule Fabricator;
        /// <summary>The tab the terminal's own handler last showed.</summary>
        public int SelectedTab;

        /// <summary>Builds the terminal's own tabs once, when it is first opened.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupNewTabs()
        {
            if (tabs != null) return;
            tabs = new TabsRibbon(OnTabSelected);
            foreach (string tab in new[] { "Print", "Recycle", "Upgrade", "Log" })
            {
                var header = new Label(tab.ToUpperInvariant()) { name = "Fabricator_Tab_" + tab + "_Ribbon" };
                header.AddToClassList("tabs-header");
                if (tab == "Upgrade") header.AddToClassList("tabs-header__selected");
                tabs.AddHeader(header);
                tabs.TabContainer.Add(new VisualElement { name = tab + "Tab" });
            }
            UIDoc.rootVisualElement.Add(tabs);
            UIDoc.rootVisualElement.Add(tabs.TabContainer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnTabSelected(int tabIndex) { SelectedTab = tabIndex; }
    }
}
