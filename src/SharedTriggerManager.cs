/*
 * Keeps one process-wide record of who holds each of two shared card-cage trigger lines and each
 * of two external trigger-out gates. Each slot stores its owner's user name, with "" meaning free.
 * Callers request a resource by name and get a slot or None, then release it by the same name. A
 * request from the current owner returns the slot it already holds.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Data;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS
{
    public class SharedTriggerManager
    {
        /// <summary>
        /// Created once. Because the class has an explicit static constructor, this initializer
        /// runs when the type is first used rather than at an earlier point the runtime picks.
        /// </summary>
        private static SharedTriggerManager m_Instance = new SharedTriggerManager();
        /// <summary>
        /// Owner name of Gaz2Trig_1, or "" when free; m_Trig2UserName does the same for Gaz2Trig_2.
        /// </summary>
        private string m_Trig1UserName;
        private string m_Trig2UserName;

        // This should go in a GateManager, but they're combined here for convenience.
        private string m_GateArmUserName;
        private string m_GateTrigUserName;

        static SharedTriggerManager()
        {
        }
        private SharedTriggerManager()
        {
            m_Trig1UserName = "";
            m_Trig2UserName = "";
            m_GateArmUserName = "";
            m_GateTrigUserName = "";
        }

        public static SharedTriggerManager Instance
        {
            get
            {
                return m_Instance;
            }
        }

        /// <summary>
        /// Worked example from an empty state: user A gets Gaz2Trig_1, then B gets Gaz2Trig_2. A
        /// asking again gets Gaz2Trig_1 again, and C gets None plus two critical trace lines naming
        /// both holders.
        /// </summary>
        public Agilent.Physics.SharedCardCageTrigger RequestSharedCardCageTriggerLine(string userName)
        {
            Agilent.Physics.SharedCardCageTrigger rc = SharedCardCageTrigger.None;
            if ((string.Equals(m_Trig1UserName, "") && !string.Equals(m_Trig2UserName, userName)) || string.Equals(m_Trig1UserName, userName))
            {
                // Slot 1 is tried first; a user who already holds slot 2 and asks again while
                // slot 1 is free is handed slot 2 again.
                rc = SharedCardCageTrigger.Gaz2Trig_1;
                m_Trig1UserName = userName;
            }
            else if (string.Equals(m_Trig2UserName, "") || string.Equals(m_Trig2UserName, userName))
            {
                rc = SharedCardCageTrigger.Gaz2Trig_2;
                m_Trig2UserName = userName;
            }
            else
            {
                // Reached only when both slots belong to other names; the state is left unchanged.
                PhysicsTrace.Trace(TraceEventType.Critical,
                        "SharedTriggerManager::RequestSharedCardCageTriggerLine() - No trigger line available.");
                PhysicsTrace.Trace(TraceEventType.Critical,
                        string.Format("        TRIG_1 user = {0}, TRIG_2 user = {1}", m_Trig1UserName, m_Trig2UserName));
            }
            return rc;
        }

        /// <summary>
        /// Clears the slot only if userName owns it. A different owner, None, or any other value
        /// leaves the state unchanged, so repeated releases do nothing.
        /// </summary>
        public void ReleaseSharedCardCageTriggerLine(string userName, Agilent.Physics.SharedCardCageTrigger trig)
        {
            switch(trig)
            {
                case SharedCardCageTrigger.Gaz2Trig_1:
                    {
                        if (string.Equals(m_Trig1UserName, userName))
                        {
                            m_Trig1UserName = "";
                        }
                        break;
                    }
                case SharedCardCageTrigger.Gaz2Trig_2:
                    {
                        if (string.Equals(m_Trig2UserName, userName))
                        {
                            m_Trig2UserName = "";
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Reports the line a user holds without claiming it, checking slot 1 first. A user holding
        /// both lines gets Gaz2Trig_1, and an unknown name gets None.
        /// </summary>
        public Agilent.Physics.SharedCardCageTrigger GetSCCTByUserName(string userName)
        {

            Agilent.Physics.SharedCardCageTrigger returnvalue = SharedCardCageTrigger.None;
            if (string.Equals(m_Trig1UserName, userName))
            {
                returnvalue = SharedCardCageTrigger.Gaz2Trig_1;
            }
            else if (string.Equals(m_Trig2UserName, userName))
            {
                returnvalue = SharedCardCageTrigger.Gaz2Trig_2;
            }
            return returnvalue;
        }

        /// <summary>
        /// Uses the same allocation rule as RequestSharedCardCageTriggerLine, with ExtArmGate as
        /// the first slot and ExtTrigGate as the second.
        /// </summary>
        public Agilent.Physics.ExtTrigOutGate RequestExtTrigOutGate(string userName)
        {
            Agilent.Physics.ExtTrigOutGate rc = ExtTrigOutGate.None;
            // A user who already holds ExtTrigGate skips a free arm gate and gets ExtTrigGate
            // back.
            if ((string.Equals(m_GateArmUserName, "") && !string.Equals(m_GateTrigUserName, userName)) || string.Equals(m_GateArmUserName, userName))
            {
                rc = ExtTrigOutGate.ExtArmGate;
                m_GateArmUserName = userName;
            }
            else if (string.Equals(m_GateTrigUserName, "") || string.Equals(m_GateTrigUserName, userName))
            {
                rc = ExtTrigOutGate.ExtTrigGate;
                m_GateTrigUserName = userName;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical,
                        "SharedTriggerManager::RequestExtTrigOutGate() - No gate available.");
                PhysicsTrace.Trace(TraceEventType.Critical,
                        string.Format("        GateArm user = {0}, GateTrig user = {1}", m_GateArmUserName, m_GateTrigUserName));
            }
            return rc;
        }

        /// <summary>
        /// Like ReleaseSharedCardCageTriggerLine: only the owning name frees a gate, and None is
        /// ignored.
        /// </summary>
        public void ReleaseExtTrigOutGate(string userName, Agilent.Physics.ExtTrigOutGate gate)
        {
            switch (gate)
            {
                case ExtTrigOutGate.ExtArmGate:
                    {
                        if (string.Equals(m_GateArmUserName, userName))
                        {
                            m_GateArmUserName = "";
                        }
                        break;
                    }
                case ExtTrigOutGate.ExtTrigGate:
                    {
                        if (string.Equals(m_GateTrigUserName, userName))
                        {
                            m_GateTrigUserName = "";
                        }
                        break;
                    }
            }
        }

    }
}
