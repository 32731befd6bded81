/*
 * Sets up the wide-band memory controller for this board. It adds extra on-die termination,
 * startup and 2T latches on top of the base MemoryController and replaces several SPD-derived
 * timing values with fixed or recomputed ones. The setup, init and SPD-read steps first run the
 * readDimm utility through the bound FeldsparWBDIFUtil to get a version. They do nothing unless
 * that version is at least 1.1.1. The version is read once and cached, but the command is sent
 * again while the major number is still 0. InitMemCtrl can repeat the base init until the DQ
 * calibration latch reports done.
 */
using System;
using System.Text;
using Agilent.Physics;
using System.Threading;

namespace HADS.SigAcq
{
   public class FeldsparWBDIFMemoryController : MemoryController
    {
        /// <summary>
        /// Dividing a time in ns by this value gives clock cycles at the 0.2 GHz clock, e.g. 37.5 /
        /// 5 = 7.5, rounded up to 8.
        /// </summary>
        private const double clocksPerNs = 5.0;
        public Latch ml_MemCtrl_OdtRdCs0;
        public Latch ml_MemCtrl_OdtRdCs1;
        public Latch ml_MemCtrl_OdtWrCs0;
        public Latch ml_MemCtrl_OdtWrCs1;
        public Latch ml_MemCtrl_Startup;
        public Latch ml_MemCtrl_TwoT;
        public Latch ml_MemCtrl_TwoTSelCycle;
        public Latch ml_MemCtrl_DqCalDone;
        private const uint OdtRdCs0Spec = 1;
        private const uint OdtRdCs1Spec = 2;
        private const uint OdtWrCs0Spec = 1;
        private const uint OdtWrCs1Spec = 2;
        private const uint StartupSpec = 60000;
        private const uint TwoTSelCycleSpec = 1;
        private const uint TwoTSpec = 1;
        private const uint WBDIFCASLatSpec = 5;
        private FeldsparWBDIFUtil m_FeldsparWBDIFUtil;
        /// <summary>
        /// Shared base of the readDimm command; " -r" is appended to read SPD bytes and " -v" to
        /// read the version.
        /// </summary>
        private static string m_ReadDimmCommand = "/flash/opt/feldspar/bin/readDimm -a 82";
        /// <summary>
        /// Bounds passed to LimitValue for the tXSNR cycle count.
        /// </summary>
        private const int xsnr_max = 63;
        private const int xsnr_min = 6;
        /// <summary>
        /// A major version of 0 means the version is not known yet, so GetReadDimmVersion tries
        /// again on its next call.
        /// </summary>
        private uint m_readDimmMajorVersion;
        private uint m_readDimmMinorVersion;
        private uint m_readDimmReleaseNumber;

        protected override double ClockFreqInGHz
        {
            get { return 0.2; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // The as cast leaves the field null when the object returned is not a
            // FeldsparWBDIFUtil, and SPD and version reads are then skipped.
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;

            ml_MemCtrl_OdtRdCs0.Bind(hwMgr);
            ml_MemCtrl_OdtRdCs1.Bind(hwMgr);
            ml_MemCtrl_OdtWrCs0.Bind(hwMgr);
            ml_MemCtrl_OdtWrCs1.Bind(hwMgr);
            ml_MemCtrl_Startup.Bind(hwMgr);
            ml_MemCtrl_TwoT.Bind(hwMgr);
            ml_MemCtrl_TwoTSelCycle.Bind(hwMgr);
            ml_MemCtrl_DqCalDone.Bind(hwMgr);
        }

        public override void InitMemCtrl()
        {
            InitMemCtrl(false);
        }

        /// <summary>
        /// With monitoring off, the loop makes one pass. With monitoring on, it repeats the base
        /// init up to 10 times, waiting 50 ms each time, until the DqCalDone latch reads 1. If the
        /// latch is unbound, a warning is logged and calibration is treated as done.
        /// </summary>
        public void InitMemCtrl(bool monitorEnabled)
        {
            if (ReadDimmVersion(1, 1, 1))
            {
                uint dqCalDone = 0;     // Clear DqCal done monitor flag in case it was still set from a prev setup
                uint setupTries = 0;
                uint maxSetupTries = 10;

                // May take several attempts to complete the True Starup sequence
                do
                {
                    base.InitMemCtrl();

                    // Hold ~50 mSec after InitMemCtrl
                    System.Threading.Thread.Sleep(50);

                    if (monitorEnabled)
                    {
                        if (ml_MemCtrl_DqCalDone != null && ml_MemCtrl_DqCalDone.Bound)
                        {
                            ml_MemCtrl_DqCalDone.Get(ref dqCalDone);
                        }
                        else
                        {
                            insertWarning(ReportEnumType.WARNING, "Could not find DQ memory cal monitor register");
                            dqCalDone = 1;
                        }
                    }
                    else
                    {
                        dqCalDone = 1;
                    }
                    // After the tenth pass with the latch still not 1, the loop exits and an error
                    // is reported below.
                    setupTries++;
                } while ((dqCalDone != 1) && (setupTries < maxSetupTries));

                if (dqCalDone != 1)
                {
                    insertWarning(ReportEnumType.ERROR, "Memory DQ cal did not finish properly");
                }
            }
        }

        /// <summary>
        /// Only the utility reference is refreshed; the latches are not rebound and the result is
        /// always false.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false;
        }

