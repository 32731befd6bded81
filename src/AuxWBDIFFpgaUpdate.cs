using System;
using Agilent.Physics.Framework;
using Agilent.Physics.TsrDb;
using Agilent.Physics.Logging;
using System.IO;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using HADS.SigAcq;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS
{
    /// <summary>
    /// Implements the FPGAUpdate interface to allow the SA image Update Service
    /// to push down SA updates to the SA.
    /// </summary>
    public class AuxWBDIFFpgaUpdate : FPGAUpdate
    {
        /// <summary>
        /// Used only when the receiver is absent or invalid; the low 16 bits hold the revision.
        /// </summary>
        public Latch  ml_AuxFpgaRevLatch; // 32-bits; high order 16-bits are 0

        private AuxWBDIFReceiver m_AuxWBDIFReceiver;

        /// <summary>
        /// Control Code Version
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get
            {
                // AuxFFTProcessor format: "0xffff"
                UInt16 auxFpgaRev = 0xffff;
                // Each version field is capped at this 4-bit maximum.
                UInt32 fourbit = 0x00f;


                if ((m_AuxWBDIFReceiver != null) && m_AuxWBDIFReceiver.ValidHardware)
                {
                    try
                    {
                        auxFpgaRev = (UInt16)m_AuxWBDIFReceiver.DriverAdapter.CustomFpgaImageId;
                        if (auxFpgaRev == 0) // fall back if driver is older and doesn't recognize CustomFpgaImageId
                        {
                            // 1.2.3.4 (four dot-separated fields, 4 bits each)
                            char[] delimitters = {'.'};
                            String[] version = m_AuxWBDIFReceiver.DriverAdapter.DpuFpgaRevision.Split(delimitters);
                            int lshift = 12;
                            for (int i=0; i<4; i++)
                            {
                                // A non-numeric field or fewer than four fields throws and sends
                                // the code to the catch, which reports 0.
                                UInt32 code = Convert.ToUInt32(version[i]);
                                if (code > fourbit)
                                    code = fourbit;
                                UInt16 shifter = (UInt16)(code << lshift);
                                auxFpgaRev += shifter;
                                lshift -= 4;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure reads as revision 0, not 0xffff; 0xffff means no source was
                        // available at all.
                        auxFpgaRev = 0;
                    }
                }
                else if ((ml_AuxFpgaRevLatch != null) && ml_AuxFpgaRevLatch.Bound)
                {
                    UInt32 lValue = 0;
                    ml_AuxFpgaRevLatch.Get(ref lValue);
                    auxFpgaRev = (UInt16) lValue;
                }
                return auxFpgaRev;
            }
        }

        /// <summary>
        /// Performs the binding to the platform's aux fpga device drivers.
        /// </summary>
        public override void  Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // Rebinding may run again later to pick up a receiver that appears after start-up; it
            // always returns false.
            ReBind(hwMgr);
        }  

        /// <summary>
        /// Performs the binding to the platform's aux fpga device drivers.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            // In simulation the revision latch is left unbound, so the getter skips it.
            if ((ml_AuxFpgaRevLatch != null) && !SimulatedHardware)
            {
                ml_AuxFpgaRevLatch.Bind(hwMgr);
            }
            m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
            return false;
        }

        public override void Init()
        {
            String customdir = MD2DriverAdapter.CustomFPGAFileLocation();
            // Programming is enabled by a valid receiver or by an existing custom FPGA folder;
            // nothing here sets it back to false.
            if ((m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware) 
                || Directory.Exists(customdir))
            {
                m_IsProgramable = true;
            }
        }

        public override void UpdateAssembly(string srcFile)
        {
            // The check on the extension is case-sensitive and matches the "bit" format that
            // UpdateFormat reports.
            if (!srcFile.EndsWith(".bit"))
                throw new Exception("Wrong FPGA file extension");

            String destFile = MD2DriverAdapter.CustomFPGAFile();
            if (File.Exists(destFile))
            {
                // In case it was Read only
                FileInfo finfo = null;
                finfo = new FileInfo(destFile);
                // A read-only target would make the overwriting copy below fail.
                if (finfo != null) finfo.IsReadOnly = false;
            }

            File.Copy(srcFile, destFile, true);
        }

        public override string UpdateFormat()
        {
            return "bit";
        }
    }
}
