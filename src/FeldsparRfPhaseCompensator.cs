using System;
using Agilent.SAP.SelxNative;

//------------------------------------------------------------------------------
// Defines a compensator that Phase Compensation on Feldspar.
//------------------------------------------------------------------------------

namespace HADS {

    /// <summary>
    /// Describes a compensator that can be used to apply a Group Delay curve as 
    /// measured on a Hammer or Anvil.  
    /// </summary>
    [ 
          CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, 
            CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation),
    ]
    public class FeldsparRfPhaseCompensator : HADS.Compensator {
        /// <summary>
        /// The name of the receiver API under which this correction is applied.
        /// </summary>
        [HwMgr.HardwareRequired]
        public string ReceiverApiName;

        /// <summary>
        /// States whether the correction is valid.
        /// </summary>
        protected Boolean m_ValidCorrectionData;

        private ReceiverApiWrapper m_ReceiverApi = null;

        /// <summary>
        /// Stores the RF phase correction
        /// </summary>
        private double[] m_RfPhase = null;

        #region construction and destruction


        /// <summary>
        /// Initializes a new instance of the FeldsparRfPhaseCompensator class.
        /// </summary>
        public FeldsparRfPhaseCompensator() 
        {
            m_ValidCorrectionData = false;
        }

        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the enable state of this compensator.
        /// </summary>
        public override Boolean CompensationState {
            get {
                return m_CompensationState;
            }
            set {
                m_CompensationState = value;
                if (m_CompensationState == true)
                {
                    if (m_ReceiverApi != null && m_ValidCorrectionData == true)
                    {
                        // Remove-then-add keeps the phase correction applied only once.
                        m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                        m_ReceiverApi.AddPhaseCorrection(0, m_RfPhase);
                    }
                }
                else
                {
                    if (m_ReceiverApi != null && m_ValidCorrectionData == true)
                    {
                        m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the RF phase data of this compensator.
        /// </summary>
        public virtual ArraySegment<double> RfPhase {
            get 
            {
                // Throws if no phase data has been set yet.
                return new ArraySegment<double>(m_RfPhase,0,m_RfPhase.Length);
            }
            set 
            {
                // Removes the old phase first, so an empty value leaves no phase correction
                // applied.
                m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                if(value.Count == 0)
                {
                    m_ValidCorrectionData = false;
                    return ;
                }
                if(m_RfPhase == null || m_RfPhase.Length != value.Count)
                {
                    m_RfPhase = new double[value.Count ];
                }
                Array.Copy(value.Array,value.Offset,m_RfPhase, 0, value.Count);
                m_ValidCorrectionData = true;
                if (m_CompensationState && m_RfPhase != null)
                {
                    m_ReceiverApi.AddPhaseCorrection(0, m_RfPhase);
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Binds this compensator to hardware. 
        /// </summary>
        /// <param name="hwMgr">
        /// The hardware manager from which hardware can be retrieved.
        /// </param>
        public override void Bind(HardwareManager hwMgr) {
            ReBind(hwMgr);
        }

        /// <summary>
        /// Causes the compensator to re-bind to the hardware device it uses.
        /// </summary>
        /// <param name="hardwareManager">
        /// The hardware manager from which hardware can be retrieved.
        /// </param>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApi = hardwareManager.GetHardware(ReceiverApiName) as ReceiverApiWrapper;

            return false;
        }

        /// <summary>
        /// Initializes the compensator.
        /// </summary>
        public override void Init() 
        {
            // Compensation starts enabled here, unlike the flatness compensator, but nothing is
            // sent to the hardware until phase data is set.
            m_CompensationState = true;
        }

        /// <summary>
        /// Causes the compensator to refresh itself (re-apply the correction to the filter, etc)
        /// regardless of cached values.
        /// </summary>
        /// <remarks>This should be used if the backing hardware is reinitialized with
        /// a default status.
        /// </remarks>
        public virtual void Invalidate()
        {
            m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
            m_ValidCorrectionData = false;            
        }
        #endregion
    }
}
