using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.CRFSPlay;

namespace HADS.SigGen
{
	/// <summary>
	/// Contains the base assembly class for all resources that a SigGen uses to run.
	/// </summary>
	public class SigGenBaseConfig
	{
        #region Private Property Variables
        /// <summary>
        /// Every field is copied one by one in CopyFrom; a new field has to be added there too.
        /// </summary>
        private SigGenTransactionType m_TransactionType;
		private List<CWSourceSegmentInfo> m_SourceSegmentInfoList;
        private TriggerSlope m_TrigInPolarity;
        private TriggerOutPolarity m_TrigOutPolarity;
        private CRFSNextTriggerAction m_NextTrigAction;
        private bool m_ExtTrigInUsed;
        private bool m_RcvrTrigInUsed;
        /// <summary>
        /// The constructor does not set this, so it starts at 0 until the caller or the SCPI layer
        /// sets it.
        /// </summary>
        private int m_RepeatCount;
        #endregion

        public SigGenBaseConfig()
        {
            this.m_TransactionType = SigGenTransactionType.MXGEmulation;
            this.m_TrigInPolarity = TriggerSlope.Positive;
            this.m_TrigOutPolarity = TriggerOutPolarity.Low;
            this.m_NextTrigAction = CRFSNextTriggerAction.None;
			// Starts empty and never null, so callers can add segments without creating the list.
			this.m_SourceSegmentInfoList = new List<CWSourceSegmentInfo>();

        }

        #region Properties
        /// <summary>
        /// The SigGen transaction type
        /// </summary>
        public SigGenTransactionType TransactionType
        {
            get { return this.m_TransactionType; }
            set { this.m_TransactionType = value; }
        }
		/// <summary>
        /// A list of source configurations.
		/// One or more source channels can be asynchronously triggered, synchronously armed, or can be in a list.
		/// The number of triggers is the length of the _sourceConfigurations list.  
		/// attributes in the SourceConfiguration class are described in there.
        /// </summary>
		public List<CWSourceSegmentInfo> SourceSegmentInfoList
        {
            get { return this.m_SourceSegmentInfoList; }
			set { this.m_SourceSegmentInfoList = value; }
        }
        /// <summary>
        /// Only positive and negative triggers can be applied at the Arb level, this is more safe 
        /// than accepting public data from the source.
        /// </summary>
        public TriggerSlope TrigInPolarity
        {
            get { return this.m_TrigInPolarity; }
            set { this.m_TrigInPolarity = value; }
        }
        /// <summary>
        /// Only high and low can be applied at the Arb level, this is safer that accepting public data
        /// from the source.
        /// </summary>
        public TriggerOutPolarity TrigOutPolarity
        {
            get { return this.m_TrigOutPolarity; }
            set { this.m_TrigOutPolarity = value; }
        }
        /// <summary>
        /// None, Continue, Finish and Watchdog can be given to the Arb, this is a safer way than
        /// accepting from the public.
        /// </summary>
        public CRFSNextTriggerAction NextTriggerAction
        {
            get { return this.m_NextTrigAction; }
            set { this.m_NextTrigAction = value; }
            
        }
    /// <summary>
    /// Tells whether to wait for an external trigger from a wired source or not.
    /// </summary>
        public bool ExtTrigInUsed
        {
            get { return m_ExtTrigInUsed; }
            set { m_ExtTrigInUsed = value; }
        }
    /// <summary>
    /// Tells whether to wait for a trigger from the Pylon board or not.
    /// </summary>
        public bool RcvrTrigInUsed
        {
            get { return m_RcvrTrigInUsed; }
            set { m_RcvrTrigInUsed = value; }
        }
        /// <summary>
        /// Tells the SigGen how many times to repeat the signal.  In MXG Emulation
        /// it is set by the SCPI layer.
        /// </summary>
        public int RepeatCount
        {
            get { return m_RepeatCount; }
            set { m_RepeatCount = value; }
        }
        #endregion

        /// <summary>
        /// Sets the rest of the values once the transaaction type is set.
        /// </summary>
        /// <param name="source"></param>
        public virtual void CopyFrom(SigGenBaseConfig source)
        {
            // The list reference is shared with the source, not copied, so changes to segments
            // show up in both configs.
            m_SourceSegmentInfoList = source.SourceSegmentInfoList;
            m_TransactionType = source.TransactionType;
            m_TrigInPolarity = source.TrigInPolarity;
            m_TrigOutPolarity = source.TrigOutPolarity;
            m_NextTrigAction = source.NextTriggerAction;
            m_ExtTrigInUsed = source.ExtTrigInUsed;
            m_RcvrTrigInUsed = source.RcvrTrigInUsed;
            m_RepeatCount = source.RepeatCount;
        }
    }
}
