/*
 * Programs the AIF255 Xilinx FPGA through its JTAG chain when the assembly is programmable, and
 * otherwise falls back to the base JTAG update. It requires matching, nonzero PSoC versions and
 * brings the PSoCs down to a lower run state. Then, under the lock shared with the base class, it
 * routes the chain to the Xilinx devices for the transfer and back to all devices afterwards.
 */
using System;
using Agilent.Physics.Framework;
using Agilent.Physics.TsrDb;
using Agilent.Physics.Logging;
using Ivi.FPGABitfileProgrammer;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS
{
    public class Aif255FpgaUpdate : Aif255JtagUpdate
    {
        public Aif255FpgaUpdate()
        {

        }

        public override void UpdateAssembly(string sourceFile)
        {
            if (m_IsProgramable == false)
            {
                base.UpdateAssembly(sourceFile);
                return;
            }

            if (AllPSoCsMatch() == false)
            {
                throw new Exception("Aif255FpgaUpdate.UpdateAssembly() - AIF255 device programming sequencing error");
            }

            if (m_Aif255PSoCControl != null)
            {
                PSoCRunStates runState = m_Aif255PSoCControl.CurrentPSoCRunState;
                // A failed drop to Linear_Regulators_On is not fatal: the recorded error is
                // cleared and programming continues.
                if (runState > PSoCRunStates.All_PSoCs_Networked)
                {
                    if (m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.Linear_Regulators_On) == false)
                        m_HadsErrorBuilder.Clear();
                }
            }

            // The lock object is created by the base Init, so Init must run before an update.
            lock (sm_LockObject)
            {
                if (m_JtagChainSelect.Set((byte)(Aif255JtagUpdate.JtagChainAccess.XilinxDevices)) == false)
                {
                    throw new Exception("Aif255FpgaUpdate.UpdateAssembly() - JTAG chain select latch error");
                }

                m_BusCtrl.AssemblyUpdate(sourceFile, m_JTAGPort);

                if (m_JtagChainSelect.Set((byte)(Aif255JtagUpdate.JtagChainAccess.AllDevices)) == false)
                {
                    throw new Exception("Aif255FpgaUpdate::UpdateAssembly() - JTAG chain latch error");
                }
            } // lock
        }
    }
}
