/*
 * Defines the contract for a PCIe hot-plug watcher: subclasses implement Monitor and the
 * properties that describe an event. FireNotify calls the delegate held in m_NotifyDelegate with
 * the monitor itself as the argument, so the callback reads the event details from that same
 * object.
 */
using System;

namespace HADS
{
    public abstract class PcieHotPlugMonitor : LogicalMeasHW
    {

        /// <summary>
        /// Enumerates the interface into disk enumerator we are monitoring for hotplug events.
        /// </summary>
        public enum EnumeratorType
        {
            Pci = 0,
            PciNTB = 1
        }

        protected NotifyDelegate m_NotifyDelegate;
        
        public abstract void Monitor(NotifyDelegate delegateIn);

        #region Abstract Properties
        public abstract string Action { get; }
        public abstract string SubsystemVendor { get; }
        public abstract string SubsystemDevice { get; }
        public abstract string Class { get; }
        public abstract string Vendor { get; }
        public abstract string Device { get; }
        public abstract EnumeratorType Enumerator { get; }
        #endregion
        public delegate void NotifyDelegate(PcieHotPlugMonitor who);

        /// <summary>
        /// m_NotifyDelegate must be set before this runs, because invoking a null delegate throws
        /// NullReferenceException.
        /// </summary>
        protected void FireNotify()
        {
            m_NotifyDelegate(this);
        }
    }
}
