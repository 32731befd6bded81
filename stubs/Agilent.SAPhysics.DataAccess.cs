// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.DataAccess that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.DataAccess
{
    /// <summary>A cal file of DDS spur rows by index.</summary>
    public partial class DDSLOSpurDataCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, DDSLOSpurDataChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new DDSLOSpurDataChangedEventArgs { Index = index, Value = value });
            }
        }
        protected override global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow value) { WriteColumns(row, value); }
    }
    public partial class DDSLOSpurDataChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public global::Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow Value { get; set; }
    }

}
