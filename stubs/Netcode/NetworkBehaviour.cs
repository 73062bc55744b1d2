// Stand-in for Unity.Netcode's NetworkBehaviour, RPC attributes and RPC params: RPCs are plain method calls in this
// process; ServerRpcParams.Receive.SenderClientId names the client the call is made for.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The manager serving the session this behaviour's object is spawned in, else the singleton.</summary>
        public NetworkManager NetworkManager
        {
            get
            {
                NetworkObject no = NetworkObject;
                if (no != null && no.IsSpawned && no.NetworkManagerOwner != null) return no.NetworkManagerOwner;
                return NetworkManager.Singleton;
            }
        }

        /// <summary>The NetworkObject on this GameObject or the nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get => NetworkManager.FindNetworkObjectUp(transform);
        }

        public bool IsServer { get { NetworkManager m = NetworkManager; return m != null && m.IsServer; } }
        public bool IsHost { get { NetworkManager m = NetworkManager; return m != null && m.IsHost; } }
        public bool IsClient { get { NetworkManager m = NetworkManager; return m != null && m.IsClient; } }

        public bool IsSpawned { get { NetworkObject no = NetworkObject; return no != null && no.IsSpawned; } }
        public ulong OwnerClientId { get { NetworkObject no = NetworkObject; return no != null ? no.OwnerClientId : NetworkManager.ServerClientId; } }
        public ulong NetworkObjectId { get { NetworkObject no = NetworkObject; return no != null ? no.NetworkObjectId : 0; } }

        public bool IsOwner
        {
            get
            {
                NetworkManager m = NetworkManager;
                return m != null && IsSpawned && OwnerClientId == m.LocalClientId;
            }
        }

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }

        /// <summary>Unity message; overrides call base.OnDestroy(). Despawning is the NetworkObject's business.</summary>
        public virtual void OnDestroy() { }

        /// <summary>
        /// Binds each NetworkVariable/NetworkList field to this behaviour as it spawns. A field still holding the
        /// same instance as another behaviour's (a shallow copy from Instantiate) gets a fresh instance of its own.
        /// </summary>
        internal void InitializeVariables()
        {
            for (Type t = GetType(); t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(NetworkVariableBase).IsAssignableFrom(f.FieldType)) continue;
                    if (!(f.GetValue(this) is NetworkVariableBase v)) continue;
                    if (v.m_NetworkBehaviour is null || ReferenceEquals(v.m_NetworkBehaviour, this))
                    {
                        v.m_NetworkBehaviour = this;
                    }
                    else
                    {
                        NetworkVariableBase fresh = v.CreateFreshCopy();
                        fresh.m_NetworkBehaviour = this;
                        f.SetValue(this, fresh);
                    }
                }
            }
        }
    }

    public abstract class RpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : RpcAttribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : RpcAttribute { }

    public struct ServerRpcParams
    {
        public ServerRpcSendParams Send;
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcSendParams { }

    public struct ServerRpcReceiveParams
    {
        private ulong? m_SenderClientId;

        /// <summary>
        /// The client the call is made for: the value set explicitly, else the client of the enclosing
        /// NetworkManager.RunAs, else this process's local client.
        /// </summary>
        public ulong SenderClientId
        {
            get
            {
                if (m_SenderClientId.HasValue) return m_SenderClientId.Value;
                if (NetworkManager.CurrentRpcSender.HasValue) return NetworkManager.CurrentRpcSender.Value;
                NetworkManager m = NetworkManager.Singleton;
                return m != null ? m.LocalClientId : NetworkManager.ServerClientId;
            }
            set => m_SenderClientId = value;
        }
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
        public ClientRpcReceiveParams Receive;
    }

    public struct ClientRpcSendParams
    {
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcReceiveParams { }
}
