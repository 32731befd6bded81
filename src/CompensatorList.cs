/*
 * Gathers every Compensator the hardware manager exposes and switches their CompensationState in
 * groups, chosen by compensator type and optionally by implementation type. Bind must run first:
 * the compensator array is null until then, and the state methods loop over it. Alongside the
 * individual states, an eight-slot array records the last state requested per type. SaveState
 * writes a copy of that array plus one entry per compensator into a Hashtable, and RecallState
 * restores both from such a table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Xml.Serialization;

using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.HardwareManager;

namespace HADS
{
    // *************************************************************************
    // CompensatorList class that manages an aggregation of Compensator objects.
    // *************************************************************************
    #region CompensatorList class 
    public class CompensatorList : LogicalMeasHW
    {
        // ***************************************************************
        // Data
        private Compensator[] m_Compensators;
        /// <summary>
        /// Indexed by the integer value of CompensatorListTypes. Any type other than
        /// AllCompensation passed to the one-argument SetState or to GetState must have a value
        /// below 8, or the access throws IndexOutOfRangeException.
        /// </summary>
        private bool[] m_CurrentState;
        // ***************************************************************

        // ***************************************************************
        // Construction
        public CompensatorList()
        {
            // Every slot starts true, matching the default compensation state a Compensator starts
            // with.
            m_CurrentState = new bool[8];
            for (int c = 0; c < m_CurrentState.Length; c++)
                m_CurrentState[c] = true;
        }
        // ***************************************************************

        // ***************************************************************
        // Public Members

        public Compensator[] Compensators
        {
            get { return m_Compensators; }
        }
        // ***************************************************************

        // ***************************************************************
        // Overrides
        public override void Bind(HardwareManager hwMgr)
        {
            string[] hardwareNames = hwMgr.GetHardwareNames();
            List<Compensator> compensators = new List<Compensator>();
            for (int c = 0; c < hardwareNames.Length; c++)
            {// Build a list of the compensators.
                // Hardware objects that are not Compensators become null through the as cast and
                // are skipped.
                Compensator comp = hwMgr.GetHardware(hardwareNames[c]) as Compensator;
                if (comp != null)
                    compensators.Add(comp);
            }
            // Each Bind replaces the whole array, so compensators added to the manager later are
            // picked up only by another Bind.
            m_Compensators = compensators.ToArray();
        }
        // ***************************************************************

        // ***********************************************************
        #region State Management

        public Hashtable SaveState()
        {
            Hashtable table = new Hashtable();
            SaveState(table);
            return table;
        }
        // ***********************************************************
        public void SaveState(Hashtable table)
		{
			// A clone is stored so that later SetState calls do not change the saved snapshot.
			// Hashtable.Add throws ArgumentException on a duplicate key, so a table can be saved
			// into only once, and compensator names must be distinct.
			table.Add("CompensatorListState", m_CurrentState.Clone());
			for (int c = 0; c < m_Compensators.Length; c++)
			{
				m_Compensators[c].SaveState(table);
			}
		}

		public void RecallState(Hashtable state)
		{
			if (state.Contains("CompensatorListState"))
			{				
				// The table's array is adopted without copying, so later SetState calls also
				// change the array held in that table.
				m_CurrentState = state["CompensatorListState"] as bool[];
			}
			for (int c = 0; c < m_Compensators.Length; c++)
			{
				// Each compensator looks up its own Name; a missing entry leaves its current state
				// unchanged.
				m_Compensators[c].RecallState(state);
			}
		}
		#endregion
        // ***********************************************************

        // ***********************************************************
        // Compensator Control
        public void SetState(CompensatorListTypes which, bool newState)
        {// Set the state for any and all compensator types that match with a type
            // AllCompensation has no slot and is not recorded. IsType still matches every
            // compensator for it, so all of them change.
            if (which != CompensatorListTypes.AllCompensation)
                m_CurrentState[(int)which] = newState;
            for (int c = 0; c < m_Compensators.Length; c++)
                if (IsType(m_Compensators[c], which))
                    m_Compensators[c].CompensationState = newState;
        }

        /// <summary>
        /// This overload updates compensators only. m_CurrentState is left alone, so GetState does
        /// not reflect the change.
        /// </summary>
        public void SetState(CompensatorListTypes which, CompensatorListImplementationTypes how, bool newState)
        {// Set the state for any and all compensator types and implementations that match
            for (int c = 0; c < m_Compensators.Length; c++)
                if (IsType(m_Compensators[c], which) && IsImplementation(m_Compensators[c], how))
                    m_Compensators[c].CompensationState = newState;
        }

        public bool GetState(CompensatorListTypes which)
        {
            // AllCompensation always reports false, because it has no slot of its own.
            return which == CompensatorListTypes.AllCompensation ? false : m_CurrentState[(int)which];
        }
        // ***********************************************************
        private bool IsType(Compensator comp, CompensatorListTypes whichType)
        {
            bool bRetVal = false;
            // A compensator without CompensatorTypeAttribute reports UnknownCompensator, so only
            // AllCompensation selects it.
            switch (whichType)
            {
                case CompensatorListTypes.RFCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.RFCompensator;
                    break;
                case CompensatorListTypes.IFCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.IFCompensator;
                    break;
                case CompensatorListTypes.GainCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.GainCompensator;
                    break;
                case CompensatorListTypes.DelayCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.DelayCompensator;
                    break;
                case CompensatorListTypes.TransformCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.TransformCompensator;
                    break;
                case CompensatorListTypes.ExternalMixCompensation:
                    bRetVal = comp.CompensationType ==
                        CompensatorAttributeType.CompensatorType.ExternalMixCompensator;
                    break;
                case CompensatorListTypes.AdcCompensation:
                    bRetVal = comp.CompensationType == 
                        CompensatorAttributeType.CompensatorType.AdcCompensator;
                    break;
                case CompensatorListTypes.ExternalUsbPreampCompensation:
                    bRetVal = comp.CompensationType == 
                        CompensatorAttributeType.CompensatorType.ExternalUsbPreampCompensator;
                    break;
                case CompensatorListTypes.AllCompensation:
                    bRetVal = true;
                    break;
            }
            return bRetVal;
        }
        // ***********************************************************
        private bool IsImplementation(Compensator comp, CompensatorListImplementationTypes howType)
        {
            bool bRetVal = false;
            // Any other implementation value matches nothing, so the two-argument SetState then
            // changes no compensator.
            switch (howType)
            {
                case CompensatorListImplementationTypes.HardwareCompensation:
                    bRetVal = comp.ImplementationType ==
                        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation;
                    break;
                case CompensatorListImplementationTypes.SoftwareCompensation:
                    bRetVal = comp.ImplementationType ==
                        CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation;
                    break;
            }
            return bRetVal;
        }
        // ***********************************************************
    }
    #endregion
}
