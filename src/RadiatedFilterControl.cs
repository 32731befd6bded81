using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;
using System;
using System.Globalization;
using System.Net;

namespace HADS {
    /// <summary>
    /// Designation Configuration Control - RadiatedFilterControl
    /// Mostly based on AgilentMSwitch.cs
    /// </summary>
    public class RadiatedFilterControl : SweptLogicalMeasHW {
        private const int MAX_FILTERS = 6;

        // EEProm byte array layout of the tuning data
        protected const int VTUNINGTEMPINDEX = 2;
        protected const int VTUNINGDATETIMEINDEX = 4;
        protected const int VTUNINGCOEFFINDEX = 12;
        private const int VTUNINGCOEFFLEN = 12;
        private const int VTUNINGBYTELEN = 24;

        // EEProm byte array layout of the RAM offset data
        protected const int VRAMOFFSETTEMPINDEX = 2;
        protected const int VRAMOFFSETDATETIMEINDEX = 4;
        protected const int VRAMOFFSETCOEFFINDEX = 12;
        private const int VRAMOFFSETCOEFFLEN = 240;
        private const int VRAMOFFSETBYTELEN = 252;

        /// <summary>
        /// The currently selected filter band.
        /// </summary>
        protected RFPresel_BandLockEnum m_FilterBandSelected = (RFPresel_BandLockEnum)(-1);

        /// <summary>
        /// Initializes a new instance of the RadiatedFilterControl class.
        /// </summary>
        public RadiatedFilterControl() {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing RadiatedFilterControl object");
        }

