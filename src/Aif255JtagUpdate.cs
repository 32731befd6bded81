/*
 * Provides the JTAG chain handling shared by AIF255 updates: a chain-select latch that picks which
 * devices sit on the chain, a CPLD revision latch used as a version fallback, and a PSoC control
 * looked up in Bind. Init creates one static lock for all instances and leaves the chain on all
 * devices, and derived updates take that lock while switching the chain. AllPSoCsMatch checks the
 * static PSoC version table before programming.
 */
using System;
using Agilent.Physics.Framework;
using Agilent.Physics.TsrDb;
using Agilent.Physics.Logging;
using Ivi.FPGABitfileProgrammer;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;

namespace HADS
{
    public class Aif255JtagUpdate : FPGAUpdate
    {
        public enum PSoCJTAGChainDevice
        {
            PSoCA =             1,
            PSoCMA =            2,
            PSoCMD =            3,
            PSoCD =             4,
            /// <summary>
            /// Aliases the last device, so its value 4 doubles as the device count that sizes the
            /// version table.
            /// </summary>
            Aif255PSoC3ChainDevices = PSoCD,
        }
  
	    /// <summary>
	    /// Values are written as a byte to the chain-select latch.
	    /// </summary>
	    protected enum JtagChainAccess
        {
            NoDevices       = 0,
            XilinxDevices   = 1,
            PsocDevices     = 2,
            AllDevices      = 3
        }

        /// <summary>
        /// Static, so every instance serializes on the same object; it stays null until the first
        /// Init.
        /// </summary>
        protected static object         sm_LockObject = null;

        public Latch                    m_JtagChainSelect;
        public Latch                    m_CPLDRevision;
        /// <summary>
        /// Indexed by device value minus one, so PSoCA is slot 0 and PSoCD is slot 3.
        /// </summary>
        protected static Int16[]        PSoCVersions = new Int16[(Int32)PSoCJTAGChainDevice.Aif255PSoC3ChainDevices];
        protected Aif255PSoCControl     m_Aif255PSoCControl;

        protected Aif255JtagUpdate()
        {
            m_Aif255PSoCControl = null;
        }

        public override UInt16 ControlCodeVersion
        {
            get
            {
                // Falls back to the CPLD revision when the FPGA latch read fails but the CPLD
                // read succeeds.
                UInt16 fpgaVersion = 0; // FPGA Based UI format: "0xMMmm"

                if ((m_FPGAVersion != null) && (m_FPGAVersion.Bound == true))
                {
                    if (m_FPGAVersion.Get(ref fpgaVersion) == false)
                    {
                        byte CPLDVersion = 0;    // CPLD Based UI format: "0xmmmm"

                        if ((m_CPLDRevision == null) || (m_CPLDRevision.Bound == false) || (m_CPLDRevision.Get(ref CPLDVersion) == false))
                        {
                            throw new Exception("Aif255JtagUpdate.ControlCodeVersion() - CPLD access error");
                        }
                        fpgaVersion = CPLDVersion;
                    }
                }
                else
                {
                    // With no bound FPGA latch, a bound JTAG port is still required, and the
                    // result is 0.
                    if ((m_JTAGPort == null) || (m_JTAGPort.Bound == false))
                    {
                        throw new Exception("Aif255JtagUpdate.ControlCodeVersion() - Latch allocation error");
                    }
                }
                return fpgaVersion;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);
            // Both latches must be configured before Bind; the PSoC control can still come back
            // null if it is absent or of another type.
            if ((m_JtagChainSelect != null) && (m_CPLDRevision != null))
            {
                m_JtagChainSelect.Bind(hardwareManager);
                m_CPLDRevision.Bind(hardwareManager);
                m_Aif255PSoCControl = hardwareManager.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
            }
            else
            {
                throw new Exception("Aif255JtagUpdate.Bind() - Failure");
            }
        }

        public override void Init()
        {
            base.Init();
            // Only the first Init of any instance creates the lock and resets the chain to all
            // devices.
            if (sm_LockObject == null)
            {
                sm_LockObject = new object();

                if (m_JtagChainSelect.Set((byte)(Aif255JtagUpdate.JtagChainAccess.AllDevices)) == false)
                {
                    throw new Exception("Aif255JtagUpdate.Init() - JTAG chain latch error");
                }
            }
        }

        protected bool AllPSoCsMatch()
        {
            // Fails at once if PSoCA reads 0; otherwise compares each neighbouring pair, slots 0
            // to 1, 1 to 2 and 2 to 3, so all four must be equal.
            bool ret = (PSoCVersions[(int)PSoCJTAGChainDevice.PSoCA - 1] != 0);
            if (ret == true)
            {
                for (int i = (int)PSoCJTAGChainDevice.PSoCMA; i <= (int)PSoCJTAGChainDevice.PSoCD; i++)
                {
                    ret &= PSoCVersions[i-2] == PSoCVersions[i-1];
                }
            }
            return ret;
        }
    }
}
