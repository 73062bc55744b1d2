// Stand-in for Unity.Netcode's NetworkObject: spawning, ownership and despawning on the session served in this process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NotServerException : Exception { public NotServerException(string message) : base(message) { } }
    public class NotListeningException : Exception { public NotListeningException(string message) : base(message) { } }
    public class SpawnStateException : Exception { public SpawnStateException(string message) : base(message) { } }

    public sealed class NetworkObject : MonoBehaviour
    {
        // Run-time state, not serialized (an Instantiate copy starts unspawned).
        [field: NonSerialized] public ulong NetworkObjectId { get; internal set; }
        [field: NonSerialized] public ulong OwnerClientId { get; internal set; }
        [field: NonSerialized] public bool IsSpawned { get; internal set; }
        /// <summary>True when spawned as an object placed in a scene (not from code).</summary>
        [NonSerialized] internal bool IsSceneObject;
        [NonSerialized] internal NetworkManager NetworkManagerOwner;

        public bool DontDestroyWithOwner { get; set; }

        public void Spawn(bool destroyWithScene = false) => SpawnWithOwnership(NetworkManager.ServerClientId, destroyWithScene);

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false)
        {
            NetworkManager m = NetworkManager.Singleton;
            if (m == null || !m.IsListening) throw new NotListeningException("NetworkManager is not listening, start a server or host before spawning objects");
            if (!m.IsServer) throw new NotServerException("Only server can spawn NetworkObjects");
            if (IsSpawned) throw new SpawnStateException("Object is already spawned");
            SpawnInternal(m, clientId, false);
        }

        internal void SpawnInternal(NetworkManager m, ulong ownerClientId, bool sceneObject)
        {
            NetworkManagerOwner = m;
            NetworkObjectId = m.NextNetworkObjectId++;
            OwnerClientId = ownerClientId;
            IsSceneObject = sceneObject;
            IsSpawned = true;
            m.SpawnManager.Add(this);
            foreach (NetworkBehaviour b in ChildNetworkBehaviours())
            {
                b.InitializeVariables();
                try { b.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogError($"[Netcode] {b.GetType().Name}.OnNetworkSpawn threw: {e}"); }
            }
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            NetworkManager m = NetworkManagerOwner != null ? NetworkManagerOwner : NetworkManager.Singleton;
            if (m == null || !m.IsServer) throw new NotServerException("Only the server can change ownership");
            if (!IsSpawned) throw new SpawnStateException("Object is not spawned");
            // Only the owner id changes here: no behaviour gets OnLostOwnership or
            // OnGainedOwnership and nothing is sent to clients, unlike Netcode, which makes both
            // calls and replicates the new owner.
            OwnerClientId = newOwnerClientId;
        }

        public void Despawn(bool destroy = true)
        {
            NetworkManager m = NetworkManagerOwner != null ? NetworkManagerOwner : NetworkManager.Singleton;
            if (m == null || !m.IsServer) throw new NotServerException("Only server can despawn objects");
            if (!IsSpawned) throw new SpawnStateException("Object is not spawned");
            DespawnInternal();
            if (destroy) Destroy(gameObject);
        }

        internal void DespawnInternal()
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            if (NetworkManagerOwner != null) NetworkManagerOwner.SpawnManager.Remove(this);
            foreach (NetworkBehaviour b in ChildNetworkBehaviours())
            {
                try { b.OnNetworkDespawn(); }
                catch (Exception e) { Debug.LogError($"[Netcode] {b.GetType().Name}.OnNetworkDespawn threw: {e}"); }
            }
            NetworkManagerOwner = null;
        }

        /// <summary>Destroying a spawned object despawns it (OnNetworkDespawn on its behaviours).</summary>
        private void OnDestroy() => DespawnInternal();

        /// <summary>The NetworkBehaviours of this object: its own, and its children's down to any child with its own NetworkObject.</summary>
        internal List<NetworkBehaviour> ChildNetworkBehaviours()
        {
            var list = new List<NetworkBehaviour>();
            foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>(true))
                if (ReferenceEquals(NetworkManager.FindNetworkObjectUp(b.transform), this)) list.Add(b);
            return list;
        }
    }
}