        /// <summary>
        /// Sets the filter band.
        /// </summary>
        public virtual RFPresel_BandLockEnum BandSelect {
            get {
                return m_FilterBandSelected;
            }
            set {
                // A write happens only when the band changes or m_sync is set. The initial value
                // of -1 is not a band, so the first assignment always differs from it.
                if (m_FilterBandSelected != value || m_sync) {
                    m_FilterBandSelected = value;
                    // Each band maps to a path code from 1 to 8. Any other value is cached but
                    // leaves the latch untouched.
                    switch (value) {
                        case RFPresel_BandLockEnum.RadiatedF1:
                            RadPathSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.RadiatedF2:
                            RadPathSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.RadiatedF3:
                            RadPathSelectLatch.Set(3);
                            break;
                        case RFPresel_BandLockEnum.RadiatedF4:
                            RadPathSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.RadiatedF5:
                            RadPathSelectLatch.Set(5);
                            break;
                        case RFPresel_BandLockEnum.RadiatedF6:
                            RadPathSelectLatch.Set(6);
                            break;
                        case RFPresel_BandLockEnum.RadiatedHP:
                            RadPathSelectLatch.Set(7);
                            break;
                        case RFPresel_BandLockEnum.Default:
                            RadPathSelectLatch.Set(8);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the sweep enable state.
        /// </summary>
        public bool SweepEnable {
            get {
                return m_SweepEnable;
            }

            set {
                // This pattern is shared by every setter below. The write is skipped when the
                // value is unchanged, unless m_sync forces it.
                if (m_SweepEnable != value || m_sync) {
                    // When the latch is null, the cache is left as it was, so a later set with the
                    // same value still tries the write.
                    if (RadSweepEnableLatch != null) {
                        m_SweepEnable = value;
                        RadSweepEnableLatch.Set(value ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the SetupStartFrequency Register.
        /// </summary>
        public uint StartFreqRegister {
            get {
                return m_StartFreqReg;
            }

            set {
                if (m_StartFreqReg != value || m_sync) {
                    if (RadStartFrequencyLatch != null) {
                        m_StartFreqReg = value;
                        RadStartFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the SetupStopFrequency Register.
        /// </summary>
        public uint StopFreqRegister {
            get {
                return m_StopFreqReg;
            }

            set {
                if (m_StopFreqReg != value || m_sync) {
                    if (RadStopFrequencyLatch != null) {
                        m_StopFreqReg = value;
                        RadStopFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Sweep Rate Register.
        /// </summary>
        public uint SweepRateRegister {
            get {
                return m_SweepRateReg;
            }

            set {
                if (m_SweepRateReg != value || m_sync) {
                    if (RadSweepRateLatch != null) {
                        m_SweepRateReg = value;
                        RadSweepRateLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the 10MHz sweep time delay register.
        /// </summary>
        public uint INTSweepDelayRegister {
            get {
                return m_DelayReg;
            }

            set {
                if (m_DelayReg != value || m_sync) {
                    if (RadINTSweepDelayLatch != null) {
                        m_DelayReg = value;
                        RadINTSweepDelayLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Center Frequency Register.
        /// </summary>
        public uint CenterFreqRegister {
            get {
                return m_CenterFreqReg;
            }

            set {
                if (m_CenterFreqReg != value || m_sync) {
                    if (RadCenterFrequencyLatch != null) {
                        m_CenterFreqReg = value;
                        RadCenterFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the RampDAC 1 register.
        /// </summary>
        public uint RadRampDacTune1 {
            get {
                return m_RadRampDacTune1;
            }

            set {
                if (m_RadRampDacTune1 != value || m_sync) {
                    if (RadRampDacTune1Latch != null) {
                        m_RadRampDacTune1 = value;
                        RadRampDacTune1Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the RampDAC 2 register.
        /// </summary>
        public uint RadRampDacTune2 {
            get {
                return m_RadRampDacTune2;
            }

            set {
                if (m_RadRampDacTune2 != value || m_sync) {
                    if (RadRampDacTune2Latch != null) {
                        m_RadRampDacTune2 = value;
                        RadRampDacTune2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F1 Register
        /// </summary>
        public int RadTuningOffsetTune1F1 {
            get {
                // The tuning registers read back from hardware instead of the cache, so this
                // getter reflects what the latch holds now.
                int read = 0;
                RadTuningOffsetTune1F1Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F1 != value || m_sync) {
                    if (RadTuningOffsetTune1F1Latch != null) {
                        m_RadTuningOffsetTune1F1 = value;
                        RadTuningOffsetTune1F1Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F2 Register
        /// </summary>
        public int RadTuningOffsetTune1F2 {
            get {
                int read = 0;
                RadTuningOffsetTune1F2Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F2 != value || m_sync) {
                    if (RadTuningOffsetTune1F2Latch != null) {
                        m_RadTuningOffsetTune1F2 = value;
                        RadTuningOffsetTune1F2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F3 Register
        /// </summary>
        public int RadTuningOffsetTune1F3 {
            get {
                int read = 0;
                RadTuningOffsetTune1F3Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F3 != value || m_sync) {
                    if (RadTuningOffsetTune1F3Latch != null) {
                        m_RadTuningOffsetTune1F3 = value;
                        RadTuningOffsetTune1F3Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F4 Register
        /// </summary>
        public int RadTuningOffsetTune1F4 {
            get {
                int read = 0;
                RadTuningOffsetTune1F4Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F4 != value || m_sync) {
                    if (RadTuningOffsetTune1F4Latch != null) {
                        m_RadTuningOffsetTune1F4 = value;
                        RadTuningOffsetTune1F4Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F5 Register
        /// </summary>
        public int RadTuningOffsetTune1F5 {
            get {
                int read = 0;
                RadTuningOffsetTune1F5Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F5 != value || m_sync) {
                    if (RadTuningOffsetTune1F5Latch != null) {
                        m_RadTuningOffsetTune1F5 = value;
                        RadTuningOffsetTune1F5Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune1F6 Register
        /// </summary>
        public int RadTuningOffsetTune1F6 {
            get {
                int read = 0;
                RadTuningOffsetTune1F6Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune1F6 != value || m_sync) {
                    if (RadTuningOffsetTune1F6Latch != null) {
                        m_RadTuningOffsetTune1F6 = value;
                        RadTuningOffsetTune1F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F1 Register
        /// </summary>
        public int RadTuningSlopeTune1F1 {
            get {
                int read = 0;
                RadTuningSlopeTune1F1Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F1 != value || m_sync) {
                    if (RadTuningSlopeTune1F1Latch != null) {
                        m_RadTuningSlopeTune1F1 = value;
                        RadTuningSlopeTune1F1Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F2 Register
        /// </summary>
        public int RadTuningSlopeTune1F2 {
            get {
                int read = 0;
                RadTuningSlopeTune1F2Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F2 != value || m_sync) {
                    if (RadTuningSlopeTune1F2Latch != null) {
                        m_RadTuningSlopeTune1F2 = value;
                        RadTuningSlopeTune1F2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F3 Register
        /// </summary>
        public int RadTuningSlopeTune1F3 {
            get {
                int read = 0;
                RadTuningSlopeTune1F3Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F3 != value || m_sync) {
                    if (RadTuningSlopeTune1F3Latch != null) {
                        m_RadTuningSlopeTune1F3 = value;
                        RadTuningSlopeTune1F3Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F4 Register
        /// </summary>
        public int RadTuningSlopeTune1F4 {
            get {
                int read = 0;
                RadTuningSlopeTune1F4Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F4 != value || m_sync) {
                    if (RadTuningSlopeTune1F4Latch != null) {
                        m_RadTuningSlopeTune1F4 = value;
                        RadTuningSlopeTune1F4Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F5 Register
        /// </summary>
        public int RadTuningSlopeTune1F5 {
            get {
                int read = 0;
                RadTuningSlopeTune1F5Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F5 != value || m_sync) {
                    if (RadTuningSlopeTune1F5Latch != null) {
                        m_RadTuningSlopeTune1F5 = value;
                        RadTuningSlopeTune1F5Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune1F6 Register
        /// </summary>
        public int RadTuningSlopeTune1F6 {
            get {
                int read = 0;
                RadTuningSlopeTune1F6Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune1F6 != value || m_sync) {
                    if (RadTuningSlopeTune1F6Latch != null) {
                        m_RadTuningSlopeTune1F6 = value;
                        RadTuningSlopeTune1F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F1 Register
        /// </summary>
        public int RadTuningOffsetTune2F1 {
            get {
                int read = 0;
                RadTuningOffsetTune2F1Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F1 != value || m_sync) {
                    if (RadTuningOffsetTune2F1Latch != null) {
                        m_RadTuningOffsetTune2F1 = value;
                        RadTuningOffsetTune2F1Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F2 Register
        /// </summary>
        public int RadTuningOffsetTune2F2 {
            get {
                int read = 0;
                RadTuningOffsetTune2F2Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F2 != value || m_sync) {
                    if (RadTuningOffsetTune2F2Latch != null) {
                        m_RadTuningOffsetTune2F2 = value;
                        RadTuningOffsetTune2F2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F3 Register
        /// </summary>
        public int RadTuningOffsetTune2F3 {
            get {
                int read = 0;
                RadTuningOffsetTune2F3Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F3 != value || m_sync) {
                    if (RadTuningOffsetTune2F3Latch != null) {
                        m_RadTuningOffsetTune2F3 = value;
                        RadTuningOffsetTune2F3Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F4 Register
        /// </summary>
        public int RadTuningOffsetTune2F4 {
            get {
                int read = 0;
                RadTuningOffsetTune2F4Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F4 != value || m_sync) {
                    if (RadTuningOffsetTune2F4Latch != null) {
                        m_RadTuningOffsetTune2F4 = value;
                        RadTuningOffsetTune2F4Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F5 Register
        /// </summary>
        public int RadTuningOffsetTune2F5 {
            get {
                int read = 0;
                RadTuningOffsetTune2F5Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F5 != value || m_sync) {
                    if (RadTuningOffsetTune2F5Latch != null) {
                        m_RadTuningOffsetTune2F5 = value;
                        RadTuningOffsetTune2F5Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningOffsetTune2F6 Register
        /// </summary>
        public int RadTuningOffsetTune2F6 {
            get {
                int read = 0;
                RadTuningOffsetTune2F6Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningOffsetTune2F6 != value || m_sync) {
                    if (RadTuningOffsetTune2F6Latch != null) {
                        m_RadTuningOffsetTune2F6 = value;
                        RadTuningOffsetTune2F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F1 Register
        /// </summary>
        public int RadTuningSlopeTune2F1 {
            get {
                int read = 0;
                RadTuningSlopeTune2F1Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F1 != value || m_sync) {
                    if (RadTuningSlopeTune2F1Latch != null) {
                        m_RadTuningSlopeTune2F1 = value;
                        RadTuningSlopeTune2F1Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F2 Register
        /// </summary>
        public int RadTuningSlopeTune2F2 {
            get {
                int read = 0;
                RadTuningSlopeTune2F2Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F2 != value || m_sync) {
                    if (RadTuningSlopeTune2F2Latch != null) {
                        m_RadTuningSlopeTune2F2 = value;
                        RadTuningSlopeTune2F2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F3 Register
        /// </summary>
        public int RadTuningSlopeTune2F3 {
            get {
                int read = 0;
                RadTuningSlopeTune2F3Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F3 != value || m_sync) {
                    if (RadTuningSlopeTune2F3Latch != null) {
                        m_RadTuningSlopeTune2F3 = value;
                        RadTuningSlopeTune2F3Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F4 Register
        /// </summary>
        public int RadTuningSlopeTune2F4 {
            get {
                int read = 0;
                RadTuningSlopeTune2F4Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F4 != value || m_sync) {
                    if (RadTuningSlopeTune2F4Latch != null) {
                        m_RadTuningSlopeTune2F4 = value;
                        RadTuningSlopeTune2F4Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F5 Register
        /// </summary>
        public int RadTuningSlopeTune2F5 {
            get {
                int read = 0;
                RadTuningSlopeTune2F5Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F5 != value || m_sync) {
                    if (RadTuningSlopeTune2F5Latch != null) {
                        m_RadTuningSlopeTune2F5 = value;
                        RadTuningSlopeTune2F5Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets RadTuningSlopeTune2F6 Register
        /// </summary>
        public int RadTuningSlopeTune2F6 {
            get {
                int read = 0;
                RadTuningSlopeTune2F6Latch.Get(ref read);
                return read;
            }
            set {
                if (m_RadTuningSlopeTune2F6 != value || m_sync) {
                    if (RadTuningSlopeTune2F6Latch != null) {
                        m_RadTuningSlopeTune2F6 = value;
                        RadTuningSlopeTune2F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Offset lookup table address
        /// </summary>
        public int OffsetLookupTableAddress {
            get {
                return m_OffsetLookupTableAddress;
            }
            set {
                if (m_OffsetLookupTableAddress != value || m_sync) {
                    if (RadOffsetLookupTableAddressLatch != null) {
                        m_OffsetLookupTableAddress = value;
                        RadOffsetLookupTableAddressLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F1T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F1T1OffsetLookupTableWriteData {
            set {
                if (m_RadF1T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF1T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF1T1OffsetLookupTableWriteData = value;
                        RadF1T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F2T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F2T1OffsetLookupTableWriteData {
            set {
                if (m_RadF2T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF2T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF2T1OffsetLookupTableWriteData = value;
                        RadF2T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F3T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F3T1OffsetLookupTableWriteData {
            set {
                if (m_RadF3T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF3T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF3T1OffsetLookupTableWriteData = value;
                        RadF3T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F4T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F4T1OffsetLookupTableWriteData {
            set {
                if (m_RadF4T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF4T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF4T1OffsetLookupTableWriteData = value;
                        RadF4T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F5T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F5T1OffsetLookupTableWriteData {
            set {
                if (m_RadF5T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF5T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF5T1OffsetLookupTableWriteData = value;
                        RadF5T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F6T1OffsetLookupTableWriteData latch
        /// </summary>
        public int F6T1OffsetLookupTableWriteData {
            set {
                if (m_RadF6T1OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF6T1OffsetLookupTableWriteDataLatch != null) {
                        m_RadF6T1OffsetLookupTableWriteData = value;
                        RadF6T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F1T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F1T2OffsetLookupTableWriteData {
            set {
                if (m_RadF1T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF1T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF1T2OffsetLookupTableWriteData = value;
                        RadF1T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F2T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F2T2OffsetLookupTableWriteData {
            set {
                if (m_RadF2T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF2T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF2T2OffsetLookupTableWriteData = value;
                        RadF2T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F3T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F3T2OffsetLookupTableWriteData {
            set {
                if (m_RadF3T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF3T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF3T2OffsetLookupTableWriteData = value;
                        RadF3T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F4T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F4T2OffsetLookupTableWriteData {
            set {
                if (m_RadF4T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF4T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF4T2OffsetLookupTableWriteData = value;
                        RadF4T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F5T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F5T2OffsetLookupTableWriteData {
            set {
                if (m_RadF5T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF5T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF5T2OffsetLookupTableWriteData = value;
                        RadF5T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the F6T2OffsetLookupTableWriteData latch
        /// </summary>
        public int F6T2OffsetLookupTableWriteData {
            set {
                if (m_RadF6T2OffsetLookupTableWriteData != value || m_sync) {
                    if (RadF6T2OffsetLookupTableWriteDataLatch != null) {
                        m_RadF6T2OffsetLookupTableWriteData = value;
                        RadF6T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the step mode select state.
        /// </summary>
        public bool StepModeSelect {
            get {
                return m_StepModeSelect;
            }

            set {
                if (m_StepModeSelect != value || m_sync) {
                    if (RadStepModeSelectLatch != null) {
                        m_StepModeSelect = value;
                        RadStepModeSelectLatch.Set(value ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the fast sweep enable state.
        /// </summary>
        public bool FastSweepEnable {
            get {
                return m_FastSweepEnable;
            }

            set {
                if (m_FastSweepEnable != value || m_sync) {
                    if (RadFastSweepEnableLatch != null) {
                        m_FastSweepEnable = value;
                        RadFastSweepEnableLatch.Set(value ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the use RampDAC state.
        /// </summary>
        public bool UseRampDac {
            get {
                return m_UseRampDac;
            }

            set {
                if (m_UseRampDac != value || m_sync) {
                    if (RadUseRampDACLatch != null) {
                        m_UseRampDac = value;
                        RadUseRampDACLatch.Set(value ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Fpga code ID.
        /// </summary>
        public override ushort ControlCodeVersion {
            get {
                ushort id = 0;
                // Returns 0 when the revision latch is missing or unbound, which also keeps
                // IsProgramable false for that case.
                if ((RadFpgaCodeRev != null) && RadFpgaCodeRev.Bound) {
                    RadFpgaCodeRev.Get(ref id);
                }

                return id;
            }
        }

        /// <summary>
        /// Binds the configuration to the hardware.
        /// </summary>
        /// <param name="hwMgr">The hardware manager object.</param>
        public override void Bind(HardwareManager hwMgr) {
            // get latches for FilterControl Assembly
            RadDiagCtrlLatch.Bind(hwMgr);
            RadDiagSwitchCtrlLatch.Bind(hwMgr);
            RadDiagADCChan1Latch.Bind(hwMgr);
            RadDiagADCChan2Latch.Bind(hwMgr);
            RadPathSelectLatch.Bind(hwMgr);
            RadStepModeSelectLatch.Bind(hwMgr);
            RadSweepEnableLatch.Bind(hwMgr);
            RadUseRampDACLatch.Bind(hwMgr);
            RadFastSweepEnableLatch.Bind(hwMgr);
            RadResetSweepLatch.Bind(hwMgr);
            RadStartFrequencyLatch.Bind(hwMgr);
            RadStopFrequencyLatch.Bind(hwMgr);
            RadSweepRateLatch.Bind(hwMgr);
            RadINTSweepDelayLatch.Bind(hwMgr);
            RadCenterFrequencyLatch.Bind(hwMgr);
            RadRampDacTune1Latch.Bind(hwMgr);
            RadRampDacTune1ReadbackLatch.Bind(hwMgr);
            RadRampDacTune2Latch.Bind(hwMgr);
            RadRampDacTune2ReadbackLatch.Bind(hwMgr);
            RadTuningSlopeTune1F1Latch.Bind(hwMgr);
            RadTuningSlopeTune1F2Latch.Bind(hwMgr);
            RadTuningSlopeTune1F3Latch.Bind(hwMgr);
            RadTuningSlopeTune1F4Latch.Bind(hwMgr);
            RadTuningSlopeTune1F5Latch.Bind(hwMgr);
            RadTuningSlopeTune1F6Latch.Bind(hwMgr);
            RadTuningSlopeTune2F1Latch.Bind(hwMgr);
            RadTuningSlopeTune2F2Latch.Bind(hwMgr);
            RadTuningSlopeTune2F3Latch.Bind(hwMgr);
            RadTuningSlopeTune2F4Latch.Bind(hwMgr);
            RadTuningSlopeTune2F5Latch.Bind(hwMgr);
            RadTuningSlopeTune2F6Latch.Bind(hwMgr);
            RadTuningOffsetTune1F1Latch.Bind(hwMgr);
            RadTuningOffsetTune1F2Latch.Bind(hwMgr);
            RadTuningOffsetTune1F3Latch.Bind(hwMgr);
            RadTuningOffsetTune1F4Latch.Bind(hwMgr);
            RadTuningOffsetTune1F5Latch.Bind(hwMgr);
            RadTuningOffsetTune1F6Latch.Bind(hwMgr);
            RadTuningOffsetTune2F1Latch.Bind(hwMgr);
            RadTuningOffsetTune2F2Latch.Bind(hwMgr);
            RadTuningOffsetTune2F3Latch.Bind(hwMgr);
            RadTuningOffsetTune2F4Latch.Bind(hwMgr);
            RadTuningOffsetTune2F5Latch.Bind(hwMgr);
            RadTuningOffsetTune2F6Latch.Bind(hwMgr);
            RadOffsetLookupTableAddressLatch.Bind(hwMgr);
            RadF1T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF1T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadStartStepExtendedFrequencyLatch.Bind(hwMgr);
            RadStepCountLatch.Bind(hwMgr);
            RadStepRateHighLatch.Bind(hwMgr);
            RadStepRateLowLatch.Bind(hwMgr);
            RadCurrentAmbientTemperatureLatch.Bind(hwMgr);
            RadStepControlLatch.Bind(hwMgr);
            RadFpgaCodeRev.Bind(hwMgr);
            RadV1TuningSlopeEEProm.Bind(hwMgr);
            RadV2TuningSlopeEEProm.Bind(hwMgr);
            RadV1TuningOffsetEEProm.Bind(hwMgr);
            RadV2TuningOffsetEEProm.Bind(hwMgr);
            RadV1RamOffsetEEProm.Bind(hwMgr);
            RadV2RamOffsetEEProm.Bind(hwMgr);
            RadJTAGioPort.Bind(hwMgr);

            // Get ILBS controller, if available
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

            // Establish connecter for DataTable events
            if (sm_DataTableEventsConnecter == null) {
                // Only the first instance to bind becomes the static DataTable events connecter.
                // Later instances leave it as it is.
                sm_DataTableEventsConnecter = this;
            }
        }

        /// <summary>
        /// Initializes the hardware.
        /// </summary>
        public override void Init() {
            // Forcing m_sync makes every setter below write its latch even when the cached value
            // already matches, so hardware and cache agree after start-up whatever state the
            // hardware was left in.
            m_sync = true;
            // Calibration is loaded before the sweep controls are turned off and the reset strobe
            // is sent, so the strobe acts on fully loaded tuning and lookup-table data.
            InitializeFilterLatches();
            SweepEnable = false;
            UseRampDac = false;
            FastSweepEnable = false;
            ResetSweepStrobe();
            // Once m_sync is cleared, setters go back to writing only when the value changes.
            m_sync = false;
        }

        /// <summary>
        /// Previews the full sweep.
        /// </summary>
        /// <param name="segments">An array of sweep segment info boxes.</param>
        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments) {
        }

        /// <summary>
        /// Initializes the full sweep.
        /// </summary>
        /// <param name="segments">An array of sweep segment info boxes.</param>
        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments) {
        }

        /// <summary>
        /// Setups the sweep.
        /// </summary>
        /// <param name="segment">The sweep segment info box.</param>
        public virtual void SetupSweep(SweepSegmentInfo segment) {
            // Only active segments whose band name contains "Radiated" are programmed. The band is
            // selected before each segment's registers are written.
            for(int i=0; i<segment.RFPreselectorSegments.Count; ++i) {
                RFPreselectorSegment rfpSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[i];
                if(rfpSegment.RFPreselectorActive) {
                    if(rfpSegment.Band.ToString().Contains("Radiated")) {
                        BandSelect = rfpSegment.Band;
                        ProgramRFPreselector(rfpSegment);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the sweep using total sweep time. Not used by this hardware.
        /// </summary>
        /// <param name="startFrequency">The start frequency in Hz.</param>
        /// <param name="stopFrequency">The stop frequency in Hz.</param>
        /// <param name="sweepTime">The sweep time in Seconds.</param>
        /// <param name="nBuckets">The number of buckets.</param>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets) {
        }

        /// <summary>
        /// Tunes to the specified center frequency. Not used by this hardware.
        /// </summary>
        /// <param name="centerFrequency">The center frequency in Hz.</param>
        public override void Tune(double centerFrequency) {
        }

        /// <summary>
        /// Resets the sweep.
        /// </summary>
        public void ResetSweepStrobe() {
            if(RadResetSweepLatch != null) {
                // Writes 1 on every call. The hardware applies the pending sweep settings on this
                // strobe.
                RadResetSweepLatch.Set(1);
            }
        }

        /// <summary>
        /// Initialize filter latches with calibration values.
        /// </summary>
        public virtual void InitializeFilterLatches() {
            // Initialize Tuning Slope and Offset
            CalFiles.BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune1") as CalFiles.BasicCalFile;
            // Cal file indices 2..7 hold the F1..F6 values. Index 0 (temperature) and index 1
            // (date/time) are not loaded into the hardware.
            RadTuningSlopeTune1F1Latch.Set((int)calfile[2]);
            RadTuningSlopeTune1F2Latch.Set((int)calfile[3]);
            RadTuningSlopeTune1F3Latch.Set((int)calfile[4]);
            RadTuningSlopeTune1F4Latch.Set((int)calfile[5]);
            RadTuningSlopeTune1F5Latch.Set((int)calfile[6]);
            RadTuningSlopeTune1F6Latch.Set((int)calfile[7]);

            calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune2") as CalFiles.BasicCalFile;
            RadTuningSlopeTune2F1Latch.Set((int)calfile[2]);
            RadTuningSlopeTune2F2Latch.Set((int)calfile[3]);
            RadTuningSlopeTune2F3Latch.Set((int)calfile[4]);
            RadTuningSlopeTune2F4Latch.Set((int)calfile[5]);
            RadTuningSlopeTune2F5Latch.Set((int)calfile[6]);
            RadTuningSlopeTune2F6Latch.Set((int)calfile[7]);

            calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune1") as CalFiles.BasicCalFile;
            RadTuningOffsetTune1F1Latch.Set((int)calfile[2]);
            RadTuningOffsetTune1F2Latch.Set((int)calfile[3]);
            RadTuningOffsetTune1F3Latch.Set((int)calfile[4]);
            RadTuningOffsetTune1F4Latch.Set((int)calfile[5]);
            RadTuningOffsetTune1F5Latch.Set((int)calfile[6]);
            RadTuningOffsetTune1F6Latch.Set((int)calfile[7]);

            calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune2") as CalFiles.BasicCalFile;
            RadTuningOffsetTune2F1Latch.Set((int)calfile[2]);
            RadTuningOffsetTune2F2Latch.Set((int)calfile[3]);
            RadTuningOffsetTune2F3Latch.Set((int)calfile[4]);
            RadTuningOffsetTune2F4Latch.Set((int)calfile[5]);
            RadTuningOffsetTune2F5Latch.Set((int)calfile[6]);
            RadTuningOffsetTune2F6Latch.Set((int)calfile[7]);

            // Initialize RAM Offsets
            //getting f_address from address cal
            calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetAddress") as CalFiles.BasicCalFile;
            //initializing variables 
            //unsigned value_count[6] : number of offsets when vtune1 and vtune2 are both 0
            //unsigned f_address[6] : memory address in offset lookup table
            double[] value_count = new double[MAX_FILTERS];
            double[] f_address = new double[MAX_FILTERS];
            //reading values from 2D address lookup table from quail .cal file
            for (int f_num = 1; f_num < 7; ++f_num)
            {
                // The address cal file stores pairs per filter: the count at index 2*f and the
                // start address at index 2*f+1. For example, F1 uses indices 2 and 3, and F6 uses
                // indices 12 and 13.
                value_count[f_num - 1] = calfile[f_num * 2];
                f_address[f_num - 1] = calfile[(f_num * 2) + 1];
            }

            //getting RAM Offset from quail .cal files
            calfile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune1") as CalFiles.BasicCalFile;
            CalFiles.BasicCalFile calfile2 = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune2") as CalFiles.BasicCalFile;
            //unsigned offset_tune1[120] : RAM Offsets for filters when v-tune1 is 0
            //unsigned offset_tune2[120] : RAM Offsets for filters when v-tune2 is 0
            double[] offset_tune1 = new double[120];
            double[] offset_tune2 = new double[120];
            //reading values from cal file
            for (int i = 0; i < 120; ++i)
            {
                // Both RAM offset cal files store 120 values at indices 2..121, so offset_tune1[0]
                // comes from cal index 2.
                offset_tune1[i] = calfile[i + 2];
                offset_tune2[i] = calfile2[i + 2];
            }
            //k: index for values of ram offset lookup tables. also used for deciding f1,f2,f3,f4,f5,f6
            int k = 0;
            //for p=[0,5] : p is the index of the filters F1,F2,F3,F4,F5,F6
            for (int p = 0; p < 6; ++p)
            {
                //r=[0,value_count[p]] : number of offsets to be written
                for (int r = 0; r < value_count[p]; ++r)
                {
                    // The address is latched before each data write, so every value lands at its
                    // own lookup-table address.
                    RadOffsetLookupTableAddressLatch.Set((int)f_address[p]);
                    switch (p)
                    {
                        case 0:
                            RadF1T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF1T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;
                        case 1:
                            RadF2T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF2T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;
                        case 2:
                            RadF3T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF3T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;
                        case 3:
                            RadF4T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF4T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;
                        case 4:
                            RadF5T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF5T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;
                        case 5:
                            RadF6T1OffsetLookupTableWriteDataLatch.Set((int)offset_tune1[k]);
                            RadF6T2OffsetLookupTableWriteDataLatch.Set((int)offset_tune2[k]);
                            break;

                    }
                    // Within filter p, k runs p*20 + r. For example, p = 2 and r = 3 give k = 43.
                    ++k;
                    // Addresses advance by one per entry, so a filter with start address 100 and
                    // count 3 fills addresses 100, 101 and 102.
                    ++f_address[p];
                }
                // Each filter owns a fixed block of 20 entries in the 120-entry arrays. k jumps to
                // the next block no matter how many entries the current filter used.
                k = (p + 1) * 20;
            }
        }

        /// <summary>
        /// Program the RFPreselector filters.
        /// </summary>
        /// <param name="rfpreselectorSegment">RFPreselectorSegment containing the data to program</param>
        public void ProgramRFPreselector(RFPreselectorSegment rfpreselectorSegment) {
            if(rfpreselectorSegment.RFPreselectorActive) {
                // Equal start and stop frequencies select a fixed tune. Sweeping is disabled and
                // only the center register is written.
                if(rfpreselectorSegment.StartFreq == rfpreselectorSegment.StopFreq) {
                    // Start freq and stop freq are the same, set it for single frequency
                    SweepEnable = false; // Disable sweeping
                    CenterFreqRegister = rfpreselectorSegment.StartFreqRegister;
                } else {
                    // Program a ramp sweep if step mode is not enabled
                    if(rfpreselectorSegment.IsStepModeEnable) {
                        StepModeSelect = true;
                        // In step mode the step size is split across two latches: the MSB in the
                        // high latch and the LSB in the low latch.
                        RadStepControlLatch.Set(0);
                        StartFreqRegister = rfpreselectorSegment.StartFreqRegister;
                        //Setting values from ProgramStepModeStartFreq via rfpreselectorSegment  
                        RadStartStepExtendedFrequencyLatch.Set(rfpreselectorSegment.ExtendedStartStepFreqRegister);
                        //step size uses an LSB/MSB split
                        RadStepRateHighLatch.Set(rfpreselectorSegment.StepSizeMSBRegister);
                        RadStepRateLowLatch.Set(rfpreselectorSegment.StepSizeLSBRegister);
                    } else {
                        // In ramp mode the stop register is needed. Step mode instead relies on
                        // the extended start and the step size.
                        StepModeSelect = false;
                        StartFreqRegister = rfpreselectorSegment.StartFreqRegister;
                        StopFreqRegister = rfpreselectorSegment.StopFreqRegister;
                    }
                    
                    // The rate, band, enable and delay are set for both sweep kinds, before the
                    // strobe below applies them.
                    SweepRateRegister = rfpreselectorSegment.SweepRateRegister;
                    BandSelect = rfpreselectorSegment.Band;
                    SweepEnable = true;
                    INTSweepDelayRegister = rfpreselectorSegment.DelayAfterINT_SWPRegister;
                }

                // Tell the hardware to update from these settings
                ResetSweepStrobe();
            }
        }

        /// <summary>
        /// Determines whether this instance is programmable.
        /// </summary>
        /// <returns>True if the hardware is programmable.</returns>
        public override bool IsProgramable() {
            bool canProgram = false;
            if(m_BusCtrl != null) {
                // All three conditions must hold: a JTAG-capable bus, a bound JTAG port, and
                // control code at or above 0xB1C4.
                canProgram = m_BusCtrl.JTAGcapable() && RadJTAGioPort.Bound
                             && (this.ProgramableControlCode >= (ushort)ProgSupport.FirstProgramableVersion);
            }

            return canProgram;
        }

        /// <summary>
        /// Updates the associated bus assembly.
        /// </summary>
        /// <param name="srcFile">Path to .bit file to assemble.</param>
        public override void UpdateAssembly(string srcFile) {
            if(IsProgramable()) {
                // Without JTAG programming support, the base class handles the update.
                m_BusCtrl.AssemblyUpdate(srcFile, RadJTAGioPort);
            } else {
                base.UpdateAssembly(srcFile);
            }
        }

        /// <summary>
        /// Write a calibration file to hardware.
        /// </summary>
        /// <param name="fileN">File ID to  write.</param>
        /// <param name="file">Reference to a calibration file object.</param>
        public override void WriteCalFile(int fileN, CalFiles.BasicCalFile file) {
            switch(fileN) {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    WriteTuningAlignEepromData(fileN, file);

                    break;
                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    WriteRamAlignEepromData(fileN, file);

                    break;
                default:
                    // Unknown file numbers are traced and ignored, with no exception.
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::WriteCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Read a calibration file from hardware.
        /// </summary>
        /// <param name="fileN">File ID to  read.</param>
        /// <param name="file">Reference to a calibration file object.</param> 
        public override void ReadCalFile(int fileN, CalFiles.BasicCalFile file) {
            switch(fileN) {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    ReadTuningAlignEepromData(fileN, file);

                    break;
                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    ReadRamAlignEepromData(fileN, file);

                    break;
                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>Writes tuning calibration data to the FC hardware.</summary>
        /// <param name="fileN">File ID to write.</param>
        /// <param name="file">Reference to a calibration file object.</param>
        /// <remarks>VTuning slope and offset calibration data is stored in EEProm.
        /// CalFile[0]:          Average test temperature index. EEProm datatype: INT16.
        /// CalFile[1]:          Calibration time/date index. EEProm datatype: UINT64.
        /// CalFile[2..7]:       F1,F2,F3,F4,F5,F6 calibration values.
        /// CalFile[8]:          Checksum index.
        /// EEPromData[2..3]:    Temperature.
        /// EEPromData[4..11]:   Calibration time/date.
        /// EEPromData[12..23]:  F1..F6 calibration values, corresponding to CalFile[2..7].
        /// </remarks>
        protected virtual void WriteTuningAlignEepromData(int fileN, CalFiles.BasicCalFile file) {
            VTuningAlignEepromData eepromData;
            switch(fileN) {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    eepromData = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    eepromData = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    eepromData = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    eepromData = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                default:
                    // Unknown file numbers return without touching the file or the EEProm.
                    return;
            }

            // Verify CalFile collection construction
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastTuningIndex + 1) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::WriteTuningAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // Populate EEProm Data fields for following write
            double value;
            foreach (int i in file.Indices) {
                value = file[i];
                switch (i) {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Temperature is stored as hundredths in a big-endian Int16. For example,
                        // 25.37 becomes 2537.5, which truncates to 2537.
                        eepromData.VTuningTemp = IPAddress.HostToNetworkOrder((Int16)((value * 100.0) + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        eepromData.VTuningDateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        if ((i >= EepromCalDataEnum.FirstTuningIndex) && (i <= EepromCalDataEnum.LastTuningIndex)) {
                            // Values are cast to ushort, so any fractional part is dropped. Cal
                            // index 2 maps to coefficient 0 (F1), and index 7 maps to coefficient
                            // 5 (F6).
                            eepromData.VTuningCoefficients[(i - EepromCalDataEnum.FirstTuningIndex)] = (ushort)value;
                        } else if ((i < EepromCalDataEnum.FirstTuningIndex) || (i > EepromCalDataEnum.CalFileLastTuningIndex)) { // One extra for checksum index
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::WriteTuningAlignEepromData({0}): DataTable overflow", file.FileName));
                        }

                        break;
                }
            }

            // Compute checksum over data fields evaluated above
            eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());

            // Transfer EEProm data fields to byte array and write it to the EEProm Latch
            eepromData.Write();
        }

        // Tuning Align
        /// <summary>
        /// Read tuning calibration data from the FC hardware.
        /// </summary>
        /// <param name="fileN">File ID to read.</param>
        /// <param name="file">Reference to a calibration file object.</param>
        /// <remarks>VTuning slope and offset calibration data is stored in EEProm.
        /// CalFile[0]:         Average test temperature index. EEProm datatype: INT16.
        /// CalFile[1]:         Calibration time/date index. EEProm datatype: UINT64.
        /// CalFile[2..7]:      F1,F2,F3,F4,F5,F6 calibration values.
        /// CalFile[8]:         Checksum index.
        /// EEPromData[2..3]:   Temperature.
        /// EEPromData[4..11]:  Calibration time/date.
        /// EEPromData[12..23]: F1..F6 calibration values, corresponding to CalFile[2..7].
        /// </remarks>
        protected virtual void ReadTuningAlignEepromData(int fileN, CalFiles.BasicCalFile file) {
            VTuningAlignEepromData eepromData;
            switch(fileN) {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    eepromData = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    eepromData = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    eepromData = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    eepromData = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                default:
                    return;
            }

            // Verify data table construction
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastTuningIndex + 1) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadTuningAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // Read EEProm Latch and transfer byte array data to EEProm Fields
            eepromData.Read();

            // Check EEProm data checksum before populating calibration object
            if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum()) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadTuningAlignEepromData(): {0} Checksum failure", eepromData.EepromLatch.Name));
            }

            // Populate calibration object
            foreach (int i in file.Indices) {
                switch(i) {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // This reverses the write scaling. For example, the stored value 2537
                        // reads back as 25.37.
                        file[i] = (double)(IPAddress.NetworkToHostOrder(eepromData.VTuningTemp) / 100.0);
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.VTuningDateTime);
                        break;
                    default:
                        if (i >= EepromCalDataEnum.FirstTuningIndex && i <= EepromCalDataEnum.LastTuningIndex) {
                            file[i] = eepromData.VTuningCoefficients[i - EepromCalDataEnum.FirstTuningIndex];
                        } else if (i < EepromCalDataEnum.FirstTuningIndex || i > EepromCalDataEnum.CalFileLastTuningIndex) { // One extra for checksum index
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadTuningAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Write RAM alignment calibration data to the FC hardware.
        /// </summary>
        /// <param name="fileN">File ID to write.</param>
        /// <param name="file">Reference to a calibration file object.</param> 
        /// <remarks>VTuning RAM alignment calibration data is stored in EEProm.
        /// CalFile[0]:         Average test temperature index. EEProm datatype: INT16.
        /// CalFile[1]:         Calibration time/date index. EEProm datatype: UINT64.
        /// CalFile[2..121]:    Offset 0-119 RAM lookup table data. EEProm datatype: UINT16.
        /// CalFile[122..141]:  Unused CalFile indicies.
        /// EEPromData[  2..  3]: Temperature.
        /// EEPromData[  4.. 11]: Calibration time/date.
        /// EEPromData[ 12..251]: RAM alignment lookup table values corresponding to CalFile[2..121].
        /// </remarks>
        protected virtual void WriteRamAlignEepromData(int fileN, CalFiles.BasicCalFile file) {
            VRamOffsetAlignEepromData eepromData;
            switch(fileN) {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    eepromData = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, 120, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    eepromData = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, 120, VRAMOFFSETBYTELEN);
                    break;
                default:
                    return;
            }

            // Verify CalFile collection construction
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastRamOffsetIndex + 1) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::WriteRamAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // Populate EEProm data fields to write
            double value;
            foreach (int i in file.Indices) {
                value = file[i];
                switch(i) {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        eepromData.VRamOffsetTemp = IPAddress.HostToNetworkOrder((Int16)(value * 100.0 + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        eepromData.VRamOffsetDateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        if ((i >= EepromCalDataEnum.FirstRamOffsetIndex) && (i <= EepromCalDataEnum.LastRamOffsetIndex)) {
                            // Cal indices 2..121 map to coefficients 0..119.
                            eepromData.VRamOffsetCoefficients[i - EepromCalDataEnum.FirstRamOffsetIndex] = (ushort)value; // V2-V121
                        }

                        // Indices 122..141 pass this check but are not stored.
                        if (i < EepromCalDataEnum.FirstRamOffsetIndex || i > EepromCalDataEnum.CalFileLastRamOffsetIndex) {
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::WriteRamAlignEepromData({0}): DataTable overflow", file.FileName));
                        }

                        break;
                }
            }

            // Compute CheckSum over data fields evaluated above
            eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());

            // Transfer EEProm data fields to byte array and write it to the EEProm Latch
            eepromData.Write();
        }

        /// <summary>
        /// Read RAM alignment calibration data from the FC hardware.
        /// </summary>
        /// <param name="fileN">File ID to read.</param>
        /// <param name="file">Reference to a calibration file object.</param> 
        /// <remarks>VTuning RAM alignment calibration data is stored in EEProm.
        /// CalFile[0]:         Average test temperature index. EEProm datatype: INT16.
        /// CalFile[1]:         Calibration time/date index. EEProm datatype: UINT64.
        /// CalFile[2..121]:    Offset 0-119 RAM lookup table data. EEProm datatype: UINT16.
        /// CalFile[122..141]:  Unused CalFile indicies.
        /// EEPromData[  2..  3]: Temperature.
        /// EEPromData[  4.. 11]: Calibration time/date.
        /// EEPromData[ 12..251]: RAM alignment lookup table values corresponding to CalFile[2..121].
        /// </remarks>
        protected virtual void ReadRamAlignEepromData(int fileN, CalFiles.BasicCalFile file) {
            VRamOffsetAlignEepromData eepromData;
            switch(fileN) {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    eepromData = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, 120, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    eepromData = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, 120, VRAMOFFSETBYTELEN);
                    break;
                default:
                    return;
            }

            // Verify data table construction
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastRamOffsetIndex + 1) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadRamAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // Read EEProm Latch and transfer byte array data to EEProm Fields
            eepromData.Read();

            // Check EEProm data checksum before populating calibration object
            if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum()) {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadRamAlignEepromData(): {0} Checksum failure", eepromData.EepromLatch.Name));
            }

            // Populate calibration object
            foreach (int i in file.Indices) {
                switch(i) {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        file[i] = (double)(IPAddress.NetworkToHostOrder(eepromData.VRamOffsetTemp) / 100.0);
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.VRamOffsetDateTime);
                        break;
                    default:
                        if (i >= EepromCalDataEnum.FirstRamOffsetIndex && i <= EepromCalDataEnum.LastRamOffsetIndex) {
                            // Indices 122..141 are left unchanged on read.
                            file[i] = eepromData.VRamOffsetCoefficients[i - EepromCalDataEnum.FirstRamOffsetIndex]; //V2-V121
                        }

                        if (i < EepromCalDataEnum.FirstRamOffsetIndex || i > EepromCalDataEnum.CalFileLastRamOffsetIndex) {
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, "RadiatedFilterControl::ReadRamAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        #region Radiated Filter Instruments And Ilb's for 5.0
        /// <summary>
        /// JTAG IO port of the Radiated Filter
        /// </summary>
        public EepromLatch RadJTAGioPort;

        /// <summary>
        /// FPGA code revision Radiated Filter latch
        /// </summary>
        public Latch RadFpgaCodeRev;

        /// <summary>
        /// Diag Radiated Filter latch
        /// </summary>
        public Latch RadDiagCtrlLatch;

        /// <summary>
        /// Diag Radiated Filter latch
        /// </summary>
        public Latch RadDiagSwitchCtrlLatch;

        /// <summary>
        /// Diag Radiated Filter latch
        /// </summary>
        public Latch RadDiagADCChan1Latch;

        /// <summary>
        /// Diag Radiated Filter latch
        /// </summary>
        public Latch RadDiagADCChan2Latch;

        /// <summary>
        /// Path select Radiated Filter latch
        /// </summary>
        public Latch RadPathSelectLatch;

        /// <summary>
        /// Step Mode select Radiated Filter latch
        /// </summary>
        public Latch RadStepModeSelectLatch;

        /// <summary>
        /// Sweep Enable Radiated Filter latch
        /// </summary>
        public Latch RadSweepEnableLatch;

        /// <summary>
        /// Use RampDAC Radiated Filter latch
        /// </summary>
        public Latch RadUseRampDACLatch;

        /// <summary>
        /// Fast Sweep Enable Radiated Filter latch
        /// </summary>
        public Latch RadFastSweepEnableLatch;

        /// <summary>
        /// ResetSweepLatch Radiated Filter latch
        /// </summary>
        public Latch RadResetSweepLatch;

        /// <summary>
        /// StartFrequency Radiated Filter latch
        /// </summary>
        public Latch RadStartFrequencyLatch;

        /// <summary>
        /// StopFrequency Radiated Filter latch
        /// </summary>
        public Latch RadStopFrequencyLatch;

        /// <summary>
        /// SweepRate Radiated Filter latch
        /// </summary>
        public Latch RadSweepRateLatch;

        /// <summary>
        /// INTSweepDelay Radiated Filter latch
        /// </summary>
        public Latch RadINTSweepDelayLatch;

        /// <summary>
        /// CenterFrequency Radiated Filter latch
        /// </summary>
        public Latch RadCenterFrequencyLatch;

        /// <summary>
        /// RampDAC Tune 1 Radiated Filter latch
        /// </summary>
        public Latch RadRampDacTune1Latch;

        /// <summary>
        /// RampDAC Tune 1 readback Radiated Filter latch
        /// </summary>
        public Latch RadRampDacTune1ReadbackLatch;

        /// <summary>
        /// RampDAC Tune 2 Radiated Filter latch
        /// </summary>
        public Latch RadRampDacTune2Latch;

        /// <summary>
        /// RampDAC Tune 2 readback Radiated Filter latch
        /// </summary>
        public Latch RadRampDacTune2ReadbackLatch;

        /// <summary>
        /// RadTuningSlopeTune1F1Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F1Latch;

        /// <summary>
        /// RadTuningSlopeTune1F2Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F2Latch;

        /// <summary>
        /// RadTuningSlopeTune1F3Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F3Latch;

        /// <summary>
        /// RadTuningSlopeTune1F4Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F4Latch;

        /// <summary>
        /// RadTuningSlopeTune1F5Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F5Latch;

        /// <summary>
        /// RadTuningSlopeTune1F6Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune1F6Latch;

        /// <summary>
        /// RadTuningSlopeTune2F1Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F1Latch;

        /// <summary>
        /// RadTuningSlopeTune2F2Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F2Latch;

        /// <summary>
        /// RadTuningSlopeTune2F3Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F3Latch;

        /// <summary>
        /// RadTuningSlopeTune2F4Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F4Latch;

        /// <summary>
        /// RadTuningSlopeTune2F5Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F5Latch;

        /// <summary>
        /// RadTuningSlopeTune2F6Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningSlopeTune2F6Latch;

        /// <summary>
        /// RadTuningOffsetTune1F1Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F1Latch;

        /// <summary>
        /// RadTuningOffsetTune1F2Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F2Latch;

        /// <summary>
        /// RadTuningOffsetTune1F3Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F3Latch;

        /// <summary>
        /// RadTuningOffsetTune1F4Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F4Latch;

        /// <summary>
        /// RadTuningOffsetTune1F5Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F5Latch;

        /// <summary>
        /// RadTuningOffsetTune1F6Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune1F6Latch;

        /// <summary>
        /// RadTuningOffsetTune2F1Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F1Latch;

        /// <summary>
        /// RadTuningOffsetTune2F2Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F2Latch;

        /// <summary>
        /// RadTuningOffsetTune2F3Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F3Latch;

        /// <summary>
        /// RadTuningOffsetTune2F4Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F4Latch;

        /// <summary>
        /// RadTuningOffsetTune2F5Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F5Latch;

        /// <summary>
        /// RadTuningOffsetTune2F6Latch Radiated Filter latch
        /// </summary>
        public Latch RadTuningOffsetTune2F6Latch;

        /// <summary>
        /// RadOffsetLookupTableAddressLatch Radiated Filter latch
        /// </summary>
        public Latch RadOffsetLookupTableAddressLatch;

        /// <summary>
        /// RadF1T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF1T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF1T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF1T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF2T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF2T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF2T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF2T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF3T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF3T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF3T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF3T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF4T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF4T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF4T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF4T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF5T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF5T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF5T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF5T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF6T1OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF6T1OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF6T1OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF6T1OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF1T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF1T2OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF1T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF1T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF2T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF2T2OffsetLookupTableWriteDataLatch;
      
        /// <summary>
        /// RadF2T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF2T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF3T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF3T2OffsetLookupTableWriteDataLatch;
     
        /// <summary>
        /// RadF3T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF3T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF4T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF4T2OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF4T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF4T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF5T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF5T2OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF5T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF5T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// RadF6T2OffsetLookupTableWriteDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF6T2OffsetLookupTableWriteDataLatch;

        /// <summary>
        /// RadF6T2OffsetLookupTableReadDataLatch Radiated Filter latch
        /// </summary>
        public Latch RadF6T2OffsetLookupTableReadDataLatch;

        /// <summary>
        /// StartStepFractionFrequency Radiated Filter latch
        /// Unused in HWSA4.0
        /// </summary>
        public Latch RadStartStepFractionFrequencyLatch;

        /// <summary>
        /// StepCount Radiated Filter latch
        /// Unused in HWSA4.0
        /// </summary>
        public Latch RadStepCountLatch;

        /// <summary>
        /// MSB of StepRate Radiated Filter latch
        /// </summary>
        public Latch RadStepRateHighLatch;

        /// <summary>
        /// LSB of StepRate Radiated Filter latch
        /// </summary>
        public Latch RadStepRateLowLatch;

        /// <summary>
        /// Ambient Temperature Radiated Filter latch
        /// </summary>
        public Latch RadCurrentAmbientTemperatureLatch;

        /// <summary>
        /// StepControl Radiated Filter latch
        /// </summary>
        public Latch RadStepControlLatch;

        /// <summary>
        /// ExtendedStartStepFreq for StartFreqRegister Radiated Filter latch
        /// </summary>
        public Latch RadStartStepExtendedFrequencyLatch;

        /// <summary>
        /// V1TuningSlope Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV1TuningSlopeEEProm;

        /// <summary>
        /// V2TuningSlope Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV2TuningSlopeEEProm;

        /// <summary>
        /// V1TuningOffset Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV1TuningOffsetEEProm;

        /// <summary>
        /// V2TuningOffset Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV2TuningOffsetEEProm;

        /// <summary>
        /// V1RamOffset Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV1RamOffsetEEProm;

        /// <summary>
        /// V2RamOffset Radiated Filter EEprom
        /// </summary>
        public EepromLatch RadV2RamOffsetEEProm;

        /// <summary>
        /// JTAG control.
        /// </summary>
        protected ILBControl m_BusCtrl;

        protected int m_RadTuningOffsetTune1F1;
        protected int m_RadTuningOffsetTune1F2;
        protected int m_RadTuningOffsetTune1F3;
        protected int m_RadTuningOffsetTune1F4;
        protected int m_RadTuningOffsetTune1F5;
        protected int m_RadTuningOffsetTune1F6;

        protected int m_RadTuningSlopeTune1F1;
        protected int m_RadTuningSlopeTune1F2;
        protected int m_RadTuningSlopeTune1F3;
        protected int m_RadTuningSlopeTune1F4;
        protected int m_RadTuningSlopeTune1F5;
        protected int m_RadTuningSlopeTune1F6;

        protected int m_RadTuningOffsetTune2F1;
        protected int m_RadTuningOffsetTune2F2;
        protected int m_RadTuningOffsetTune2F3;
        protected int m_RadTuningOffsetTune2F4;
        protected int m_RadTuningOffsetTune2F5;
        protected int m_RadTuningOffsetTune2F6;

        protected int m_RadTuningSlopeTune2F1;
        protected int m_RadTuningSlopeTune2F2;
        protected int m_RadTuningSlopeTune2F3;
        protected int m_RadTuningSlopeTune2F4;
        protected int m_RadTuningSlopeTune2F5;
        protected int m_RadTuningSlopeTune2F6;

        protected int m_OffsetLookupTableAddress;

        protected int m_RadF1T1OffsetLookupTableWriteData;
        protected int m_RadF2T1OffsetLookupTableWriteData;
        protected int m_RadF3T1OffsetLookupTableWriteData;
        protected int m_RadF4T1OffsetLookupTableWriteData;
        protected int m_RadF5T1OffsetLookupTableWriteData;
        protected int m_RadF6T1OffsetLookupTableWriteData;

        protected int m_RadF1T2OffsetLookupTableWriteData;
        protected int m_RadF2T2OffsetLookupTableWriteData;
        protected int m_RadF3T2OffsetLookupTableWriteData;
        protected int m_RadF4T2OffsetLookupTableWriteData;
        protected int m_RadF5T2OffsetLookupTableWriteData;
        protected int m_RadF6T2OffsetLookupTableWriteData;

        /// <summary>
        /// Enables or disables sweeping of the Radiated Filter Tune Card controller.
        /// </summary>
        protected bool m_SweepEnable;

        /// <summary>
        /// The start frequency register value.
        /// </summary>
        protected uint m_StartFreqReg;

        /// <summary>
        /// The stop frequency register value.
        /// </summary>
        protected uint m_StopFreqReg;

        /// <summary>
        /// The Center Frequency register value of the Radiated Filter Tune Field Hardware.
        /// </summary>
        protected uint m_CenterFreqReg;

        /// <summary>
        /// The Sweep Rate register value of the Radiated Filter Tune Card.
        /// </summary>
        protected uint m_SweepRateReg;

        /// <summary>
        /// The 10 MHz Sweep Delay register value.
        /// </summary>
        protected uint m_DelayReg;

        /// <summary>
        /// The Ramp DAC Tune 1 value.
        /// </summary>
        protected uint m_RadRampDacTune1;

        /// <summary>
        /// The Ramp DAC Tune 2 value.
        /// </summary>
        protected uint m_RadRampDacTune2;

        /// <summary>
        /// Enables or disables the FPGA in step mode.
        /// </summary>
        protected bool m_StepModeSelect;
        
        /// <summary>
        /// The use RampDAC state.
        /// </summary>
        protected bool m_UseRampDac;

        /// <summary>
        /// The fast sweep enable state.
        /// </summary>
        protected bool m_FastSweepEnable;
        #endregion

        protected enum ProgSupport{
            /// <summary>
            /// 0xB1C4 is 45508 in decimal, as the code ID says.
            /// </summary>
            FirstProgramableVersion = 0xB1C4, // SWAT32 (code id 45508). THE CODE ID POSSIBLY CHANGES ASSUMPTION FOR SWINT16 FIRMWARE
        }

        protected static RadiatedFilterControl sm_DataTableEventsConnecter = null;
        
        private class EepromCalDataEnum {
            public const int TuneTemperatureIndex = 0;				// VTuneTempIndex
            public const int TuneDateTimeIndex = 1;					// VTuneDateTimeIndex
            public const int V1TuningSlopeFileNum = 4870;
            public const int V2TuningSlopeFileNum = 4871;
            public const int V1TuningOffsetFileNum = 4880;
            public const int V2TuningOffsetFileNum = 4881;
            public const int V1RamOffsetFileNum = 4890;
            public const int V2RamOffsetFileNum = 4891;
            public const int FirstTuningIndex = 2;					// V2[...]
            public const int LastTuningIndex = 7;					// ...V7]
            /// <summary>
            /// Index 8 is the checksum slot, so a tuning file holds 9 indices in all.
            /// </summary>
            public const int CalFileLastTuningIndex = 8;			// Includes check sum index
            public const int FirstRamOffsetIndex = 2;				// V2[...]
            public const int LastRamOffsetIndex = 121;				// ...V121]
            /// <summary>
            /// A RAM offset file holds 142 indices (0..141). Only 2..121 carry data.
            /// </summary>
            public const int CalFileLastRamOffsetIndex = 141;		// V142 includes checksum index
        }

        protected class VTuningAlignEepromData : EepromCalData {
            public Int16 VTuningTemp;
            public UInt64 VTuningDateTime;
            public ushort[] VTuningCoefficients;
            public VTuningAlignEepromData(EepromLatch latch, int tuningCoefficientCount, int latchByteLen) : base(latch, latchByteLen) { VTuningCoefficients = new ushort[tuningCoefficientCount]; }

            public override void Synchronize(EepromCalDataSyncOptions direction) {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields) {
                    // Layout: bytes 2..3 hold the temperature, 4..11 the date/time, and 12 onward
                    // the coefficients. Six ushorts take 12 bytes, ending at byte 23 within the
                    // 24-byte latch.
                    VTuningTemp = BitConverter.ToInt16(m_EepromData, VTUNINGTEMPINDEX);
                    // BitConverter uses host byte order here. Only temperature and checksum are
                    // swapped to network order by the callers.
                    VTuningDateTime = BitConverter.ToUInt64(m_EepromData, VTUNINGDATETIMEINDEX);
                    Buffer.BlockCopy(m_EepromData, VTUNINGCOEFFINDEX, VTuningCoefficients, 0, VTuningCoefficients.Length * sizeof(ushort));
                }
                else { // direction == EepromCalDataSyncOptions.FromFieldsToByteArray
                    Buffer.BlockCopy(BitConverter.GetBytes(VTuningTemp), 0, m_EepromData, VTUNINGTEMPINDEX, sizeof(Int16));
                    Buffer.BlockCopy(BitConverter.GetBytes(VTuningDateTime), 0, m_EepromData, VTUNINGDATETIMEINDEX, sizeof(UInt64));
                    Buffer.BlockCopy(VTuningCoefficients, 0, m_EepromData, VTUNINGCOEFFINDEX, VTuningCoefficients.Length * sizeof(ushort));
                }
            }
        }

        protected class VRamOffsetAlignEepromData : EepromCalData {
            public Int16 VRamOffsetTemp;
            public UInt64 VRamOffsetDateTime;
            public ushort[] VRamOffsetCoefficients;
            public VRamOffsetAlignEepromData(EepromLatch latch, int coefficientCount, int latchByteLen) : base(latch, latchByteLen) { VRamOffsetCoefficients = new ushort[coefficientCount]; }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection) {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields) { // Converting from EEPom byte array to calFile indicies
                    VRamOffsetTemp = BitConverter.ToInt16(m_EepromData, VRAMOFFSETTEMPINDEX);
                    VRamOffsetDateTime = BitConverter.ToUInt64(m_EepromData, VRAMOFFSETDATETIMEINDEX);
                    // 120 ushorts take 240 bytes starting at byte 12, ending at byte 251 within
                    // the 252-byte latch.
                    Buffer.BlockCopy(m_EepromData, VRAMOFFSETCOEFFINDEX, VRamOffsetCoefficients, 0, 2 * VRamOffsetCoefficients.Length);
                }
                else {  // syncDirection == EepromCalDataSyncOptions.FromFieldsToByteArray
                    Buffer.BlockCopy(BitConverter.GetBytes(VRamOffsetTemp), 0, m_EepromData, VRAMOFFSETTEMPINDEX, sizeof(Int16));
                    Buffer.BlockCopy(BitConverter.GetBytes(VRamOffsetDateTime), 0, m_EepromData, VRAMOFFSETDATETIMEINDEX, sizeof(UInt64));
                    Buffer.BlockCopy(VRamOffsetCoefficients, 0, m_EepromData, VRAMOFFSETCOEFFINDEX, 2 * VRamOffsetCoefficients.Length);
                }
            }
        }
    }
}
