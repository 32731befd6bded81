/*
 * Arms, reads and reports two latched overload flags of the input digitizer: ADC overload and FIR
 * over-range. Bind binds the six latches and fetches the status reporter. Arm enables both
 * interrupts and writes 1 to each clear latch to drop stale flags. CheckOverloadStatus copies each
 * request latch into the public AdcOverload and FirOverRange flags, and ReportAdcOverloadStatus
 * then sets or clears the reporter's ADC overload state. Each register property skips its access
 * when the latch is null or unbound, and otherwise pauses 4 ms after it.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;
using Agilent.Physics.IOControl;

namespace HADS.SigAcq
{
	public class MMRXInputDigitizerOverloadDetector : LogicalMeasHW
	{
		// Register device io control codes.
		public Latch ml_AdcOverloadIntEnable;
		/// <summary>
		/// This class only ever writes 1 to the clear latches; each write drops that flag's latched
		/// request.
		/// </summary>
		public Latch ml_AdcOverloadIntClear;
		/// <summary>
		/// The request latches hold the latched status that CheckOverloadStatus reads.
		/// </summary>
		public Latch ml_AdcOverloadIntRequest;
		public Latch ml_FirOverRangeIntEnable;
		public Latch ml_FirOverRangeIntClear;
		public Latch ml_FirOverRangeIntRequest;

		// Private member data.
		private bool m_MMRXInputDigitizerAdcOverload;
        private bool m_MMRXInputDigitizerFirOverRange;

		// Constructor
		public MMRXInputDigitizerOverloadDetector()
		{
			m_MMRXInputDigitizerAdcOverload = false;
            m_MMRXInputDigitizerFirOverRange = false;
		}

		// "Get" accessors.
		public bool AdcOverload 
		{
			// Holds the last value copied in by CheckOverloadStatus; setting it writes no
			// hardware.
			get { return m_MMRXInputDigitizerAdcOverload; }
			set { m_MMRXInputDigitizerAdcOverload = value; }
		}

        public bool FirOverRange
        {
            get { return m_MMRXInputDigitizerFirOverRange; }
            set { m_MMRXInputDigitizerFirOverRange = value; }
        }

        private bool MMRXInputDigitizerAdcOverloadEnable
        {
            get
            {
                bool ret = false;
                byte result = 0;

                // A missing or unbound latch reads as disabled, so Arm then calls the setter,
                // which skips the write as well.
                if (this.ml_AdcOverloadIntEnable != null && this.ml_AdcOverloadIntEnable.Bound)
                {
                    this.ml_AdcOverloadIntEnable.Get(ref result);
                    SystemTimer.Tarry(.004);
                    // Only a register value of exactly 1 counts as enabled; any other value reads
                    // as false.
                    ret = (result == 1) ? true : false;
                }

                return ret;

            }
            set
            {
                if (this.ml_AdcOverloadIntEnable != null && this.ml_AdcOverloadIntEnable.Bound)
                {
                    if (value)
                        this.ml_AdcOverloadIntEnable.Set(1);
                    else
                        this.ml_AdcOverloadIntEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }

            }
        }

        private bool MMRXInputDigitizerFirOverRangeEnable
        {
            get
            {
                bool ret = false;
                byte result = 0;

                if (this.ml_FirOverRangeIntEnable != null && this.ml_FirOverRangeIntEnable.Bound)
                {
                    this.ml_FirOverRangeIntEnable.Get(ref result);
                    SystemTimer.Tarry(.004);
                    ret = (result == 1) ? true : false;
                }

                return ret;

            }
            set
            {
                if (this.ml_FirOverRangeIntEnable != null && this.ml_FirOverRangeIntEnable.Bound)
                {
                    if (value)
                        this.ml_FirOverRangeIntEnable.Set(1);
                    else
                        this.ml_FirOverRangeIntEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }

            }
        }

		// Request overload status which is latched.
        private bool MMRXInputDigitizerAdcOverloadStatus
        {
            get
            {
                bool result = false;
                byte data = 0;
                
                if (this.ml_AdcOverloadIntRequest != null && this.ml_AdcOverloadIntRequest.Bound)
                {
                    this.ml_AdcOverloadIntRequest.Get(ref data);
                    SystemTimer.Tarry(.004);
                    result = (data == 1) ? true : false;
                }

                return result;
            }
        }

        private bool MMRXInputDigitizerFirOverRangeStatus
        {
            get
            {
                bool result = false;
                byte data = 0;

                if (this.ml_FirOverRangeIntRequest != null && this.ml_FirOverRangeIntRequest.Bound)
                {
                    this.ml_FirOverRangeIntRequest.Get(ref data);
                    SystemTimer.Tarry(.004);
                    result = (data == 1) ? true : false;
                }

                return result;
            }
        }

		// Clear overload status.
        private bool MMRXInputDigitizerAdcOverloadClear
        {
            set
            {
                // Assigning false does nothing: no register write and no pause.
                bool bClearAdcOverloadedProc = value;

                if (this.ml_AdcOverloadIntClear != null && this.ml_AdcOverloadIntClear.Bound)
                {
                    if (bClearAdcOverloadedProc)
                    {
                        this.ml_AdcOverloadIntClear.Set(1);

                        SystemTimer.Tarry(.004);
                    }
                }
            }
        }

        private bool MMRXInputDigitizerFirOverRangeClear
        {
            set
            {
                bool bClearFirOverRangeProc = value;

                if (this.ml_FirOverRangeIntClear != null && this.ml_FirOverRangeIntClear.Bound)
                {
                    if (bClearFirOverRangeProc)
                    {
                        this.ml_FirOverRangeIntClear.Set(1);

                        SystemTimer.Tarry(.004);
                    }
                }
            }
        }

		public override void Bind(HardwareManager hwMgr) 
		{
			ml_AdcOverloadIntEnable.Bind(hwMgr);
			ml_AdcOverloadIntClear.Bind(hwMgr);
			ml_AdcOverloadIntRequest.Bind(hwMgr);
            ml_FirOverRangeIntEnable.Bind(hwMgr);
            ml_FirOverRangeIntClear.Bind(hwMgr);
            ml_FirOverRangeIntRequest.Bind(hwMgr);

            // m_StatusReporter must be set here before ReportAdcOverloadStatus is called, or that call has
            // nothing to report to.
            m_StatusReporter = StatusReporter.Instance;
		}

		public void Arm()
		{
			// Enable is written only when it reads back off, so an arm on an already enabled
			// interrupt costs one read. The clear that follows always runs, so a flag latched
			// before arming is dropped.
			if (!this.MMRXInputDigitizerAdcOverloadEnable)
				this.MMRXInputDigitizerAdcOverloadEnable = true;

			this.MMRXInputDigitizerAdcOverloadClear = true;

            if (!this.MMRXInputDigitizerFirOverRangeEnable)
                this.MMRXInputDigitizerFirOverRangeEnable = true;

            this.MMRXInputDigitizerFirOverRangeClear = true;
		}

		public void CheckOverloadStatus()
		{
			// Both request latches are read fresh on each call, and an unbound latch yields false.
			this.AdcOverload = this.MMRXInputDigitizerAdcOverloadStatus;
            this.FirOverRange = this.MMRXInputDigitizerFirOverRangeStatus;
		}

        public void ReportAdcOverloadStatus(bool AdcOverload)
        {
            // The parameter hides the AdcOverload property, so the ADC part comes from the caller
            // while FIR over-range comes from the field stored by CheckOverloadStatus. Either
            // being true sets the overload state; e.g. false plus a stored FIR over-range still
            // calls SetAdcOverload.
            if (AdcOverload | this.FirOverRange)
            {
                this.m_StatusReporter.SetAdcOverload();
            }
            else
            {
                this.m_StatusReporter.ClearAdcOverload();
            }
        }
	}
}
