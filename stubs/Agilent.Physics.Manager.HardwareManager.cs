// Stand-in for the host framework: the types of namespace Agilent.Physics.Manager.HardwareManager that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Manager.HardwareManager
{
    public partial class AbusAddress
    {
        public static ushort AlcLoopIntegrator { get; set; }
    }
    public partial class AbusSelect
    {
        public static int RFPP1 { get; set; }
    }
    /// <summary>
    /// A source channel's ARB: its sequence list and its two sample memories, the block RAM and the
    /// DRAM. SetMemory keeps the samples written into a segment (see MemorySegment.Samples).
    /// </summary>
    public partial class Arb
    {
        /// <summary>Block RAM samples (the CW and modulation tables are short).</summary>
        public const uint BlockRamSamples = 4096;
        /// <summary>DRAM samples: 2 GB of 8-byte samples.</summary>
        public const uint DramSamples = 0x10000000;
        public global::Agilent.Physics.SequenceList SequenceList { get; } = new global::Agilent.Physics.SequenceList();
        public global::Agilent.Physics.Manager.HardwareManager.DramSegmentList DramSegmentList { get; } = new global::Agilent.Physics.Manager.HardwareManager.DramSegmentList(DramSamples);
        public global::Agilent.Physics.Manager.HardwareManager.BlockRamSegmentList BlockRamSegmentList { get; } = new global::Agilent.Physics.Manager.HardwareManager.BlockRamSegmentList(BlockRamSamples);
        public void PackBlockRam() { BlockRamSegmentList.Pack(); }
        public void PackDram() { DramSegmentList.Pack(); }
        /// <summary>Writes the words (two per sample) into the segment from the sample offset.</summary>
        public void SetMemory(global::Agilent.CommonBaseband.HWControl.MemorySegment memorySegment, int sampleOffset, global::System.ArraySegment<int> arbData)
        {
            global::System.Array.Copy(arbData.Array, arbData.Offset, memorySegment.Samples, sampleOffset * 2, arbData.Count);
        }
    }
    /// <summary>
    /// The segments placed in one ARB memory of Capacity samples. Add places a segment at the
    /// first free gap that holds it; FreeSpace is what no segment uses, MaxFreeBlock the largest
    /// gap; Pack moves the segments together so that the free space is one gap.
    /// </summary>
    public partial class ArbSegmentList
    {
        private readonly global::System.Collections.Generic.List<global::Agilent.CommonBaseband.HWControl.MemorySegment> m_Segments = new global::System.Collections.Generic.List<global::Agilent.CommonBaseband.HWControl.MemorySegment>();
        public ArbSegmentList(uint capacity) { Capacity = capacity; }
        public uint Capacity { get; }
        public int Count { get { return m_Segments.Count; } }
        public global::Agilent.CommonBaseband.HWControl.MemorySegment this[int index] { get { return m_Segments[index]; } }
        public ulong FreeSpace
        {
            get
            {
                ulong used = 0;
                foreach (var segment in m_Segments)
                    used += segment.Length;
                return Capacity - used;
            }
        }
        public uint MaxFreeBlock
        {
            get
            {
                ulong largest = 0, end = 0;
                foreach (var segment in Ordered())
                {
                    largest = global::System.Math.Max(largest, segment.Address - end);
                    end = segment.Address + segment.Length;
                }
                return (uint)global::System.Math.Max(largest, Capacity - end);
            }
        }
        public void Add(global::Agilent.CommonBaseband.HWControl.MemorySegment memorySegment)
        {
            ulong end = 0;
            foreach (var segment in Ordered())
            {
                if (segment.Address - end >= memorySegment.Length)
                    break;
                end = segment.Address + segment.Length;
            }
            if (end + memorySegment.Length > Capacity)
                throw new global::System.InvalidOperationException("no free block of " + memorySegment.Length + " samples");
            memorySegment.Address = end;
            m_Segments.Add(memorySegment);
        }
        public bool Remove(global::Agilent.CommonBaseband.HWControl.MemorySegment memorySegment) { return m_Segments.Remove(memorySegment); }
        public void Clear() { m_Segments.Clear(); }
        internal void Pack()
        {
            ulong end = 0;
            foreach (var segment in Ordered())
            {
                segment.Address = end;
                end += segment.Length;
            }
        }
        private global::System.Collections.Generic.List<global::Agilent.CommonBaseband.HWControl.MemorySegment> Ordered()
        {
            var ordered = new global::System.Collections.Generic.List<global::Agilent.CommonBaseband.HWControl.MemorySegment>(m_Segments);
            ordered.Sort((a, b) => a.Address.CompareTo(b.Address));
            return ordered;
        }
    }
    public partial class BlockRamSegmentList : global::Agilent.Physics.Manager.HardwareManager.ArbSegmentList
    {
        public BlockRamSegmentList(uint capacity) : base(capacity) { }
    }
    public partial class DramSegmentList : global::Agilent.Physics.Manager.HardwareManager.ArbSegmentList
    {
        public DramSegmentList(uint capacity) : base(capacity) { }
    }

}
