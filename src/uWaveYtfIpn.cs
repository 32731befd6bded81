/*
 * Extends the microwave YTF driver with hardware latches for BFC enable, delta-sigma enable and
 * three BFC settling times. Each property getter reads the latch back only when ReadLatchValue is
 * set and the latch is bound; otherwise it returns a cached field. Each setter writes only when
 * the value changes or m_sync forces it, and updates the cache only after a bound latch takes the
 * write. Bind must run before latch access, and Init then turns BFC and delta-sigma off.
 * LockBfcForAlignment locks the BFC enable latch during alignment, which makes setBfcEnable do
 * nothing until the saved lock state is restored.
 */
#region Using Directives
using System;
using System.Runtime;
using Agilent.SA.CommonBaseband;
using Agilent.SA.DataTypes;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.Interfaces30;
using Agilent.SAPhysics.Hardware;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.DigitalHardwareControl;
using Agilent.SAPhysics.SA2Tools;
using Agilent.SAPhysics.AlignData;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics;
using Agilent.SA.Vision;
using Agilent.SA.Vision.Measurement;
using Agilent.SA.FPGA.gen2;
using Agilent.Common;
using Agilent.Physics;
using static Agilent.SA.Vision.Measurement.FourWireDelayMeasurement;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.RFModel;
using Agilent.SA.Signal;

#endregion

namespace HADS
{
    public class uWaveYtfIpn : uWaveYtf
    {
        private bool m_DeltaSigmaEnable;
        /// <summary>
        /// Lock state of the BFC enable latch, saved when alignment locking starts and restored
        /// when it ends.
        /// </summary>
        private bool m_BfcLatchLockStatusBeforeAlign;

		public Latch YtfBfcEnableLatch;

        public Latch YtfDeltaSigmaEnableLatch;

		public Latch YtfBfcSettlingAccuracyModeLatch;

		public Latch YtfBfcSettlingNormalModeLatch;

		public Latch YtfBfcSettlingAlignmentModeLatch;

        public bool DeltaSigmaEnable
        {
            get {
                if (ReadLatchValue)
                {
                    if (YtfDeltaSigmaEnableLatch != null && YtfDeltaSigmaEnableLatch.Bound)
                    {
                        int tmp_val = 1;
                        m_DeltaSigmaEnable = true;
                        // The cache is preset to true, so only a raw 0 reads as disabled and any
                        // nonzero value reads as enabled.
                        YtfDeltaSigmaEnableLatch.Get(ref tmp_val);
                        if (tmp_val == 0) { m_DeltaSigmaEnable = false; }
                    }
                }

                return m_DeltaSigmaEnable;
            }

            set
            {
                if ((value != m_DeltaSigmaEnable) || m_sync)
                {
                    if (YtfDeltaSigmaEnableLatch != null && YtfDeltaSigmaEnableLatch.Bound)
                    {
                        int tmp_val = 0;
                        if (value) { tmp_val = 1; }
                        YtfDeltaSigmaEnableLatch.Set(tmp_val);

                        // The cache changes only when the latch is bound, so a set on an unbound
                        // latch leaves the old value and a later set tries again.
                        m_DeltaSigmaEnable = value;
                    }
                }
            }
        }

		public override int BfcSettlingAccuracyMode
		{
			get
			{
				if (ReadLatchValue)
				{
					if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound)
					{
						UInt32 tmp_val = 0;
						YtfBfcSettlingAccuracyModeLatch.Get(ref tmp_val);

						// A raw count is in steps of 2.56e-05 s, and dividing by 1e-3 gives
						// milliseconds truncated to int; for example, raw 100 gives 2.56, which
						// becomes 2.
						m_YtfBfcSettlingAccuracyMode = (int)(Convert.ToInt32(tmp_val) * 2.56e-05 / 1e-3);
					}
				}

				return m_YtfBfcSettlingAccuracyMode;
			}

