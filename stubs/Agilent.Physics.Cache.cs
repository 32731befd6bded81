// Stand-in for the host framework: the types of namespace Agilent.Physics.Cache that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Cache
{
    public partial class LruCache<T1, T2>
    {
        public LruCache(int arg0) { }
        public T2 Get(T1 arg0) { return default; }
        public void Add(T1 key, T2 settings) { }
        public void Clear() { }
        public LruCache() { }
    }

}
