// Stand-in for Unity.Collections' FixedString64Bytes: an unmanaged value holding up to 61 UTF-8 bytes.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    /// <summary>62 bytes stored inline (61 of text plus room for a terminator, as the real layout).</summary>
    [InlineArray(62)]
    public struct FixedBytes62
    {
        private byte _element0;
    }

    [Serializable]
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>, IComparable<FixedString64Bytes>
    {
        public const int UTF8MaxLengthInBytes = 61;

        private ushort utf8LengthInBytes;
        private FixedBytes62 bytes;

        public FixedString64Bytes(string source)
        {
            utf8LengthInBytes = 0;
            bytes = default;
            byte[] utf8 = Encoding.UTF8.GetBytes(source ?? "");
            // Text over 61 UTF-8 bytes always throws in this stub, whereas Unity's constructor
            // throws only when collection checks are enabled and otherwise keeps the text
            // truncated to capacity.
            if (utf8.Length > UTF8MaxLengthInBytes)
                throw new ArgumentException(
                    $"Conversion of \"{source}\" to FixedString64Bytes would truncate: it takes {utf8.Length} UTF-8 bytes and the capacity is {UTF8MaxLengthInBytes}.");
            Span<byte> span = bytes;
            utf8.AsSpan().CopyTo(span);
            utf8LengthInBytes = (ushort)utf8.Length;
        }

        public static implicit operator FixedString64Bytes(string b) => new FixedString64Bytes(b);

        /// <summary>Length of the text in UTF-8 bytes.</summary>
        public int Length => utf8LengthInBytes;

        public bool IsEmpty => utf8LengthInBytes == 0;

        [UnscopedRef]
        private ReadOnlySpan<byte> Used()
        {
            ReadOnlySpan<byte> span = bytes;
            return span.Slice(0, utf8LengthInBytes);
        }

        public override string ToString() => Encoding.UTF8.GetString(Used());

        public bool Equals(FixedString64Bytes other) => Used().SequenceEqual(other.Used());

        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);

        public override int GetHashCode()
        {
            var h = new HashCode();
            h.AddBytes(Used());
            return h.ToHashCode();
        }

        public int CompareTo(FixedString64Bytes other) => Used().SequenceCompareTo(other.Used());

        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);
    }
}
