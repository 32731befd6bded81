/*
 * Writes cal files to assembly EEPROMs and to the signal generator board's flash, reads them back,
 * and checks the stored byte layouts and checksums. It also checks the refusals that leave a file
 * unchanged. Each test changes shared cal file objects, so the finally blocks refresh or restore
 * them. They also clear the error builder singleton, whose report list other tests assert to be
 * empty. The helpers read a whole EEPROM image and sum it as big-endian words so a test can check
 * the checksum.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Persist calibration data in assembly EEPROM/flash.</summary>
    public class CalDataEepromTests
    {
        /// <summary>
        /// Reads the latch's whole NumBytes range into a new array, including bytes the write did
        /// not touch.
        /// </summary>
        private static byte[] Eeprom(string name)
        {
            HwMgr.Latches.EepromLatch latch = HwMgr.HardwareManager.Instance.GetEepromLatch(name);
            byte[] data = new byte[latch.NumBytes];
            latch.Get(data.Length, data, 0);
            return data;
        }

        /// <summary>The big-endian words after the checksum plus the checksum add up to 0.</summary>
        private static short WordSum(byte[] image)
        {
            short sum = 0;
            // Pairs bytes i and i+1 as one big-endian word and skips an odd last byte. Short
            // addition wraps, so the sum is taken modulo 65536.
            for (int i = 0; i + 1 < image.Length; i += 2)
                sum += (short)((image[i] << 8) | image[i + 1]);
            return sum;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the factory returns another cal file type.
        /// </summary>
        private static BasicCalFile CalFile(string name)
        {
            return (BasicCalFile)AlignDataFactory.Instance.GetCalFile(name);
        }

        [Fact]
        public void TuningCoefficientsAreWrittenToTheEepromAndReadBack()
        {
            HardwareManager hardwareManager = TestHost.Start();
            LogicalMeasHW yig = hardwareManager.GetHardware("YigFilter", null);
            BasicCalFile tuning = CalFile("CobaltYtfTuning");
            try
            {
                // Writing file 254 for the YIG filter fills the YtfTuningEeprom image that is read
                // next.
                EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(yig, 254, tuning);

                byte[] image = Eeprom("YtfTuningEeprom");
                // 25.3 degC in hundredths, the slope word, the offset -12 and the first offset 1000,
                // all big-endian.
                Assert.Equal(new byte[] { 0x09, 0xE2 }, image.Skip(2).Take(2).ToArray());
                // 0x03A972C4 is 61436612, the slope read back into row 2; 0xFFF4 is -12 as a
                // signed 16-bit word, and 0x03E8 is 1000.
                Assert.Equal(new byte[] { 0x03, 0xA9, 0x72, 0xC4, 0xFF, 0xF4, 0x03, 0xE8 }, image.Skip(12).Take(8).ToArray());
                Assert.Equal(0, WordSum(image));

                // Rows 0 and 131 are changed first, so the asserts below pass only if the read
                // overwrites them from the EEPROM.
                tuning.SetValue(0, 99, true);
                tuning.SetValue(131, 0, true);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 254, tuning);
                // 2530 hundredths divided back need not be exactly 25.3 as a double, so nine
                // decimal places are compared.
                Assert.Equal(25.3, tuning[0], 9);
                Assert.Equal(46000.5, tuning[1]);
                Assert.Equal(61436612.0, tuning[2]);
                Assert.Equal(-12.0, tuning[3]);
                Assert.Equal(1889.0, tuning[131]);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                // Refresh runs even when an assert fails, since this cal file object holds the
                // rows changed above.
                tuning.Refresh();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AChecksumMismatchOrAWrongRowCountIsReportedAndLeavesTheFileAlone()
        {
            HardwareManager hardwareManager = TestHost.Start();
            LogicalMeasHW yig = hardwareManager.GetHardware("YigFilter", null);
            BasicCalFile tuning = CalFile("CobaltYtfTuning");
            BasicCalFile delay = CalFile("CobaltYtfDelayComp");
            HwMgr.Latches.EepromLatch tuningEeprom = HwMgr.HardwareManager.Instance.GetEepromLatch("YtfTuningEeprom");
            try
            {
                EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(yig, 254, tuning);
                // Offset 2 is the temperature's high byte. Changing 0x09 to 0x0A moves the word
                // sum by 0x0100, so the sum is no longer zero.
                tuningEeprom.Set(1, new byte[] { 0x0A }, 2);
                tuning.SetValue(0, 99, true);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 254, tuning);
                // The failed read leaves row 0 at 99, and the only effect is a report naming the
                // EEPROM's checksum failure.
                Assert.Equal(99.0, tuning[0]);
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("YtfTuningEeprom Checksum failure"));

                // The delay compensation of an erased EEPROM keeps the file's values.
                delay.SetValue(9, 1234, true);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 194, delay);
                Assert.Equal(1234.0, delay[9]);

                HadsErrorBuilder.Instance.Clear();
                // Row 132 gives the tuning table a row count the layout rejects. The write stores
                // nothing, which the before and after images show byte for byte.
                tuning.SetValue(132, 1, true);
                byte[] before = Eeprom("YtfTuningEeprom");
                EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(yig, 254, tuning);
                Assert.Equal(before, Eeprom("YtfTuningEeprom"));
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("CobaltYtfTuning; DataTable count error"));

                // A file number the assembly does not keep is passed over; a table is not kept at all.
                HadsErrorBuilder.Instance.Clear();
                yig.WriteCalFile(255, delay);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 254, new System.Data.DataTable());
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("Derived class implementation does not exist"));
            }
            finally
            {
                // Reports left here would break tests that assert an empty report list, so the
                // errors are cleared along with refreshing both files.
                tuning.Refresh();
                delay.Refresh();
                HadsErrorBuilder.Instance.Clear();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheSourceCalTablesGoThroughTheBoardsFlashAndACorruptCopyIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            IntegerCalFile refDac = (IntegerCalFile)AlignDataFactory.Instance.GetCalFile("Src_Ref_Dac");
            StringCalFile board = (StringCalFile)AlignDataFactory.Instance.GetCalFile("Src_SerialNumber");
            Agilent.CommonBaseband.HWControl.FlashMemory flash = ((SourceApiWrapper)hardwareManager.GetHardware("SourceApiWrapper", null)).SourceApi.FlashMemory;
            try
            {
                // At the start the header (hardware id 0056...) matched and the flash copy was
                // taken; the CAL source's header (0149...) is found likewise.
                Assert.DoesNotContain(HadsErrorBuilder.Instance.ConstructionReports, r => r.Contains("CRFSEepromAccess"));
                Assert.Equal(new[] { "EX,CalSource,EXCAL0149,CS00031,A.01.00" }, TestHost.Run(hardwareManager, "CALSource.CALSourceHeader"));

                // Each command runs through the host. After the write, row 0 is set to 7, and the
                // read from flash brings back 1234.
                Assert.Equal(new[] { "done", "done", "done", "done", "1234" }, TestHost.Run(hardwareManager, "Src_Ref_Dac.SetValue(0,1234,true)",
                    "CRFSEepromAccess.WriteCalFile()", "Src_Ref_Dac.SetValue(0,7,true)", "CRFSEepromAccess.ReadEepromData()", "Src_Ref_Dac.GetValue(0)"));
                // The MD5 of the tables (its size at byte 64, itself at 128) is recorded for the board.
                byte[] checksum = new byte[16];
                // The 16 bytes at offset 128 must equal the board's serial number entry, written
                // in BitConverter's hyphenated hex form.
                flash.Read(new ArraySegment<byte>(checksum), 128);
                Assert.Equal(BitConverter.ToString(checksum), board[board.Indices[0]]);
                byte[] size = new byte[8];
                flash.Read(new ArraySegment<byte>(size), 64);
                // The recorded size is 16, the length of an MD5 digest.
                Assert.Equal(16, BitConverter.ToInt64(size, 0));

                // A changed byte of the tables fails the checksum: reported, the file kept.
                byte[] b = new byte[1];
                flash.Read(new ArraySegment<byte>(b), 300);
                // XOR with 0xFF flips every bit, so the byte changes whatever it held.
                b[0] ^= 0xFF;
                flash.Write(new ArraySegment<byte>(b), 300);
                // Row 0 is set to 7, so an accepted read would show up by replacing it.
                refDac.SetValue(0, 7, true);
                TestHost.Run(hardwareManager, "CRFSEepromAccess.ReadEepromData()");
                Assert.Equal(7, refDac[0]);
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("checksum error"));
            }
            finally
            {
                // The write and the read put the row into the data file too.
                refDac.SetValue(0, 2000, true);
                // Row 0 is set back to 2000 and Update is called, because the write and the read
                // also put the row into the data file.
                refDac.Update();
                HadsErrorBuilder.Instance.Clear();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void DelayCompensationPacksBytesAndWordsAndFaultRecordsRoundTrip()
        {
            HardwareManager hardwareManager = TestHost.Start();
            LogicalMeasHW yig = hardwareManager.GetHardware("YigFilter", null);
            BasicCalFile delay = CalFile("CobaltYtfDelayComp");
            BasicCalFile faults = CalFile("FaultRecords");
            try
            {
                EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(yig, 194, delay);
                byte[] image = Eeprom("YtfDelayCompEeprom");
                // Rows 6, 7, 8 are the first three bytes (0, 5, 10), row 9 the first word (3003).
                Assert.Equal(new byte[] { 0x00, 0x05, 0x0A }, image.Skip(13).Take(3).ToArray());
                Assert.Equal(new byte[] { 0x0B, 0xBB }, image.Skip(46).Take(2).ToArray());
                // Row 10 is set to 77 before the read, and the read restores the stored 20.
                delay.SetValue(10, 77, true);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 194, delay);
                Assert.Equal(20.0, delay[10]);

                // Date, the two scores in hundredths and 104 ASCII bytes.
                faults.SetValue(0, 46000.25, true);
                // 12.346 stored in hundredths rounds to 1235 (0x04D3) at bytes 10 and 11, so it
                // reads back as 12.35; 7.5 is stored as 750.
                faults.SetValue(1, 12.346, true);
                faults.SetValue(2, 7.5, true);
                for (int i = 3; i <= 106; i++)
                    faults.SetValue(i, 65 + (i % 26), true);
                EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(yig, 256, faults);
                Assert.Equal(new byte[] { 0x04, 0xD3 }, Eeprom("YtfFaultDetEeprom").Skip(10).Take(2).ToArray());
                // Every row is zeroed, so each assert after the read shows a value restored from
                // the EEPROM.
                for (int i = 0; i <= 106; i++)
                    faults.SetValue(i, 0, true);
                EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(yig, 256, faults);
                Assert.Equal(46000.25, faults[0]);
                Assert.Equal(12.35, faults[1], 9);
                Assert.Equal(7.5, faults[2], 9);
                Assert.Equal(65.0 + (106 % 26), faults[106]);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                delay.Refresh();
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
