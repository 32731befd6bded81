using System;
using System.Threading;
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>PSOC firmware update class</summary>
    public class Aif255PsocUpdate : Aif255JtagUpdate
    {
        #region Members
        /// <summary>
        /// Values serve two purposes: latch levels (0 and 1) and wait times in seconds.
        /// </summary>
        private enum PSoCConsts
        {
            PullReset = 0,
            ReleaseReset = 1,
            ResetCompletePollWait = 2, // 2 second delay
            PSoCResetMaxWait = 10,    // 10 Second PSoC Reset Timeout
            BoardResetMaxWait = 50,    // 50 Second Board Reset Timeout
        }

        /// <summary>PSOC reset latch</summary>
        public Latch m_PSoCsReset;

        /// <summary>Board reset latch</summary>
        public Latch m_BoardReset;

        /// <summary>Type of PSoC</summary>
        public PSoCJTAGChainDevice m_DevicePosition;
        #endregion Members

        #region Properties
        /// <summary>Image control code version.</summary>
        public override ushort ControlCodeVersion
        {
            // Getter side effect: it records the revision in PSoCVersions at index
            // m_DevicePosition - 1, so the position must be at least 1.
            get
            {
                // Call the base class property to get the revision
                ushort ccRevision = base.ControlCodeVersion;
                // Put it in the array location by PSoCDevice
                PSoCVersions[(int)m_DevicePosition - 1] = (short)ccRevision;
                return ccRevision;
            }
        }
        #endregion Properties

        #region Functions
        /// <summary>Bind to hardware.</summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            //Bind the PSoC and board reset Latches
            if ((null != m_PSoCsReset) && (null != m_BoardReset))
            {
                m_PSoCsReset.Bind(hwMgr);
                m_BoardReset.Bind(hwMgr);
            }
            else // Throw an exception in bind override, if PSoC CPLD latches not bind
            {
                // Both reset latches are required, because UpdateAssembly's recovery depends on
                // them.
                throw new Exception("Aif255PsocUpdate::Bind() failure");
            }
        }

        /// <summary>Update the assembly code</summary>
        /// <param name="srcFile">The source file with the AIF255 code</param>
        public override void UpdateAssembly(string srcFile)
        {
            // Determine if the image file revisions are all equal
            if( m_IsProgramable )
            {
                // Check to see if the first firmware revision has successfully been read - and not in a low power state (which requires a different procedure to get to)
                if ((PSoCVersions[0] != 0) && (null != m_Aif255PSoCControl) && (PSoCRunStates.All_PSoCs_Networked <= m_Aif255PSoCControl.CurrentPSoCRunState))
                {
                    if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked))
                    {
                        HadsErrorBuilder.Instance.Clear();
                    }
                }
                // The lock is held across chain selection, programming and reset, so no other JTAG
                // update can switch the chain in between.
                Monitor.Enter(sm_LockObject);
                try
                {
                    if (!m_JtagChainSelect.Set((byte)JtagChain.PSoC))
                    {
                        throw new Exception("AIF255 JTAG Chain Latch error -> PSoC");
                    }

                    try
                    {
                        m_BusCtrl.AssemblyUpdate(srcFile, m_JTAGPort, UpdateDevice.PSoC3Flash, (int)PJChainOrder.AIF_LB_PSOC_DEV, (int)m_DevicePosition);
                    }
                    finally
                    {
                        // The chain is restored to PSoC | QFP before any reset attempt, even when
                        // programming throws.
                        if (!m_JtagChainSelect.Set((byte)(JtagChain.PSoC | JtagChain.QFP))) // Put JTag back to Full selection
                        {
                            throw new Exception("AIF255 JTAG Chain Latch error -> All");
                        }
                        // Recovery escalates: PSoC reset for 10 s, then board reset for 50 s, then
                        // an exception that includes the run state when available.
                        if (!resetComplete(m_PSoCsReset, (int)PSoCConsts.PSoCResetMaxWait))     // Use PSoC Reset
                        {
                            if (!resetComplete(m_BoardReset, (int)PSoCConsts.BoardResetMaxWait))   // Use Board Reset
                            {
                                if (null != m_Aif255PSoCControl)
                                {
                                    throw new Exception(String.Format("AIF255 Reset Recovery Error: Run-state: {0}; Run-state Error: {1}", m_Aif255PSoCControl.CurrentPSoCRunState, m_Aif255PSoCControl.PSoCRunStateErrorStatus));
                                }

                                throw new Exception("AIF255 Reset Recovery Error");
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(sm_LockObject);    // Release the JTAG thread lock
                }
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }

        /// <summary>File format required by flashing</summary>
        /// <returns>The file format as a string</returns>
        public override string UpdateFormat()
        {
            return "hex";
        }

        //Polls until PSoC has recovered from a reset or the max wait time arrives, and returns true if PSoC has recovered        
        private bool resetComplete(Latch resetLatch, int timeout)
        {
            DelayTimer dlyTmr = new DelayTimer();
            bool recovered = false;
            bool success = true;
            PSoCRunStates currentState = PSoCRunStates.PSoC_Bias_On;

            // Non-short-circuit & makes both latch writes happen, pulse low then high, before
            // either result is tested.
            if (!(success & resetLatch.Set((byte)PSoCConsts.PullReset) & resetLatch.Set((byte)PSoCConsts.ReleaseReset)))      //Tell reset Latch to pull PSoC Reset Line low then uphold it
            {
                throw new Exception("AIF255 CPLD Latch error");
            }

            int checkTimeout = timeout;
            dlyTmr.SetDelay(checkTimeout);
            while (!(recovered || dlyTmr.DelayDone()))                          // Poll until timeout or PSoC has recovered
            {
                // This test runs at the top of each pass, so the state read in the previous pass
                // decides recovery. The first pass always waits.
                if (PSoCRunStates.PSoCD_Networked <= currentState)
                {
                    recovered = true;
                    break;
                }

                SystemTimer.Tarry((double)PSoCConsts.ResetCompletePollWait);
                // The read exercises the PSoC bus and also refreshes PSoCVersions for
                // AllPSoCsMatch.
                _ = ControlCodeVersion;    // Sneak a PSoC transaction in to test PSoC activity      

                if (null != m_Aif255PSoCControl && true == AllPSoCsMatch())
                {
                    currentState = m_Aif255PSoCControl.CurrentPSoCRunState;
                    if (PSoCRunStateErrorCodes.Error_Okay == m_Aif255PSoCControl.PSoCRunStateErrorStatus)
                    {
                        HadsErrorBuilder.Instance.Clear();
                    }
                }
                else
                {
                    // If the versions do not match or there is no run-state control, the rest of
                    // the timeout is spent waiting and the reset is treated as recovered. For
                    // example, 10 - 2 = 8 s.
                    SystemTimer.Tarry((double)timeout - (double)PSoCConsts.ResetCompletePollWait);
                    recovered = true;
                }
                _ = ControlCodeVersion;    // Sneak a PSoC transaction in to test PSoC activity      
            }

            return recovered;
        }       
        #endregion Functions
    }
}
