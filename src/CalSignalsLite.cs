using System;

namespace HADS
{
    using Agilent.Physics;
    using Agilent.Physics.Timing;
    using Agilent.SAPhysics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.SAPhysics.Hardware;

    /// <summary>
    /// Drives the calibrator outputs through latches. Properties for signals this hardware lacks
    /// return -1 and ignore writes, so callers can tell "not present" from a real reading.
    /// </summary>
    public class CalSignalsLite : CalSignals
    {
        public Latch Cal22pt5ALCDriveLevelLatch;
        public Latch Cal50or22pt5SwitchLatch;
        public Latch Cal50OutputLatch;
        /// <summary>
        /// Only the P2 subclass binds and reads this channel. This class reads DiagADCChan0Latch
        /// instead.
        /// </summary>
        public Latch DiagADCChan3Latch;       // 600 and 200 need also.
        public Latch DiagADCChan0Latch;
        private bool m_CalSignalState;
        private int m_Cal50ALCDriveLevelTarget;
        private uint m_CalSwitchSettlingTimeInMilliSecs;
        private double m_Cal50MHzAmplitudeTarget;
        private double m_Cal22Pt5MHzAmplitudeTarget;
        // we need to kick idxGenerator into combe mode when we use the 50Mhz cal for optimizing the amplitude.
        protected AlignmentSequenceGenerator m_alignmentSequenceGenerator; 
        #region DiagnosticsMux

        /// <summary>
        /// One ADC count is about 1.22 mV. For example, a raw reading of 1000 gives 1000 ×
        /// 0.00122073 = 1.22073 V.
        /// </summary>
        private const double DiagMuxCal50ALCVoltageScaling = 0.00122073;
        /// <summary>
        /// This value is written to DiagMuxLatch to route the 50 MHz ALC drive voltage to the
        /// diagnostic ADC.
        /// </summary>
        private const int DiagMuxCal50ALCLatchValue = 31;         

        private const double DiagMuxCal50DetVoltageScaling = 0.00122073;
        /// <summary>
        /// This mux code selects the 50 MHz detector voltage. It uses the same scaling as the ALC
        /// channel.
        /// </summary>
        private const int DiagMuxCal50DetLatchValue = 27;

        #endregion

        public CalSignalsLite() {
            // This is the default settle time. Enabling or disabling a signal may overwrite it: it
            // is 8 for real outputs and 0 for CalNoSignal.
            m_CalSwitchSettlingTimeInMilliSecs = 8; //in milliseconds
            m_Cal50MHzAmplitudeTarget = +45.0;
            m_Cal22Pt5MHzAmplitudeTarget = 45;
        }

        #region PROPERTIES

        public override bool CalSignalState {
            get { return m_CalSignalState; }
            set {
                // With m_sync set, the hardware is written even when the state is unchanged. Init
                // uses this to force a known hardware state at startup.
                if (m_CalSignalState != value || m_sync) {
                    m_CalSignalState = value;
                    if (m_CalSignalState) // true=ON; false=OFF
                    {
                        // The selection must already be set before the state turns on, because the
                        // switch acts on the current CalSignalSelection.
                        enableCalSignal(CalSignalSelection);
                        // The settle time is queued after the switch routine runs, so the value
                        // the routine just stored is the one used. CalNoSignal stores 0 and so
                        // adds no wait.
                        HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
                    }
                    else {
                        disableCalSignal(CalSignalSelection);
                        HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
                    }
                }
            }
        }

        public virtual int Cal22pt5CombDriveLevel {
            get {
                int retVal = 0;
                // An unbound or missing latch reads as 0 instead of throwing. Hardware without
                // this latch still works.
                if (Cal22pt5ALCDriveLevelLatch != null && Cal22pt5ALCDriveLevelLatch.Bound) {
                    Cal22pt5ALCDriveLevelLatch.Get(ref retVal);
                }
                return retVal;
            }
            set {
                if (Cal22pt5ALCDriveLevelLatch != null && Cal22pt5ALCDriveLevelLatch.Bound) {
                    // The latch is written to 0 first and held for at least one write cycle before
                    // the new level goes in. The drive level therefore always steps through zero.
                    Cal22pt5ALCDriveLevelLatch.Set(0);
                    // The wait is 2 microseconds, which is at least one latch write.
                    SystemTimer.Tarry(2e-6); // 2usec at least (>= one write)
                    Cal22pt5ALCDriveLevelLatch.Set(value);
                }
            }
        }

