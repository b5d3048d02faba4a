/*
 * A plain stand-in for Photon PUN (not served by any registry). The "network" is this process:
 * every PhotonView given a ViewID is one client's copy of that networked object, and an RPC
 * reaches each copy with the same ViewID. Buffered RPCs are kept and replayed, in order, to a
 * view that gets that ViewID later, as to a player who joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, AllBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo { }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class PhotonView : MonoBehaviour
    {
        private int viewId;
        private Component[] rpcTargets = new Component[0];

        /// <summary>Whether this client controls the object.</summary>
        public bool AmController { get; set; }

        /// <summary>Giving a view its ID joins it to the others with that ID and replays the buffered calls.</summary>
        public int ViewID
        {
            get { return viewId; }
            set
            {
                viewId = value;
                PhotonNetwork.Views.Add(this);
                foreach (var call in PhotonNetwork.Buffered.Where(c => c.ViewId == value).ToList()) Receive(call.Method, call.Args);
            }
        }

        void Awake() { RefreshRpcMonoBehaviourCache(); }

        /// <summary>Takes the components that receive RPCs anew from the GameObject.</summary>
        public void RefreshRpcMonoBehaviourCache() { rpcTargets = gameObject.GetComponents(); }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.AllBuffered) PhotonNetwork.Buffered.Add(new PhotonNetwork.Call { ViewId = viewId, Method = methodName, Args = parameters });
            foreach (var view in PhotonNetwork.Views.Where(v => v.viewId == viewId).ToList()) view.Receive(methodName, parameters);
        }

        private void Receive(string methodName, object[] parameters)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            bool found = false;
            foreach (var c in rpcTargets)
                foreach (var m in c.GetType().GetMethods(flags).Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC))))
                {
                    var args = parameters.ToList();
                    if (m.GetParameters().Length == args.Count + 1) args.Add(new PhotonMessageInfo());
                    m.Invoke(c, args.ToArray());
                    found = true;
                }
            if (!found) Console.WriteLine("PhotonView with ID " + viewId + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute");
        }
    }

    public static class PhotonNetwork
    {
        internal struct Call
        {
            public int ViewId;
            public string Method;
            public object[] Args;
        }

        internal static readonly List<PhotonView> Views = new List<PhotonView>();
        internal static readonly List<Call> Buffered = new List<Call>();

        public static void RemoveBufferedRPCs(int viewId, string methodName) { Buffered.RemoveAll(c => c.ViewId == viewId && c.Method == methodName); }
    }
}
