/*
 * Reprograms the RFIO8 FPGA from an image file through the RFIO8EepromAccess object that the
 * hardware manager supplies. Bind must run first: it fetches that object and resets the version
 * and programmable flag. Init then reads the FPGA version and decides whether the part can be
 * programmed. UpdateAssembly opens a log, reads the whole file, pads it to a multiple of 4 bytes
 * and hands it, with the logger, to UpdateFpga. Any failure in that step is logged as critical and
 * rethrown.
 */
using System;
using System.IO;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.HardwareManager.Utilities;
using System.Diagnostics;
using Agilent.Physics.Logging;


namespace HADS
{
    public class RFIO8FpgaUpdate : FPGAUpdate
    {


        private RFIO8EepromAccess m_rfio8EEAccess;
        private ushort m_version = 0;

        public override ushort ControlCodeVersion
        {
            get { return m_version; }
        }


        public override void Bind(HardwareManager hwMgr)
        {
            m_version =  0;
            m_IsProgramable = false;
            m_rfio8EEAccess =(RFIO8EepromAccess) hwMgr.GetHardware("RFIO8EepromAccess" );
        }

        public override void Init()
        {
            uint version = 0;
            // GetFpgaVersion reports success as its return value and writes the version through
            // the ref argument; on failure whatever it left there, starting from 0, is still kept
            // below.
            if (m_rfio8EEAccess.GetFpgaVersion(ref version)) // GetFpgaVersion was successful
            {
                m_version = (ushort)version;
                // The part counts as programmable only when its version is at least the minimum
                // that the EEPROM access object reports.
                m_IsProgramable = (version >= m_rfio8EEAccess.MinProgrammableFPGAVersion);
            }
            else
            {
                m_version = (ushort)version;
                m_IsProgramable = false;
            }


        }

        public override void UpdateAssembly(string srcFile)
        {
            RFIO8Logger RfioLog = new RFIO8Logger();
            RfioLog.CreateLog("E:\\RFIO8FpgaUpdateLog.txt", false);

            // A null or empty name is logged and rejected before any file access, so no partial
            // update starts.
            if ((srcFile == null) || (srcFile.Length == 0))
            {
                RfioLog.Write("FileName Invalid", TraceEventType.Critical);
                throw new ArgumentNullException("FileName Invalid");
            }

            RfioLog.Write(String.Format("Starting update from file: {0}", srcFile), TraceEventType.Information);

            try
            {
                Byte[] fileImage = File.ReadAllBytes(srcFile);

                int imageLen = fileImage.Length; // Make sure the length is an exact multiple of 4.
                if ((imageLen % 4) != 0)
                {
                    // Rounds up to the next multiple of 4, e.g. a 10-byte file gives 10 % 4 = 2,
                    // then 10 + 2 = 12; Array.Resize fills the added bytes with zero.
                    imageLen += 4 - (imageLen % 4);
                    Array.Resize(ref fileImage, imageLen);
                }
                m_rfio8EEAccess.UpdateFpga(new ArraySegment<byte>(fileImage), RfioLog);
            }
            catch (Exception ex)
            {
                RfioLog.Write(String.Format("Rfio8 FpgaUpdate did not succeed: {0}", ex.Message), TraceEventType.Critical);
                throw ex;
            }



        }

        public override string UpdateFormat()
        {
            return "bit";
        }
    }
}