			set
			{
				if ((value != m_YtfBfcSettlingAccuracyMode) || m_sync)
				{
					if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound)
					{
						// Milliseconds go back to counts, and Convert.ToUInt32 rounds to the
						// nearest integer; for example, 5 ms gives 195.3125, which becomes 195,
						// and a negative value throws OverflowException.
						UInt32 tmp_val = Convert.ToUInt32(value*1e-3 / 2.56e-05);
						YtfBfcSettlingAccuracyModeLatch.Set(tmp_val);

						m_YtfBfcSettlingAccuracyMode = value;
					}
				}
			}
		}

		public override int BfcSettlingNormalMode
		{
			get
			{
				if (ReadLatchValue)
				{
					if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound)
					{
						UInt32 tmp_val = 0;
						YtfBfcSettlingNormalModeLatch.Get(ref tmp_val);

						// Same count-to-millisecond conversion as the accuracy mode.
						m_YtfBfcSettlingNormalMode = (int)(Convert.ToInt32(tmp_val) * 2.56e-05 / 1e-3);
					}
				}

				return m_YtfBfcSettlingNormalMode;
			}

			set
			{
				if ((value != m_YtfBfcSettlingNormalMode) || m_sync)
				{
					if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound)
					{
						// Same millisecond-to-count conversion as the accuracy mode.
						UInt32 tmp_val = Convert.ToUInt32(value * 1e-3 / 2.56e-05);
						YtfBfcSettlingNormalModeLatch.Set(tmp_val);

						m_YtfBfcSettlingNormalMode = value;
					}
				}
			}
		}

		public override int BfcSettlingAlignmentMode
		{
			get
			{
				if (ReadLatchValue)
				{
					if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound)
					{
						UInt32 tmp_val = 0;
						YtfBfcSettlingAlignmentModeLatch.Get(ref tmp_val);

						// Same count-to-millisecond conversion as the accuracy mode.
						m_YtfBfcSettlingAlignmentMode = (int)(Convert.ToInt32(tmp_val) * 2.56e-05 / 1e-3);
					}
				}

				return m_YtfBfcSettlingAlignmentMode;
			}

			set
			{
				if ((value != m_YtfBfcSettlingAlignmentMode) || m_sync)
				{
					if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound)
					{
						// Same millisecond-to-count conversion as the accuracy mode.
						UInt32 tmp_val = Convert.ToUInt32(value * 1e-3 / 2.56e-05);
						YtfBfcSettlingAlignmentModeLatch.Set(tmp_val);

						m_YtfBfcSettlingAlignmentMode = value;
					}
				}
			}
		}

		public override bool SupportsAdditionalDelayCompCoefficients
		{
            get { return true; }
		}
		
		public override bool LockBfcForAlignment
		{
			set
			{
				// Only the first true call saves the prior lock state, so repeated true calls
				// can't overwrite the saved state with the forced lock.
				if (value && !m_BfcLockOverrideForAlign)
				{
					m_BfcLatchLockStatusBeforeAlign = YtfBfcEnableLatch.Lock;
					YtfBfcEnableLatch.Lock = true;
				}
				else if (!value)
				{
					// Restores the lock state saved at the first true call.
					YtfBfcEnableLatch.Lock = m_BfcLatchLockStatusBeforeAlign;
				}
				m_BfcLockOverrideForAlign = value;
			}
		}


		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			// The thermometer is fetched before the name check, so PredictSettings instances get
			// it too.
			m_YtfTherm = hwMgr.GetHardware("ByfaThermometer") as Thermometer;
            // Instances named with PredictSettings don't bind their latches here, so their
            // property setters don't write and their getters return cached values.
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }

			YtfBfcEnableLatch.Bind(hwMgr);
			YtfDeltaSigmaEnableLatch.Bind(hwMgr);
			YtfBfcSettlingAccuracyModeLatch.Bind(hwMgr);
			YtfBfcSettlingNormalModeLatch.Bind(hwMgr);
			YtfBfcSettlingAlignmentModeLatch.Bind(hwMgr);
		}

        public override void Init()
        {
            base.Init();

			setBfcEnable(false);
			// The cache starts false, so this line writes the latch only when m_sync is set or the
			// cache was true before.
			DeltaSigmaEnable = false;
        }

		protected override void setupBfc(bool bfcRequested)
		{
			if (bfcRequested)
			{
				setBfcEnable(true);
			}
			else
			{
				setBfcEnable(false);
			}
		}

		private bool getBfcEnable()
		{
			bool iRetVal = true;

			if (ReadLatchValue)
			{
				if (YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound)
				{
					int ytfBfcEnableOld = 0x1;
					YtfBfcEnableLatch.Get(ref ytfBfcEnableOld);
					if (ytfBfcEnableOld == 0) { iRetVal = false; }
				}
			}

			return iRetVal;
		}

        private void setBfcEnable(bool arg)
        {
            // A locked latch ignores the request, so during alignment locking both setupBfc and
            // Init leave BFC unchanged.
            if (YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound && !YtfBfcEnableLatch.Lock)
            {
                int tmp_val = 0;
				bool requiresSettlingTime = false;
                if (arg) { tmp_val = 1; }
                else if (YtfBfcEnableLatch.Value == 1ul)
				{
					// Only queue settling time if transitioning from bfc on to bfc off
					requiresSettlingTime = true;
				}
				// Value is checked before Set, so it still holds the old state and marks a change
				// from on to off.
				YtfBfcEnableLatch.Set(tmp_val);

				//add a settling time after Bfc disable
				if (requiresSettlingTime)
				{
					// Settling time is queued only on an on-to-off change; writing off when BFC is
					// already off adds no delay.
					HadsHardwareSettling.Instance.QueueSettlingTimemSec(BfcDisableSettlingMSec);
				}
			}
        }

    }
}