        public override uint CalSwitchSettlingTimeInMilliSecs {
            get {
                return m_CalSwitchSettlingTimeInMilliSecs;
            }
            set {
                m_CalSwitchSettlingTimeInMilliSecs = value;
            }
        }

        public override int Cal50ALCDriveLevel {
            get {
                int retVal = 0;
                if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound) {
                    Cal50ALCDriveLevelLatch.Get(ref retVal);
                }
                return retVal;
            }
            set {
                // Writes are dropped silently when the latch is not bound.
                if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound) {
                    Cal50ALCDriveLevelLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Gets the target value for the Cal 50
        /// MHz comb amplituded drive level.
        /// </summary>
        public override int Cal50ALCDriveLevelTarget {
            get {
                return m_Cal50ALCDriveLevelTarget;
            }
        }

        #region NOT PRESENT ON UNIVERSAL -- return -1

        public override double Cal322CombDriveVoltage {
            get {
                return -1;
            }
        }

        public override double Cal4800ALCDriveVoltage {
            get {
                return -1;
            }
        }

        public override double Cal4800DetVoltage {
            get {
                return -1;
            }
        }

        #endregion

        [AnalogDebugTestpoint("Cal50ALCDriveVolts")]
        public override double Cal50ALCDriveVoltage {
            get {
                // The mux is selected first, then the ADC is read. See ReadDiagADC.
                return ReadDiagADC(DiagMuxCal50ALCLatchValue, DiagMuxCal50ALCVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("Cal50DetVolts")]
        public override double Cal50DetVoltage {
            get {
                return ReadDiagADC(DiagMuxCal50DetLatchValue, DiagMuxCal50DetVoltageScaling);
            }
        }
        #region NOT PRESENT ON UNIVERSAL -- return -1

        public override double CalDCDriveVoltage {
            get {
                return -1;
            }
        }

        public override double CalDCSenseVoltage {
            get {
                return -1;
            }
        }

        #endregion

        [AnalogDebugTestpoint("Cal22pt5DetVolts")]
        public virtual double Cal22pt5DetVoltage {
            get {
                // This always returns -1 here even though it carries a test point attribute.
                return -1;
            }
        }
        #region NOT PRESENT ON UNIVERSAL -- return -1

        public override int Cal322CombDriveLevel {
            get {
                return -1;
            }
            set {
            }
        }

        public override int Cal4800ALCDriveLevel {
            get {
                return -1;
            }
            set {
            }
        }

        public override int CalDCDriveLevel {
            get {
                return -1;
            }
            set {
            }
        }

        public override int Cal322CombDriveLevelTarget {
            get {
                return -1;
            }
        }

        public override int Cal4800ALCDriveLevelTarget {
            get {
                return -1;
            }
        }

        public override int CalDCDriveLevelTarget {
            get {
                return -1;
            }
        }
        
        public override double CurrentTemperature {
            get {
                return -1;
            }
            set {
            }
        }

        public override double Cal4800DriftDBperDegC {
            get {
                return -1;
            }
            set {
            }
        }
        public override double Cal4800TempCompensation {
            get {
                return -1;
            }
        }

        public override double Cal4800MHzAmplitudeTarget {
            get {
                return -1;
            }
            set {
            }
        }

        #endregion

        /// <summary>
        /// The amplitude target is held in memory only and is fed by the cal file handlers. It
        /// starts at +45.
        /// </summary>
        public override double Cal50MHzAmplitudeTarget {
            get {
                return m_Cal50MHzAmplitudeTarget;
            }
            set
            {
                // We don't read from eepromand set the value here.
                if (m_Cal50MHzAmplitudeTarget != value)
                {
                    m_Cal50MHzAmplitudeTarget = value;
                }
            }
        }

        public virtual double Cal22Pt5MHzAmplitudeTarget {
            get {
                return m_Cal22Pt5MHzAmplitudeTarget;
            }
            set {
                // We don't read from eeprom and set the value here.
                if (m_Cal22Pt5MHzAmplitudeTarget != value) {
                    m_Cal22Pt5MHzAmplitudeTarget = value;
                }
            }
        }
        #endregion

        #region SUBSYSTEM METHODS

        /// <summary>
        /// Binding the latches must happen before any property touches them. A null latch field
        /// here throws.
        /// </summary>
        public override void Bind(HardwareManager hwMgr) {

            #region SIGNALS
            
            Cal50ALCDriveLevelLatch.Bind(hwMgr);
            // The file's own note marks this latch as Rev 2 only. The drive level properties check
            // Bound before use, so an unbound latch is skipped there.
            Cal22pt5ALCDriveLevelLatch.Bind(hwMgr); // Rev 2 only.
            Cal50or22pt5SwitchLatch.Bind(hwMgr);
            Cal50OutputLatch.Bind(hwMgr);
           
            #endregion SIGNALS

            #region DIAGNOSTICS

            DiagMuxLatch.Bind(hwMgr);
            DiagADCChan0Latch.Bind(hwMgr);

            #endregion DIAGNOSTICS

            // Set up event handler for m_CalibratorLevel50MHzCalTable
            BasicCalFile tmpReference = AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz") as BasicCalFile;
            if (tmpReference != null) {
                // Subscribing means a later change to the cal file pushes a new drive target and
                // amplitude target into the hardware.
                tmpReference.ItemChanged += CalibratorLevel50MHzRowChanged;
            }

            // Set up event handler for m_CalibratorLevel22Pt5MHzCalTable
            tmpReference = AlignDataFactory.Instance.GetCalFile("CalibratorLevel22Pt5MHz") as BasicCalFile;
            if (tmpReference != null) {
                tmpReference.ItemChanged += CalibratorLevel22Pt5MHzRowChanged;
            }

            // This stays null if no SequenceGenerator is registered. The comb control routines
            // check for null before using it.
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
        }

        public override void Init() {
            // Initialize corrections to nominal 
			m_sync = true;
            CalSignalSelection = CalSignalTypes.CalNoSignal;
            // The target is 0 unless the 50 MHz cal file has already delivered row 1.
            Cal50ALCDriveLevel = Cal50ALCDriveLevelTarget;
            m_sync = false;
        }

        /// <summary>
        /// This routes the 50 MHz CW signal to CALOUT. Switch latch 0 selects the 50 MHz path, so
        /// it is forced to 0 in both the on and off states.
        /// </summary>
        protected virtual void cal50MHzControl(bool state) {
            // Control the 50 MHz cal output signal.

            if (state) // Turn ON CALOUT to sense by turning the latch bit "ON"
            {
                Cal50OutputLatch.Set(1);
            }
            else       //Turn OFF CALOUT to sense by turning the latch bit "OFF"
            {
                Cal50OutputLatch.Set(0);
            }            

            if (Cal50or22pt5SwitchLatch != null)
            {
                Cal50or22pt5SwitchLatch.Set(0);
            }
            // Every real switch re-arms the 8 ms settle time, because the CalNoSignal case sets it
            // to 0.
            CalSwitchSettlingTimeInMilliSecs = 8; // msec
        }

        /// <summary>
        /// Turning this on starts the default alignment sequence and moves the switch to the comb
        /// path. The 50 MHz output is always turned off, so both outputs are never on together.
        /// </summary>
        protected virtual void cal22pt5MHzCombControl(bool state) {

            // Control the 22 Pt5 MHz cal output signal.
            if (state) //Turn ON CALOUT to sense
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    // The sequence type is set before enabling, so the generator starts in the
                    // default alignment sequence.
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }

                if (Cal50or22pt5SwitchLatch != null)
                {
                    Cal50or22pt5SwitchLatch.Set(1); //whatever. Sends out 322 comb.
                }
            }
            else //Turn OFF CALOUT to sense
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }

                if (Cal50or22pt5SwitchLatch != null)
                {
                    Cal50or22pt5SwitchLatch.Set(0);
                }
            }

