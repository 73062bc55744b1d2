/*
 * Keeps the server's list of rooms and the clients' cached copy of that list in step, using
 * Netcode server and client RPCs. Clients call the ServerRpc methods to create, join, leave,
 * matchmake or start a game. The server changes `_rooms`, then pushes the whole list to all
 * clients, or to one client, in batches of four through `SyncRoomListClientRpc`. Each client
 * rebuilds `RoomManager.LocalRoomCache` from those batches. Players fill slots 0 to
 * `CurrentPlayers - 1` with no gaps, so the next free slot is always `CurrentPlayers`, and a
 * leaving player's slot is closed up by shifting later slots down.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// 房间系统 RPC 处理器
/// 将房间/匹配相关的 RPC 方法放在 NetworkBehaviour 中处理
/// </summary>
public class RoomRpcHandler : NetworkBehaviour
{
    /// <summary>
    /// Cap on players per room, checked on join and in matchmaking. The snapshot only holds four
    /// player slots, so values above 4 can still end with `SetPlayerId` writing nothing for slot 4
    /// or higher while `CurrentPlayers` is still incremented.
    /// </summary>
    [Header("Room Settings")]
    public int maxPlayersPerRoom = 4;
    
    // 服务端维护的房间数据（使用 List，支持可变数量）
    private List<RoomInfoSnapshot> _rooms = new List<RoomInfoSnapshot>();
    
    // 事件
    public static event Action OnHandlerReady;
    
    /// <summary>
    /// Runs on every peer when the object spawns; only the server side resets rooms and listens for
    /// disconnects, but every peer registers itself with `RoomManager` and raises `OnHandlerReady`.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        if (IsServer || IsHost)
        {
            // The server starts each network session with no rooms.
            _rooms.Clear();
            // Lets a dropped client be removed from rooms just as if it had called
            // `LeaveRoomServerRpc`.
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
            Debug.Log("[RoomRpcHandler] 服务端已就绪");
        }
        
        // 注册到 RoomManager
        if (RoomManager.Instance != null)
        {
            // `RoomManager` reaches these RPCs through this reference, so it must already exist
            // when this object spawns, or it is never set.
            RoomManager.Instance.RpcHandler = this;
        }
        
        OnHandlerReady?.Invoke();
    }
    
    public override void OnNetworkDespawn()
    {
        if (NetworkManager.Singleton != null)
        {
            // Unsubscribes the handler added at spawn so a despawned object is not called on later
            // disconnects.
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
        }
    }
    
    private void OnClientDisconnect(ulong clientId)
    {
        if (!IsServer && !IsHost) return;
        
        // Removing the player can dissolve a whole room if they created it, so the full list is
        // sent out again afterwards.
        RemovePlayerFromAllRooms(clientId);
        SyncRoomListToAll();
    }
    
    // ==================== 创建房间 ====================
    
    [ServerRpc(RequireOwnership = false)]
    public void CreateRoomServerRpc(string roomName, ServerRpcParams rpcParams = default)
    {
        // Returns early if the network has stopped before the RPC is processed.
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        Debug.Log($"[RoomRpcHandler] CreateRoomServerRpc called: roomName='{roomName}', IsServer={IsServer}, IsHost={IsHost}");
        if (!IsServer && !IsHost) return;
        
        // The sender id comes from Netcode, not from the caller's arguments, so a client can only
        // create a room for itself.
        ulong senderId = rpcParams.Receive.SenderClientId;
        
        // 检查玩家是否已在房间
        if (FindPlayerRoom(senderId) >= 0) return;
        
        // 检查房间名是否重复
        foreach (var room in _rooms)
        {
            // Room names double as ids, so a repeated name is ignored without any reply to the
            // client.
            if (room.RoomId.ToString() == roomName) return;
        }
        
        // 创建房间（所有字段直接初始化）
        RoomInfoSnapshot newRoom = new RoomInfoSnapshot
        {
            RoomId = roomName,
            CreatorId = senderId,
            CurrentPlayers = 1,
            PlayerId0 = senderId,
            PlayerId1 = 0,
            PlayerId2 = 0,
            PlayerId3 = 0
        };
        // The creator takes slot 0, and `CurrentPlayers = 1` makes slot 1 the next free one.
        _rooms.Add(newRoom);
        
        Debug.Log($"[RoomRpcHandler] 房间创建: {roomName}, Creator={senderId}");
        SyncRoomListToAll();
    }
    
    // ==================== 加入房间 ====================
    
    [ServerRpc(RequireOwnership = false)]
    public void JoinRoomServerRpc(string roomId, ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        if (!IsServer && !IsHost) return;
        
        ulong senderId = rpcParams.Receive.SenderClientId;
        
        // 检查玩家是否已在房间
        if (FindPlayerRoom(senderId) >= 0) return;
        
        // 查找房间
        for (int i = 0; i < _rooms.Count; i++)
        {
            RoomInfoSnapshot room = _rooms[i];
            // Matches by name through `ToString`, since `RoomId` is held as a fixed string and
            // `roomId` arrives as a managed string.
            if (room.RoomId.ToString() != roomId) continue;
            
            // 检查房间是否已满
            if (room.CurrentPlayers >= maxPlayersPerRoom) return;
            
            // 查找空槽位
            int slot = FindEmptySlot(room);
            // With `CurrentPlayers` already below the cap, `FindEmptySlot` returns that count, so
            // this only fails if the cap check above changes.
            if (slot < 0) return;
            
            // 分配槽位
            SetPlayerId(ref room, slot, senderId);
            // Slot first, then count, so a room with 2 players puts the new one in slot 2 and
            // becomes 3.
            room.CurrentPlayers++;
            // Stores the updated entry back at index i; without this the new slot and count would
            // not be kept in `_rooms`.
            _rooms[i] = room;
            
            Debug.Log($"[RoomRpcHandler] 玩家 {senderId} 加入房间 {roomId}");
            SyncRoomListToAll();
            return;
        }
    }
    
    // ==================== 离开房间 ====================
    
    [ServerRpc(RequireOwnership = false)]
    public void LeaveRoomServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        if (!IsServer && !IsHost) return;
        
        ulong senderId = rpcParams.Receive.SenderClientId;
        RemovePlayerFromAllRooms(senderId);
        SyncRoomListToAll();
    }
    
    // ==================== 请求房间列表 ====================
    
    [ServerRpc(RequireOwnership = false)]
    public void RequestRoomListServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        // Answers only the asking client, so that it can fill its cache without resending the list
        // to everyone.
        SyncRoomListToClient(rpcParams.Receive.SenderClientId);
    }

    // ==================== 开始游戏 ====================

    [ServerRpc(RequireOwnership = false)]
    public void StartGameServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (!IsServer && !IsHost) return;

        ulong senderId = rpcParams.Receive.SenderClientId;

        // 查找房主所在的房间
        for (int i = 0; i < _rooms.Count; i++)
        {
            RoomInfoSnapshot room = _rooms[i];
            // Only the room whose `CreatorId` is the sender can be started, so only a creator can
            // start a game, and only their own room.
            if (room.CreatorId != senderId) continue;

            // 检查玩家数
            if (room.CurrentPlayers != 2 && room.CurrentPlayers != 4)
            {
                // A game starts only with exactly 2 or 4 players; 1 or 3 leave the room waiting,
                // with no reply.
                return;
            }

            Debug.Log($"[RoomRpcHandler] 房主 {senderId} 开始游戏");

            // 通知所有客户端游戏开始
            NotifyGameStartClientRpc(room.RoomId.ToString());

            // 通过 RoomManager 触发游戏开始事件（Host 的本地客户端已由上面的 ClientRpc 触发）
            if (RoomManager.Instance != null && !IsClient)
            {
                // A dedicated server has no local client to receive the ClientRpc, so it raises
                // the start event itself; a host already got it through the RPC.
                RoomManager.Instance.InvokeGameStart(new List<NetworkPlayerData>(), room.RoomId.ToString());
            }

            // 通知 DedicatedServerManager 也适用
            if (DedicatedServerManager.Instance != null)
            {
                // Passes an empty player list and the room name, the same as the other start calls
                // in this method.
                DedicatedServerManager.OnGameStartStatic(new List<NetworkPlayerData>(), room.RoomId.ToString());
            }

            return;
        }
    }
    
    // ==================== 匹配相关 RPC ====================
    
    [ServerRpc(RequireOwnership = false)]
    public void StartMatchmakingServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        if (!IsServer && !IsHost) return;
        
        ulong senderId = rpcParams.Receive.SenderClientId;
        
        // 检查玩家是否已在房间
        if (FindPlayerRoom(senderId) >= 0) return;
        
        // 查找可加入的房间
        for (int i = 0; i < _rooms.Count; i++)
        {
            RoomInfoSnapshot room = _rooms[i];
            // Takes the first room in list order that is under the cap, with no check on its name
            // or creator.
            if (room.CurrentPlayers >= maxPlayersPerRoom) continue;
            
            int slot = FindEmptySlot(room);
            if (slot < 0) continue;
            
            SetPlayerId(ref room, slot, senderId);
            room.CurrentPlayers++;
            // Stores the updated entry back at index i; if no room has space the player is left
            // out of all rooms and nothing is sent.
            _rooms[i] = room;
            
            SyncRoomListToAll();
            return;
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void LeaveMatchmakingServerRpc(ServerRpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
    }
    
    // ==================== 客户端 RPC 通知 ====================
    
    [ClientRpc]
    private void NotifyGameStartClientRpc(string roomId)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        
        if (RoomManager.Instance != null)
        {
            RoomManager.Instance.InvokeGameStart(new List<NetworkPlayerData>(), roomId);
        }
    }
    
    /// <summary>
    /// Carries up to four rooms as flat fields, seven per room. `offset` is the index of the first
    /// room in this batch and `count` is the server's total, so a room at position k is real only
    /// when `count &gt; offset + k`.
    /// </summary>
    [ClientRpc]
    private void SyncRoomListClientRpc(int offset, int count,
        FixedString64Bytes id0, ulong creator0, int players0,
        ulong p0_0, ulong p0_1, ulong p0_2, ulong p0_3,
        FixedString64Bytes id1, ulong creator1, int players1,
        ulong p1_0, ulong p1_1, ulong p1_2, ulong p1_3,
        FixedString64Bytes id2, ulong creator2, int players2,
        ulong p2_0, ulong p2_1, ulong p2_2, ulong p2_3,
        FixedString64Bytes id3, ulong creator3, int players3,
        ulong p3_0, ulong p3_1, ulong p3_2, ulong p3_3, ClientRpcParams clientRpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (clientRpcParams.Send.TargetClientIds != null && !System.Linq.Enumerable.Contains(clientRpcParams.Send.TargetClientIds, NetworkManager.LocalClientId)) return;
        
        Debug.Log($"[RoomRpcHandler] SyncRoomListClientRpc received: count={count}, IsServer={IsServer}, IsHost={IsHost}");
        
        if (RoomManager.Instance == null) return;
        
        List<RoomInfoSnapshot> rooms = RoomManager.Instance.LocalRoomCache;
        // The first batch clears the cache; later batches add to it, so they must arrive in order
        // after batch 0.
        if (offset == 0) rooms.Clear(); // 每批最多 4 个房间，第一批清空缓存
        
        // A batch of padding rooms (id default, counts 0) is skipped by these checks. For example,
        // 6 rooms give batch 0 with rooms 0–3 and batch 4 with rooms 4 and 5, where the checks for
        // offsets 6 and 7 fail.
        if (count > offset)
        {
            rooms.Add(new RoomInfoSnapshot
            {
                RoomId = id0, CreatorId = creator0, CurrentPlayers = players0,
                PlayerId0 = p0_0, PlayerId1 = p0_1, PlayerId2 = p0_2, PlayerId3 = p0_3
            });
        }
        if (count > offset + 1)
        {
            rooms.Add(new RoomInfoSnapshot
            {
                RoomId = id1, CreatorId = creator1, CurrentPlayers = players1,
                PlayerId0 = p1_0, PlayerId1 = p1_1, PlayerId2 = p1_2, PlayerId3 = p1_3
            });
        }
        if (count > offset + 2)
        {
            rooms.Add(new RoomInfoSnapshot
            {
                RoomId = id2, CreatorId = creator2, CurrentPlayers = players2,
                PlayerId0 = p2_0, PlayerId1 = p2_1, PlayerId2 = p2_2, PlayerId3 = p2_3
            });
        }
        if (count > offset + 3)
        {
            rooms.Add(new RoomInfoSnapshot
            {
                RoomId = id3, CreatorId = creator3, CurrentPlayers = players3,
                PlayerId0 = p3_0, PlayerId1 = p3_1, PlayerId2 = p3_2, PlayerId3 = p3_3
            });
        }
        
        RoomManager.Instance.InvokeRoomListUpdated();
    }
    
    // ==================== 辅助方法 ====================
    
    private void SyncRoomListToAll()
    {
        Debug.Log($"[RoomRpcHandler] SyncRoomListToAll: _rooms.Count={_rooms.Count}");
        SyncRoomListInBatches(default);
    }
    
    private void SyncRoomListToClient(ulong clientId)
    {
        SyncRoomListInBatches(new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { clientId } } });
    }
    
    /// <summary>每批最多 4 个房间；没有房间时也发一批，让客户端清空列表</summary>
    private void SyncRoomListInBatches(ClientRpcParams clientRpcParams)
    {
        // The `o == 0` test makes zero rooms still send one batch with count 0, so clients clear
        // their cache; with 5 rooms, o takes 0 and 4.
        for (int o = 0; o == 0 || o < _rooms.Count; o += 4)
        {
            SyncRoomListClientRpc(
                o, _rooms.Count,
                GetRoomId(o), GetCreatorId(o), GetPlayers(o),
                GetPid(o, 0), GetPid(o, 1), GetPid(o, 2), GetPid(o, 3),
                GetRoomId(o + 1), GetCreatorId(o + 1), GetPlayers(o + 1),
                GetPid(o + 1, 0), GetPid(o + 1, 1), GetPid(o + 1, 2), GetPid(o + 1, 3),
                GetRoomId(o + 2), GetCreatorId(o + 2), GetPlayers(o + 2),
                GetPid(o + 2, 0), GetPid(o + 2, 1), GetPid(o + 2, 2), GetPid(o + 2, 3),
                GetRoomId(o + 3), GetCreatorId(o + 3), GetPlayers(o + 3),
                GetPid(o + 3, 0), GetPid(o + 3, 1), GetPid(o + 3, 2), GetPid(o + 3, 3),
                clientRpcParams);
        }
    }
    
    /// <summary>
    /// These getters turn indexes past the end into defaults, so the last batch can be padded out
    /// to four rooms.
    /// </summary>
    private FixedString64Bytes GetRoomId(int i) => i < _rooms.Count ? _rooms[i].RoomId : default;
    private ulong GetCreatorId(int i) => i < _rooms.Count ? _rooms[i].CreatorId : 0;
    private int GetPlayers(int i) => i < _rooms.Count ? _rooms[i].CurrentPlayers : 0;
    
    private ulong GetPid(int roomIdx, int slotIdx)
    {
        if (roomIdx >= _rooms.Count) return 0;
        var room = _rooms[roomIdx];
        switch (slotIdx)
        {
            case 0: return room.PlayerId0;
            case 1: return room.PlayerId1;
            case 2: return room.PlayerId2;
            case 3: return room.PlayerId3;
            default: return 0;
        }
    }

    private int FindPlayerRoom(ulong playerId)
    {
        for (int i = 0; i < _rooms.Count; i++)
        {
            var room = _rooms[i];
            // Only filled slots are checked, so the 0 held in empty slots never matches a player.
            for (int s = 0; s < room.CurrentPlayers; s++)
            {
                if (GetPlayerId(room, s) == playerId) return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Slots are kept packed, so the next free slot is the current count; a full room gives -1.
    /// </summary>
    private int FindEmptySlot(RoomInfoSnapshot room)
    {
        if (room.CurrentPlayers >= maxPlayersPerRoom) return -1;
        return room.CurrentPlayers;
    }

    private ulong GetPlayerId(RoomInfoSnapshot room, int index)
    {
        switch (index)
        {
            case 0: return room.PlayerId0;
            case 1: return room.PlayerId1;
            case 2: return room.PlayerId2;
            case 3: return room.PlayerId3;
            default: return 0;
        }
    }
    
    /// <summary>
    /// Any index outside 0–3 is ignored, leaving the room unchanged.
    /// </summary>
    private void SetPlayerId(ref RoomInfoSnapshot room, int index, ulong playerId)
    {
        switch (index)
        {
            case 0: room.PlayerId0 = playerId; break;
            case 1: room.PlayerId1 = playerId; break;
            case 2: room.PlayerId2 = playerId; break;
            case 3: room.PlayerId3 = playerId; break;
        }
    }

    private void RemovePlayerFromAllRooms(ulong playerId)
    {
        // Walks backwards so that `RemoveAt` does not shift rooms that are still to be checked.
        for (int i = _rooms.Count - 1; i >= 0; i--)
        {
            var room = _rooms[i];
            
            // 房主离开则解散房间
            if (room.CreatorId == playerId)
            {
                // When the creator leaves, the whole room is removed, together with every other
                // player in it.
                _rooms.RemoveAt(i);
                continue;
            }

            // 查找并移除玩家
            bool found = false;
            // Stops at the first match, so a player is removed from a room at most once.
            for (int j = 0; j < room.CurrentPlayers; j++)
            {
                if (GetPlayerId(room, j) == playerId)
                {
                    found = true;
                    // 压缩数组：将后面的槽位往前移
                    for (int k = j; k < room.CurrentPlayers - 1; k++)
                    {
                        SetPlayerId(ref room, k, GetPlayerId(room, k + 1));
                    }
                    // Closes the gap: with [A, B, C] and B leaving, C moves to slot 1, slot 2 is
                    // set to 0 and the count becomes 2.
                    SetPlayerId(ref room, room.CurrentPlayers - 1, 0);
                    room.CurrentPlayers--;
                    break;
                }
            }

            if (found)
                _rooms[i] = room;
        }
    }
}
