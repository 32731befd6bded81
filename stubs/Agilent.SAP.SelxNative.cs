// Stand-in for the host framework: the types of namespace Agilent.SAP.SelxNative that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAP.SelxNative
{
    /// <summary>One event subscription of a port: who is called for which bits of which device.</summary>
    public partial class Subscription
    {
        public Subscription(global::Agilent.CommonBaseband.HWControl.PortEventDelegate handler, uint device, int mask, object subscriberInfo) { Handler = handler; Device = device; Mask = mask; SubscriberInfo = subscriberInfo; }
        public Subscription() { }
        public global::Agilent.CommonBaseband.HWControl.PortEventDelegate Handler { get; }
        public uint Device { get; }
        public int Mask { get; }
        public object SubscriberInfo { get; }
    }

}
