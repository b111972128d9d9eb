// Stand-in for Il2CppInterop.Runtime.dll, which this machine lacks: the arrays that the game's
// generated assemblies hand out, here over a plain managed array.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        internal readonly T[] array;

        public Il2CppArrayBase(T[] array)
        {
            this.array = array;
        }

        public int Length => array.Length;

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
        public Il2CppStructArray(T[] array) : base(array) { }
    }
}
