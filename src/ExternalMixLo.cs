/*
 * Drives the LO of an external mixer. Bind wires up latch and DAC ports, and calibration-file
 * change events fill DAC tables for each path. On each SetupSweep the hardware is set one of two
 * ways: either a hop RAM is loaded and the start, stop, next-start and rate latches are
 * programmed, or the LO is left under direct DAC control. Frequencies pass through a fixed-point
 * latch format whose bit 20 selects the X1 or the X2 grid. Binary searches over the LO power DAC
 * and the USB mixer attenuator both read the detector through SmartReadLODetector, which waits for
 * the voltage to stop moving. A shared USB mixer object raises connect, LO-power and PLL events,
 * which switch between plain and USB tables and update connection status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;

using Agilent.Physics.Logging;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;
using Agilent.SAPhysics.Interfaces.HardwareControl;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Timing;


namespace HADS
{
    /// <summary>
    /// Holds the hop-RAM and latch state shared by the leveling code, the calibration-event
    /// handlers and the USB mixer handlers. SetupSweep is the entry point for each sweep, and Bind
    /// must run before Init.
    /// </summary>
    public class ExternalMixLo : LogicalMeasHW
    {
        /// <summary>
        /// Length of m_ExtMixLoMode, set to 2 in the constructor; ExtMixModeRowChanged indexes that
        /// array directly by row.
        /// </summary>
        readonly int SIZEOFMODETABLE;
        /// <summary>
        /// 4096 latch counts equal one step of this size (25 MHz) in adjustFreqForPath and
        /// FreqToLatchVal, and one hop-RAM row is one such step.
        /// </summary>
        readonly double FREQSTEPSIZE;

        /// <summary>
        /// Values for the sweep-enable latch: 0 lets the forced DAC value set the LO level (off and
        /// cal states), 1 lets the hop RAM table set it (SetHwForExtMixLoOn).
        /// </summary>
        enum m_SweepEnableEnum : int
        {
            USEDAC = 0,
            USERAM = 1,
        }

        // Constants
        const int           SIZEOFX1CALTABLE   = 256;                     // for x1 range

        /// <summary>
        /// Frequency of latch count zero on the X1 grid, and of hop-RAM row 1 in loadExtLORam.
        /// </summary>
        const double    sm_StartLoFreqX1Path = 3500e6;
        /// <summary>
        /// Frequency of latch count zero once bit 20 is set, and of X2 hop-RAM row 1.
        /// </summary>
        const double    sm_StartLoFreqX2Path = 7750e6;
        /// <summary>
        /// Centre frequencies subtracted in loadExtLORam, so the frequency terms of the temperature
        /// correction vanish at row 81 for X1 (3.5 GHz + 80 x 25 MHz) and row 131 for X2 (7.75 GHz
        /// + 130 x 25 MHz).
        /// </summary>
        const double    sm_MidBandLoFreqX1Path = 5.5e9;
        const double    sm_MidBandLoFreqX2Path = 11.0e9;
        /// <summary>
        /// Spacing between successive hop-RAM rows; the constructor copies it into FREQSTEPSIZE.
        /// </summary>
        const double    sm_FreqIncrement = 25e6;

        // Control ports
        public Dac12Bit m_LO2SweptPowerControlDac = null;

        /// <summary>
        /// These latches start null and are assigned from outside before Bind. Bind calls Bind on
        /// each of them, so every one must be set by then.
        /// </summary>
        public Latch m_ExtLOSweepEnableLatch = null;
        public Latch m_ExtLORamAddressLatch = null;
        public Latch m_ExtLORamWriteLatch = null;
        public Latch m_ExtLORamReadLatch = null;
        public Latch m_ExtLO2DacReadBackLatch = null;

        public Latch m_ExtLOResetSweepStrobeLatch = null;
        public Latch m_ExtLOStartFreqLatch = null;
        public Latch m_ExtLOStopFreqLatch = null;
        public Latch m_ExtLONextStartFreqLatch = null;
        public Latch m_ExtLOSweepRateLatch = null;
        public Latch m_ExtLOCurrentFreqLatch = null;

        public Latch m_UWMixer2IFLOLatch = null;
        public Latch m_LOFreqDoubler = null;
        public Latch m_UWMixer2In = null;
        public Latch m_SwitchControlAllLatch = null;
        
        protected HardwareStatistics m_hardwareStatistics = null;
        /// <summary>
        /// Shared USB mixer instance taken in the constructor; Bind subscribes to its state,
        /// LO-lost and condition events.
        /// </summary>
        protected ExternalMixerUSB m_ExternalMixerUSB;

        // Calibration tables, hop controls, etc.
        protected int m_ExtLoDacX2Length = 0;

        /// <summary>
        /// Plain (non-USB) DAC tables, one per path. Rows 1 to SizeOfCalTable-1 hold DAC codes that
        /// loadExtLORam writes to the hop RAM. The handler for each table stores the file's row 0
        /// in a separate temperature field instead of the array.
        /// </summary>
        private int[] m_ExtMixLoX1CalValues;
        private int[] m_ExtMixLoX2CalValues;
        private int[] m_ExtMixLoX2ACalValues;
        private int[] m_ExtMixLoX2BCalValues;
        private int[] m_ExtMixLoX2CCalValues;

        /// <summary>
        /// USB-mixer tables. Their handlers ignore row 0, and loadExtLORam writes their codes
        /// without temperature correction.
        /// </summary>
        private int[] m_ExtMixLoX1USBCalValues;
        private int[] m_ExtMixLoX2USBCalValues;
        private int[] m_ExtMixLoX2AUSBCalValues;
        private int[] m_ExtMixLoX2BUSBCalValues;
        private int[] m_ExtMixLoX2CUSBCalValues;

        private int[] m_ExtMixLoX1USBBand2CalValues;
        private int[] m_ExtMixLoX2USBBand2CalValues;
        /// <summary>
        /// Active X2 table, set by SelectExtMix2XPathValues to one of the arrays above. Because it
        /// is a reference and not a copy, later calibration edits to the source array are seen
        /// through it.
        /// </summary>
        private int[] m_PX2LOPath_CalValues;

        /// <summary>
        /// Mode values from the ExtMixMode cal file, indexed by row number.
        /// </summary>
        private int[] m_ExtMixLoMode;

        /// <summary>
        /// Route from the last SetupSweep. The SweepRate setter and FreqToLatchVal read it, so it
        /// must be stored before those setters run.
        /// </summary>
        private MixFreqBandRouteSelectEnum m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
        /// <summary>
        /// Raised when the system temperature changes with no USB mixer connected.
        /// SetHwForExtMixLoOn consumes it by reloading the hop RAM and then clearing it.
        /// </summary>
        private bool m_CurrentSystTempChanged = false ;
        /// <summary>
        /// Path whose table was last selected. It starts invalid, so the first
        /// SelectExtMix2XPathValues always marks the RAM dirty.
        /// </summary>
        private MixFreqBandRouteSelectEnum m_CurrentExternalMixingPathValue = MixFreqBandRouteSelectEnum.InvalidBand;
        /// <summary>
        /// True while the hop RAM may not match the active tables. It starts true so the first
        /// sweep loads the RAM, and only loadExtLORam clears it.
        /// </summary>
        private bool m_ExtLoHopRamDirty = true;
        /// <summary>
        /// USB band index (0 or 1) behind the selected X2 table, or -1 when the selection was made
        /// without a USB mixer.
        /// </summary>
        private int m_CurrentX2PathBandIndex = -1;
        private ExtMixLoStateEnum m_ExtMixLoState = ExtMixLoStateEnum.ExtMixLoOff;
        
        /// <summary>
        /// Chooses USB or plain tables in SelectExtMix2XPathValues and loadExtLORam.
        /// ExtMixUSBChanged sets it on On and clears it on Off.
        /// </summary>
        private bool m_ExtMixUsbConnected = false;

        /// <summary>
        /// Gates ConStatus updates from the LO-power and PLL handlers. SetupSweep sets it true only
        /// for a normal (non-cal) external-mixing sweep.
        /// </summary>
        private bool m_ReportUsbStatus = false;
        private bool m_UsbLoPwrDetected = false;
        private bool m_UsbPllUnlockDetected = false;

        /// <summary>
        /// Cal-time temperature belonging to the active X2 table. SelectExtMix2XPathValues copies
        /// it in the non-USB case, and loadExtLORam subtracts it from the system temperature.
        /// </summary>
        private double m_CurrentTempAtTimeOfCal2XPath;
        private double m_TempAtTimeOfCalX1Path;
        private double m_TempAtTimeOfCalX2Path;
        private double m_TempAtTimeOfCalX2APath;
        private double m_TempAtTimeOfCalX2BPath;
        private double m_TempAtTimeOfCalX2CPath;
        private double m_CurrentSystemTemp;

        /// <summary>
        /// Coefficients of the correction factor in loadExtLORam: A*dT^2 + B*dT + C*dT*dF^2 +
        /// D*dT*dF + 1, where dT is the temperature offset and dF the offset from the mid-band
        /// frequency.
        /// </summary>
        private double m_ACoefficientX1Path;
        private double m_ACoefficientX2Path;
        private double m_BCoefficientX1Path;
        private double m_BCoefficientX2Path;
        private double m_CCoefficientX1Path;
        private double m_CCoefficientX2Path;
        private double m_DCoefficientX1Path;
        private double m_DCoefficientX2Path;

        /// <summary>
        /// Settling window in seconds for SmartReadLODetector. The default 0.012 s gives a 3 ms
        /// steadiness check.
        /// </summary>
        private double m_LODacReadSettlingTimeSec = 0.012;
        /// <summary>
        /// Detector tolerance in volts. It is the match window of both binary searches and the
        /// noise band that SmartReadLODetector ignores.
        /// </summary>
        private double m_CloseEnoughThreshold = 0.0009;
        private Guid m_ExtMixGUID;
        private CodeTimer m_timer;

		/// <summary>
		/// Sets only the mode-array size, the step size and the USB instance. Latches, the DAC and
		/// the calibration tables stay unset until Bind.
		/// </summary>
		public ExternalMixLo()
        {
            PhysicsTrace.Trace(TraceEventType.Information,
                               "Constructing ExternalMixLo object");
            SIZEOFMODETABLE = 2;
            FREQSTEPSIZE = sm_FreqIncrement;
            m_ExtMixLoMode = new int[SIZEOFMODETABLE];
            m_ExternalMixerUSB = ExternalMixerUSB.Instance;
            m_timer = new CodeTimer();
            m_ExtMixUsbConnected = false;
        }

        #region -- leveling related

        /// <summary>
        /// This is the size of the cal tables, representing the number
        /// of combined fine and coarse calibration factors 
        /// </summary>
        public int SizeOfCalTable
        {
            get
            {
                // With m_ExtLoDacX2Length at 0 this is 257: row 0 plus 256 rows. loadExtLORam
                // writes those rows to hop-RAM addresses 0..255 for X1 and 256..511 for X2.
                return Math.Max(SIZEOFX1CALTABLE, this.m_ExtLoDacX2Length) + 1;
            }
        }

        /// <summary>
        /// ExtMixModeRowChanged casts the raw cal value to this enum, so the file's numbers map
        /// straight onto these members.
        /// </summary>
        public enum ExtMixLoStateEnum
        {
            ExtMixLoOff     = 0,
            ExtMixLoOnX1    = 1,
            ExtMixLoOnX2    = 2,
            ExtMixLoCal     = 3
        }

        /// <summary>
        /// Property to enable/disable setting the external L.O in 'nulling mode'
        /// so that we can perform cal shots. 
        /// </summary>
        public ExtMixLoStateEnum ExtMixLoState
        {
            // In the shown code only ExtMixLoCal changes behaviour: SetupSweep then leaves the LO
            // on the DAC instead of the hop RAM.
            get { return m_ExtMixLoState; }

            set
            {
                if (value != m_ExtMixLoState)
                {
                    m_ExtMixLoState = value;
                }
            }
        } // end of prop ExtMixLoState

        /// <summary>
        /// Writing 0 or 1 switches between direct DAC control and hop-RAM control, as in
        /// m_SweepEnableEnum.
        /// </summary>
        public uint SweepEnable
        {
            get { return (uint)m_ExtLOSweepEnableLatch.Value; }

            set { m_ExtLOSweepEnableLatch.Set(value); }
        }

        public uint RamAddress
        {
            get { return (uint)m_ExtLORamAddressLatch.Value; }

            set { m_ExtLORamAddressLatch.Set(value); }
        }

        public double SweepRate
        {
            get
            {
                // The latch holds Hz/s multiplied by 0.000549755813888, so dividing converts back.
                // The doubling that the setter applies on X2 routes is not undone here.
                double rateHz = (double)m_ExtLOSweepRateLatch.Value / 0.000549755813888;

                return rateHz;
            }

            set
            {
                // On X2 routes the latch gets twice the requested rate, in line with
                // FreqToLatchVal, which also doubles X2 frequencies. This reads the stored route,
                // so set the route first.
                if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2 ||
                    m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A ||
                    m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B ||
                    m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2C)
                    value *= 2.0;
                // Rounds to the nearest count. For example, 1e9 Hz/s on X1 gives 549755813.888 +
                // 0.5, stored as 549755814. The same request on X2 stores 1099511628.
                int newRate = (int)((value * 0.000549755813888) + 0.5);
                m_ExtLOSweepRateLatch.Set(newRate);
            }
        }

        /// <summary>
        /// Decodes a frequency latch: bit 20 selects the X2 grid, and the low 20 bits count
        /// 1/4096ths of a 25 MHz step. For example, 0x102000 has bit 20 set and low bits 8192,
        /// which is 2 steps above 7.75 GHz, or 7.8 GHz. The value 0x002000 decodes to 3.55 GHz.
        /// </summary>
        private double adjustFreqForPath(ulong arg)
        {
            double freqHz;

            if ((arg & 0x100000UL) != 0)
            {
                // X2
                freqHz  = ((double)(arg & 0xFFFFFUL) / 4096.0) * FREQSTEPSIZE +
                                sm_StartLoFreqX2Path;
            }
            else
            {
                // X1
                freqHz  = ((double)(arg & 0xFFFFFUL) / 4096.0) * FREQSTEPSIZE +
                               sm_StartLoFreqX1Path;
            }

            return (freqHz);
        } // end of adjustFreqForPath()

        /// <summary>
        /// Encodes a frequency for the start, stop and next-start latches using the stored route.
        /// X1 counts from 3.5 GHz. X2 doubles the argument, counts from 7.75 GHz and sets bit 20.
        /// For example, 3.8875 GHz on X2 becomes 7.775 GHz, one step, so the latch gets 4096 +
        /// 0x100000 = 1052672, and the getters read that back as 7.775 GHz.
        /// </summary>
        private UInt32 FreqToLatchVal(double arg)
        {
            double LO1CommonModeFreqHz;

            if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX1)
            {
                LO1CommonModeFreqHz = Math.Floor(((arg - sm_StartLoFreqX1Path) / FREQSTEPSIZE) * 4096.0);
            }
            else if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2 ||
                     m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A ||
                     m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B ||
                     m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2C)
            {
                LO1CommonModeFreqHz = Math.Floor((((arg * 2.0) - sm_StartLoFreqX2Path) / FREQSTEPSIZE * 4096.0)
                                                 + 0x100000);
                                                                                                // Select bit makes the latch value map to 7.75 GHz instead
            }
            else
            {
                // Any route other than the five external-mixing bands throws, so the route must be
                // valid before any frequency setter runs. SetupSweep ensures this by checking
                // IsExtMixBand.
                throw new Exception("PathRouting: invalid at this time");
            }
            return ((UInt32)LO1CommonModeFreqHz);
        } // end of FreqToLatchVal()

        /// <summary>
        /// Reads decode the latch with adjustFreqForPath. Writes encode with FreqToLatchVal and
        /// therefore depend on the current route; NextStartFreq and StopFreq follow the same rules.
        /// </summary>
        public double StartFreq
        {
            get
            {
                UInt64 latchVal = this.m_ExtLOStartFreqLatch.Value;

                return adjustFreqForPath(latchVal);
            }

            set
            {
                UInt32 latchVal = FreqToLatchVal(value);
                if (latchVal < 0) latchVal = 0;

                this.m_ExtLOStartFreqLatch.Set(latchVal);
            }
        } // end of prop StartFreq        

        public double StopFreq
        {
            get
            {
                UInt64 latchVal = this.m_ExtLOStopFreqLatch.Value;

                return adjustFreqForPath(latchVal);
            }

            set
            {
                UInt32 latchVal = FreqToLatchVal(value);
                if (latchVal < 0) latchVal = 0;

                this.m_ExtLOStopFreqLatch.Set(latchVal);
            }
        } // end of prop StopFreq
        public double NextStartFreq
        {
            get
            {
                UInt64 latchVal = this.m_ExtLONextStartFreqLatch.Value;

                return adjustFreqForPath(latchVal);
            }

            set
            {
                UInt32 latchVal = FreqToLatchVal(value);
                if (latchVal < 0) latchVal = 0;

                this.m_ExtLONextStartFreqLatch.Set(latchVal);
            }
        } // end of prop NextStartFreq

        /// <summary>
        /// Writing 1 restarts the hop with the latched values, which is how SetHwForExtMixLoOn
        /// finishes programming a segment.
        /// </summary>
        public uint ResetSweepStrobe
        {
            get { return (uint)m_ExtLOResetSweepStrobeLatch.Value; }

            set { m_ExtLOResetSweepStrobeLatch.Set(value); }
        }

        public uint LO2DacReadBack
        {
            get { return (uint)this.m_ExtLO2DacReadBackLatch.Value; }
        }

        // Get from the hop circuitry, how far we've hopped
        // Units = Hz
        public double CurrentFreq
        {
            // Decodes the hop circuit's present position with the same format as StartFreq.
            get
            {
                UInt64 latchVal = this.m_ExtLOCurrentFreqLatch.Value;

                return adjustFreqForPath(latchVal);
            }
        }

       
        // Returns how long to wait in seconds to check the LO detector power
        // after we ask the LO to switch power levels.  This is mainly for testing
        public double LODacReadSettlingTimeSec
        {
            get { return m_LODacReadSettlingTimeSec; }
            set
            {
                if (m_LODacReadSettlingTimeSec != value) m_LODacReadSettlingTimeSec = value;
            }
        }
      
        public double CloseEnoughThreshold
        {
            get { return m_CloseEnoughThreshold; }
            set
            {
                if (m_CloseEnoughThreshold != value) m_CloseEnoughThreshold = value;
            }
        }

        /// <summary>
        /// Returns -1 unless the USB mixer is On or LevOn and has a PLL. Under the same conditions
        /// the setter does nothing.
        /// </summary>
        public double SecondLoFrequency
        {
            get
            {
                if ((ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.On) ||
                    (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.LevOn))
                {
                    if (m_ExternalMixerUSB.HasPLL)
                        return m_ExternalMixerUSB.PLLFrequency;
                    else
                        return -1;
                }
                else
                    return -1;
            }
            set
            {
                if ((ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.On)||
                    (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.LevOn))
                {
                    if (m_ExternalMixerUSB.HasPLL)
                        m_ExternalMixerUSB.PLLFrequency = value;
                }
            }
        }

        public double UsbMixerLoVoltage
        {
            get
            {
                // Stays 0.0 when the mixer is neither On nor LevOn, because no read is made.
                double detVoltage = 0.0;

                if ((ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.LevOn) ||
                    (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.On))
                {
                    m_ExternalMixerUSB.readDetectorVoltage(ref detVoltage);
                }

                return detVoltage;
            }
        }

        /// <summary>
        /// Setting true marks the hop RAM for reload at the next sweep setup. Setting false is
        /// ignored, so only loadExtLORam clears the flag.
        /// </summary>
        public bool ExtLoHopRamDirty
        {
            get
            {
                return m_ExtLoHopRamDirty;
            }

            set
            {
                if (value == true)
                    m_ExtLoHopRamDirty = true;
            }
        }

        /// <summary>
        /// Bind to Hw.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Control ports
            this.m_ExtLOSweepEnableLatch.Bind(hwMgr);
            // Binds each latch and takes the LO power DAC by name from the hardware manager; the
            // `as` cast gives null if that object is not a Dac12Bit. It then subscribes one
            // handler per cal file, covering the tables, the mode, the temperature-slope and the
            // system-temperature files, and hooks the USB mixer events. A cal file that is missing
            // or not a BasicCalFile is skipped, and its table keeps the zeros it is allocated
            // with.
            this.m_ExtLORamAddressLatch.Bind(hwMgr);
            this.m_ExtLORamWriteLatch.Bind(hwMgr);
            this.m_ExtLORamReadLatch.Bind(hwMgr);

            this.m_ExtLOResetSweepStrobeLatch.Bind(hwMgr);
            this.m_ExtLOStartFreqLatch.Bind(hwMgr);
            this.m_ExtLOStopFreqLatch.Bind(hwMgr);
            this.m_ExtLONextStartFreqLatch.Bind(hwMgr);
            this.m_ExtLOSweepRateLatch.Bind(hwMgr);
            this.m_ExtLOCurrentFreqLatch.Bind(hwMgr);
            this.m_ExtLO2DacReadBackLatch.Bind(hwMgr);

            this.m_UWMixer2IFLOLatch.Bind(hwMgr);
            this.m_LOFreqDoubler.Bind(hwMgr);
            this.m_UWMixer2In.Bind(hwMgr);
            this.m_SwitchControlAllLatch.Bind(hwMgr);

            // Control ports
            this.m_LO2SweptPowerControlDac = (hwMgr.GetHardware("LO2SweptPowerControlDac") as Dac12Bit);

            // Register a notification from the cal file for 1x value changes.

            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPath") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix1XPathRowChanged;
            }
            // Register a notification for 2x value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPath") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XPathRowChanged;
            }

            // Register a notification for 2xA value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XAPath") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XAPathRowChanged;
            }

            // Register a notification for 2xB value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XBPath") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XBPathRowChanged;
            }

            // Register a notification for 2xC value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XCPath") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XCPathRowChanged;
            }

            // Register a notification for mixer value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMixMode") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMixModeRowChanged;
            }

            // Register a notification from the cal file for 1x value changes.

            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPathUSB") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix1XPathUSBRowChanged;
            }
            // Register a notification for 2x value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathUSB") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XPathUSBRowChanged;
            }

            // Register a notification for 2xA value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XAPathUSB") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XAPathUSBRowChanged;
            }

            // Register a notification for 2xB value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XBPathUSB") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XBPathUSBRowChanged;
            }

            // Register a notification for 2xC value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XCPathUSB") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XCPathUSBRowChanged;
            }

            // Register a notification from the cal file for 1x value changes.

            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPathUSBBand2") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix1XPathUSBBand2RowChanged;
            }
            // Register a notification for 2x value changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathUSBBand2") as BasicCalFile;

            if (calFile != null)
            {
                calFile.ItemChanged += this.ExtMix2XPathUSBBand2RowChanged;
            }

            // Register a notification for temperature slope coefficient changes.
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMixTempOffsetSlope") as BasicCalFile;

            if (calFile != null)
                calFile.ItemChanged += this.ExtMixTempOffsetSlopeRowChanged;

            // Register a notification for system temperature changes.
            calFile = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;

            if (calFile != null)
                calFile.ItemChanged += this.SystemTemperatureRowChanged;

            // Register an event to detect connect and disconnect notifications
            m_ExternalMixerUSB.StateChangedEvent += ExtMixUSBChanged;
            m_ExternalMixerUSB.LOLostEvent += ExtMixLostLOPower;
            m_ExternalMixerUSB.ConditionChangedEvent += ExtMixConditionChanged;


            // Allocate the CAL tables
            m_ExtMixLoX1CalValues = new int[this.SizeOfCalTable];
            // Every table gets the same size, so row indexes stay interchangeable when
            // SelectExtMix2XPathValues swaps m_PX2LOPath_CalValues between them.
            this.m_ExtMixLoX2CalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2ACalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2BCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2CCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX1USBCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2USBCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2AUSBCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2BUSBCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2CUSBCalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX1USBBand2CalValues = new int[this.SizeOfCalTable];
            this.m_ExtMixLoX2USBBand2CalValues = new int[this.SizeOfCalTable];

        } // end of Bind()

        public override void Init()
        {
            // Starts USB monitoring and makes the plain X2 table active by default. It reads the
            // array allocated in Bind, so Bind must run first.
            m_ExternalMixerUSB.initUsbMonitor();
            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2CalValues;

        } // end of Init()

        /// <summary>
        /// True only for the five external-mixing routes: X1, X2, X2A, X2B and X2C.
        /// </summary>
        public static bool IsExtMixBand(MixFreqBandRouteSelectEnum band)
        {
            if ((band == MixFreqBandRouteSelectEnum.ExMxBandX1) ||
                (band == MixFreqBandRouteSelectEnum.ExMxBandX2) ||
                (band == MixFreqBandRouteSelectEnum.ExMxBandX2A) ||
                (band == MixFreqBandRouteSelectEnum.ExMxBandX2B) ||
                (band == MixFreqBandRouteSelectEnum.ExMxBandX2C))
                return true;
            return false;
        } // end of IsExtMixBand()


        public virtual void ResetToLowPowerState(MixFreqBandRouteSelectEnum mixingRoute)
        {
            // Decides from the route stored by the last SetupSweep rather than from the argument.
            if (IsExtMixBand(m_MixFreqBandRoute))
            {
                SetHwForExtMixLoOff();
            }
        }


        /// <summary>
        /// Takes the segment info and modifies which switches/latches are set according to the type 
        /// of sweep
        /// </summary>
        /// <param name="segmentInfo"></param>
        public void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            // Stores the route first, because the latch setters called below encode against it. In
            // the cal state the LO stays under direct DAC control. In other states on an external
            // band the hop RAM and latches are loaded. Any other route turns the hop off, and
            // status reporting is enabled only in the normal external-mixing case.
            m_MixFreqBandRoute = segmentInfo.MixFreqBandRoute;
            if (IsExtMixBand(m_MixFreqBandRoute))
            {
                if (m_ExtMixLoState == ExtMixLoStateEnum.ExtMixLoCal)
                {
                    SetHwForExtMixLoCal();
                    m_ReportUsbStatus = false;
                }
                else
                {
                    SetHwForExtMixLoOn(segmentInfo);
                    m_ReportUsbStatus = true;
                }
            }
            else
            {
                SetHwForExtMixLoOff();
                m_ReportUsbStatus = false;
            }
        } // end of SetupSweep()

        #endregion -- leveling related
    
        /// <summary>
        /// Binary search for the LO power DAC value that gives the desired level at the detector.
        /// </summary>
        /// <param name="arg">
        /// The desired mix LO level at the switching detector 
        /// </param>
        /// <returns>
        /// DAC value ** from LO2 Power Control Latch Coarse level section** which most closely results
        /// in a level within the LO2_DETECTOR_RESOLUTION at the LO output switch of the desired level.
        /// The LO output switch is after the multiplier which needs to be on to find the multiplier power.        
        /// </returns>
        public int ExtMixLoLevelAlign(double arg)
        {
            // Halves the DAC range until the detector reading is within CloseEnoughThreshold of
            // the target voltage. A reading above the target moves the search toward higher DAC
            // codes. With a 0..4095 range the first guess is 2048; a high reading then raises the
            // floor to 2049 and makes the next guess 3072. Hop sweeping is disabled first so the
            // forced DAC value actually drives the LO, and the last code tried stays on the DAC.
            int maxLODac = this.m_LO2SweptPowerControlDac.MaxDacValue; //4095;
            int minLODac = this.m_LO2SweptPowerControlDac.MinDacValue; //0;

            int currentmaxLODac = maxLODac;
            int currentminLODac = minLODac;
  
            double LOLevelDesired = arg; //in V             

            double LODetReading = 0.0;  // in V            

            int LODacEstimation = 0;

            int MaxLOEstimationTries = 5;

            this.SweepEnable = 0;
            
            //adjusting within tolerance range            
            while (currentmaxLODac >= currentminLODac)   
            {
                    // Rounds the midpoint up: for example, (4095 + 2049) / 2.0 + 0.5 = 3072.5,
                    // which truncates to 3072.
                    LODacEstimation = (int)((currentmaxLODac + currentminLODac)/ 2.0 + 0.5);
                    this.m_LO2SweptPowerControlDac.ForceCurrentDacValue = LODacEstimation;
                    LODetReading = SmartReadLODetector();

                    if (Math.Abs(LODetReading - LOLevelDesired) < this.m_CloseEnoughThreshold)
                    {
                        break;
                    }
                    else if (LODetReading > LOLevelDesired)
                    {
                        currentminLODac = LODacEstimation + 1;
                    }
                    else
                    {
                        currentmaxLODac = LODacEstimation - 1;
                    }

                    if (MaxLOEstimationTries > 1)
                    {
                        MaxLOEstimationTries--;
                    }
            } // end of while

            if (LODacEstimation > maxLODac) LODacEstimation = maxLODac;
            else if (LODacEstimation < minLODac) LODacEstimation = minLODac;
            
            return LODacEstimation;
        } // end of ExtMixLoLevelAlign()

        // Binary search for LO Atten value which yields the target level

        public int ExtMixLoAttenAlign(double arg, int argLODac)
        {
            // Runs the same binary search as ExtMixLoLevelAlign, but over the USB mixer attenuator
            // from 0 to LoAttenDacMax, with the LO DAC held at argLODac. A reading above the
            // target moves the search to higher settings.
            int maxAttenDacVal = (int)m_ExternalMixerUSB.LoAttenDacMax;
            int loAttenMax = maxAttenDacVal;
            int loAttenMin = 0;

            int LODacValue = argLODac;
            double LOLevelDesired = arg; //in V             

            double LODetReading = 0.0;  // in V          

            int LOAttenEstimation = 0;

            this.SweepEnable = 0;

            // The LO power is fixed before the search, so only the attenuator changes between
            // reads.
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = LODacValue;

            //adjusting within tolerance range            
            while (loAttenMax >= loAttenMin)
            {
                LOAttenEstimation = (int)(((loAttenMax + loAttenMin) / 2.0) + 0.5);
                m_ExternalMixerUSB.setAttenuator(LOAttenEstimation);
                LODetReading = SmartReadLODetector();

                if (Math.Abs(LODetReading - LOLevelDesired) < this.m_CloseEnoughThreshold)
                {
                    break;
                }
                else if (LODetReading > LOLevelDesired)
                {
                    loAttenMin = LOAttenEstimation + 1;
                }
                else
                {
                    loAttenMax = LOAttenEstimation - 1;
                }
            } // end of while

            // Landing exactly on either end of the range, not only beyond it, logs a warning. The
            // final value is written again whether or not it was clipped, so the attenuator always
            // matches the returned setting.
            if (LOAttenEstimation >= maxAttenDacVal)
            {
                PhysicsTrace.PostToLog(EventLogEntryType.Warning, "Clipped external mixer LO attenuator setting to minimum attenuation (needs higher LO power)");
                LOAttenEstimation = maxAttenDacVal;
            }
            else if (LOAttenEstimation <= 0)
            {
                PhysicsTrace.PostToLog(EventLogEntryType.Warning, "Clipped external mixer LO attenuator setting to maximum attenuation (needs lower LO power)");
                LOAttenEstimation = 0;
            }

            //set to adjusted/safe atten value in range  
            m_ExternalMixerUSB.setAttenuator(LOAttenEstimation);

            return LOAttenEstimation;
        } // end of ExtMixLoAttenAlign()

        /// <summary>
        /// Fills dacVal with the stored code for the index and band, but reads the detector with
        /// the hardware as it is currently set; the code is not applied first.
        /// </summary>
        public double GetLevelAtDetector(int loCalIndex, ref int dacVal, MixFreqBandRouteSelectEnum mixerBand)
        {
            dacVal = GetDacValue(loCalIndex, mixerBand);
            return SmartReadLODetector();
        } // end of GetLevelAtDetector()

        /// <summary>
        /// Chooses among the plain X2-family tables. X1 and any other route fall to the default and
        /// read the plain X2 table. An index outside 0..SizeOfCalTable-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetDacValue(int loCalIndex, MixFreqBandRouteSelectEnum mixerBand)
        {
            int GetDacValueReturnValue = 0;

            switch (mixerBand)
            {
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    GetDacValueReturnValue = this.m_ExtMixLoX2ACalValues[loCalIndex];
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                    GetDacValueReturnValue = m_ExtMixLoX2BCalValues[loCalIndex];
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    GetDacValueReturnValue = this.m_ExtMixLoX2CCalValues[loCalIndex];
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2:
                default:
                    GetDacValueReturnValue = m_ExtMixLoX2CalValues[loCalIndex];
                    break;
            }
            return GetDacValueReturnValue;

        } // end of GetDacValue()

        /// <summary>
        /// Drives the DAC to a high code and reads the detector, then drops the DAC to 0 and reads
        /// again. A swing larger than LOConnectedThreshold divided by the multiplier counts as
        /// connected; for example, a threshold of 0.2 with multiplier 2 needs a swing above 0.1.
        /// The DAC is left at 0 afterwards.
        /// </summary>
        public bool ckLOAtMixer()
        {

            // Test if we see the external LO at LO2's output.  For example, a cable from LO2 to SWP's LO input, SWP's LO output to SWP's det, or SWP to extmix's LO input and extmix's det to SWP's det.

            bool conn;
            double loDetLevelZero = 0;
            int loMultValue = 2;

            // By default the high level comes from row 128 of the plain X2 table.
            int loDetLevelHiDac = this.m_ExtMixLoX2CalValues[128];

            if ((int)((BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters")).GetValue(0) == 0)
            {
                // If we used the swept display as the x2 path, add a factor of 2 to the loMult and
                // set the DAC to a very low value
                loMultValue = 4; // LO_STAGE*2
                // 2K is just blindingly ignoring the cal file index 128
                loDetLevelHiDac = 2048 + 3; 
            }

            this.m_LO2SweptPowerControlDac.ForceCurrentDacValue = loDetLevelHiDac;

            double loDetLevelHi = SmartReadLODetector();
            this.m_LO2SweptPowerControlDac.ForceCurrentDacValue = 0;
            loDetLevelZero = SmartReadLODetector();

            // The multiplier of 4 on the swept-display path halves the swing needed compared with
            // the default of 2.
            double threshold = this.m_ExternalMixerUSB.LOConnectedThreshold / loMultValue;

            if (Math.Abs(loDetLevelHi - loDetLevelZero) > Math.Abs(threshold))
            {
                conn = true;
            }
            else
            {
                conn = false;
            }

            return conn;

        } // end of ckLOAtMixer()

        /// <summary>
        /// //test the LO detector with the LO at full power to see how much switching time isn't settling
        /// at the 2nd LO.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="timeInMs"></param>
        public void settleTestLODetVoltageVsLOPwr(string filename, int timeInMs)
        {
            // Steps the DAC from 1024 up to 3072, and later from 3072 back to 1024, each time
            // after a 0.1 s hold at the starting code. After each step it samples the detector as
            // fast as the USB reads allow for timeInMs. Each sample is written as the stopwatch
            // tick count divided by 10000 and the voltage, with a blank line separating the rising
            // and falling runs.
            List<double> minLVoltages = new List<double>(400);
            List<double> maxLVoltages = new List<double>(400);
            List<long> minLoopTicks = new List<long>(400);
            List<long> maxLoopTicks = new List<long>(400);
            double detVoltage = 0;
            
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 1024;
            SystemTimer.Tarry(0.1);
            
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 3072;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (sw.ElapsedMilliseconds < timeInMs)
            {
                minLoopTicks.Add(sw.ElapsedTicks);
                m_ExternalMixerUSB.readDetectorVoltage(ref detVoltage);
                minLVoltages.Add(detVoltage);
            }

            
            // Reset zeroes the stopwatch, so the second run's times also start at 0.
            sw.Reset();
            
            
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 3072;
            SystemTimer.Tarry(0.1); //overtarry

            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 1024;

            sw.Start();

            while (sw.ElapsedMilliseconds < timeInMs)
            {
                maxLoopTicks.Add(sw.ElapsedTicks);
                m_ExternalMixerUSB.readDetectorVoltage(ref detVoltage);
                maxLVoltages.Add(detVoltage);
            }

            // Any exception while formatting or writing is caught and discarded, so an unusable
            // path leaves no file and raises no error.
            try
            {
                int sampleMin = Math.Min(minLVoltages.Count, minLoopTicks.Count);
                
                StringBuilder sb = new StringBuilder();
                for (int n = 0; n < sampleMin; n++)
                {
                    sb.AppendFormat("{0},{1}" + Environment.NewLine, minLoopTicks[n] / 10000.0, minLVoltages[n]);
                }
                
                sb.AppendLine();    //new line so easier to plot

                sampleMin = Math.Min(maxLVoltages.Count, maxLoopTicks.Count);

                for (int n = 0; n < sampleMin; n++)
                {
                    sb.AppendFormat("{0},{1}" + Environment.NewLine, maxLoopTicks[n] / 10000.0, maxLVoltages[n]);
                }
                
                using (StreamWriter sw1 = new StreamWriter(filename)) 
                {
                   sw1.Write(sb.ToString());   
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// determine whether to do normal sweep from low to high in GUI freq 
        /// OR to sweep from high to low depending 
        /// on a usb mixer with an upper sideband.
        /// </summary>
        /// <returns></returns>
        public bool InvertSweepDirection(MixerSetup mixSetup)
        {
            // Returns true only when the USB mixer is On or LevOn and the setup selects the upper
            // sideband. A null setup gives false.
            if ((ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.LevOn) ||
                (ExternalMixerUSB.ExtMixState == ExternalMixerUSB.ExternalMixerState.On))
            {
                if (mixSetup != null)
                {
                    if (mixSetup.IFPath == ExternalMixerIFPath.UpperSideband)
                        return true;
                }
            }           

            return false;
        } // end of InvertSweepDirection()

        // Read the LO level at the detector.  Attempt to handle ripples and other glitches
        // by keeping a set of detector trace data, and tossing spurious data.
        protected double SmartReadLODetector()
        {
            // Reads the detector repeatedly and returns the last reading. It stops once the
            // reading has been unchanged for a quarter of the settling time (at least 1 ms), or
            // when the whole settling time runs out. Stored readings that are more than
            // CloseEnoughThreshold away from a new one are dropped, so ripple within that band
            // does not restart the steadiness clock.
            List<double> levelReadings = new List<double>();
            List<DateTime> stepTime = new List<DateTime>();

            double LOOverDriveTimeMs = m_LODacReadSettlingTimeSec; //start at this
            TimeSpan quarterChainTime = TimeSpan.FromSeconds(LOOverDriveTimeMs / 4); 

            // The 1 ms floor applies whenever the settling time is under 0.004 s.
            if (quarterChainTime < TimeSpan.FromMilliseconds(1)) 
                quarterChainTime = TimeSpan.FromMilliseconds(1);
            DelayTimer minDelay = new DelayTimer(LOOverDriveTimeMs);

            bool minimumDelayComplete = false;
            bool done = false;
            double value = 0.0;
            double tolerance = this.m_CloseEnoughThreshold;

            // Initial reading
            m_ExternalMixerUSB.readDetectorVoltage(ref value);
            DateTime now;
            DateTime lastLevelChange = DateTime.Now;

            levelReadings.Add(value);
            stepTime.Add(lastLevelChange);

            // The loop exits when either flag is set. The pass in which the deadline flag is set
            // still reads once more before leaving.
            while (done == false && minimumDelayComplete == false)
            {
                // Check whether the settling time has run out.
                if (minDelay.DelayDone() == true)
                {
                    minimumDelayComplete = true;
                }

                // Read to see if the level has changed since the last reading.
                now = DateTime.Now;
                double tmpReading = 0.0;

                m_ExternalMixerUSB.readDetectorVoltage(ref tmpReading);

                // The comparison is exact, so any change in the reading, however small, goes
                // through the trimming below.
                if (value != tmpReading)
                {
                    // Level has changed.

                    // Remove all fluctuations prior to this level
                    int clearLevel = -1;
                    // Finds the newest stored reading that differs from the new one by more than
                    // the tolerance. Example with tolerance 0.0009: a history of 1.000, 1.0005 and
                    // 1.1000 against a new 1.1004 gives differences of 0.1004, 0.0999 and 0.0004.
                    // Index 1 is the last outlier, so the first two entries are removed.
                    for (int i = 0; i < levelReadings.Count; i++)
                    {
                        if (Math.Abs(levelReadings[i] - tmpReading) > tolerance)
                        {
                            clearLevel = i;
                        }
                    }

                    if (clearLevel >= 0)
                    {
                        for (int i = 0; i <= clearLevel; i++)
                        {
                            levelReadings.RemoveAt(0);
                            stepTime.RemoveAt(0);
                        }
                        // The steadiness clock restarts at the oldest surviving reading, or at now
                        // if none survive.
                        if (stepTime.Count > 0)
                            lastLevelChange = stepTime[0];
                        else
                            lastLevelChange = now;
                    }

                    // Always add the latest measurement to the list of readings.
                    levelReadings.Add(tmpReading);
                    stepTime.Add(now);
                    value = tmpReading;
                }
                else
                {
                    // We're steady, but we may have some spurious data.
                    if ((now - lastLevelChange) >= quarterChainTime)
                    {
                        done = true;
                    }
                }
            } // while


            // A timeout still returns the latest reading; only a trace message records it.
            if (done == false)
            {
                PhysicsTrace.Trace(TraceEventType.Information,
                    "ExternalMixLO.SmartReadLODetector: Ran out of time to settle");
            }

            return value;
        }

        #region USB Mixer

        /// <summary>
        /// Registers the connected mixer's model, serial number, type, IF paths and aux IF limits
        /// under a new GUID on each connect. RemoveUSBInfo unregisters using the most recent GUID.
        /// </summary>
        private void AddUSBInfo()
        {
            Hashtable _extMixUSBProp = new Hashtable();
            m_ExtMixGUID = System.Guid.NewGuid();
            _extMixUSBProp.Add("ID", m_ExtMixGUID);
            _extMixUSBProp.Add("Type", USBDeviceType.External_Mixer);
            _extMixUSBProp.Add("Model", m_ExternalMixerUSB.Model);
            _extMixUSBProp.Add("Serial", m_ExternalMixerUSB.Serial);
            _extMixUSBProp.Add("ModelType", m_ExternalMixerUSB.MixerType);
            _extMixUSBProp.Add("Paths", m_ExternalMixerUSB.SupportedIFPaths);
            _extMixUSBProp.Add("AuxIfFrequencyMin", m_ExternalMixerUSB.MinAuxIfFrequency);
            _extMixUSBProp.Add("AuxIfFrequencyMax", m_ExternalMixerUSB.MaxAuxIfFrequency);

            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_ExtMixGUID.ToString(), _extMixUSBProp);

        }

        private void RemoveUSBInfo()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_ExtMixGUID.ToString());
        }

        /// <summary>
        /// Holds the path chosen by the last SelectExtMix2XPathValues, so that repeated selections
        /// of the same path leave the RAM clean.
        /// </summary>
        private MixFreqBandRouteSelectEnum CurrentExternalMixingPathValue
        {
            get
            {
                return m_CurrentExternalMixingPathValue;
            }
            set
            {
                m_CurrentExternalMixingPathValue = value;
            }
        } // end of prop CurrentExternalMixingPathValue

        /// <summary>
        /// Points m_PX2LOPath_CalValues at the table for the current route. Without a USB mixer it
        /// also records that table's cal temperature. With one, the X2 route picks band table 0 or
        /// 1 from MixerBandIndex of half the harmonic, and any other index uses band 0. The hop RAM
        /// is marked dirty when the path changes, or, on X2, when the band index changes.
        /// </summary>
        private void SelectExtMix2XPathValues(int harmArg)
        {
            MixFreqBandRouteSelectEnum newExternalMixingPath = MixFreqBandRouteSelectEnum.InvalidBand;
            int freqBand = -1;

            if (!m_ExtMixUsbConnected)
            {
                switch (this.m_MixFreqBandRoute)
                {
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        {
                            // The cal temperature is copied together with the table, so the
                            // correction in loadExtLORam uses the temperature of the table being
                            // loaded.
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2CalValues;
                            this.m_CurrentTempAtTimeOfCal2XPath = this.m_TempAtTimeOfCalX2Path;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2;
                            break;
                        }
                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2ACalValues;
                            this.m_CurrentTempAtTimeOfCal2XPath = this.m_TempAtTimeOfCalX2APath;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2A;
                            break;
                        }
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2BCalValues;
                            this.m_CurrentTempAtTimeOfCal2XPath = this.m_TempAtTimeOfCalX2BPath;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2B;
                            break;
                        }
                    case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2CCalValues;
                            this.m_CurrentTempAtTimeOfCal2XPath = this.m_TempAtTimeOfCalX2CPath;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2C;
                            break;
                        }
                    default:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2CalValues;
                            this.m_CurrentTempAtTimeOfCal2XPath = this.m_TempAtTimeOfCalX2Path;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2;
                            break;
                        }
                }
            }
            else //ext usb mixers
            {
                switch (this.m_MixFreqBandRoute)
                {
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        {
                            // Uses integer division: a harmonic of 8 passes 4, and -5 passes -2.
                            switch (m_ExternalMixerUSB.MixerBandIndex(harmArg/2))
                            {
                                case 0:
                                    {
                                        this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2USBCalValues;
                                        freqBand = 0;
                                        break;
                                    }
                                case 1:
                                    {
                                        this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2USBBand2CalValues;
                                        freqBand = 1;
                                        break;
                                    }
                                default:
                                    {
                                        this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2USBCalValues;
                                        freqBand = 0;
                                        break;
                                    }
                            }

                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2;
                            break;
                        }

                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                        {
                            // X2A, X2B and X2C each have a single USB table, so freqBand stays -1
                            // for them.
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2AUSBCalValues;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2A;
                            break;
                        }
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2BUSBCalValues;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2B;
                            break;
                        }
                    case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2CUSBCalValues;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2C;
                            break;
                        }
                    default:
                        {
                            this.m_PX2LOPath_CalValues = this.m_ExtMixLoX2USBCalValues;
                            newExternalMixingPath = MixFreqBandRouteSelectEnum.ExMxBandX2;
                            break;
                        }
                }
            }

            // Selections without a USB mixer leave freqBand at -1, so switching between plain X2
            // and USB X2 band 0 still counts as a change.
            if (newExternalMixingPath != this.CurrentExternalMixingPathValue
                || (newExternalMixingPath == MixFreqBandRouteSelectEnum.ExMxBandX2 && m_CurrentX2PathBandIndex != freqBand))
            {
                m_CurrentX2PathBandIndex = freqBand;
                this.CurrentExternalMixingPathValue = newExternalMixingPath;
                this.m_ExtLoHopRamDirty = true;
            }
        } // end of SelectExtMix2XPathValues()


        /// <summary>
        /// Writes every table row to the hop RAM. Row i goes to address i-1 for X1 and 255+i for
        /// X2, and covers the path's start frequency plus 25 MHz x (i-1). Without a USB mixer each
        /// code is scaled by the temperature factor, which is exactly 1 when the system temperature
        /// equals the cal temperature; with one, codes are written unchanged. The dirty flag is
        /// cleared at the end.
        /// </summary>
        private void loadExtLORam()
        {
            int X1Address = 0;
            int X2Address = SIZEOFX1CALTABLE;
            double openLoopBurden = 0.0;
            double devFromTempCenterPoint = 0.0;
            double devFromFiftyGigCenterPoint = 0.0;
            for (int i = 1; i < this.SizeOfCalTable; i++, X1Address++, X2Address++)
            {
                if (!m_ExtMixUsbConnected)
                {
                    //If we are not using the USB controller

                    //only add if values from the cal file are for X1 path
                    if (X1Address < SIZEOFX1CALTABLE)
                    {
                        //X1 path
                        devFromTempCenterPoint = this.m_CurrentSystemTemp - this.m_TempAtTimeOfCalX1Path;
                        // Example two degrees above the cal temperature at row 81: dF is 0, so the
                        // factor is 4A + 2B + 1. Rows away from 5.5 GHz also pick up the C and D
                        // terms.
                        devFromFiftyGigCenterPoint = sm_StartLoFreqX1Path + (sm_FreqIncrement * (i - 1)) - sm_MidBandLoFreqX1Path;
                        openLoopBurden = (this.m_ACoefficientX1Path * Math.Pow(devFromTempCenterPoint, 2.0))
                                    + (this.m_BCoefficientX1Path * devFromTempCenterPoint)
                                    + (this.m_CCoefficientX1Path * devFromTempCenterPoint * Math.Pow(devFromFiftyGigCenterPoint, 2.0))
                                    + (this.m_DCoefficientX1Path * devFromTempCenterPoint * devFromFiftyGigCenterPoint) + 1;

                        // The scaled code is truncated to int and then clamped to the DAC range by
                        // writeLO2ValueToRam. X1 rows fill only the first 256 addresses, so a
                        // longer X2 table never writes into the X1 block.
                        writeLO2ValueToRam((int)(this.m_ExtMixLoX1CalValues[i] * openLoopBurden), X1Address);
                    }

                    // X2 path
                    devFromTempCenterPoint = this.m_CurrentSystemTemp - this.m_CurrentTempAtTimeOfCal2XPath;
                    // This part uses the active X2 table and the cal temperature selected with it.
                    devFromFiftyGigCenterPoint = sm_StartLoFreqX2Path + (sm_FreqIncrement * (i - 1)) - sm_MidBandLoFreqX2Path;
                    openLoopBurden = (this.m_ACoefficientX2Path * Math.Pow(devFromTempCenterPoint, 2.0))
                                + (this.m_BCoefficientX2Path * devFromTempCenterPoint)
                                + (this.m_CCoefficientX2Path * devFromTempCenterPoint * Math.Pow(devFromFiftyGigCenterPoint, 2.0))
                                + (this.m_DCoefficientX2Path * devFromTempCenterPoint * devFromFiftyGigCenterPoint) + 1;

                    writeLO2ValueToRam((int)(this.m_PX2LOPath_CalValues[i] * openLoopBurden), X2Address);
                }
                else //If we are using the USB Control Board
                {
                    // Always takes the USB X1 table for X1, whatever the route.
                    if (X1Address < SIZEOFX1CALTABLE)
                    {
                        writeLO2ValueToRam(this.m_ExtMixLoX1USBCalValues[i], X1Address);
                    }

                    writeLO2ValueToRam(this.m_PX2LOPath_CalValues[i], X2Address);
                }

            }//end for
            this.m_ExtLoHopRamDirty = false;

        } // end of loadExtLORam()

        /// <summary>
        /// Returns the LO to direct DAC control and forces the DAC to its present value, so the
        /// level holds where it was.
        /// </summary>
        private void SetHwForExtMixLoOff()
        {
            this.SweepEnable = 0x0;
            this.m_LO2SweptPowerControlDac.ForceCurrentDacValue = this.m_LO2SweptPowerControlDac.CurrentDacValue;
        } // end of SetHwForExtMixLoOff()

        private void SetHwForExtMixLoOn(SweepSegmentInfo segmentInfo)
        {
            // Only Sweep segments program the hardware. The next segment wraps to the first one,
            // so the last segment's next start is the first segment's start.
            for (int n = 0; n < segmentInfo.LOSegments.Count; n++)
            {
                // Every DataAcq segment reprograms the same latches, so with several such segments
                // the last one's settings remain. Segments of other types are skipped.
                LODataAcqSegment segment = (LODataAcqSegment)segmentInfo.LOSegments[n];
                LODataAcqSegment nextSegment;

                if (segment.SegmentType == SegmentType.DataAcq)
                {
                    if (n < (segmentInfo.LOSegments.Count - 1))
                    {
                        nextSegment = (LODataAcqSegment)segmentInfo.LOSegments[n + 1];
                    }
                    else
                    {
                        nextSegment = (LODataAcqSegment)segmentInfo.LOSegments[0];
                    }

                    this.SelectExtMix2XPathValues(segment.LOHarmonic);

                    // The reload happens before the latches are set, so the sweep starts on the
                    // current tables.
                    if (this.ExtLoHopRamDirty || m_CurrentSystTempChanged)
                    {
                        this.loadExtLORam();
                        m_CurrentSystTempChanged = false;
                    }

                    double myStartFreq;
                    double myStopFreq;
                    double myNextStartFreq;
                    double mySweepRate;

                    // A zero-span sweep parks the LO at the segment start with a rate of 0.
                    if (segmentInfo.StopFreq == segmentInfo.StartFreq)
                    {
                        myStartFreq = segment.Start.LOFreq;
                        myStopFreq = segment.Start.LOFreq;
                        myNextStartFreq = segment.Start.LOFreq;

                        mySweepRate = 0.0;
                    }
                    else
                    {
                        myStartFreq = segment.Start.LOFreq;
                        myStopFreq = segment.Stop.LOFreq;
                        myNextStartFreq = nextSegment.Start.LOFreq;
                        // The LO moves at the segment rate divided by the harmonic's magnitude;
                        // for example, 4e9 Hz/s at harmonic -4 gives 1e9 Hz/s.
                        mySweepRate = segment.SweepRate / (double)Math.Abs(segment.LOHarmonic);
                    }

                    // The order is: enable RAM mode, write the rate (which reads the route), write
                    // the frequencies, then pulse the reset strobe so the hop restarts with the
                    // new values.
                    this.SweepEnable = (UInt32)m_SweepEnableEnum.USERAM;
                    this.SweepRate = mySweepRate;
                    this.StartFreq = myStartFreq;
                    this.StopFreq = myStopFreq;
                    this.NextStartFreq = myNextStartFreq;
                    m_ExtLOResetSweepStrobeLatch.Set(1);
                }
            }
        } // end of SetHwForExtMixLoOn()

        /// <summary>
        /// Only switches to direct DAC control; the DAC code is set by the alignment searches.
        /// </summary>
        private void SetHwForExtMixLoCal()
        {
            SweepEnable = 0;      // Use USE DAC value for settings
        } // end of SetHwForExtMixLoCal()

        /// <summary>
        /// Clamps to the DAC limits, sets the address latch, then writes the value. The address
        /// must be set first for the write to reach the right location.
        /// </summary>
        private void writeLO2ValueToRam(int dacValue, int ramIndex)
        {
            int maxDacValue = this.m_LO2SweptPowerControlDac.MaxDacValue; //4095;
            int minDacValue = this.m_LO2SweptPowerControlDac.MinDacValue; //0;
            int to_write = dacValue;

            if (to_write > maxDacValue) to_write = maxDacValue;
            if (to_write < minDacValue) to_write = minDacValue;

            this.m_ExtLORamAddressLatch.Set(ramIndex);  // Tell it where we want it to write
            this.m_ExtLORamWriteLatch.Set(to_write);  // Tell it the level in question
        } // end of writeLO2ValueToRam()

        #endregion

        #region -- Internal LO Hardware Projections

        /// <summary>
        /// Row 0 holds the cal temperature. Rows from 1 up to the table length are cast to int,
        /// dropping any fraction, and stored; negative or out-of-range rows are ignored. Nothing
        /// here marks the hop RAM dirty, so a new value reaches the RAM only at the next reload.
        /// </summary>
        private void ExtMix1XPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row < 0)
                return;

            var value = e.Value;

            if (row == 0)
            {
                m_TempAtTimeOfCalX1Path = value;
                return;
            }

            if (row < m_ExtMixLoX1CalValues.Length)
            {
                m_ExtMixLoX1CalValues[row] = (int)value;
            }
        }

        /// <summary>
        /// Same row layout as the X1 handler, applied to the plain X2 table and its cal
        /// temperature.
        /// </summary>
        private void ExtMix2XPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row < 0)
                return;

            var value = e.Value;

            if (row == 0)
            {
                m_TempAtTimeOfCalX2Path = value;
                return;
            }

            if (row < m_ExtMixLoX2CalValues.Length)
            {
                m_ExtMixLoX2CalValues[row] = (int)value;
            }
        }

        /// <summary>
        /// Row 0 is ignored. A mode row that differs from the current state replaces it through a
        /// plain cast, so a value of 3 selects ExtMixLoCal.
        /// </summary>
        private void ExtMixModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0)
            {
                var value = e.Value;

                m_ExtMixLoMode[row] = (int)value;

                if (row == (int)ExtMixModeTableRows.ExtMixMode && m_ExtMixLoMode[(int)ExtMixModeTableRows.ExtMixMode] != (int)m_ExtMixLoState)
                    m_ExtMixLoState = (ExtMixLoStateEnum)m_ExtMixLoMode[(int)ExtMixModeTableRows.ExtMixMode];
            }
        }

        /// <summary>
        /// USB tables have no temperature row, so row 0 and rows past the end are ignored; the
        /// other USB handlers follow the same rule.
        /// </summary>
        private void ExtMix1XPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX1USBCalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX1USBCalValues[row] = (int)value;
            }
        }

        private void ExtMix2XPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX2USBCalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX2USBCalValues[row] = (int)value;
            }
        }

        private void ExtMix1XPathUSBBand2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX1USBBand2CalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX1USBBand2CalValues[row] = (int)value;
            }
        }

        private void ExtMix2XPathUSBBand2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX2USBBand2CalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX2USBBand2CalValues[row] = (int)value;
            }
        }

        /// <summary>
        /// Maps each row of the slope file to one coefficient. Row 0 and rows not named in
        /// TempSlopeTableRows are ignored, and new coefficients take effect only at the next
        /// hop-RAM reload.
        /// </summary>
        private void ExtMixTempOffsetSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row <= 0)
                return;

            var value = e.Value;

            switch (row)
            {
                case ((int)TempSlopeTableRows.ExtMix1XACoefficient):
                    {
                        m_ACoefficientX1Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix1XBCoefficient):
                    {
                        m_BCoefficientX1Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix1XCCoefficient):
                    {
                        m_CCoefficientX1Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix1XDCoefficient):
                    {
                        m_DCoefficientX1Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix2XACoefficient):
                    {
                        m_ACoefficientX2Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix2XBCoefficient):
                    {
                        m_BCoefficientX2Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix2XCCoefficient):
                    {
                        m_CCoefficientX2Path = value;
                    }
                    break;
                case ((int)TempSlopeTableRows.ExtMix2XDCoefficient):
                    {
                        m_DCoefficientX2Path = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only row 1 carries the temperature. The reload flag is raised only without a USB mixer,
        /// because USB loads apply no temperature correction.
        /// </summary>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            var value = e.Value;

            if (row == 1)
            {
                m_CurrentSystemTemp = value;               
                if (!m_ExtMixUsbConnected)
                {
                    //no need to tie up freq extend hw with new table in RAM if no system freq extends are going to used
                    m_CurrentSystTempChanged = true;
                }
            }
        }

        /// <summary>
        /// Same row layout as the plain X2 handler, for the X2A table and its cal temperature.
        /// </summary>
        private void ExtMix2XAPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row < 0)
                return;

            var value = e.Value;

            if (row == 0)
            {
                m_TempAtTimeOfCalX2APath = value;
                return;
            }

            if (row < m_ExtMixLoX2ACalValues.Length)
            {
                m_ExtMixLoX2ACalValues[row] = (int)value;
            }
        }

        private void ExtMix2XBPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row < 0)
                return;

            var value = e.Value;

            if (row == 0)
            {
                m_TempAtTimeOfCalX2BPath = value;
                return;
            }

            if (row < m_ExtMixLoX2ACalValues.Length)
            {
                m_ExtMixLoX2BCalValues[row] = (int)value;
            }
        }

        /// <summary>
        /// Same row layout as the plain X2 handler, for the X2C table and its cal temperature.
        /// </summary>
        private void ExtMix2XCPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row < 0)
                return;

            var value = e.Value;

            if (row == 0)
            {
                m_TempAtTimeOfCalX2CPath = value;
                return;
            }

            if (row < m_ExtMixLoX2CCalValues.Length)
            {
                m_ExtMixLoX2CCalValues[row] = (int)value;
            }
        }

        private void ExtMix2XAPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX2AUSBCalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX2AUSBCalValues[row] = (int)value;
            }
        }

        private void ExtMix2XBPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX2BUSBCalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX2BUSBCalValues[row] = (int)value;
            }
        }

        private void ExtMix2XCPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            if (row > 0 && row < m_ExtMixLoX2CUSBCalValues.Length)
            {
                var value = e.Value;
                m_ExtMixLoX2CUSBCalValues[row] = (int)value;
            }
        }

        #endregion

        #region -- Ext Usb Mixer

        /// <summary>
        /// On connect the mixer is registered and the connection status is set; Off reverses both.
        /// Other states, such as LevOn, leave everything unchanged. The flag decides which tables
        /// the next hop-RAM load uses.
        /// </summary>
        private void ExtMixUSBChanged(object sender, ExternalMixerUSB.ExternalMixerState arg)
        {
            switch (arg)
            {
                case ExternalMixerUSB.ExternalMixerState.Off:
                    RemoveUSBInfo();
                    ConStatus.ClearUSBDeviceConnected();
                    m_ExtMixUsbConnected = false;
                    break;
                case ExternalMixerUSB.ExternalMixerState.On:
                    AddUSBInfo();
                    ConStatus.SetUSBDeviceConnected();
                    m_ExtMixUsbConnected = true;
                    break;
            }
        }

        /// <summary>
        /// Values 1 and 0 update the detected flag, and any other value keeps the previous one.
        /// While reporting is on, lost-LO status is set whenever no LO power is detected and
        /// cleared otherwise.
        /// </summary>
        private void ExtMixLostLOPower(object sender, uint arg)
        {
            if (arg == 1)
                m_UsbLoPwrDetected = true;
            else if (arg == 0)
                m_UsbLoPwrDetected = false;

            if (m_ReportUsbStatus == true)
            {
                if (m_UsbLoPwrDetected == false)
                {
                    ConStatus.SetExtMixLostLOPower();
                }
                else
                {
                    ConStatus.ClearExtMixLostLOPower();
                }
            }
        }

        private void ExtMixConditionChanged(object sender, ExternalMixerUSB.MixerCondition cond)
        {
            // Counts as unlocked only when PLLTempUnlocked is set and PLLLocked is clear.
            m_UsbPllUnlockDetected = cond.HasFlag(ExternalMixerUSB.MixerCondition.PLLTempUnlocked) && !cond.HasFlag(ExternalMixerUSB.MixerCondition.PLLLocked);

            // As in the LO-power handler, changes reach ConStatus only while reporting is on, but
            // the detected flag is updated either way.
            if (m_ReportUsbStatus == true)
            {
                if (m_UsbPllUnlockDetected == true)
                {
                    ConStatus.SetExtMixPLLUnlocked();
                }
                else
                {
                    ConStatus.ClearExtMixPLLUnlocked();
                }
            }
        }


        #endregion // Ext Mixer Usb
    }
}
