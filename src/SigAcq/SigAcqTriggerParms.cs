using Agilent.Physics;
using Agilent.PhysicsServices;
using HADS.ClientServer;

namespace HADS.SigAcq
{
    //SigAcqTriggerParms
    //Was - typedef struct 
    public class SigAcqTriggerParms
    {
        /// <summary>
        /// The constructor fills defaults so that every trigger field has a defined value before
        /// any caller sets it.
        /// </summary>
        public SigAcqTriggerParms()
        {
            triggerType = TriggerSource.Immediate;
            isSASweepCapture = false;
            // The default frame trigger period is 1 ms.
            frameTrigPeriod_sec = 1.0e-3;
            frameTrigSyncMode = PeriodTrigSyncSource.Internal;
            trigHoldoff_sec = 0.0;
            autoTrigTime_sec = 0.0;

            trigLevAdc_volts = 1.0;
            trigLevLogmag_dBm = -10.0;
            trigLevBurst_dB = -10.0;
            trigLevExt1_volts = 1.2;
            trigLevExt2_volts = 1.2;
            trigLevVideo_dBm = -10.0;
            trigLevVideo_natraw = 1000;

            trigSlopeExt1 = false;
            trigSlopeExt2 = false;
            trigSlopeBurst = false;
            trigSlopeLogmag = false;
            trigSlopeGeneral = false;

            // These compensation flags are stored as ints, with 0 meaning off.
            trigDelayCompOn = 0;
            trigInterpCompOn = 0;
            sa_B_factor = 999.9;

            totalSystemGain = 11.1;
            adcFullScaleVolts = 1.0;
        }

        public TriggerSource triggerType;
        public bool isSASweepCapture;     // should be obsolete - moved to CaptureReqSAParms
        public double frameTrigPeriod_sec;		// Period, used by both
        public PeriodTrigSyncSource frameTrigSyncMode;		// int mode, used by both
        public double trigHoldoff_sec;     // made in V5
        public double autoTrigTime_sec;    // made in V5              always 0.
        public double trigLevAdc_volts;    // made in V5
        public double trigLevLogmag_dBm;   // made in V5
        public double trigLevBurst_dB;     // made in V5
        public double trigLevExt1_volts;   // made in V5
        public double trigLevExt2_volts;   // made in V5
        public double trigLevVideo_dBm;    // made in V5
        public int trigLevVideo_natraw;   // made in V5
        public bool trigSlopeExt1;         // made in V5
        public bool trigSlopeExt2;         // made in V5
        public bool trigSlopeBurst;        // made in V5
        public bool trigSlopeLogmag;       // made in V5
        public bool trigSlopeGeneral;
        public int trigDelayCompOn;       // delay comp flag, made in V5
        public int trigInterpCompOn;      // interp flag, made in V5
        public double sa_B_factor;

        public double totalSystemGain;
        public double adcFullScaleVolts;
    }
}
