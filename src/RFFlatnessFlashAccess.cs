/*
 * Stores RF flatness calibration data, a temperature table and an AC coupling corner value in
 * front-end EEPROM through three latches, and reads them back into cal files.
 * WriteCalFile(FlatnessCalFile) packs every non-empty flatness entity as doubles into 1024-byte
 * pages from address 6144. It then records a (file offset, count) pair per file in an index region
 * from address 1024, and writes the board header string, a checksum derived from the MD5 of all
 * page hashes, and an "OK" flag. ReadCalFile(FlatnessCalFile) first checks that flag, serial and
 * checksum, then walks the index up to its end marker to rebuild each file. Every write is read
 * back and compared before going on, throwing on mismatch, and Bind must run first so the latches
 * are attached.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using HwMgr;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Interfaces12;
using System.Collections;
using System.Collections.Generic;
using HwMgr.Devices;
using System.Security.Cryptography;
using System.Text;

namespace HADS
{
    #region RFFlatnessFlashAccess (public class)
    /// <summary>
    /// Overrides the FrontEnd WriteCalFile/ReadCalFile pair for both FlatnessCalFile and
    /// BasicCalFile, so the type of cal file passed in decides which flash region is used.
    /// </summary>
    public class RFFlatnessFlashAccess : FrontEnd
    {
        /// <summary>
        /// Latch for the fixed fields below the first page: serial, checksum, "OK" flag,
        /// temperature table and AC coupling corner.
        /// </summary>
        public EepromLatch FEFlatnessInfoLatch;
        /// <summary>
        /// Latch for the index of (file offset, value count) pairs starting at
        /// CalFileInforStartAdr.
        /// </summary>
        public EepromLatch FEFlatnessCalFileInforLatch;
        /// <summary>
        /// Latch for the packed flatness doubles starting at InflexValueStartAdr.
        /// </summary>
        public EepromLatch FEFlatnessValueLatch;
        /// <summary>
        /// Checksum string last read from flash by ReadAndVerifyChecksumAndSerialnumber;
        /// UpdateSerialNumberTableWithSerialNumberInFlash stores it as the table value.
        /// </summary>
        public string Checksumstr;
        /// <summary>
        /// Serial string read from flash, decoded from all 64 bytes of the field, so it holds
        /// whatever follows the written header as well.
        /// </summary>
        public string Serialnumberstr;

        /// <summary>
        /// Byte addresses and lengths of the flash layout. Fixed fields sit back to back: serial
        /// 100–163, checksum 164–179, flag at 180, temperature table 244–619, corner 620–627; the
        /// index spans four pages from 1024 to 5119 and values start at 6144.
        /// </summary>
        public class FlatnessInfor
        {
            public const int SerialNumberAdr = 100;
            public const int SerialNumberLen = 64;
            public const int CheckSumAdr = 164;
            public const int CheckSumLen = 16;
            public const int DateAdr = 180;
            public const int DateLen = 64;
            public const int TempAtFlatnessAdr = 244;
            /// <summary>
            /// 376 bytes leave room for the TempCnt doubles, 44 × 8 = 352 bytes; the remaining 24
            /// bytes are written as zeros.
            /// </summary>
            public const int TempAtFlatLen = 376;
            public const int ACCouplerCorAdr = 620;
            public const int ACCouplerCorLen = 8;
            public const int PageLen = 1024;
            /// <summary>
            /// The index region begins one page in, right after the fixed fields.
            /// </summary>
            public const int CalFileInforStartAdr = PageLen;
            public const int InflexValueStartAdr = 6144;
            public const int CalFileInforPageCnt = 4;
            /// <summary>
            /// Cal file numbers scanned on write run from filestartnum up to but not including
            /// filestopnum.
            /// </summary>
            public const int filestartnum = 140000;
            public const int filestopnum = 160000;
            /// <summary>
            /// Stored file numbers are offsets from filebasenum so they fit in a UInt16: 159999
            /// becomes 59999, below 65535.
            /// </summary>
            public const int filebasenum = 100000;
            public const int TempCnt = 44;
        }

        /// <summary>
        /// Must run before any read or write, since every flash access below goes through these
        /// three latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            FEFlatnessInfoLatch.Bind(hwMgr);
            FEFlatnessCalFileInforLatch.Bind(hwMgr);
            FEFlatnessValueLatch.Bind(hwMgr);
        }

        public override void Init()
        { }

        /// <summary>
        /// Write RF flatness to flash
        /// </summary>
        /// <param name="calFileNumber"></param>
        /// <param name="calFile"></param>
        public override void WriteCalFile(int calFileNumber, FlatnessCalFile calFile)
        {
            // cnt counts doubles in the current page and carries across cal files, so values of
            // consecutive files are packed contiguously with no page alignment per file.
            int cnt = 0;
            int pagecnt = 0;
            byte[] writebuf = new byte[FlatnessInfor.PageLen];
            byte[] readbuf = new byte[FlatnessInfor.PageLen];
            ArrayList arr = new ArrayList();
            ArrayList Inforarr = new ArrayList();
            // One MD5 instance is reused for every page hash in this write.
            MD5 md5Hash = new MD5CryptoServiceProvider();
            // Holds the raw 16-byte MD5 of each value page at offset pagecnt*16; unused slots stay
            // zero, and the MD5 of the whole buffer becomes the checksum stored in flash.
            byte[] CombinedByte = new byte[20 * FlatnessInfor.PageLen];
            // Set once any file has entries; without data neither the index nor the serial,
            // checksum and flag are written.
            int hasData = 0;

            //write RF flatness value
            for (int index = FlatnessInfor.filestartnum; index < FlatnessInfor.filestopnum; index++)
            {
                // Maps the number to its flatness parameters and queries this cal file for
                // matching entries; numbers with no entries are skipped and leave no index record.
                FlatnessParameters param = FlatnessCalFile.GetParametersForNumber(index);
                List<RFFlatnessValue> values = calFile.FlatnessEntityQuery(param);
                byte[] wrhash, rdhash;
                string writecheck,readcheck;

                if (values.Count > 0)
                {
                    hasData = 1;
                    // Each file with data adds two 2-byte items to the index, its number minus
                    // filebasenum and then its value count, in BitConverter byte order, which
                    // ReadCalFile decodes with the same converter.
                    Inforarr.Add(System.BitConverter.GetBytes((UInt16)(index - FlatnessInfor.filebasenum)));
                    Inforarr.Add(System.BitConverter.GetBytes((UInt16)values.Count));
                    for (int num = 0; num < values.Count; num++)
                    {
                        cnt++;
                        arr.Add(System.BitConverter.GetBytes((System.Double)values[num].Value));

                        // 128 doubles of 8 bytes fill exactly one 1024-byte page, so a full page
                        // is flushed here.
                        if (cnt == 128)
                        {
                            ConvertArrayListintoByteArray(arr, 8, writebuf);
                            arr.Clear();
                            // Page pagecnt lands at 6144 + 1024*pagecnt; e.g. the third full page
                            // (pagecnt 2) goes to 8192.
                            FEFlatnessValueLatch.Set(FlatnessInfor.PageLen, writebuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * pagecnt);
                            wrhash = md5Hash.ComputeHash(writebuf);
                            // The raw hash is copied before CalculateCheckSum runs, because that
                            // method overwrites its argument in place with character codes.
                            Array.Copy(wrhash, 0, CombinedByte, pagecnt * 16, 16);
                            // Reads the page back and compares both hashes mapped through
                            // CalculateCheckSum; a mismatch aborts the whole write with an
                            // exception naming the page.
                            FEFlatnessValueLatch.Get(FlatnessInfor.PageLen, readbuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * pagecnt);
                            rdhash = md5Hash.ComputeHash(readbuf);
                            writecheck = CalculateCheckSum(wrhash);
                            readcheck = CalculateCheckSum(rdhash);
                            if (!writecheck.Equals(readcheck))
                            {
                                throw new System.IndexOutOfRangeException("RF flatness data checksum not match and pagecnt is : " + pagecnt);
                            }
                            pagecnt++;
                            cnt = 0;
                        }
                    }
                }

            }
            // Flushes the final partial page. Only arr.Count*8 bytes go to flash, but both buffers
            // are cleared first so the written and read-back hashes cover the same values plus the
            // same zero tail.
            if (arr.Count > 0)
            {
                byte[] wrhash, rdhash;
                string writecheck, readcheck;

                Array.Clear(writebuf, 0, FlatnessInfor.PageLen);
                ConvertArrayListintoByteArray(arr, 8, writebuf);
                FEFlatnessValueLatch.Set(arr.Count * 8, writebuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * pagecnt);
                wrhash = md5Hash.ComputeHash(writebuf);
                Array.Copy(wrhash, 0, CombinedByte, pagecnt * 16, 16);

                Array.Clear(readbuf, 0, FlatnessInfor.PageLen);
                FEFlatnessValueLatch.Get(arr.Count * 8, readbuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * pagecnt);
                rdhash = md5Hash.ComputeHash(readbuf);
                writecheck = CalculateCheckSum(wrhash);
                readcheck = CalculateCheckSum(rdhash);
                if (!writecheck.Equals(readcheck))
                {
                    throw new System.IndexOutOfRangeException("RF flatness data checksum not match and pagecnt is : " + pagecnt);
                }
            }

            // The index, then serial, checksum and flag, are written only after every value page
            // has verified; an exception earlier in this call leaves them unwritten.
            if (hasData == 1)
            {
                arr.Clear();
                //write cal file information
                WriteCalFileInforIntoFlash(Inforarr);
                //write Serialnumber && Calculated Checksum, NOTE: Serialnumber && Checksum should be only stored in AA chip
                WriteChecksumAndSerialNumber(CalculateCheckSum(md5Hash.ComputeHash(CombinedByte)));

            }

        }

        /// <summary>
        /// Read RF flatness from flash
        /// </summary>
        /// <param name="calFileNumber"></param>
        /// <param name="calFile"></param>
        public override void ReadCalFile(int calFileNumber, FlatnessCalFile calFile)
        {
            // Any exception, including one from the verification step, is caught below and
            // reported instead of propagating, leaving calFile with whatever was set before the
            // failure.
            try
            {
                // Proceeds only on 1, meaning the flag, serial and checksum look valid and are not
                // already recorded in the serial number table.
                if (ReadAndVerifyChecksumAndSerialnumber() == 1)    //read flash data properly for current productid
                {
                    int ValueAdr = FlatnessInfor.InflexValueStartAdr;
                    int Adr = 0;
                    int index;
                    int cnt = 0;
                    byte[] readcalinFileInfor = new byte[FlatnessInfor.PageLen * FlatnessInfor.CalFileInforPageCnt];
                    // Up to ten pages of values are staged per cal file; only the first cnt
                    // entries of dbarr are set and passed on each pass.
                    byte[] readbuf = new byte[FlatnessInfor.PageLen * 10];
                    double[] dbarr = new double[FlatnessInfor.PageLen * 10];
                    byte[] rdpage = new byte[FlatnessInfor.PageLen];

                    #region RF flatness from flash
                    // Reads all four index pages at once, 4096 bytes from address 1024.
                    FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen * FlatnessInfor.CalFileInforPageCnt, readcalinFileInfor, FlatnessInfor.CalFileInforStartAdr);

                    // Walks the index two 16-bit words per file until the marker written as bytes
                    // 0x3f, 0x00, which decodes to 0x3f; stored file offsets are at least 40000,
                    // so a real entry can't match it.
                    while (System.BitConverter.ToInt16(readcalinFileInfor, Adr * 2) != 0x3f)
                    {
                        index = System.BitConverter.ToUInt16(readcalinFileInfor, Adr * 2);
                        cnt = System.BitConverter.ToUInt16(readcalinFileInfor, (Adr + 1) * 2);

                        int pagecnt = 0;
                        int pagenum = 0;
                        // Pages to fetch are cnt/128 rounded up: 300 values need two full pages
                        // plus one partial, so 3.
                        if (cnt % 128 == 0)
                        {
                            pagenum = cnt / 128;
                        }
                        else
                        {
                            pagenum = cnt / 128 + 1;
                        }
                        while (pagenum > 0)
                        {
                            // Pages are read from ValueAdr, which is not page-aligned after the
                            // first file, mirroring the contiguous packing on write.
                            FEFlatnessValueLatch.Get(FlatnessInfor.PageLen, rdpage, ValueAdr + pagecnt * FlatnessInfor.PageLen);
                            Array.Copy(rdpage, 0, readbuf, pagecnt * FlatnessInfor.PageLen, FlatnessInfor.PageLen);
                            pagenum = pagenum - 1;
                            pagecnt = pagecnt + 1;
                        }
                        // Advances by the bytes this file used; e.g. 300 values move the next
                        // file's start by 2400 bytes.
                        ValueAdr = ValueAdr + cnt * 8;

                        Adr = Adr + 2;

                        for (int num = 0; num < cnt; num++)
                        {
                            dbarr[num] = System.BitConverter.ToDouble(readbuf, num * 8);
                        }

                        // Restores the file number by adding filebasenum back and fills indices 0
                        // through cnt-1.
                        calFile.SetFlatnessValueRange(index + FlatnessInfor.filebasenum, 0, cnt - 1, dbarr);

                    }
                    // Committed once after all files are set; the serial table then records the
                    // serial and checksum just verified, so later reads of the same data return
                    // early.
                    calFile.Update();
                    UpdateSerialNumberTableWithSerialNumberInFlash();
                    #endregion
                }
            }
            catch (System.Exception e)
            {
                m_HadsErrorBuilder.insertReport(Agilent.Physics.ReportEnumType.Error, "RFFlatnessFlashAccess->ReadCalFile() - Exception thrown for cal file number " + calFile + ": " + e.ToString());
            }
        }

        /// <summary>
        /// Read from flash to check if there's data in flash(checksum and).
        /// </summary>
        /// <returns></returns>
        private int ReadAndVerifyChecksumAndSerialnumber()
        {
            // Returns 0, skipping the read, when the serial number cal file is missing; flash is
            // not touched in that case.
            StringCalFile str = AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;
            if(str == null)
            {
                return 0;
            }
            
            try
            {
                byte[] comfirmyesorno = new byte[2];
                // The two-byte flag at DateAdr must read "OK", which the write path sets last.
                FEFlatnessInfoLatch.Get(2, comfirmyesorno, FlatnessInfor.DateAdr);
                string readyesorno = System.Text.Encoding.Default.GetString(comfirmyesorno);
                if (!readyesorno.Equals("OK"))
                {
                    return 0;
                }

                Dictionary<string, string> dickey = new Dictionary<string, string>();
                dickey = str.GetTable();
                byte[] Checkreadbyte = new byte[FlatnessInfor.CheckSumLen];
                FEFlatnessInfoLatch.Get(FlatnessInfor.CheckSumLen, Checkreadbyte, FlatnessInfor.CheckSumAdr);
                Checksumstr = System.Text.Encoding.Default.GetString(Checkreadbyte);
                byte[] readbyte = new byte[FlatnessInfor.SerialNumberLen];
                FEFlatnessInfoLatch.Get(FlatnessInfor.SerialNumberLen, readbyte, FlatnessInfor.SerialNumberAdr);
                Serialnumberstr = System.Text.Encoding.Default.GetString(readbyte);
                // A leading 0xff in either field is treated as erased flash.
                if (readbyte[0] == 0xff || Checkreadbyte[0] == 0xff)
                {
                    return 0;
                }
                // The serial read from flash must start with "148".
                if (string.Compare(Serialnumberstr, 0, "148", 0, 3) != 0)
                {
                    return 0;
                }

                // Each checksum byte must lie between '0' (48) and 'z' (122); CalculateCheckSum
                // only produces '0'–'9' and 'A'–'Z'.
                for (int i = 0; i < Checksumstr.Length; i++)
                {
                    if (Checkreadbyte[i] < 48 || Checkreadbyte[i] > 122)
                    {
                        return 0;
                    }
                }
                // If a table entry's key is a prefix of the flash serial and its value a prefix of
                // the flash checksum, this data was loaded before, so 0 tells ReadCalFile not to
                // reload it.
                foreach (KeyValuePair<string, string> kvp in dickey)
                {

                    if (string.Compare(kvp.Key, 0, Serialnumberstr, 0, kvp.Key.Length) == 0 && string.Compare(kvp.Value, 0, Checksumstr, 0, kvp.Value.Length) == 0)
                    {
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                m_HadsErrorBuilder.insertReport(Agilent.Physics.ReportEnumType.Error, "RFFlatnessFlashAccess->ReadAndVerifyChecksumAndSerialnumber() - Exception thrown for cal file number " + Serialnumberstr + ": " + e.ToString());
                // After the exception is reported the method still yields 1, so ReadCalFile goes
                // on to read the data.
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Update Serialnumber from flash
        /// </summary>
        private void UpdateSerialNumberTableWithSerialNumberInFlash()
        {
            StringCalFile str = AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;
            if(str == null)
            {
                return;
            }
            try
            {
                Dictionary<string, string> newSerialNumberTable = new Dictionary<string, string>();
                newSerialNumberTable.Clear();
                // Replaces the table with a single entry mapping the last read serial to its
                // checksum.
                newSerialNumberTable.Add(Serialnumberstr, Checksumstr);
                str.CopyFrom(newSerialNumberTable);
                str.Update();
            }
            catch (Exception e)
            {
                m_HadsErrorBuilder.insertReport(Agilent.Physics.ReportEnumType.Error, "RFFlatnessFlashAccess->UpdateSerialNumberTableWithSerialNumberInFlash() - Exception thrown for cal file number " + Serialnumberstr + ": " + e.ToString());
            }
        }

        /// <summary>
        /// Concatenates the first Bytescnt bytes of each array in Source into DestArray from index
        /// 0 and returns 1; DestArray must hold Source.Count*Bytescnt bytes or SetValue throws.
        /// </summary>
        private int ConvertArrayListintoByteArray(ArrayList Source, int Bytescnt, byte[] DestArray)
        {
            int sourecnt = 0;
            foreach (byte[] element in Source)
            {
                for (int j = 0; j < Bytescnt; j++)
                {
                    DestArray.SetValue(element[j], (sourecnt++));
                }
            }
            return 1;
        }

        /// <summary>
        /// Write calfile information
        /// </summary>
        /// <param name="CalFileInfor"></param>
        /// <returns></returns>
        private int WriteCalFileInforIntoFlash(ArrayList CalFileInfor)
        {
            // 0x3f, 0x00 is the end marker ReadCalFile stops at.
            byte[] finishbyte = new byte[2] { 0x3f, 0x00 };
            byte[] writebuf = new byte[FlatnessInfor.PageLen];
            byte[] readbuf = new byte[FlatnessInfor.PageLen];
            MD5 md5Hash = new MD5CryptoServiceProvider();
            byte[] wrhash,rdhash;
            int pagecnt = 0;
            // With an empty list nothing is written, not even the marker.
            if (CalFileInfor.Count > 0)
            {
                //write actual cal file information
                int cnt = 0;
                string writecheck,readcheck;

                foreach (byte[] element in CalFileInfor)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        writebuf.SetValue(element[i], (cnt++));
                        // Every 1024 bytes the page is written at 1024 + 1024*pagecnt, read back
                        // and hash-compared, then filling restarts at offset 0 of the same buffer.
                        if (cnt % FlatnessInfor.PageLen == 0)
                        {
                            FEFlatnessCalFileInforLatch.Set(FlatnessInfor.PageLen, writebuf, FlatnessInfor.PageLen + pagecnt * FlatnessInfor.PageLen);
                            wrhash = md5Hash.ComputeHash(writebuf);
                            FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen, readbuf, FlatnessInfor.PageLen + pagecnt * FlatnessInfor.PageLen);
                            rdhash = md5Hash.ComputeHash(readbuf);
                            writecheck = CalculateCheckSum(wrhash);
                            readcheck = CalculateCheckSum(rdhash);
                            if (!writecheck.Equals(readcheck))
                            {
                                throw new System.IndexOutOfRangeException("CAL file information checksum not match and pagecnt is : " + pagecnt);
                            }
                            pagecnt++;
                            cnt = 0;
                        }
                    }
                }

                //write 0x3f, 0x00 ,indicating finished storing currentdata
                writebuf.SetValue(finishbyte[0], (cnt++));
                // The marker follows the last entry; if the entries ended exactly on a page
                // boundary, it starts a new page.
                writebuf.SetValue(finishbyte[1], (cnt++));

                // The final page is written in full, so bytes after the marker hold zeros or
                // leftovers from an earlier full page.
                FEFlatnessCalFileInforLatch.Set(FlatnessInfor.PageLen, writebuf, FlatnessInfor.PageLen + pagecnt * FlatnessInfor.PageLen);
                wrhash = md5Hash.ComputeHash(writebuf);
                FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen, readbuf, FlatnessInfor.PageLen + pagecnt * FlatnessInfor.PageLen);
                rdhash = md5Hash.ComputeHash(readbuf);
                writecheck = CalculateCheckSum(wrhash);
                readcheck = CalculateCheckSum(rdhash);
                if (!writecheck.Equals(readcheck))
                {
                    throw new System.IndexOutOfRangeException("CAL file information checksum not match and pagecnt is : " + pagecnt);
                }
            }
            return 1;

        }

        /// <summary>
        /// Write Serialnumber && Checksum.
        /// </summary>
        /// <param name="Checksum"></param>
        /// <returns></returns>
        private int WriteChecksumAndSerialNumber(string Checksum)
        {
            // The front-end board header string serves as the serial; the "FE_SerialNumber" table
            // receives it with the checksum, but str.Update only runs after all flash writes have
            // verified.
            StringCalFile str = AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;
            Dictionary<string, string> dickey = new Dictionary<string, string>();

            // ReadFEboardHeader returns an empty string when no board header matches.
            string strtotal = ReadFEboardHeader();
            byte[] GetHeaderbyteback = new byte[FlatnessInfor.SerialNumberLen];
            byte[] STRtoHEADBYTE = new byte[FlatnessInfor.SerialNumberLen];
            byte[] Checkreadbyte = new byte[FlatnessInfor.CheckSumLen];
            byte[] Checkintobyte = new byte[FlatnessInfor.CheckSumLen];
            byte[] writeyesorno = new byte[2];
            dickey.Add(strtotal, Checksum);
            str.CopyFrom(dickey);

            STRtoHEADBYTE = System.Text.Encoding.Default.GetBytes(strtotal);
            // Writes strtotal.Length bytes; the read-back then compares only that many leading
            // bytes of the 64-byte field.
            FEFlatnessInfoLatch.Set(strtotal.Length, System.Text.Encoding.Default.GetBytes(strtotal), FlatnessInfor.SerialNumberAdr);
            FEFlatnessInfoLatch.Get(FlatnessInfor.SerialNumberLen, GetHeaderbyteback, FlatnessInfor.SerialNumberAdr);
            for (int i = 0; i < strtotal.Length; i++)
            {
                if (GetHeaderbyteback[i] != STRtoHEADBYTE[i])
                {
                    throw new System.IndexOutOfRangeException("Serialnumber checksum not match ! ");
                }
            }

            Checkintobyte = System.Text.Encoding.Default.GetBytes(Checksum);
            // The 16-character checksum fills the checksum field exactly.
            FEFlatnessInfoLatch.Set(FlatnessInfor.CheckSumLen, System.Text.Encoding.Default.GetBytes(Checksum), FlatnessInfor.CheckSumAdr);
            FEFlatnessInfoLatch.Get(FlatnessInfor.CheckSumLen, Checkreadbyte, FlatnessInfor.CheckSumAdr);
            for (int i = 0; i < Checksum.Length; i++)
            {
                if (Checkintobyte[i] != Checkreadbyte[i])
                {
                    throw new System.IndexOutOfRangeException("Checksum checksum not match ");
                }
            }
            // The flag is written last, so an interrupted write leaves no "OK" and
            // ReadAndVerifyChecksumAndSerialnumber rejects the data; the bytes 0x4f and 0x4b
            // checked below are 'O' and 'K'.
            FEFlatnessInfoLatch.Set(2, System.Text.Encoding.Default.GetBytes("OK"), FlatnessInfor.DateAdr);
            FEFlatnessInfoLatch.Get(2, writeyesorno, FlatnessInfor.DateAdr);
            for (int i = 0; i < 2; i++)
            {
                if (writeyesorno[0] != 0x4f || writeyesorno[1] != 0x4b)
                {
                    throw new System.IndexOutOfRangeException("Flag checksum not match  ");
                }
            }
            str.Update();
            return 1;

        }

        /// <summary>
        /// Read all information about Eeprom
        /// </summary>
        /// <returns></returns>
        public string ReadFEboardHeader()
        {
            // Picks the first EEPROM header whose hardware ID begins with "0148", comparing only
            // four characters of "0148.00", and returns its header string, or "" if none match.
            List<ManagedEepromHeader> arry = HwMgr.HardwareManager.Instance.GetEepromHeaders();
            string MainHeaderId = "";
            for (int i = 0; i < arry.Count; i++)
            {
                ManagedEepromHeader emeader = arry[i];
                if (string.Compare(emeader.HardwareIdString, 0, "0148.00", 0, 4) == 0)
                {
                    MainHeaderId = emeader.HeaderString;
                    break;
                }
            }
            return MainHeaderId;
        }

        /// <summary>
        /// Caculate checksum with MD5, and make it to be a legal string.
        /// </summary>
        /// <param name="CheckHash"></param>
        /// <returns></returns>
        public string CalculateCheckSum(byte[] CheckHash)
        {
            // Maps each of the 16 hash bytes to one of 36 characters: byte % 36 below 10 becomes
            // '0'–'9', otherwise 'A'–'Z'. For example 200 % 36 = 20, and 20 - 10 + 65 = 75, 'K'; 7
            // stays 7 and becomes '7'.
            int[] result = new int[16];
            for (int i = 0; i < 16; i++)
            {
                result[i] = CheckHash[i] % 36;
                if (result[i] < 10)
                {
                    result[i] = result[i] + 48;
                }
                else
                { result[i] = result[i] - 10; result[i] = result[i] + 65; }
                // Writes the character code back into CheckHash, so the caller's array changes;
                // callers that still need the raw hash copy it first.
                CheckHash[i] = (byte)result[i];
            }
            return System.Text.Encoding.Default.GetString(CheckHash);

        }

        /// <summary>
        /// Basic cal files go to the temperature table and AC coupling corner rather than the
        /// flatness pages; calFileNumber is passed on but not used there.
        /// </summary>
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
            WriteTempAtFlatnessTable(calFileNumber, calFile);
        }

        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
            ReadTempAtFlatnessTable(calFileNumber, calFile);
        }


        /// <summary>
        /// Writes calFile entries 1 through 44 as doubles at TempAtFlatnessAdr, then entry 1 of the
        /// "ACCouplingCorner" cal file at ACCouplerCorAdr, verifying each block by hashing the
        /// written and read-back bytes.
        /// </summary>
        public int WriteTempAtFlatnessTable(int calFileNumber, BasicCalFile calFile)
        {
            double[] dbarr = new double[FlatnessInfor.TempCnt];
            byte[] tempwrite = new byte[FlatnessInfor.TempAtFlatLen];
            byte[] temprd = new byte[FlatnessInfor.TempAtFlatLen];
            ArrayList UnitesTemp = new System.Collections.ArrayList();
            byte[] wrhash, rdhash;
            MD5 md5Hash = new MD5CryptoServiceProvider();
            string wrcheck,rdcheck;
            BasicCalFile currentCalFile;
            for (int j = 0; j < FlatnessInfor.TempCnt; j++)
            {
                dbarr[j] = calFile[j + 1];
                UnitesTemp.Add(System.BitConverter.GetBytes(dbarr[j]));
                // Runs on every pass, rewriting the buffer from the start with all values so far;
                // after the last pass it holds all 44 doubles.
                ConvertArrayListintoByteArray(UnitesTemp, 8, tempwrite);
            }
            // The full 376-byte region is written, so the zero tail is stored too.
            FEFlatnessInfoLatch.Set(FlatnessInfor.TempAtFlatLen, tempwrite, FlatnessInfor.TempAtFlatnessAdr);
            FEFlatnessInfoLatch.Get(FlatnessInfor.TempAtFlatLen, temprd, FlatnessInfor.TempAtFlatnessAdr);
            wrhash = md5Hash.ComputeHash(tempwrite);
            rdhash = md5Hash.ComputeHash(temprd);
            wrcheck = CalculateCheckSum(wrhash);
            rdcheck = CalculateCheckSum(rdhash);
            if (!wrcheck.Equals(rdcheck))
            {
                throw new System.IndexOutOfRangeException("Temperature data at flatness write not match read! ");
            }

            #region Accoupling corners
            UnitesTemp.Clear();
            currentCalFile = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
            UnitesTemp.Add(System.BitConverter.GetBytes((System.Double)currentCalFile[1]));
            byte[] CornerInfor = new byte[FlatnessInfor.ACCouplerCorLen];
            ConvertArrayListintoByteArray(UnitesTemp, FlatnessInfor.ACCouplerCorLen, CornerInfor);
            FEFlatnessInfoLatch.Set(FlatnessInfor.ACCouplerCorLen, CornerInfor, FlatnessInfor.ACCouplerCorAdr);
            byte[] rdcor = new byte[FlatnessInfor.ACCouplerCorLen];
            FEFlatnessInfoLatch.Get(FlatnessInfor.ACCouplerCorLen, rdcor, FlatnessInfor.ACCouplerCorAdr);
            wrhash = md5Hash.ComputeHash(CornerInfor);
            rdhash = md5Hash.ComputeHash(rdcor);
            wrcheck = CalculateCheckSum(wrhash);
            rdcheck = CalculateCheckSum(rdhash);
            if (!wrcheck.Equals(rdcheck))
            {
                throw new System.IndexOutOfRangeException("ACCouplerCorner write not match read! ");
            }
            #endregion
                

            return 1;
        }

        /// <summary>
        /// Reads the temperature table back into calFile entries 1–44, then the AC coupling corner
        /// into the "ACCouplingCorner" cal file; returns 0 only when the corner bytes are all 0xff,
        /// otherwise 1 whether or not values were accepted.
        /// </summary>
        public int ReadTempAtFlatnessTable(int calFileNumber, BasicCalFile calFile)
        {
            byte[] temprd = new byte[FlatnessInfor.TempAtFlatLen];
            double[] readitemp = new double[FlatnessInfor.TempCnt];
            int shouldreadtemp = 1;                                                                                         //if yes ,then read from flash; else not.
            FEFlatnessInfoLatch.Get(FlatnessInfor.TempAtFlatLen, temprd, FlatnessInfor.TempAtFlatnessAdr);
            // If any 8-byte slot is all 0xff the table is treated as erased and none of it is
            // loaded.
            for (int i = 0; i < FlatnessInfor.TempCnt * 8; i += 8)
            {
                if (temprd[i] == 0xff && temprd[i + 1] == 0xff && temprd[i + 2] == 0xff && temprd[i + 3] == 0xff && temprd[i + 4] == 0xff && temprd[i + 5] == 0xff && temprd[i + 6] == 0xff && temprd[i + 7] == 0xff)
                {
                    shouldreadtemp = 0;
                }
            }

            int readsuccess = 1;                            
            if (shouldreadtemp == 1)
            {
                for (int j = 0; j < FlatnessInfor.TempCnt; j++)
                {   
                    readitemp[j] = System.BitConverter.ToDouble(temprd, j * 8);
                    // Values that are NaN, infinite, or exactly MaxValue or MinValue are skipped;
                    // valid ones are still stored, but one rejected slot prevents calFile.Update.
                    if ((!double.IsNaN(readitemp[j]) && readitemp[j] != double.MaxValue && readitemp[j] != double.MinValue
                        && readitemp[j] != double.NegativeInfinity && readitemp[j] != double.PositiveInfinity))
                    {
                        calFile[j + 1] = readitemp[j];
                    }
                    else
                    {
                        readsuccess = 0;
                    }
                }
                if (readsuccess == 1)
                {
                    calFile.Update();
                }
            }

            #region RFAccoupling Corners
            BasicCalFile accouplingcalFile;
            accouplingcalFile = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
            // Reuses temprd; only its first 8 bytes are refreshed and examined.
            FEFlatnessInfoLatch.Get(FlatnessInfor.ACCouplerCorLen, temprd, FlatnessInfor.ACCouplerCorAdr);
            if (temprd[0] == 0xff && temprd[1] == 0xff && temprd[2] == 0xff && temprd[3] == 0xff && temprd[4] == 0xff && temprd[5] == 0xff && temprd[6] == 0xff && temprd[7] == 0xff)
            {
                return 0;
            }
            double temInfor = System.BitConverter.ToDouble(temprd, 0);
            // The corner is applied and committed only when it passes the same checks as the
            // temperature values.
            if (!double.IsNaN(temInfor) && temInfor != double.MaxValue && temInfor != double.MinValue
                        && temInfor != double.NegativeInfinity && temInfor != double.PositiveInfinity)
            {
                accouplingcalFile[1] = temInfor;
                accouplingcalFile.Update();
            }
            #endregion

            return 1;
        }

      
    }
    #endregion
}