        public override void SetupMemoryController()
        {
            if (ReadDimmVersion(1, 1, 1))
            {
                // The fixed values below are written after the base setup, so they are the last
                // values written to these latches.
                base.SetupMemoryController();   // Call standard MemoryController setup processes first
                ml_MemCtrl_OdtRdCs0.Set(OdtRdCs0Spec);
                ml_MemCtrl_OdtRdCs1.Set(OdtRdCs1Spec);
                ml_MemCtrl_OdtWrCs0.Set(OdtWrCs0Spec);
                ml_MemCtrl_OdtWrCs1.Set(OdtWrCs1Spec);
                ml_MemCtrl_Startup.Set(StartupSpec);
                ml_MemCtrl_TwoT.Set(TwoTSpec);
                ml_MemCtrl_TwoTSelCycle.Set(TwoTSelCycleSpec);
            }
        }

        /// <summary>
        /// Runs readDimm -r and, when SendCommand returns 0, takes line i of the response and
        /// parses its second space-separated field as hex into bytes[i], so a field of 1f stores
        /// 31. Bytes past the number of response lines are left as they were.
        /// </summary>
        protected override void ReadSpdData(uint len, byte[] bytes)
        {
            StringBuilder cmd = new StringBuilder();
            StringBuilder response = new StringBuilder();

            if ((m_FeldsparWBDIFUtil != null) && (ReadDimmVersion(1, 1, 1)))
            {
                cmd.Append(m_ReadDimmCommand);
                cmd.Append(" -r");
                if (m_FeldsparWBDIFUtil.SendCommand(cmd.ToString(), response, 500) == 0)
                {
                    string[] spdBytes = response.ToString().Split("\n".ToCharArray());

                    for (uint i = 0; i < len; i++)
                    {
                        if (i < spdBytes.Length)
                        {
                            string[] fields = spdBytes[i].Split(" ".ToCharArray());
                            bytes[i] = Convert.ToByte(fields[1], 16);
                        }
                    }
                }
            }
        }

        protected override void Set_CASlat(byte[] spdData)
        {
            // The SPD data is ignored and the CAS latency is always 5.
            ml_MemCtrl_CASlat.Set(WBDIFCASLatSpec);
        }

        protected override void Set_RefPeriod(byte val)
        {
            double refPeriod;
            // Only the low three bits select the multiplier, and 5, 6 and 7 all give 8. For
            // example, val 0x82 gives 2, so 0.5 * 3125 = 1562.5, which is stored as 1562.
            switch (val & 7)
            {
                case 0:
                    refPeriod = 1;
                    break;
                case 1:
                    refPeriod = .25;
                    break;
                case 2:
                    refPeriod = .5;
                    break;
                case 3:
                    refPeriod = 2;
                    break;
                case 4:
                    refPeriod = 4;
                    break;
                case 5:
                default:
                    refPeriod = 8;
                    break;
            }

            refPeriod *= 3125;  // 3125 = 15.625*200, in ns*5
            ml_MemCtrl_RefPeriod.Set((int)refPeriod); // uint could be too negative value due to floating point precsion of C#

        }

