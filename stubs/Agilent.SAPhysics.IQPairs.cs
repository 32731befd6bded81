// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.IQPairs that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.IQPairs
{
    /// <summary>The current settable state of a receiver, by context text.</summary>
    public partial class CurrentStateTable : global::System.Collections.Hashtable
    {
    }
    /// <summary>
    /// Names one settable value of a receiver: its class, the instance (for filters), the channel and
    /// the property (or a method such as SetCustomFilterTaps). Its text is
    /// "Class.Instance[Channel].Property", with "()" after a method name; two contexts are equal
    /// when they name the same property of the same class.
    /// </summary>
    public partial class FeldsparHardbopContext
    {
        public enum StateType { SETTABLE }
        public int Channel { get; set; }
        public string ClassName { get; set; }
        public string InstanceName { get; set; }
        public FeldsparHardbopContext(string text)
        {
            var m = global::System.Text.RegularExpressions.Regex.Match(text, @"^(\w*)\.(\w*)\[(\d+)\]\.(\w+)(\(\))?$");
            ClassName = m.Groups[1].Value;
            InstanceName = m.Groups[2].Value;
            Channel = m.Success ? int.Parse(m.Groups[3].Value) : 0;
            PropertyName = m.Groups[4].Value;
            IsProperty = !m.Groups[5].Success;
        }
        public bool IsProperty { get; set; } = true;
        public string PropertyName { get; set; }
        public StateType State { get; set; }
        public FeldsparHardbopContext() { }
        public override string ToString() { return ClassName + "." + InstanceName + "[" + Channel + "]." + PropertyName + (IsProperty ? "" : "()"); }
        public override bool Equals(object obj)
        {
            var other = obj as FeldsparHardbopContext;
            return other != null && other.ClassName == ClassName && other.PropertyName == PropertyName;
        }
        public override int GetHashCode() { return ((ClassName ?? "") + "." + PropertyName).GetHashCode(); }
    }
    public partial class FeldsparHardbopControl
    {
        public bool IsSubscribed(object onCaptureDataSamples) { return default; }
        public void ClearCurrentState() { CurrentStateTable.Clear(); }
        public void ClearNewState() { NewStateTable.Clear(); }
        public global::Agilent.SAPhysics.IQPairs.CurrentStateTable CurrentStateTable { get; set; } = new global::Agilent.SAPhysics.IQPairs.CurrentStateTable();
        public global::Agilent.SAPhysics.IQPairs.NewStateTable NewStateTable { get; set; } = new global::Agilent.SAPhysics.IQPairs.NewStateTable();
        public bool DoApply { get; set; }
        public bool CallAgain { get; set; }
        public global::System.Collections.ArrayList RegisterReadWriteAddressValuePairs { get; set; }
        public void OnHardbopEvent(object whichEvent) { }
        public global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControlDataBuffer DataBuffer { get; set; }
        public int ReadChannel { get; set; }
        public partial class HardbopEventType
        {
            public static object OnCaptureDataSamples { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType AutoAttenuationReaction { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB1 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB3 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB5 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB4 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB6 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB7 { get; set; }
            public static object eHB11_DATA { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB11 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB8 { get; set; }
            public static global::Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType eHB10 { get; set; }
            public static object SacqGetData { get; set; }
            public static object IQRetrieval { get; set; }
        }
        /// <summary>A register to read or write between breakpoints: its address and value.</summary>
        public partial struct RegisterAddressValueSpec
        {
            public bool RegisterWrite { get; set; }
            public int Value { get; set; }
            public uint Address { get; set; }
        }
    }
    public partial class FeldsparHardbopControlDataBuffer
    {
        public int Length { get; set; }
    }
    /// <summary>The values to set on a receiver, by context text.</summary>
    public partial class NewStateTable : global::System.Collections.Hashtable
    {
    }
    public enum PreFilterEnable { Off, On, Enabled }

}
