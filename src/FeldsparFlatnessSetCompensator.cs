/*
 * Keeps a list of receiver flatness sets indexed by step, each taken from the current flatness set
 * of the receiver API. Bind looks up that API under ReceiverApiName, so the name must be set
 * first. StoreSet fills a step, and Flush clears the API's current set.
 */
using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Common.CommonBaseband.HWControl;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Implementation of class extended from Compensators base class.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
    CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparFlatnessSetCompensator : Compensator
    {
        #region Declarations

        /// <summary>
        /// Name used by Bind to find the receiver API in the hardware manager.
        /// </summary>
        public string ReceiverApiName;

        protected ReceiverApiWrapper m_ReceiverApi;
        /// <summary>
        /// Stored flatness sets; the list index is the step number.
        /// </summary>
        private ArrayList m_set;

        #endregion

        public FeldsparFlatnessSetCompensator()
        {
            this.m_set = new ArrayList();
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
            }
        }

        public ArrayList FlatnessSet
        {
            get
            {
                return m_set;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {          
            this.m_ReceiverApi = (hwMgr.GetHardware(ReceiverApiName) as ReceiverApiWrapper);
        }

        public override void Init()
        {
            m_CompensationState = true;
        }

        public void StoreSet(int step)
        {
            // Negative steps are ignored.
            if (step >= 0)
            {
                ReceiverFlatnessSet setToFill = null;

                if (step < m_set.Count)
                {
                    setToFill = m_set[step] as ReceiverFlatnessSet;
                }

                // An empty slot or a step equal to the count gets a clone inserted; with 2 stored
                // sets, step 2 appends, and step 5 makes ArrayList.Insert throw.
                if (setToFill == null)
                {
                    setToFill = m_ReceiverApi.CurrentReceiverFlatnessSet.Clone() as ReceiverFlatnessSet;

                    m_set.Insert(step, setToFill);
                }
                else
                {
                    // An existing slot object is reused by passing it to the current set's Copy
                    // method rather than inserting a new clone.
                    m_ReceiverApi.CurrentReceiverFlatnessSet.Copy(setToFill);
                }
            }
        }

        public void Flush()
        {
            m_ReceiverApi.CurrentReceiverFlatnessSet = null;
        }
        #endregion
    }
}
