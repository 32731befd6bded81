/*
 * Keeps an RF flatness correction table for the auxiliary wideband digital IF receiver and adds it
 * to, or removes it from, that receiver's flatness correction at index 0. Bind must run first,
 * because it stores the receiver in m_DIFReceiver and every later call goes through that field.
 * Setting RfFlatness copies a new table and adds it when compensation is on, changing
 * CompensationState removes and re-adds the stored table, and Invalidate removes it.
 * m_ValidCorrectionData gates whether the state setter touches the receiver at all.
 */
using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Common.CommonBaseband.HWControl;
using HADS.SigAcq;


namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
    CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class AuxWBDIFRfFreqRespCompensator : Compensator
    {
        #region Declarations

        public string ReceiverApiName;


        protected DIFReceiver m_DIFReceiver;
        protected double[] m_RfFlatness;
        /// <summary>
        /// False from construction until RfFlatness receives a non-empty segment, and false again
        /// after an empty set or Invalidate.
        /// </summary>
        protected bool m_ValidCorrectionData;
        protected bool m_SpectralInversion;
        private IFTypes m_IFType;

        #endregion

        public AuxWBDIFRfFreqRespCompensator()
        {
            this.m_ValidCorrectionData = false;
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
                // Enabling removes the table before adding it, so enabling twice in a row ends
                // with a removal followed by one add rather than two adds in a row.
                if (base.m_CompensationState)
                {
                    if (this.m_DIFReceiver != null)
                    {
                        if (this.m_ValidCorrectionData)
                        {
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
                // Wraps the stored array without copying it, so writes through the returned
                // segment change the table held here.
                return new ArraySegment<double>(this.m_RfFlatness, 0, this.m_RfFlatness.Length);
            }
            set
            {
                // The previous table is removed first, so an empty segment leaves the receiver
                // with no correction from this compensator.
                this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
                if (value.Count == 0)
                {
                    this.m_ValidCorrectionData = false;
                    return;
                }
                // A new array is allocated only when the length changes: setting 401 points over a
                // stored 401-point table copies in place.
                if (this.m_RfFlatness == null || this.m_RfFlatness.Length != value.Count)
                {
                    this.m_RfFlatness = new double[value.Count];
                }
                Array.Copy(value.Array, value.Offset, this.m_RfFlatness, 0, value.Count);
                this.m_ValidCorrectionData = true;
                // With compensation off the table is only stored, and a later switch of
                // CompensationState to true adds it.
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
            // The as cast yields null when the hardware found under this name is not an
            // AuxWBDIFReceiver, and only the CompensationState setter tests for null.
            this.m_DIFReceiver = (hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver);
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
            // After this call, CompensationState changes leave the receiver alone until RfFlatness
            // is set again.
            this.m_DIFReceiver.RemoveFlatnessCorrection(0, this.m_RfFlatness);
            this.m_ValidCorrectionData = false;
        }
        #endregion
    }
}