        protected override void Set_ResetDelay(byte[] arg)
        {
            // The SPD bytes are ignored and the delay is always 0.
            ml_MemCtrl_ResetDelay.Set(0);
        }

        protected override void Set_RTT(byte[] spdData)
        {
            int val;

            if ((spdData[22] & 2) != 0)   // Support RTT of 30 Ohms, use it
            {
                val = 3;
            }
            else
            {
                val = 1;
            }
            // Writes 3 when bit 1 of SPD byte 22 is set, otherwise 1.
            ml_MemCtrl_RTT.Set(val);
        }

        protected override void Set_tFAW(byte[] spdData)
        {
            int val;
            // A 1024-byte page gives ceil(37.5 / 5) = 8 cycles; any other size gives ceil(50 / 5)
            // = 10.
            if (PageSize(spdData) == 1024)
            {
                val = (int)Math.Ceiling(37.5 / clocksPerNs);
            }
            else
            {
                val = (int)Math.Ceiling(50.0 / clocksPerNs);
            }
            ml_MemCtrl_tFAW.Set(val);
        }

        protected override void Set_tXSNR(byte[] spdData)
        {
            // For example, SPD byte 42 of 100 gives ceil(110 / 5) = 22 cycles before the 6 to 63
            // bounds are applied.
            int val = (int)Math.Ceiling((10 + spdData[42]) / clocksPerNs);
            val = (int)LimitValue(((uint)val), xsnr_min, xsnr_max);
            ml_MemCtrl_tXSNR.Set(val);
        }

        protected override void Set_VTTEnable(byte[] arg)
        {
            // Not controlled by memory controller on E6606A/E6707A
        }

        private void GetReadDimmVersion()
        {
            if (m_readDimmMajorVersion == 0)
            {
                StringBuilder cmd = new StringBuilder();
                StringBuilder response = new StringBuilder();

                if (m_FeldsparWBDIFUtil != null)
                {
                    cmd.Append(m_ReadDimmCommand);
                    cmd.Append(" -v");
                    if (m_FeldsparWBDIFUtil.SendCommand(cmd.ToString(), response, 500) == 0)
                    {
                        try
                        {
                            // The whole response must be one line ending in A.major.minor.number;
                            // for example, "...A.1.2.3" gives 1, 2 and 3. If there is no match,
                            // all three values stay unset.
                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^.+A\.(?<Major>\d+)\.(?<Minor>\d+)\.(?<Number>\d+)$");
                            System.Text.RegularExpressions.Match match = regex.Match(response.ToString());
                            if (match.Success)
                            {
                                m_readDimmMajorVersion = uint.Parse(match.Result("${Major}"));
                                m_readDimmMinorVersion = uint.Parse(match.Result("${Minor}"));
                                m_readDimmReleaseNumber = uint.Parse(match.Result("${Number}"));
                            }
                        }
                        catch
                        {
                            // A parse failure resets the major number to 0, so the version counts
                            // as unknown and is read again later.
                            m_readDimmMajorVersion = 0;
                        }
                    }
                }
            }
        }
        private uint PageSize(byte[] spdData)
        {
            // Equals SPD byte 13 times 2 to the power of byte 4, divided by 8. For example, 8 and
            // 10 give 8 * 1024 / 8 = 1024.
            return (((uint)((spdData[13] * ((2 << spdData[4]) / 2))) / 8));
        }
        /// <summary>
        /// Compares major, then minor, then release, and returns true for a version at or above the
        /// one given. With 1.1.1 as the minimum, 1.1.0 fails, while 1.2.0 and 2.0.0 pass. An
        /// unknown version has major 0 and always fails.
        /// </summary>
        private bool ReadDimmVersion(uint major, uint minor, uint release)
        {
            GetReadDimmVersion();
            if (m_readDimmMajorVersion > major)
            {
                return true;
            }
            else if (m_readDimmMajorVersion == major)
            {
                if (m_readDimmMinorVersion > minor)
                {
                    return true;
                }
                else if (m_readDimmMinorVersion == minor)
                {
                    if (m_readDimmReleaseNumber >= release)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
