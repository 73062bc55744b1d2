/*
 * Holds the data passed around for rooms: a plain serializable player record, and a room snapshot
 * that Netcode serializes as a value type. The snapshot keeps up to four player ids in separate
 * ulong fields, and CurrentPlayers says how many of these slots are filled.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Collections;

[Serializable]
public class NetworkPlayerData
{
    public ulong ClientId;
    public string PlayerName;
    public List<int> DeckCardIds;

    /// <summary>
    /// With the parameterless constructor DeckCardIds stays null; only the other constructor
    /// creates an empty list.
    /// </summary>
    public NetworkPlayerData() { }

    public NetworkPlayerData(ulong clientId, string name)
    {
        ClientId = clientId;
        PlayerName = name;
        DeckCardIds = new List<int>();
    }
}

public struct RoomInfoSnapshot : INetworkSerializable, IEquatable<RoomInfoSnapshot>
{
    public FixedString64Bytes RoomId;
    public ulong CreatorId;
    public int CurrentPlayers;
    public ulong PlayerId0;
    public ulong PlayerId1;
    public ulong PlayerId2;
    public ulong PlayerId3;

    /// <summary>
    /// The same method both reads and writes, so this field order defines the wire layout on both
    /// sides.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref RoomId);
        serializer.SerializeValue(ref CreatorId);
        serializer.SerializeValue(ref CurrentPlayers);
        serializer.SerializeValue(ref PlayerId0);
        serializer.SerializeValue(ref PlayerId1);
        serializer.SerializeValue(ref PlayerId2);
        serializer.SerializeValue(ref PlayerId3);
    }

    /// <summary>
    /// Compares every field, the room id included; == and != delegate here.
    /// </summary>
    public bool Equals(RoomInfoSnapshot other)
    {
        return RoomId.Equals(other.RoomId) &&
               CreatorId == other.CreatorId &&
               CurrentPlayers == other.CurrentPlayers &&
               PlayerId0 == other.PlayerId0 &&
               PlayerId1 == other.PlayerId1 &&
               PlayerId2 == other.PlayerId2 &&
               PlayerId3 == other.PlayerId3;
    }

    public override bool Equals(object obj)
    {
        return obj is RoomInfoSnapshot other && Equals(other);
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(RoomId, CreatorId, CurrentPlayers, PlayerId0, PlayerId1, PlayerId2, PlayerId3);
    }

    public static bool operator ==(RoomInfoSnapshot left, RoomInfoSnapshot right) => left.Equals(right);
    public static bool operator !=(RoomInfoSnapshot left, RoomInfoSnapshot right) => !left.Equals(right);
}
