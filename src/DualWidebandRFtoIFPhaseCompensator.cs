using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces19;

namespace HADS
{
    /// <summary>
    /// Performs wideband phase compensation (DCL, Anti-Alias, RBW Filter, etc.)
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class DualWidebandRFtoIFPhaseCompensator : Compensator
    {
        /// <summary>
        /// Receiver HW
        /// </summary>
        protected List<ReceiverApiWrapper> m_ReceiverApis = null;

        /// <summary>
        /// Offset source for the low compensator; Apply divides its DeltaFrequency by the ADC
        /// sample rate to get a normalized correction offset.
        /// </summary>
        protected Aif255NCOControl m_LowNcoControl = null;
        protected Aif255NCOControl m_HighNcoControl = null;

        /// <summary>
        /// Both sub-compensators must be bound before CompensationState, Clear or Apply is used,
        /// since none of these check for null.
        /// </summary>
        protected WidebandRFtoIFPhaseCompensator m_lowCompensator = null;
        protected WidebandRFtoIFPhaseCompensator m_highCompensator = null;

        /// <summary>
        /// set receiver name in config.
        /// </summary>
        public string ReceiverName
        {
            set;
            get;
        }
        
        /// <summary>
        /// automatically bind to this compensator
        /// </summary>
        public string LowCompensatorName
        {
            set;
            get;
        }

        public string HighCompensatorName
        {
            set;
            get;
        }

        /// <summary>
        /// Reads true only when both halves are enabled; setting it writes the same value to both.
        /// </summary>
        public override bool CompensationState
        {
            get
            {
                return m_lowCompensator.CompensationState && m_highCompensator.CompensationState;
            }
            set
            {
                m_lowCompensator.CompensationState = m_highCompensator.CompensationState = value;
            }
        }

        /// <summary>
        /// this function will be call automatically. They have to wrap it inside config,
        /// so that we can bind it outside of program.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The "as" cast yields null if the named hardware is missing or of another type, and
            // ReBind then fails on first use.
            m_lowCompensator = (hwMgr.GetHardware(LowCompensatorName)) as WidebandRFtoIFPhaseCompensator;

            m_highCompensator = (hwMgr.GetHardware(HighCompensatorName)) as WidebandRFtoIFPhaseCompensator;

            m_LowNcoControl = (hwMgr.GetHardware("Aif255LowMixerNCOControl")) as Aif255NCOControl;

            m_HighNcoControl = (hwMgr.GetHardware("Aif255HighMixerNCOControl")) as Aif255NCOControl;

            ReBind(hwMgr);
        }

        /// <summary>
        /// Rebind shall be called when assigned receiver named was removed from HW manager and config is reloaded
        /// to re-inject a new instance of receiver back.
        /// </summary>
        /// <param name="hardwareManager">HardwareManager instance</param>
        /// <returns>Always false.</returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            // All receivers registered under ReceiverName; at least two are required, because
            // indexes 0 and 1 are read below.
            m_ReceiverApis = hardwareManager.GetHardwareList<ReceiverApiWrapper>(ReceiverName);

            // Reversing the list decides which receiver the low compensator gets and which the
            // high one gets; dropping this swaps the pairing.
            m_ReceiverApis.Reverse();

            // The name is set before binding so each compensator carries the receiver it was
            // given.
            m_lowCompensator.ReceiverName = m_ReceiverApis[0].Name;

            m_lowCompensator.BindReceiver(m_ReceiverApis[0]);


            m_highCompensator.ReceiverName = m_ReceiverApis[1].Name;

            m_highCompensator.BindReceiver(m_ReceiverApis[1]);


            return false;
        }

        /// <summary>
        /// Clear any settings
        /// </summary>
        public void Clear()
        {
            m_lowCompensator.Clear();
            m_highCompensator.Clear();
        }
        
        /// <summary>
        /// Apply any settings
        /// </summary>
        /// <param name="freq">Frequency setting</param>
        /// <param name="band">Band selection</param>
        /// <param name="freqPoints">flatness array to be modified</param>
        public bool Apply(double freq, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints)
        {
            // Only the first receiver's sample rate is read, so both receivers are taken to share
            // one ADC rate.
            double sampleRate = m_ReceiverApis[0].AdcSampleRate;

            // For example, a DeltaFrequency of 1e6 at a 2e8 sample rate gives an offset of 0.005.
            m_lowCompensator.CorrectionOffset = m_LowNcoControl.DeltaFrequency / sampleRate;
            m_highCompensator.CorrectionOffset = m_HighNcoControl.DeltaFrequency / sampleRate;


            // Both compensators modify the same freqPoints segment in turn, so their corrections
            // accumulate in it.
            var lowResult = m_lowCompensator.Apply(freq, band, freqPoints);
            var highResult = m_highCompensator.Apply(freq, band, freqPoints);

            // Non-short-circuit AND, so the high compensator is applied even when the low one
            // returns false.
            return lowResult & highResult;
        }
    }
}
