/*
 * Reads board diagnostics (temperatures, supply voltages and currents) from ADC latches and tracks
 * an over-temperature interrupt, extending the Rev1 diagnostics class. Each measurement property
 * passes a fixed channel number to ReadDiagADC. ReadDiagADC marks the ADC busy, then either reads
 * a dedicated temperature latch or selects a mux latch and reads the shared analog latch. It
 * scales the count into volts or temperature and marks the ADC idle. Bind attaches every latch
 * these reads and the interrupt code use, subscribes StatusInterrupt to the bus controller's SRQn
 * event and watches a calibration file for reference-temperature changes. Init clears the reported
 * over-temperature, then SetupInterruptRegister captures and clears any latched over-temperature
 * and arms its interrupt; Shutdown disables SRQ and unsubscribes.
 */
using System;
using Keysight.SAFECIO;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    /// <summary>
    /// The SA Diagnostics class to provide taking measurements, such as current, temperatures, and voltages, and
    ///  reading the inputs from the rear panel connectors.
    ///  Measurements are managed via addressing the diagnostics latch.
    ///  For inputs, the Diagnostics ADC is used. This is a 12-bit binary-weighted ADC
    ///  Use enumerations defined within class; these correspond to mux channels
    /// </summary>]
        
    // On the Econ2 all these ADC's are on main AD board 
    
    public class SAFecDiagnosticsEconUWRev2 : SAFecDiagnosticsEconUWRev1
    {

        // These are the diagnostics latches

        private enum ADCState
        {
            /// <summary>
            /// Values written to ADCStateLatch around each ReadDiagADC call; IDLE is 0 and BUSY
            /// follows as 1.
            /// </summary>
            IDLE = 0,
            BUSY,
        };

        /// <summary>
        /// These are interesting bit masks for things returned from the rev4 interrupt status register.
        /// </summary>
        private enum StatusBits
        {
            /// <summary>
            /// Over-temperature is bit 1 of the interrupt status word. Bit 0 is stripped by every
            /// clear and mask write in this class, so 0x02 is the only cause handled here.
            /// </summary>
            OverTempStatus = 0x02,
        }

        /// <summary>
        /// These are interesting bit masks for things written into the rev4 interrupt enable register.
        /// </summary>
        protected static class StatusBitsEnable
        {
            /// <summary>
            /// Bit 0 is ORed into every nonzero write to InterruptsEnableLatch. HandleSRQ also
            /// tests it against the status word to decide whether to service an SRQ.
            /// </summary>
            public const uint SRQEnable = 0x01;
        }

        public Latch Diag12BitAdcLatch;
        public Latch DiagPSTemperatureLatch1;           //PS Temperature 1
        public Latch DiagFETemperature2Latch;           //FE Temperature 2
        public Latch DiagFETemperature3Latch;           //FE Temperature 3
        /// <summary>
        /// Shared result latch. For channels 7 through 21, ReadDiagADC first writes 1 to the
        /// channel's select latch and then reads this one, so the select write must come before
        /// this read.
        /// </summary>
        public Latch DiagAnalogMulLatch;                // ADC + MUX

        // These are the MUX values
        public Latch DiagCSP3d3vLatch;
        /// <summary>
        /// Select latches for mux channels added in this class; each is written with 1 just before
        /// the shared analog latch is read.
        /// </summary>
        public Latch DiagFEN5d2vLatch;
        public Latch DiagPS_FEN10vLatch;
        public Latch DiagPS_CALN5vLatch;
        public Latch DiagFEP5d3vLatch;
        public Latch DiagCSP5vLatch;
        public Latch DiagMATTP22vLatch;

        // These are the new Interrupts Latch registers (Status Reg, Enable Mask and Clear)
        public Latch InterruptsStatusLatch;
        /// <summary>
        /// Per-bit views of the interrupt registers are bound in Bind. The interrupt logic here
        /// goes through the whole-word Interrupts*Latch fields, plus SRQEnableLatch, which is set
        /// to 0 to hold off SRQ while the mask changes.
        /// </summary>
        public Latch SRQ_StatusLatch;
        public Latch OverTempStatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch SRQEnableLatch;
        public Latch OverTempEnableLatch;
        public Latch InterruptsClearLatch;
        public Latch SRQClearLatch;
        public Latch OverTempClearLatch;

        //ADC control
        public Latch ADCStateLatch;

        //Reference Temp for PS temperature
        public Latch ReferenceTempLatch;

        /// <summary>
        /// Set in Bind. It stays null when the hardware manager returns no ILBControl for this
        /// Suffix, and in that case StatusInterrupt is never subscribed.
        /// </summary>
        protected ILBControl m_BusCtrl;
        /// <summary>
        /// Cached copy of the enable mask with bit 0 removed. Nonzero means interrupts are armed,
        /// which StatusInterrupt checks before servicing.
        /// </summary>
        protected uint m_SRQnMask;

        public SAFecDiagnosticsEconUWRev2()
        {
            // Singleton reporter used to publish the module over-temperature flag from Init,
            // SetupInterruptRegister and HandleSRQ.
            this.m_StatusReporter = StatusReporter.Instance;
        }

        /// <summary>
        /// Each measurement property below is a fresh hardware read through ReadDiagADC with a
        /// fixed channel number, so every access costs latch traffic. Channels 0 to 6 are
        /// temperatures from dedicated latches; 7 to 21 are muxed rails and currents.
        /// </summary>
        public override double PSTemperature
        {
            get
            {
                return ReadDiagADC(0, 1.0);
            }
        }


        public double PSTemperature1
        {
            get
            {
                return ReadDiagADC(1, 1.0);
            }
        }

        public override double FETemperature
        {
            get
            {
                return ReadDiagADC(2, 1.0);
            }
        }

        public override double FETemperature1
        {
            get
            {
                return ReadDiagADC(3, 1.0);
            }
        }


        public double FETemperature2
        {
            get
            {
                return ReadDiagADC(4, 1.0);
            }
        }


        public double FETemperature3
        {
            get
            {
                return ReadDiagADC(5, 1.0);
            }
        }

        public override double CSTemperature
        {
            get
            {
                return ReadDiagADC(6, 1.0);
            }
        }

        /// <summary>
        /// Channel 7 is the first muxed reading: it goes through a select latch and the shared
        /// analog latch rather than a dedicated latch.
        /// </summary>
        public override double CS_PS_FEP3d3v
        {
            get
            {
                return ReadDiagADC(7, 1.0);
            }
        }

        public override double FEP3d8v
        {
            get
            {
                return ReadDiagADC(8, 1.0);
            }
        }

        public override double CSN3d3v
        {
            get
            {
                return (ReadDiagADC(9, 1.0));
            }
        }

        public double CSP3d3v
        {
            get
            {
                return (ReadDiagADC(10, 1.0));
            }
        }

        public override double CS_PSP10v
        {
            get
            {
                return (ReadDiagADC(11, 1.0));
            }
        }

        public override double RearP12vCurrent
        {
            get
            {
                return (ReadDiagADC(12, 1.0));
            }
        }

        public double FEN5d2v
        {
            get
            {
                return (ReadDiagADC(13, 1.0));
            }
        }

        public double FEN10v
        {
            get
            {
                return (ReadDiagADC(14, 1.0));
            }
        }

        public double CALN5v
        {
            get
            {
                return (ReadDiagADC(15, 1.0));
            }
        }

        public double FEP5d3v
        {
            get
            {
                return (ReadDiagADC(16, 1.0));
            }
        }

        public double CSP5v
        {
            get
            {
                return (ReadDiagADC(17, 1.0));
            }
        }

        public override double CSP20v
        {
            get
            {
                return (ReadDiagADC(18, 1.0));
            }
        }

        public override double RearP3d3vCurrent
        {
            get
            {
                return (ReadDiagADC(19, 1.0));
            }
        }

        public double MATTP22v
        {
            get
            {
                return (ReadDiagADC(20, 1.0));
            }
        }

        public override double FECalComb
        {
            get
            {
                return (ReadDiagADC(21, 1.0));
            }
        }

        /// <summary>
        /// The getter returns the live status word from hardware. The setter clears bits and always
        /// drops bit 0. A nonzero value clears just those bits, while 0 means clear everything
        /// currently pending: for example, status 0x03 leads to 0x02 being written to
        /// InterruptsClearLatch. Nothing is written if only bit 0 was pending.
        /// </summary>
        protected virtual uint InterruptRegister
        {
            get
            {
                uint temp = 0;
                this.InterruptsStatusLatch.Get(ref temp);
                return (temp);
            }

            set
            {
                value &= 0XFFFFFFFE;
                if (value == 0)
                {
                    value = this.InterruptRegister & 0xFFFFFFFE;
                    if (value != 0)
                    {
                        this.InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    this.InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// The getter returns the cached mask, not a hardware read. The setter first disables SRQ,
        /// stores the value without bit 0 and, if anything remains, writes it with bit 0 set; for
        /// example, 0x02 writes 0x03 to InterruptsEnableLatch. A value of 0 or 1 leaves SRQ
        /// disabled and m_SRQnMask at 0.
        /// </summary>
        protected virtual uint InterruptEnableMask
        {
            get { return (this.m_SRQnMask); }
            set
            {
                this.SRQEnableLatch.Set(0);       // Disable SRQ interrupts first
                this.m_SRQnMask = (value & 0xFFFFFFFE);
                if (this.m_SRQnMask != 0)
                {
                    this.InterruptsEnableLatch.Set(this.m_SRQnMask | 0x01);
                }
            }
        }

        /// <summary>
        /// Write-only twin of the InterruptRegister setter with the same rules: bit 0 is never
        /// cleared, and 0 means clear all pending bits.
        /// </summary>
        protected uint InterruptClear
        {
            set
            {
                value &= 0XFFFFFFFE;
                if (value == 0)
                {
                    value = this.InterruptRegister & 0xFFFFFFFE;
                    if (value != 0)
                    {
                        this.InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    this.InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Bind the diagnostics object to the hardware.
        /// </summary>
        /// <param name="hwMgr">The hardware manager object, so we can get the latch objects.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Binds the latches declared in the base class as well as those declared here; the
            // latches ReadDiagADC and the interrupt code touch are all bound in this method.
            this.DiagPSTemperatureLatch.Bind(hwMgr);
            DiagPSTemperatureLatch1.Bind(hwMgr);
            this.DiagFETemperatureLatch.Bind(hwMgr);
            this.DiagFETemperature1Latch.Bind(hwMgr);
            this.DiagFETemperature2Latch.Bind(hwMgr);
            this.DiagFETemperature3Latch.Bind(hwMgr);
            this.DiagCSTemperatureLatch.Bind(hwMgr);
            this.DiagAnalogMulLatch.Bind(hwMgr);
            this.DiagCS_PS_FEP3d3vLatch.Bind(hwMgr);
            this.DiagFEP3d8vLatch.Bind(hwMgr);
            this.DiagCSN3d3vLatch.Bind(hwMgr);
            this.DiagCSP3d3vLatch.Bind(hwMgr);
            this.DiagCS_PSP10vLatch.Bind(hwMgr);
            this.DiagRearP12vCurrentLatch.Bind(hwMgr);
            this.DiagFEN5d2vLatch.Bind(hwMgr);
            this.DiagPS_FEN10vLatch.Bind(hwMgr);
            this.DiagPS_CALN5vLatch.Bind(hwMgr);
            this.DiagFEP5d3vLatch.Bind(hwMgr);
            this.DiagCSP5vLatch.Bind(hwMgr);
            this.DiagCSP20vLatch.Bind(hwMgr);
            this.DiagRearP3d3vCurrentLatch.Bind(hwMgr);
            this.DiagMATTP22vLatch.Bind(hwMgr);
            this.DiagFECalCombLatch.Bind(hwMgr);
            this.DiagCalSignalComb_50MLatch.Bind(hwMgr);
            this.DiagPsControlLatch.Bind(hwMgr); 

            //Interrupt latches
            this.InterruptsStatusLatch.Bind(hwMgr);
            this.SRQ_StatusLatch.Bind(hwMgr);
            this.OverTempStatusLatch.Bind(hwMgr);
            this.InterruptsEnableLatch.Bind(hwMgr);
            this.SRQEnableLatch.Bind(hwMgr);
            this.OverTempEnableLatch.Bind(hwMgr);
            this.InterruptsClearLatch.Bind(hwMgr);
            this.SRQClearLatch.Bind(hwMgr);
            this.OverTempClearLatch.Bind(hwMgr);

            // Setup ADC control latch
            this.ADCStateLatch.Bind(hwMgr);

            //Reference Temp for PS temperature
            this.ReferenceTempLatch.Bind(hwMgr);
            
            // Get the interrupt control object if we can.
            this.m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
            if (this.m_BusCtrl != null)
            {
                // The delegate is kept in m_EventHandler so Shutdown can remove exactly the same
                // handler.
                this.m_BusCtrl.SRQnInterrupt += this.m_EventHandler = new EventHandler(this.StatusInterrupt);
            }

            // Update the reference temp if cal file changes
            BasicCalFile refTemp = AlignDataFactory.Instance.GetCalFile("CalibratorLevel22Pt5MHz") as BasicCalFile;
            // ReferenceTempLatch is written only when this file raises ItemChanged for index 3. If
            // the lookup does not yield a BasicCalFile, the latch is never written from here.
            if (refTemp != null)
                    refTemp.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalibratorLevel22Pt5MHzRowChanged);
        }

        /// <summary>
        /// Initialize this object's functionality.
        /// </summary>
        public override void Init()
        {
            // The report starts clear, so the setup below can report an over-temperature that
            // is already latched.
            this.m_StatusReporter.SetModuleOverTemperatureStatus(false);
            this.SetupInterruptRegister();
        }

        public virtual void SetupInterruptRegister()
        {
            uint mask = 0;

            this.SRQEnableLatch.Set(0);       // Disable SRQ interrupts first
            // The status is read before the clear so that an over-temperature already latched is
            // still reported after the bit is cleared in hardware.
            uint status = this.InterruptRegister;

            this.InterruptClear = (uint)StatusBits.OverTempStatus;
            if ((status & (uint)StatusBits.OverTempStatus) != 0)
            {
                this.m_StatusReporter.SetModuleOverTemperatureStatus(true);
            }

            // Enable bits in the hardware
            mask |= (uint)StatusBits.OverTempStatus;
            // Read-modify-write of the cached mask keeps any bits already enabled. Starting from
            // an empty mask, the setter writes 0x03 to the enable latch and re-arms SRQ.
            this.InterruptEnableMask |= mask;
        }
        
        /// <summary>
        /// Handler for the bus controller's SRQn event. It does nothing while m_SRQnMask is 0, so
        /// an event that arrives with no enabled bits is ignored.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            if (this.m_SRQnMask != 0)
            {
                uint status = this.InterruptRegister;

                // Service the interrupt
                this.HandleSRQ(status);
            }
        }

        protected virtual void HandleSRQ(uint SRQstatus)
        {
            uint status = 0;

            // Only a status word with bit 0 set is serviced; otherwise nothing, including the SRQ
            // enable latch, is touched.
            if ((SRQstatus & StatusBitsEnable.SRQEnable) != 0)
            {
                // Disable the interrupt
                SRQEnableLatch.Set(0);

                // get the status bits
                SRQstatus &= m_SRQnMask;

                // Handle each active status bit
                if ((SRQstatus & (uint)StatusBits.OverTempStatus) != 0)
                {
                    // Clears the bit through InterruptClear, which writes 0x02 to
                    // InterruptsClearLatch, then raises the reported over-temperature. The report
                    // is never set back to false here; only Init does that.
                    this.InterruptClear = (uint)StatusBits.OverTempStatus;
                    this.m_StatusReporter.SetModuleOverTemperatureStatus(true);
                }

                this.InterruptEnableMask = status;
            }
        }

        /// <summary>
        /// Disables SRQ and detaches StatusInterrupt. The null checks let it run even when Bind
        /// found no bus controller. The reported over-temperature flag is left as it is.
        /// </summary>
        public override void Shutdown()
        {
            if (this.SRQEnableLatch != null)
            {
                this.SRQEnableLatch.Set(0);
            }

            if (this.m_BusCtrl != null && this.m_EventHandler != null)
            {
                this.m_BusCtrl.SRQnInterrupt -= this.m_EventHandler;
            }

            this.m_EventHandler = null;
        }
 
        private void CalibratorLevel22Pt5MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            UInt32 value = (UInt32)e.Value;

            if (index == 0x03)
            {
                // Only index 3 is used, and it is scaled and truncated: for example, a value of
                // 2500 gives 2500 × 0.01 = 25, then × 4096 = 102400, then ÷ 2.5 = 40960, which is
                // stored and written to ReferenceTempLatch. Other indices are ignored.
                double refTemp =  value * 0.01 * 4096 / 2.5;
                ReferenceTemperature = (int)refTemp;
                ReferenceTempLatch.Set(ReferenceTemperature);
            }
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {

        }
 
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {

        }

        /// <summary>
        /// Last value written to ReferenceTempLatch; it stays 0 until index 3 of the calibrator
        /// file changes.
        /// </summary>
        int ReferenceTemperature;

        private EventHandler m_EventHandler;

        /// <summary>
        /// Routes one channel number to its latch and converts the raw count. Temperature channels
        /// 0 to 6 compute count × ADCRefVoltage ÷ ADCCountRange ÷ VoltToTempScaleFactor. Muxed
        /// channels 7 to 21 compute the same voltage times a per-channel multiplier. A channel
        /// outside 0 to 21 still toggles ADCStateLatch but returns 0.0.
        /// </summary>
        protected override double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double returnValue = 0.0;
            ushort temp = 0;

            // Indicate the the ADC is busy, so the next read from the ADC will 
            // be a new conversion.
            ADCStateLatch.Set((ushort)ADCState.BUSY);

            switch (diagMuxSelection)
            {
                // Dedicated temperature latches need no select write; reading the latch yields the
                // count directly.
                case 0:
                    this.DiagPSTemperatureLatch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    
                    break;
                case 1:
                    this.DiagPSTemperatureLatch1.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    
                    break;
                case 2:
                    this.DiagFETemperatureLatch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    break;

                case 3:
                    this.DiagFETemperature1Latch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    break;

                case 4:
                    this.DiagFETemperature2Latch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    break;

                case 5:
                    this.DiagFETemperature3Latch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange) / this.VoltToTempScaleFactor;
                    break;

                case 6:
                    this.DiagCSTemperatureLatch.Get(ref temp);
                    returnValue = temp * 1.0;
                    returnValue = (returnValue * this.ADCRefVoltage / this.ADCCountRange)  / this.VoltToTempScaleFactor;
                    break;

                case 7:
                    this.DiagCS_PS_FEP3d3vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    // Example: a count of half of ADCCountRange gives 2 × 0.5 × ADCRefVoltage,
                    // which is exactly ADCRefVoltage.
                    returnValue = 2 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 8:
                    this.DiagFEP3d8vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 2.5 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 9:
                    this.DiagCSN3d3vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 2.0 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 10:
                    this.DiagCSP3d3vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 2.0 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 11:
                    this.DiagCS_PSP10vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 6.0 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 12:		// EconomySA card doesn't have and +12v_b supply
                    this.DiagRearP12vCurrentLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    // Channels 12 and 19 apply no multiplier, so the result is the ADC input
                    // voltage itself.
                    returnValue = returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 13:
                    this.DiagFEN5d2vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    // 1.5 × 2 gives an overall multiplier of 3, the same as channel 15.
                    returnValue = 1.5 * 2 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 14:
                    this.DiagPS_FEN10vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 5.220000000000001 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 15:
                    this.DiagPS_CALN5vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 1.5 * 2 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    //"CALN_5V"
                    break;

                case 16:
                    this.DiagFEP5d3vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 3.4899999999999998 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 17:
                    this.DiagCSP5vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 3.245 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 18:
                    this.DiagCSP20vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 11.0 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 19:		// EconomySA card doesn't a +3V_b rail
                    this.DiagRearP3d3vCurrentLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 20:
                    this.DiagMATTP22vLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    // A count equal to ADCCountRange yields about 14.33 × ADCRefVoltage, the
                    // largest multiplier in this switch.
                    returnValue = 14.333333333333334 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;

                case 21:
                    this.DiagFECalCombLatch.Set(1);
                    this.DiagAnalogMulLatch.Get(ref temp);
                    returnValue = (temp * 1.0);
                    returnValue = 2.0 * returnValue * this.ADCRefVoltage / this.ADCCountRange;
                    break;
            }

            // Indicate the that the ADC is idle.
            ADCStateLatch.Set((ushort)ADCState.IDLE);

            // An unmatched channel also returns 0.0, so callers cannot tell it apart from a zero
            // reading.
            return returnValue;
        }
    }
}
