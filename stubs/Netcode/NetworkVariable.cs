// Stand-in for Unity.Netcode's NetworkVariable<T> and NetworkList<T>: replicated state held in this process,
// raising OnValueChanged / OnListChanged synchronously on each change.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    [Serializable]
    public abstract class NetworkVariableBase : IDisposable
    {
        public readonly NetworkVariableReadPermission ReadPerm;
        public readonly NetworkVariableWritePermission WritePerm;

        /// <summary>The NetworkBehaviour whose field holds this variable, bound when that behaviour spawns.</summary>
        [NonSerialized] internal NetworkBehaviour m_NetworkBehaviour;

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
                                      NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public NetworkBehaviour GetBehaviour() => m_NetworkBehaviour;

        /// <summary>
        /// A new variable as a freshly loaded copy of the declaring object would hold it (its initial value, no
        /// subscribers). Used when a spawning behaviour finds the same instance already bound to another one.
        /// </summary>
        internal abstract NetworkVariableBase CreateFreshCopy();

        public virtual void Dispose() { }
    }

    [Serializable]
    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Invoked inside the Value setter, after the new value is stored, when the value changed.</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T m_InternalValue;
        private readonly T m_InitialValue;

        public NetworkVariable(T value = default,
                               NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
                               NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            m_InternalValue = value;
            m_InitialValue = value;
        }

        public virtual T Value
        {
            get => m_InternalValue;
            // Write permission is never checked here, so any caller may set Value, unlike Netcode,
            // which throws when a client without write permission sets it.
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_InternalValue, value)) return;
                T previous = m_InternalValue;
                m_InternalValue = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }

        internal override NetworkVariableBase CreateFreshCopy() => new NetworkVariable<T>(m_InitialValue, ReadPerm, WritePerm);
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte { Add, Insert, Remove, RemoveAt, Value, Clear, Full }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        /// <summary>Raised synchronously after each change.</summary>
        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> m_List = new List<T>();
        private readonly T[] m_InitialValues;

        public NetworkList() : this(null) { }

        public NetworkList(IEnumerable<T> values = default,
                           NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
                           NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            if (values != null) m_List.AddRange(values);
            m_InitialValues = m_List.ToArray();
        }

        public int Count => m_List.Count;

        public T this[int index]
        {
            get => m_List[index];
            set
            {
                T previous = m_List[index];
                if (previous.Equals(value)) return;
                m_List[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, value, index, previous);
            }
        }

        public void Add(T item)
        {
            m_List.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, item, m_List.Count - 1);
        }

        public void Insert(int index, T item)
        {
            m_List.Insert(index, item);
            Raise(NetworkListEvent<T>.EventType.Insert, item, index);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            m_List.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, item, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T removed = m_List[index];
            m_List.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, removed, index);
        }

        public void Clear()
        {
            m_List.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, default, 0);
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public int IndexOf(T item)
        {
            for (int i = 0; i < m_List.Count; i++)
                if (m_List[i].Equals(item)) return i;
            return -1;
        }

        public IEnumerator<T> GetEnumerator() => m_List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(NetworkListEvent<T>.EventType type, T value, int index, T previous = default)
        {
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Value = value, Index = index, PreviousValue = previous });
        }

        internal override NetworkVariableBase CreateFreshCopy() => new NetworkList<T>(m_InitialValues, ReadPerm, WritePerm);
    }
}
