// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.IQPairs that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.IQPairs
{
    public partial class CurrentStateTable
    {
        public void Add(string arg0, object arg1) { }
    }
    public partial class FeldsparHardbopContext
    {
        public int Channel { get; set; }
        public string ClassName { get; set; }
        public string InstanceName { get; set; }
        public FeldsparHardbopContext(string arg0) { }
        public bool IsProperty { get; set; }
        public string PropertyName { get; set; }
        public object State { get; set; }
        public static global::Agilent.SAPhysics.IQPairs.StateType StateType { get; set; }
        public FeldsparHardbopContext() { }
    }
    public partial class FeldsparHardbopControl
    {
        public bool IsSubscribed(object onCaptureDataSamples) { return default; }
        public void ClearCurrentState() { }
        public void ClearNewState() { }
        public global::Agilent.SAPhysics.IQPairs.CurrentStateTable CurrentStateTable { get; set; }
        public global::Agilent.SAPhysics.IQPairs.NewStateTable NewStateTable { get; set; }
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
        public partial class RegisterAddressValueSpec
        {
            public bool RegisterWrite { get; set; }
            public object Value { get; set; }
            public object Address { get; set; }
        }
    }
    public partial class FeldsparHardbopControlDataBuffer
    {
        public int Length { get; set; }
    }
    public partial class NewStateTable
    {
        public global::System.Collections.IDictionaryEnumerator GetEnumerator() { return default; }
    }
    public enum PreFilterEnable { Off, On, Enabled }
    public partial class StateType
    {
        public object SETTABLE { get; set; }
    }

}
