using System;
using Agilent.PhysicsServices;

// class for setting values of pointers in Preseto Memory
namespace HADS
{
    /// <summary>
    /// Plain holder of latch values for one source setup; the synthesizer fills the routing fields
    /// from the frequency and the hardware model reads them.
    /// </summary>
    public class CRFSPrestoLatchSet
    {
        public ushort OutputAttenLatch;
        public ushort OutputAttenRoutingLatch;
        public ushort RFBlankMux;
        public ushort IPosOffsetDac;  // offset for I and Q DAC
        public ushort INegOffsetDac;
        public ushort QPosOffsetDac;
        public ushort QNegOffsetDac;
        public ushort VBLODac;  // the same as LOOPDac
        public ushort QUADDac;  // the same as EIALCDac
        public ushort LOLevelDac;

        /// <summary>
        /// These presto wrappers are created once in the constructor so the hardware model can bind
        /// to them; replacing an instance after binding would cut that link.
        /// </summary>
        public prestoUnsignedShort IGainDac;   // ILO, torroid line, ALC path
        public prestoUnsignedShort QGainDac;

        // Offset for feldspar in  degital domain
        public prestoShort IDacOffset; // sign of the dacOffset values indicates polarity: negative values indicate that the polarity is opposite of component name (may need to have positive being a different sign)
        public prestoShort QDacOffset;

        public prestoDouble FeldsparIGain;
        public prestoDouble FeldsparQGain;
        public double IQDacRms;   // ILO
        public double IQRmsTarget; // ILO
        public double RuntimeScaling;   // control variable in PEP file
        public double IQImbalance; // this is the IQ errors computedb y the DUT calibration routine, need to save for next time

        // Alc
        public ushort ALCGateHold;
        public ushort ALCHoldMux;
        public ushort ALCOpenLoop;
        public ushort ALCRFOff;
        public ushort ALCBlank;
        public ushort ALCSpeedControl;
        public ushort ALCDetBWControl;
        public ushort ALCLogOffset;
        public ushort ALCTCAdjust;
        public ushort ALCModOffset;
        public ushort ALCModBias;
        public ushort ALCBulkR;
        public ushort ALCRefDac; // ALC reference

        // Cal
        public ushort ALCDetOffset;

        public ushort PostModulationFilterLatch;
        public ushort PostModulationAtten1Latch;
        public ushort PostModulationAtten2Latch;
        public ushort PostModulationAtten3Latch;
        public ushort TOPSAmp1_10dB;
        public ushort TOPSAmp1_5dB;
        public ushort TOPSAmp2_10dB;
        public ushort TOPSAmp2_5dB;
        public ushort LOHarmonicFilter;
        public ushort LOEnabledLatch;
        public ushort VCOEnabledLatch;

        public ushort LoopGainG1Latch;
        public ushort LoopGainG2Latch;
        public ushort LoopGainG3Latch;
        public ushort LoopGainG4Latch;

        public ushort PD_Up_Off;

        public ushort DIV_DisableControl;
        public ushort DIVA3Control;
        public ushort DIVA2Control;

        public ushort LowBandSwitch1Latch;
        public ushort LowBandSwitch2Latch;
        public ushort ModToExternalMixerLatch;
        public ushort LowBandLOEnabledLatch;
        public ushort LowBandMixerEnableLatch;
        public ushort HETBandLOInputLatch;
        public ushort LOOutputEnabledLatch;
        public ushort LOInputEnabledLatch;
        /// <summary>
        /// Starts at 50 MHz and is overwritten with the fractional-N frequency by InitNewSweep.
        /// </summary>
        public NFFreqInfo FreqInfo;

        /// <summary>
        /// Every presto wrapper must be non-null before the hardware model binds, so all six are
        /// created here.
        /// </summary>
        public CRFSPrestoLatchSet()
        {
            // create new freqInfo object.
            // Actual freq setup needs to be done when freq is known later
            FreqInfo = new NFFreqInfo(50000000);
            // We want to treat these as true pointers so we don't slow down I/O
            // by copying things around. Just create the variables here, and we'll
            // bind them inside of the CRFS hardware model.
            IGainDac = new prestoUnsignedShort();
            QGainDac = new prestoUnsignedShort();
            IDacOffset = new prestoShort();
            QDacOffset = new prestoShort();
            FeldsparIGain = new prestoDouble();
            FeldsparQGain = new prestoDouble();
        }
    }
}
