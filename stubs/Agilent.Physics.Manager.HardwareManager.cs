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
    public partial class Arb
    {
        public global::Agilent.Physics.Manager.HardwareManager.DramSegmentList DramSegmentList { get; set; }
        public global::Agilent.Physics.Manager.HardwareManager.BlockRamSegmentList BlockRamSegmentList { get; set; }
        public void PackBlockRam() { }
        public void PackDram() { }
        public void SetMemory(global::Agilent.Common.MemoryManager.MemorySegment memorySegment, int arg1, global::System.ArraySegment<int> arbData) { }
    }
    public partial class BlockRamSegmentList
    {
        public ulong FreeSpace { get; set; }
        public uint MaxFreeBlock { get; set; }
        public void Add(global::Agilent.Common.MemoryManager.MemorySegment memorySegment) { }
        public void Clear() { }
    }
    public partial class DramSegmentList
    {
        public ulong FreeSpace { get; set; }
        public uint MaxFreeBlock { get; set; }
        public void Add(global::Agilent.Common.MemoryManager.MemorySegment memorySegment) { }
        public void Clear() { }
    }

}