            // The 50 MHz output latch is cleared in both the on and off states.
            Cal50OutputLatch.Set(0);
            CalSwitchSettlingTimeInMilliSecs = 8; // msec
        }

        /// <summary>
        /// This is the same as cal22pt5MHzCombControl except that the current AlignmentSequence
        /// type is left unchanged.
        /// </summary>
        protected virtual void cal22pt5MHzCombForAlignControl(bool state) {

            if (state) //Turn ON CALOUT to sense
            {
                // Configure Alignment sequence generator.
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                if (Cal50or22pt5SwitchLatch != null)
                {
                    Cal50or22pt5SwitchLatch.Set(1); //whatever. Sends out 322 comb.
                }
            }
            else //Turn OFF CALOUT to sense
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                if (Cal50or22pt5SwitchLatch != null)
                {
                    Cal50or22pt5SwitchLatch.Set(0);
                }
                
            }

            Cal50OutputLatch.Set(0);
            CalSwitchSettlingTimeInMilliSecs = 8; // msec
        }

        protected override void enableCalSignal(CalSignalTypes whichCalSignal) {

            // Selections with no hardware fall through without any action, and the settle time
            // keeps its previous value.
            switch (whichCalSignal) {
                case CalSignalTypes.BBCLoopThru: {
                        // Do nothing here; the base band converter loop through cable is permanently connected.
                        break;
                    }
                case CalSignalTypes.CalNoSignal: {
                        // ATP times this instrument state change; each instrument state
                        // change appears to have about a 8 mseconds hardware hang.
                        CalSwitchSettlingTimeInMilliSecs = 0;
                        break;
                    }
                case CalSignalTypes.Cal50MHzCw: {
                        cal50MHzControl(true);
                        break;
                    }
                case CalSignalTypes.Cal50MHzCwECal: {
                        cal50MHzControl(true);
                        break;
                    }
                case CalSignalTypes.Cal322MHzCombECal: {
                        cal22pt5MHzCombForAlignControl(true);
                        break;
                    }
                case CalSignalTypes.Cal322MHzCombForAlign: {
                         cal22pt5MHzCombForAlignControl(true);
                        break;
                    }
                case CalSignalTypes.Cal22pt5MHzComb: {
                         cal22pt5MHzCombControl(true);
                        break;
                    }
                case CalSignalTypes.CalDC: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }
                case CalSignalTypes.Cal322MHzComb: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }

                case CalSignalTypes.Cal4800MHzCw: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }
            }
        }

        protected override void disableCalSignal(CalSignalTypes whichCalSignal) {

            switch (whichCalSignal) {
                case CalSignalTypes.BBCLoopThru: {
                        // Do nothing here; the base band converter loop through cable is permanently connected.
                        break;
                    }
                case CalSignalTypes.CalNoSignal: {
                        // ATP times this instrument state change; each instrument state
                        // change appears to have about a 8 mseconds hardware hang.
                        CalSwitchSettlingTimeInMilliSecs = 0;
                        break;
                    }
                case CalSignalTypes.Cal50MHzCw: {
                        cal50MHzControl(false);
                        break;
                    }
                case CalSignalTypes.Cal50MHzCwECal: {
                     
                            cal50MHzControl(false);
                        break;
                    }
                case CalSignalTypes.Cal322MHzCombECal: {
                        cal22pt5MHzCombForAlignControl(false);
                        break;
                    }
                case CalSignalTypes.Cal322MHzCombForAlign: {
                        cal22pt5MHzCombForAlignControl(false);
                        break;
                    }
                case CalSignalTypes.Cal22pt5MHzComb: {
                        cal22pt5MHzCombControl(false);
                        break;
                    }
                case CalSignalTypes.CalDC: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }
                case CalSignalTypes.Cal322MHzComb: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }
                case CalSignalTypes.Cal4800MHzCw: {

                        // Do not implement. Not present for This cal signal type on UW.
                        break;
                    }
            }
        }

        /// <summary>
        /// The mux must be set before the ADC read, or the reading comes from the previous channel.
        /// The result is counts × scale, so the scale is in volts per count.
        /// </summary>
        protected virtual double ReadDiagADC(int diagMuxSelection, double scalingValue) {
            uint bits = 0;

            DiagMuxLatch.Set(diagMuxSelection); 

            // Read the diagnostic back
            DiagADCChan0Latch.Get(ref bits); // pg 72 of basic file.

            // For example, 2048 counts × 0.00122073 ≈ 2.5 V.
            return (double)bits * scalingValue;
        }
        
        /// <summary>
        /// Row 1 holds the ALC drive target, which is truncated to int and applied at once. Row 2
        /// holds the amplitude target. Other rows are ignored.
        /// </summary>
        void CalibratorLevel50MHzRowChanged(Object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double value = e.Value;
           
            if (index == 1) { // Get ALC DriveLevel Target value
                // The fractional part is dropped toward zero, so 123.9 becomes 123.
                m_Cal50ALCDriveLevelTarget = (int)value; // latch constraint
                Cal50ALCDriveLevel = m_Cal50ALCDriveLevelTarget;
            } else if (index == 2) { // Get Cal Amplitude Value
                Cal50MHzAmplitudeTarget = value;
            }
        }

        void CalibratorLevel22Pt5MHzRowChanged(object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            // The value is truncated to int for the drive level row only. The amplitude row keeps
            // its fractional part.
            int i = (int)e.Value; // latch wants an int.

            if (index == 1) { // Cal ALCDriveLevelTarget
                Cal22pt5CombDriveLevel = i; // latch constraint
            } else if (index == 2) { // Cal CalAmplitude
                Cal22Pt5MHzAmplitudeTarget = e.Value;
            }
        }
        
        #endregion SUBSYSTEM METHODS
    }
}
