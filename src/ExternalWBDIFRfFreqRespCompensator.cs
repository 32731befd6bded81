/*
 * Holds an RF flatness correction table for the external wideband digital IF receiver and applies
 * it through that receiver's flatness correction at index 0. Bind fetches the receiver from the
 * hardware manager, and all later members use it through m_DIFReceiver, so Bind has to come first.
 * The RfFlatness setter takes a copy of the caller's data and applies it only while compensation
 * is on. The CompensationState setter and Invalidate add or remove the stored table, guarded by
 * m_ValidCorrectionData.
 */
using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Common.CommonBaseband.HWControl;
using HADS.SigAcq;


namespace HADS
{
    /// <summary>
    /// Implementation of class extended from Compensators base class.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
    CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ExternalWBDIFRfFreqRespCompensator : Compensator
    {
        #region Declarations

        public string ReceiverApiName;


        protected DIFReceiver m_DIFReceiver;
        /// <summary>
        /// Own copy of the correction values; it stays null until the first non-empty set and is
        /// reused when later sets have the same length.
        /// </summary>
        protected double[] m_RfFlatness;
        /// <summary>
        /// Becomes true only when RfFlatness is given a non-empty segment; an empty set or
        /// Invalidate clears it.
        /// </summary>
        protected bool m_ValidCorrectionData;
        protected bool m_SpectralInversion;
        private IFTypes m_IFType;

        #endregion

        public ExternalWBDIFRfFreqRespCompensator()
        {
            this.m_ValidCorrectionData = false;
            // Spectral inversion starts on; it is only stored and read back through
            // SpectralInversion.
            this.m_SpectralInversion = true;
        }

        #region virtual and override methods


        public override bool CompensationState
        {
            get
            {
                return base.m_CompensationState;
            }
            set
            {
                base.m_CompensationState = value;
                if (base.m_CompensationState)
                {
                    if (this.m_DIFReceiver != null)
                    {
                        if (this.m_ValidCorrectionData)
                        {
                            // Removing before adding means a repeated enable re-applies the table
                            // once instead of following an earlier add with a second add.
                            this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
                            this.m_DIFReceiver.AddFlatnessCorrection(0, this.m_RfFlatness);
                        }
                    }
                }
                else if (this.m_DIFReceiver != null && this.m_ValidCorrectionData)
                {
                    this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
                }
            }
        }

        public virtual ArraySegment<double> RfFlatness
        {
            get
            {
                // The segment spans the whole stored array and shares it, so no copy is made on
                // read.
                return new ArraySegment<double>(this.m_RfFlatness, 0, this.m_RfFlatness.Length);
            }
            set
            {
                // Whatever table was applied before is withdrawn before the new one is examined.
                this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
                if (value.Count == 0)
                {
                    this.m_ValidCorrectionData = false;
                    return;
                }
                // For example, replacing a 201-point table with another 201-point table copies
                // into the existing array, while a 101-point table forces a new allocation.
                if (this.m_RfFlatness == null || this.m_RfFlatness.Length != value.Count)
                {
                    this.m_RfFlatness = new double[value.Count];
                }
                Array.Copy(value.Array, value.Offset, this.m_RfFlatness, 0, value.Count);
                this.m_ValidCorrectionData = true;
                // Applied at once only while compensation is on; otherwise enabling
                // CompensationState later applies it.
                if (this.m_CompensationState)
                {
                    this.m_DIFReceiver.AddFlatnessCorrection(0, this.m_RfFlatness);
                }
            }
        }

        public virtual IFTypes IFType
        {
            get
            {
                return this.m_IFType;
            }
            set
            {
                this.m_IFType = value;
            }
        }

        public virtual double FrequencyOffset
        {
            get
            {
                return 0.0;
            }
        }

        public virtual bool SpectralInversion
        {
            get
            {
                return this.m_SpectralInversion;
            }
            set
            {
                this.m_SpectralInversion = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The cast gives null if the hardware under this name is not an ExternalWBDIFReceiver.
            this.m_DIFReceiver = (hwMgr.GetHardware("ExternalWBDIFReceiver") as ExternalWBDIFReceiver);
            ReBind(hwMgr);
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            return false;
        }

        public override void Init()
        {
        }

        public double GetBw()
        {
            return this.m_DIFReceiver.GetBW;
        }

        /// <summary>
        /// Return the size of correction that was used to order the correction (FIR filter is of size GetFilterSize()*2 - 1)
        /// </summary>
        /// <returns></returns>
        public virtual uint GetFilterSize()
        {
            // Rounds up: a correction filter size of 9 gives 5.
            return ((uint)m_DIFReceiver.CorrectionFilterSize + 1) / 2;
        }

        public void DoFreqRespCompensation()
        {
        }

        public virtual void Invalidate()
        {
            // Leaves the stored values in place but marks them invalid, so the state setter
            // ignores them until new data is set.
            this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
            this.m_ValidCorrectionData = false;
        }
        #endregion
    }
}
