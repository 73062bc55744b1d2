// Stand-in for Unity.Netcode's serialization surface (INetworkSerializable, BufferSerializer, IReaderWriter):
// values never leave this process, so serializing a value leaves it as it is.
using System;
using Unity.Collections;

namespace Unity.Netcode
{
    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    /// <summary>
    /// Reads or writes values through its reader/writer. Nothing here crosses a wire (the session is served in
    /// this process), so no serializer is ever built by the stand-in, and each SerializeValue keeps the value.
    /// </summary>
    public ref struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter m_Implementation;

        public BufferSerializer(TReaderWriter implementation) { m_Implementation = implementation; }

        public bool IsReader => m_Implementation != null && m_Implementation.IsReader;
        public bool IsWriter => m_Implementation != null && m_Implementation.IsWriter;

        public void SerializeValue(ref int value) { }
        public void SerializeValue(ref ulong value) { }
        public void SerializeValue(ref string s, bool oneByteChars = false) { }
        public void SerializeValue(ref FixedString64Bytes value) { }
        public void SerializeValue<TEnum>(ref TEnum value) where TEnum : unmanaged, Enum { }
    }
}
