/*
 * Reprograms the board's FPGA flash by sending a bitstream through FeldsparWBDIFUtil to
 * /tmp/fpga.bit and running progImageFlash on it. It also reads the current FPGA revision through
 * the same utility. Bind and ReBind look up the utility, and the other members use it without a
 * null check.
 */
using System;
using System.IO;                                    // FileNotFoundException
using System.Text;
using Microsoft.Win32.SafeHandles;                  // SafeFileHandle

using Agilent.Physics;                              // Utilities

using HwMgr;                                        // HardwareManager, PciDevice, PciMemory, PciResource
using HwMgr.Devices;                                // NonTransparentBridgeDevice, PciSubClassCodes
// 1st party WBB references
using Agilent.CommonBaseband.HWControl;             // WbdifBoardConfig, IDeviceConfigInterpenetration

// HADS References
using HADS.SigAcq;                                  // FeldsparReceiverTrigger


namespace HADS
{
    public class FeldsparWBDIFFpgaUpdate : FPGAUpdate
    {
        private FeldsparWBDIFUtil m_Util;
        public override ushort ControlCodeVersion
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                ushort rev = 0;
                // The revision arrives as text. Any parse failure, such as empty, non-numeric or
                // above 65535, yields 0.
                this.m_Util.getFpgaRev(sb);
                try
                {
                    rev = Convert.ToUInt16(sb.ToString());
                }
                catch (Exception)
                {
                    rev = 0;
                }
                return rev;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // don't let exceptions blow out init
            try
            {
                // An exception from the base Bind is swallowed. The finally block still looks up
                // the utility, so programmability depends only on finding it.
                base.Bind(hwMgr);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                this.m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
                if (m_Util != null)
                {
                    // Set only when the utility is found; it is never cleared here.
                    this.m_IsProgramable = true;
                }
            }
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false;
        }

        public override void UpdateAssembly(string srcFile)
        {
            // Flashing runs only when SendFile reports success. The command's output in cmdResult
            // is not examined.
            if (this.m_Util.SendFile(srcFile, "/tmp/fpga.bit"))
            {
                StringBuilder cmdResult = new StringBuilder();
                this.m_Util.SendCommand("/flash/opt/feldspar/bin/progImageFlash -b /tmp/fpga.bit", cmdResult, 1000000);
            }
        }

        public virtual void UpdateAssembly(string srcFile, uint imageNumber, string imageName)
        {
            if (this.m_Util.SendFile(srcFile, "/tmp/fpga.bit"))
            {
                StringBuilder cmdResult = new StringBuilder();
                StringBuilder cmdBuilder = new StringBuilder();
                cmdBuilder.Append("/flash/opt/feldspar/bin/progImageFlash -b /tmp/fpga.bit");
                // -n selects the image number. -N adds a quoted, escaped name and is omitted when
                // imageName is null.
                cmdBuilder.Append(" -n ");
                cmdBuilder.Append(imageNumber.ToString());
                if (imageName != null)
                {
                    cmdBuilder.Append(" -N \"");
                    cmdBuilder.Append(EscapeForDoubleQuotes(imageName));
                    cmdBuilder.Append("\"");
                }
                this.m_Util.SendCommand(cmdBuilder.ToString(), cmdResult, 1000000);
            }

        }

        public override string UpdateFormat()
        {
            return "bit";
        }

        // escapes the characters the shell still interprets inside a double-quoted argument
        private static string EscapeForDoubleQuotes(string value)
        {
            // Backslashes are escaped first so the backslashes added for the other characters are
            // not doubled. For example, a"b$ becomes a\"b\$.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
        }

    }
}
