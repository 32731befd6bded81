/*
 * Reads peak ADC codes for a 14-bit dBFS detector through two hardware latches, and declares
 * field-only holders for several status readouts. The detector's constructor fixes the ADC width
 * and full-scale codes. Bind then attaches both latches to the hardware manager, and only after
 * that can the peak properties read them. Each peak read retries a failing latch read and reports
 * every failure as a driver error. The status classes carry fields only and have no behaviour.
 */
using System.Management;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Agilent.CommonBaseband.HWControl;
using Agilent.ChillerManaged;
using Agilent.Physics;
using Agilent.Physics.AlignDataLayer;
using Agilent.Physics.DynamicBuffer;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.Physics.ExternalWaveformCapture;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.SourceSegmentCtrl;
using Agilent.Physics.Timing;
using Agilent.Physics.USB;
using Agilent.PeripheralServices.PowerController;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsDSPServices.NonCombDSPServices;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.DAQDrivers;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.Containers;
using Agilent.SAPhysics.AlignData.EDCFiles;
using Agilent.SAPhysics.AlignData.HCFiles;
using Agilent.SAPhysics.AlignData.IMXFiles;
using Agilent.SAPhysics.AlignData.InstrFiles;
using Agilent.SAPhysics.AlignData.MFrontEnd;
using Agilent.SAPhysics.AlignData.ModelFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces04;
using Agilent.SAPhysics.Interfaces05;
using Agilent.SAPhysics.Interfaces07;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces14;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces18;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.Interfaces24;
using Agilent.SAPhysics.Interfaces26;
using Agilent.SAServices;
using BlockMemoryManager;
using Keysight.Physics.IVIDriverAdapter;
using Keysight.SAPhysics.Interfaces30;
using Keysight.SAPhysics.Interfaces30.Interfaces;
using PhysicsRevision;
using SAKATypes = Keysight.SAPhysics.Interfaces30.Interfaces.SAKADefinitions;
using Agilent.PhysicsDAQDrivers;

namespace HADS
{
    #region Aif 255 Data Receivers

    #region Detectors

    public class Aif255DBFSDetector : DBFSDetector
    {
        /// <summary>
        /// Public and not created in this class: both latches must be assigned before Bind, which
        /// dereferences them, and bound before either peak property is read.
        /// </summary>
        public Latch ml_PeakPositiveAdcCode;
        public Latch ml_PeakNegativeAdcCode;

        public Aif255DBFSDetector()
        {
            //peak detector
            this.AdcNumBits = 14;
            // Signed 14-bit range to match AdcNumBits: 2^13 − 1 = 8191 is the most positive code
            // and −2^13 = −8192 the most negative.
            this.AdcPosFullScale = 8191;
            this.AdcNegFullScale = -8192;
        }

        public override uint PeakPositiveAdcCode
        {
            get
            {
                uint value = 0;
                // Up to 10 attempts; the loop ends at the first successful Get. Each failed
                // attempt logs one driver error and then waits 0.25 through SystemTimer.Tarry. A
                // latch that never answers therefore costs ten error reports and ten waits before
                // the property returns.
                for (int i = 0; i < 10; i++)
                {
                    if (this.ml_PeakPositiveAdcCode.Get(ref value)) break;
                    insertError(ReportEnumType.Driver, "Aif255DataReceiver::get_PeakPositiveAdcCode() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                // After ten failures this returns whatever value holds after the last attempt,
                // starting from 0. The caller gets no failure signal beyond the logged errors.
                return value;
            }
        }

        public override uint PeakNegativeAdcCode
        {
            get
            {
                uint value = 0;
                for (int i = 0; i < 10; i++)
                {
                    // Same retry scheme as PeakPositiveAdcCode, applied to the negative-peak
                    // latch.
                    if (this.ml_PeakNegativeAdcCode.Get(ref value)) break;
                    insertError(ReportEnumType.Driver, "Aif255DataReceiver::get_PeakNegativeAdcCode() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return value;
            }
        }

        /// <summary>
        /// Binds the two peak latches and nothing else; it must run before either peak property is
        /// read.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            this.ml_PeakPositiveAdcCode.Bind(hwMgr);
            this.ml_PeakNegativeAdcCode.Bind(hwMgr);
        }
    }
    #endregion

    #endregion
    #region struct
    /// <summary>
    /// Field-only containers with no logic; every field keeps its type's default until the code
    /// that fills it sets a value.
    /// </summary>
    public class ILBStatus
    {
        public byte RealTimeStatus;
        public byte InterruptStatus;
        public byte PacketBufferReadMode;
        public byte PacketLength;
        public byte LastReadPacketIndex;
        public byte CurrentPacketIndex;
        public byte CPLDRevision;
    }

    public class PSoCStatus
    {
        public PSoCRunStates PSoCRunState;
        public PSoCRunStates PSoCTargetRunState;
        public PSoCRunStateErrorCodes PSoCRunStateErrorStatus;
        public ushort PSoCACodeRevision;
        public ushort PSoCDCodeRevision;
        public ushort PSoCMACodeRevision;
        public ushort PSoCMDCodeRevision;
    }

    public class V6Status
    {
        public ushort SystemMonitorStatus;
        public ushort MemoryStatus;
        public ushort FpgaRevision;
        public byte ClockStatus;
    }

    public class S6Status
    {
        public ushort RealTimeStatus;
        public ushort FpgaRevision;
        public byte InterruptStatus;
    }
  
    #endregion
}
