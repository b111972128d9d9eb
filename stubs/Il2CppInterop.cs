// Stand-in for Il2CppInterop.Runtime.dll, which this machine lacks: the wrappers of native
// objects and the arrays that the game's generated assemblies hand out, here over managed ones.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    // A call hands out a wrapper of the type that it names, not of the object's own type, so a
    // type test on it sees only that type and TryCast reaches the rest. Here the native object is
    // the first managed object made for it, its own wrapper; any other wrapper points at it.
    public class Il2CppObjectBase
    {
        internal Il2CppObjectBase pointer;
        internal Il2CppObjectBase Pointer => pointer ?? this;

        public T TryCast<T>() where T : Il2CppObjectBase => Pointer as T;
    }
}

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
