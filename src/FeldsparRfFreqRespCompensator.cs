using System;


using Agilent.SAP.SelxNative;

using Agilent.Physics;



//------------------------------------------------------------------------------

// Defines a compensator for the Feldspar RF Flatness compensation.

//------------------------------------------------------------------------------



namespace HADS {
    /// <summary>

    /// Describes a compensator that can be used to apply RF Flatness

    /// compensation on Feldspar.

    /// </summary>

    [ 

        CompensatorType(

            CompensatorAttributeType.CompensatorType.RFCompensator, 

            CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation),

    ]

    public abstract class FeldsparRfFreqRespCompensator : HADS.Compensator {

        /// <summary>

        /// The name of the receiver API under which this correction is applied.

        /// </summary>

        [HwMgr.HardwareRequired]

        public string ReceiverApiName;



        /// <summary>

        /// A reference to the receiver API

        /// </summary>

        protected ReceiverApiWrapper m_ReceiverApi;



        /// <summary>

        /// Stores the RF flatness for the compensator.

        /// </summary>

        protected Double[] m_RfFlatness;



        /// <summary>

        /// States whether the correction is valid.

        /// </summary>

        protected Boolean m_ValidCorrectionData;



        /// <summary>

        /// Stores whether the spectral data is inverted on measurements

        /// </summary>

        protected Boolean m_SpectralInversion;



        /// <summary>
        /// Bandwidth of the correction, defined by each concrete compensator.
        /// </summary>
        public abstract double GetBw();



        #region construction and destruction



        /// <summary>

        /// Initializes a new instance of the FeldsparRfFreqRespCompensator class.

        /// </summary>

        public FeldsparRfFreqRespCompensator()

        {

            m_ValidCorrectionData = false;

            // Data is treated as spectrally inverted unless a caller sets otherwise.
            m_SpectralInversion = true;

        }

        #endregion



        #region properties

        /// <summary>

        /// Gets or sets the enable state of this compensator.

        /// </summary>

        public override bool CompensationState {

            get {

                return m_CompensationState;

            }

            set {

                m_CompensationState = value;

                if (m_CompensationState == true)

                {

                    if (m_ReceiverApi != null && m_ValidCorrectionData == true)

                    {

                        // Removes the correction before adding it, so enabling twice does not
                        // apply it twice.
                        m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);

                        m_ReceiverApi.AddFlatnessCorrection(0, m_RfFlatness);

                    }

                }

                else

                {

                    if (m_ReceiverApi != null && m_ValidCorrectionData == true)

                    {

                        m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);

                    }

                }

            }

        }



        /// <summary>

        /// Gets or sets the RF flatness data of this compensator.

        /// </summary>

        public virtual ArraySegment<double> RfFlatness {

            get {

                // Throws if no flatness data has ever been set, because the array is still null.
                return new ArraySegment<double>(m_RfFlatness,0,m_RfFlatness.Length);

            }

            set {

                // Always removes the current correction first, including when the new value is
                // empty. This requires a bound receiver.
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);



                if (value.Count == 0)

                {

                    m_ValidCorrectionData = false;

                    return;

                }

                // Reuses the buffer when the length matches. The data is copied, so later changes
                // to the caller's array do not reach it.
                if (m_RfFlatness == null || m_RfFlatness.Length != value.Count)

                {

                    m_RfFlatness = new double[value.Count];

                }



                Array.Copy(value.Array,value.Offset,m_RfFlatness, 0, value.Count);



                m_ValidCorrectionData = true;



                // When compensation is off the data is only stored; it is applied when
                // CompensationState is next set to true.
                if (m_CompensationState)

                {

                    m_ReceiverApi.AddFlatnessCorrection(0, m_RfFlatness);

                }

            }

        }

        IFTypes m_IFType;



        /// <summary>

        /// Gets or sets the IF Type of this compensator.

        /// </summary>

        public virtual IFTypes IFType

        {

            get {

                return m_IFType;

            }

            set {

                m_IFType = value;

            }

        }

        /// <summary>

        /// The amount the compensator needs to be frequency offset on instrument.

        /// </summary>

        public virtual double FrequencyOffset

        {

            get

            {

                return 0.0;

            }

        }



        /// <summary>

        /// Gets or sets whether the data is inverted or not on measurements

        /// </summary>

        public virtual Boolean SpectralInversion {

            get { return m_SpectralInversion; }

            set { m_SpectralInversion = value; }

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

        public override bool ReBind(HardwareManager hardwareManager) {

            m_ReceiverApi = hardwareManager.GetHardware(ReceiverApiName) as ReceiverApiWrapper;



            // Always returns false, whether or not a receiver was found. If the name does not
            // resolve to a ReceiverApiWrapper, m_ReceiverApi becomes null.
            return false;

        }



        /// <summary>

        /// Initializes the compensator.

        /// </summary>

        public override void Init() {



        }



        /// <summary>

        /// Gets the size of the hardware filter.

        /// </summary>

        /// <returns>

        /// The size of the hardware filter.

        /// </returns>

        public virtual uint GetFilterSize() {

            return (uint) m_ReceiverApi.CorrectionFilterSize;

        }



        public void DoFreqRespCompensation() {



        }



        /// <summary>

        /// Causes the compensator to refresh itself (re-apply the correction to the filter, etc)

        /// regardless of cached values.

        /// </summary>

        /// <remarks>This should be used if the backing hardware is reinitialized with

        /// a default status.

        /// </remarks>

        public virtual void Invalidate() {

            // Marks the data invalid, so enabling compensation does nothing until new data is set.
            m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);

            m_ValidCorrectionData = false;

        }

        #endregion

    }
}
