/*
 * Adjusts the mmWave spectrum-analyzer gain model for band routes beyond UWBand6. Routes up to
 * UWBand6 keep the inherited system-gain setup, and every other non-UWBand7/8 segment keeps the
 * inherited IF gain. Higher routes get fixed zero gains and a 25 °C reference temperature.
 */
using System.Runtime.CompilerServices;
using System.Management;
using Agilent.CommonBaseband.HWControl;
using System.Xml.Serialization;
using Keysight.Physics.IVIDriverAdapter;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.DAQDrivers;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PeripheralServices.PowerController;
using Agilent.SAServices;
using Agilent.SAPhysics;
using Agilent.Physics.USB;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.DynamicBuffer;
using Agilent.Physics.ExternalWaveformCapture;
using Agilent.SA.BackusDsp;
using Agilent.Physics.HardwareManager;
using PhysicsRevision;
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
using Agilent.Physics.AlignDataLayer;
using BlockMemoryManager;
using Agilent.Physics.AdvancedMath;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Containers;
using SAKATypes = Keysight.SAPhysics.Interfaces30.Interfaces.SAKADefinitions;
using Agilent.PhysicsDSPServices.NonCombDSPServices;
using Agilent.Physics.SourceSegmentCtrl;
using Agilent.SAPhysics.AlignData.EDCFiles;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.ModelFiles;
using Agilent.SAPhysics.AlignData.InstrFiles;
using Agilent.SAPhysics.AlignData.HCFiles;
using Agilent.SAPhysics.AlignData.IMXFiles;
using Keysight.SAPhysics.Interfaces30.Interfaces;
using Keysight.SAPhysics.Interfaces30;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.ChillerManaged;

namespace HADS
{
    public class vwSAGainCompensator : mmWaveSAGainCompensator
    {
        public vwSAGainCompensator()
        {
        }

        /// <summary>
        /// Depends on the declaration order of MixFreqBandRouteSelectEnum: every route at or below
        /// UWBand6 defers to the base setup, and every later route gets GetSystemGain's value, 25
        /// °C and no AIF path gain delta. The test reads m_FESignalRoute, while the gain is looked
        /// up from the segment's own route.
        /// </summary>
        protected override void SetupSystemGain(SweepSegmentInfo segment)
        {
            if (m_FESignalRoute.MixFreqBandRoute <= MixFreqBandRouteSelectEnum.UWBand6)
            {
                base.SetupSystemGain(segment);
            }

            else
            {
                m_CurrentSystemGainInDB = GetSystemGain(segment.MixFreqBandRoute);
                m_CurrentSystemGainTempInC = 25d;
                m_CurrentSysGainAifPathGainDelta = 0;
            }
        }

        /// <summary>
        /// Both branches give 0, so every band reaching this method gets a system gain of 0 dB.
        /// </summary>
        private double GetSystemGain(MixFreqBandRouteSelectEnum band)
        {
            double returnVal = 0;

            if (band == MixFreqBandRouteSelectEnum.UWBand7)
            {
                returnVal = 0;
            }
            else
            {
                returnVal = 0;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns 0 when there is no AIF route and 0 for UWBand7 and UWBand8. Every other segment
        /// gets the base IF gain. The null check runs first, so the base method is never reached
        /// without an AIF route.
        /// </summary>
        public override double GetIFGainInDB(SweepSegmentInfo segment)
        {
            double returnVal = 0;

            if (m_AifSignalRoute == null)
            {
                return returnVal; // No IF to mix, return 0
            }

            if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand7
                || segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand8)
            {
                returnVal = 0;
            }
            else
            {
                returnVal = base.GetIFGainInDB(segment);
            }

            return returnVal;
        }
    }
}
