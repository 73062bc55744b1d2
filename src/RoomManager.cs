/*
 * Acts as a client-side front for room and matchmaking requests. The public methods forward each
 * request to a RoomRpcHandler as a server RPC. Results are held in a local list of
 * RoomInfoSnapshot, and events notify the UI. LocalRoomCache and GetRoomList both return that live
 * list, not a copy, so whoever fills it then calls InvokeRoomListUpdated. The query methods scan
 * the list for a room holding the local client id, and they need NetworkManager.Singleton to
 * exist. Only the first instance becomes Instance; later ones are destroyed.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

public class RoomManager : MonoBehaviour
{
    public static RoomManager Instance { get; private set; }

    [Header("Room Settings")]
    public int maxPlayersPerRoom = 4;

    public RoomRpcHandler RpcHandler;

    private List<RoomInfoSnapshot> _localRoomCache = new List<RoomInfoSnapshot>();

    #region Events

    /// <summary>
    /// Notify UI when room list is updated
    /// </summary>
    public event Action OnRoomListUpdated;

    /// <summary>
    /// Game start event
    /// </summary>
    public event Action<List<NetworkPlayerData>, string> OnGameStart;

    public void InvokeGameStart(List<NetworkPlayerData> players, string roomId)
    {
        OnGameStart?.Invoke(players, roomId);
    }

    public void InvokeRoomListUpdated()
    {
        Debug.Log($"[RoomManager] InvokeRoomListUpdated, subscribers={OnRoomListUpdated?.GetInvocationList()?.Length ?? 0}");
        OnRoomListUpdated?.Invoke();
    }

    public List<RoomInfoSnapshot> LocalRoomCache => _localRoomCache;

    #endregion

    #region Lifecycle

    void Awake()
    {
        // A duplicate destroys its whole GameObject, not just this component.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Initialize cache
        _localRoomCache.Clear();
    }

    void OnDestroy()
    {
        // Only the active instance clears the static reference, so a destroyed duplicate does not
        // null out the real one.
        if (Instance == this)
            Instance = null;
    }
    #endregion

    #region Public methods

    public void CreateRoom(string roomName)
    {
        if (RpcHandler != null)
        {
            RpcHandler.CreateRoomServerRpc(roomName);
        }
        else
        {
            // Only CreateRoom and JoinRoom warn about a missing handler; the other request methods
            // silently do nothing.
            Debug.LogWarning("[RoomManager] RpcHandler is null!");
        }
    }

    public void JoinRoom(string roomId)
    {
        if (RpcHandler != null)
        {
            RpcHandler.JoinRoomServerRpc(roomId);
        }
        else
        {
            Debug.LogWarning("[RoomManager] RpcHandler is null!");
        }
    }

    public void LeaveRoom()
    {
        if (RpcHandler != null)
        {
            RpcHandler.LeaveRoomServerRpc();
        }
    }

    public void RequestRoomList()
    {
        if (RpcHandler != null)
        {
            RpcHandler.RequestRoomListServerRpc();
        }
    }

    public void StartGame()
    {
        if (RpcHandler != null)
        {
            RpcHandler.StartGameServerRpc();
        }
    }

    public void StartMatchmaking()
    {
        if (RpcHandler != null)
        {
            RpcHandler.StartMatchmakingServerRpc();
        }
    }

    public void LeaveMatchmaking()
    {
        if (RpcHandler != null)
        {
            RpcHandler.LeaveMatchmakingServerRpc();
        }
    }

    public List<RoomInfoSnapshot> GetRoomList()
    {
        // Callers get the live cache, so any edit they make changes this manager's state.
        return _localRoomCache;
    }

    public bool IsCurrentPlayerCreator()
    {
        ulong currentClientId = NetworkManager.Singleton.LocalClientId;
        // Every cached room is checked, so this returns true if the local client created any
        // listed room, not just the one it is in.
        foreach (var room in _localRoomCache)
        {
            if (room.CreatorId == currentClientId)
                return true;
        }
        return false;
    }

    public bool IsRoomFull()
    {
        ulong currentClientId = NetworkManager.Singleton.LocalClientId;
        foreach (var room in _localRoomCache)
        {
            // Only the first CurrentPlayers slots are checked: with CurrentPlayers 2, only
            // PlayerId0 and PlayerId1 are compared.
            for (int i = 0; i < room.CurrentPlayers; i++)
            {
                // The answer comes from the first room found that contains the local client; for
                // example, 4 players against a maximum of 4 gives true.
                if (GetPlayerId(room, i) == currentClientId)
                    return room.CurrentPlayers >= maxPlayersPerRoom;
            }
        }
        return false;
    }

    public int GetLocalRoomPlayerCount()
    {
        ulong currentClientId = NetworkManager.Singleton.LocalClientId;
        foreach (var room in _localRoomCache)
        {
            for (int i = 0; i < room.CurrentPlayers; i++)
            {
                if (GetPlayerId(room, i) == currentClientId)
                    return room.CurrentPlayers;
            }
        }
        // A result of 0 means the local client is in no cached room.
        return 0;
    }

    public void ClearLocalRoomList()
    {
        _localRoomCache.Clear();
        // Raises the event directly, so the subscriber-count log in InvokeRoomListUpdated is
        // skipped.
        OnRoomListUpdated?.Invoke();
    }
    #endregion

    #region Helper methods

    /// <summary>
    /// Helper method to get player ID by index
    /// </summary>
    private ulong GetPlayerId(RoomInfoSnapshot room, int index)
    {
        switch (index)
        {
            case 0: return room.PlayerId0;
            case 1: return room.PlayerId1;
            case 2: return room.PlayerId2;
            case 3: return room.PlayerId3;
            // Indexes outside 0 to 3 give 0.
            default: return 0;
        }
    }
    #endregion
}
