/*
 * Holds the auto-recycle choice for each fabricator and keeps it in step across the session.
 * TierSelection is attached on first use through For and starts from the local settings. Each
 * SetSelection RPC replaces it wholesale; Request sends that RPC to every client and buffers it
 * for players who join later. Has turns the rank bits into a yes or no for ranks 1 to 3. Groups
 * fixes the category order and labels that the Catalog sort uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CG.Ship.Modules;
using Photon.Pun;
using UnityEngine;

namespace VoidCrewAutoRecycle
{
    // One per fabricator. The flags travel in one RPC that every client applies to its copy.
    public class TierSelection : MonoBehaviourPun
    {
        public int Flags; // bit n = rank n+1; bit 3 raised = blank crates too
        /// <summary>
        /// Value of bit 3; with Rank1 and Rank3 also on, Flags is 1|4|8 = 13.
        /// </summary>
        public const int RecycleBlank = 8;
        public HashSet<string> Keys = new HashSet<string>(); // selected item keys
        /// <summary>
        /// Raised on each client after an RPC replaces the selection.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// Each copy starts from this client's own settings until a SetSelection RPC overwrites it.
        /// </summary>
        void Awake()
        {
            Flags = (Settings.Rank1.Value ? 1 : 0) | (Settings.Rank2.Value ? 2 : 0) | (Settings.Rank3.Value ? 4 : 0) | (Settings.RecycleBlankCrates.Value ? RecycleBlank : 0);
            Keys = Settings.ReadItems();
        }

        /// <summary>
        /// Ranks outside 1 to 3, including the 0 that Catalog gives unranked items, are always
        /// false; with Flags 13, Has(3) is true and Has(2) is false.
        /// </summary>
        public bool Has(int rank) { return rank >= 1 && rank <= 3 && (Flags & (1 << (rank - 1))) != 0; }
        public void Request(int flags, IEnumerable<string> keys)
        {
            // Earlier buffered calls are removed first, so a player who joins later gets only the
            // latest selection; a failure here is ignored and the new RPC is still sent.
            try { PhotonNetwork.RemoveBufferedRPCs(photonView.ViewID, "SetSelection"); } catch { }
            // AllBuffered also runs the RPC on the sender, so Request itself changes nothing
            // locally and the local copy updates when the RPC is applied.
            photonView.RPC("SetSelection", RpcTarget.AllBuffered, flags, keys.ToArray());
        }

        [PunRPC]
        void SetSelection(int flags, string[] keys, PhotonMessageInfo info)
        {
            Flags = flags;
            // A new set replaces the old one, so a set read earlier keeps its old contents.
            Keys = new HashSet<string>(keys);
            Changed?.Invoke();
        }

        /// <summary>
        /// Returns the fabricator's existing selection or adds one; Unity runs Awake on the new
        /// component, so it starts from the local settings.
        /// </summary>
        public static TierSelection For(FabricatorModule module)
        {
            var s = module.GetComponent<TierSelection>();
            if (s == null)
            {
                s = module.gameObject.AddComponent<TierSelection>();
                module.photonView.RefreshRpcMonoBehaviourCache(); // otherwise the PunRPC is "not found" and calls are dropped
            }
            return s;
        }
    }

    // Category display order for the menu.
    internal static class Groups
    {
        public static readonly KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>[] All =
            new[]
            {
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.AnimusOffensive, "Animus crates: offensive"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.AnimusDefensive, "Animus crates: defensive"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.AnimusTactical, "Animus crates: tactical"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.AnimusUtility, "Animus crates: utility"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.ResourceAmmunition, "Resources: ammo"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.ResourceSupport, "Resources: support"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.ResourceMaterials, "Resources: materials"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.ModsOffensive, "Mods: offensive"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.ModsRelics, "Mods: relics"),
                new KeyValuePair<ResourceAssets.PurchasableItemSubCategory, string>(ResourceAssets.PurchasableItemSubCategory.Other, "Other items"),
            };

        /// <summary>
        /// Linear search that returns -1 when the category is not listed.
        /// </summary>
        public static int IndexOf(ResourceAssets.PurchasableItemSubCategory c)
        {
            for (int i = 0; i < All.Length; i++) if (All[i].Key == c) return i;
            return -1;
        }
    }
}
