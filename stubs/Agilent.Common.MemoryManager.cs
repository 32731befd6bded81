// Stand-in for the host framework: the types of namespace Agilent.Common.MemoryManager that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Common.MemoryManager
{
    /// <summary>A segment of a pooled array: Count elements from InnerLowerBound of the inner array.</summary>
    public partial class ArraySegmentEx<T>
    {
        private T[] m_Array;
        public ArraySegmentEx(T[] array, int lowerBound, int count) { m_Array = array; InnerLowerBound = lowerBound; Count = count; Length = count; }
        public int Length { get; set; }
        public T this[int index] { get => m_Array[InnerLowerBound + index]; set { m_Array[InnerLowerBound + index] = value; } }
        public int Count { get; set; }
        public T[] InnerArray() { return m_Array; }
        public int InnerLowerBound { get; set; }
        /// <summary>The most elements the segment can hold: the inner array from InnerLowerBound.</summary>
        public uint MaxLength { get { return (uint)(m_Array.Length - InnerLowerBound); } }
        /// <summary>Sets the count of elements in use (at most MaxLength).</summary>
        public void Resize(int count) { Length = count; Count = count; }
    }
}
