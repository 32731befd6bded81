using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Data;
using Agilent.Physics.Data.MsgData;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.Physics.Interfaces;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Reporting;
using Agilent.Physics.RFModel;
using Agilent.SAPhysics.AbortHandling;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.DspInterfaces;
using Agilent.SAPhysics.ExtLO;
using Agilent.SAPhysics.ExtMixerGainModel;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.SAPhysics.Interface;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces.Digital;
using Agilent.SAPhysics.Interfaces.Instrument;
using Agilent.SAPhysics.Interfaces.Mixers;
using Agilent.SAPhysics.Reporting;
using Agilent.SAPhysics.SaDSP;
using Agilent.SAPhysics.SweepSetup;
using Agilent.Physics.Abstractions;

using BlockMemoryManager;
using HADS.MeasHWLogical;
using Measurements;
using Agilent.Physics;

namespace HADS.SigAcq {
    /// <summary>
    /// Memory controller used by the B2Digitizer components - reports back to the
    /// B2BBIQDatacapCapabilities container the number of samples it's able to put
    /// on the bus.
    /// </summary>
    public class B2MemoryController : MemoryController {
        /// <summary>
        /// Stays null when the hardware manager has no container of this type under that name.
        /// Setup then skips updating the limits.
        /// </summary>
        private SacqB2BBIQCapabilitiesContainer m_B2Capabilities;

        public override void Bind(HardwareManager hwMgr) {
            base.Bind(hwMgr);

            m_B2Capabilities = hwMgr.GetHardware("SacqBBIQCapabilitiesContainer") as SacqB2BBIQCapabilitiesContainer;
        }

        /// <summary>
        /// Must be called after available memory re-established
        /// </summary>
        public override void SetupMemoryController() {
            // The base setup runs first so that AvailableMemoryInMegaBytes reflects the
            // re-established memory before the limits are derived from it.
            base.SetupMemoryController();

            if (m_B2Capabilities != null) {
                // Sixteen bytes of memory are counted per capture sample. For example, 1024 MB
                // gives 1024 / 16 * OneMegaByte samples. The integer division runs before the
                // multiply, so any remainder below 16 MB is dropped.
                m_B2Capabilities.MaxCaptureSamples = (uint)(AvailableMemoryInMegaBytes / 16 * OneMegaByte); // 8 IQ 16-bit words
                m_B2Capabilities.MinCaptureSamples = 64;
            }
        }
    }
}
