/*
 * Pairs a seat number with that seat's hand size in a small Netcode-serializable struct. Both ints
 * are written and read in the same order.
 */
using Unity.Netcode;

[System.Serializable]
public struct NetworkHandCountData : INetworkSerializable
{
    public int seatId;
    public int handCount;

    public NetworkHandCountData(int seatId, int handCount)
    {
        this.seatId = seatId;
        this.handCount = handCount;
    }

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref seatId);
        serializer.SerializeValue(ref handCount);
    }
}
