using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.CommonBaseband.HWControl;
using HwMgr;
using HwMgr.Devices;
using NativeWrapper;

namespace HADS
{
    public class FeldsparWBDIFUtil : LogicalMeasHW
    {
        private NonTransparentBridgeDevice devInfo;
        private NonTransparentBridgeDevice.NonTransparentBridgeChannel shellChannel;

        // only 1 syslog-relay listener per instance of the driver regardless of how many slots there are
        public static int instanceCount;     //count of FeldsparWBDIF cards in system
        private NonTransparentBridgeDevice.NonTransparentBridgeChannel logChannel;
        private Thread m_logThread;
        public EepromLatch IdEeprom;
        private ReceiverApiWrapper m_ReceiverApi;                    // Wrapper for Receiver API Driver

        public string DeviceName;

        // read hardware - does not rely on eeprom value
        public ulong CaptureMemorySize
        {
            get
            {
                // Both buffers are fresh on every read, so the capture size is always queried from
                // the board and never cached.
                StringBuilder readDimmCommand = new StringBuilder();
                StringBuilder Reply = new StringBuilder();
                ulong MemorySize;

                ulong multiplier = 1;

                readDimmCommand.Append("/flash/opt/feldspar/bin/readDimm -a 82");

                this.SendCommand(readDimmCommand.ToString(), Reply, 50000);

                try
                {
                    string ndimm = Reply.ToString();
                    // This drops the last character of the reply, which is taken to be the
                    // trailing newline. An empty reply makes Remove throw, and that falls through
                    // to the 2 GB default.
                    ndimm = ndimm.Remove(ndimm.Length - 1, 1);

                    // A reply ending in "MB" is scaled to bytes; 2048 * 1048576 = 2147483648. A
                    // bare number is used as a byte count with a multiplier of 1.
                    if (ndimm.EndsWith("MB"))
                    {
                        ndimm = ndimm.Replace("MB", "");
                        multiplier = 1048576;
                    }

                    // A non-numeric or negative reply throws here, and the catch below substitutes
                    // the default.
                    MemorySize = ulong.Parse(ndimm);
                }
                catch   // return a default of 2 GB
                {
                    // The default is 2048 * 1048576 = 2147483648 bytes.
                    multiplier = 1048576;
                    MemorySize = 2048;
                }
                return MemorySize * multiplier;
            }
        }

        public ulong CPUMemorySize
        {
            get
            {
                StringBuilder readDimmCommand = new StringBuilder();
                StringBuilder Reply = new StringBuilder();
                ulong MemorySize;

                ulong multiplier = 1;

                readDimmCommand.Append("/flash/opt/feldspar/bin/readDimm -a 80");

                // The SendCommand status is ignored. A failed command leaves Reply empty, and the
                // parse then falls back to the 128 MB default.
                this.SendCommand(readDimmCommand.ToString(), Reply, 50000);

                try
                {
                    string ndimm = Reply.ToString();
                    ndimm = ndimm.Remove(ndimm.Length - 1, 1);

                    if (ndimm.EndsWith("MB"))
                    {
                        ndimm = ndimm.Replace("MB", "");
                        multiplier = 1048576;
                    }

                    MemorySize = ulong.Parse(ndimm);
                }
                catch   //return a default of 128 MB
                {
                    multiplier = 1048576;
                    // The default is 128 * 1048576 = 134217728 bytes.
                    MemorySize = 128;
                }
                return MemorySize * multiplier;
            }
        }

        public string DifType
        {
            get
            {
                // Only the first of the four EEPROM bytes is examined: 'P' means Primary and 'S'
                // means Secondary. Any other byte, or a failed read, reports "Unknown".
                byte[] DiffTypeEepromString = new byte[4];

                // first byte is specifeid in a case Primary or Secondary is specified
                if (IdEeprom.Get(DiffTypeEepromString.Length, DiffTypeEepromString, 0))
                {
                    if (DiffTypeEepromString[0] == Convert.ToByte('P'))
                    {
                        return "Primary";
                    }
                    else if (DiffTypeEepromString[0] == Convert.ToByte('S'))
                    {
                        return "Secondary";
                    }
                }

                return "Unknown";
            }

            set
            {
                // Any value other than "Primary" or "Secondary" writes four zero bytes. A later
                // read of that EEPROM then reports "Unknown".
                byte[] DiffTypeEepromString = new byte[4];

                if (value.Equals("Primary"))
                    DiffTypeEepromString[0] = Convert.ToByte('P');
                else if (value.Equals("Secondary"))
                    DiffTypeEepromString[0] = Convert.ToByte('S');

                IdEeprom.Set(DiffTypeEepromString.Length, DiffTypeEepromString, 0);
            }
        } // closes property

        public double FeldsparTemperature
        {
            get
            {
                double temp = 0;

                if (m_ReceiverApi != null)
                {
                    // Temperature is taken from status register index 13, so the array must hold
                    // at least 14 entries. Without a receiver API the property returns 0.
                    int[] statusRegValues = new int[14];
                    this.m_ReceiverApi.ReceiverApi.Feldspar.ReadStatus(statusRegValues);
                    temp = Feldspar.ComputeTemperature(statusRegValues[13]);
                }
                return temp;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            IdEeprom.Bind(hwMgr);
            // ReBind has to run before the channels are opened, so that m_ReceiverApi is in place
            // for the temperature and version getters.
            ReBind(hwMgr);
            devInfo = HwMgr.HardwareManager.Instance.GetPciDeviceExtension(DeviceName, HardwareSuffix) as NonTransparentBridgeDevice;
            // devInfo comes from an "as" cast. If the device is not a NonTransparentBridgeDevice,
            // this line throws a NullReferenceException.
            shellChannel = devInfo.OpenNewChannel("hostShell-control", true);

            // only 1 syslog-relay listener per instance of the driver regardless of how many slots there are
            if (instanceCount == 0)
            {
                instanceCount++;
                //create the channel and thread for syslog-relay
                logChannel = devInfo.OpenNewChannel("syslog-relay", true);
                m_logThread = new Thread(new ThreadStart(this.SyslogRelay));
                m_logThread.Priority = ThreadPriority.BelowNormal;
                m_logThread.CurrentCulture = Agilent.Physics.PhysicsCulture.DefaultCulture;
                m_logThread.Name = "FeldsparWBDIFSyslogRelay";
                // It is a background thread so that the never-ending relay loop does not keep the
                // process alive at shutdown.
                m_logThread.IsBackground = true;
                m_logThread.Start();
            }
        }

        // get the API and driver revisions on the host
        public void getApiRev(StringBuilder version)
        {
            if (m_ReceiverApi != null)
            {
                Assembly assembly = Assembly.GetAssembly(m_ReceiverApi.ReceiverApi.GetType());

                version.AppendFormat("{0}.{1}.{2}",
                    assembly.GetName().Version.Major.ToString(),
                    assembly.GetName().Version.Minor.ToString(),
                    assembly.GetName().Version.Build.ToString());
                version.AppendFormat(".{0}", assembly.GetName().Version.Revision.ToString());
            }
        }

        //return number of current fpga image
        public uint getCurrentFpgaImage()
        {
            StringBuilder progImageCmd = new StringBuilder();
            StringBuilder ImageCtrlReply = new StringBuilder();
            int ImageCtrlStatus = 0;

            progImageCmd.Append("/flash/opt/feldspar/bin/receiverControl -c");
            // A failed command or an unparsable reply returns image 0.
            if (SendCommand(progImageCmd.ToString(), ImageCtrlReply, 10000) == 0)
            {
                try
                {
                    ImageCtrlStatus = int.Parse(ImageCtrlReply.ToString());
                }
                catch
                {
                }
            }
            return (uint)ImageCtrlStatus;
        }

        // get the FPGA API and image revisions on the host
        public void getFpgaRev(StringBuilder version)
        {
            if (m_ReceiverApi != null)
            {
                version.Insert(0, m_ReceiverApi.ReceiverApi.RxFpga.Version.Read());
            }
        }

        //get installed image list
        public ArrayList getInstalledFpgaImages()
        {
            StringBuilder progImageCmd = new StringBuilder();
            StringBuilder ImageCtrlReply = new StringBuilder();
            ArrayList ImageList = new ArrayList();

            progImageCmd.Append("/flash/opt/feldspar/bin/progImageFlash -L");
            if (SendCommand(progImageCmd.ToString(), ImageCtrlReply, 10000) == 0)
            {
                try
                {
                    string[] reply = ImageCtrlReply.ToString().Split('\n');
                    // The loop starts at 1, which skips the first line of the listing. Only lines
                    // with exactly five tab-separated fields are kept.
                    for (int i = 1; i < reply.Length; i++)
                    {
                        string[] re = reply[i].Split('\t');	// index 0: image designname, 1: part name, 2: built date, 3: image name.
                        if ((re.Length) == 5)
                        {
                            // image # and it's detail info
                            Hashtable imagedetail = new Hashtable();
                            // Substring(3) throws when field 0 is shorter than 3 characters. The
                            // catch then ends parsing, and the images gathered so far are
                            // returned.
                            imagedetail.Add("ImageNumber", re[0].Substring(0, 1));	//image # only : "1|2"
                            imagedetail.Add("DesignName", re[0].Substring(3));	//design name : "ADSP_WBIF_SPECAN"
                            imagedetail.Add("PartName", re[1]);	// part # FPGA model : "5SGXAB_23BF40"
                            imagedetail.Add("BuildDate", re[2]);	// build date : "Mon Jun 29 18:59:19 2009"
                            imagedetail.Add("ImageName", re[3]);	// image name that a user meant when building
                            imagedetail.Add("InstallDate", re[4]);	// image installtion date
                            ImageList.Add(imagedetail);
                        }
                    }
                }
                catch
                {

                }
            }

            return ImageList;
        }

        public override void Init()
        {
            // Feldspar needs the time set to determine when image programming takes place
            System.DateTime localtime = System.DateTime.Now;
            StringBuilder dateCommand = new StringBuilder();
            StringBuilder Reply = new StringBuilder();

            // This builds, for example, "date -s 2009.6.29-18:59". Fields are not zero-padded and
            // seconds are omitted. Only 100 ms is allowed for the reply, and the status is
            // ignored.
            dateCommand.Append("date -s ");
            dateCommand.Append(localtime.Year.ToString()); dateCommand.Append(".");
            dateCommand.Append(localtime.Month.ToString()); dateCommand.Append(".");
            dateCommand.Append(localtime.Day.ToString()); dateCommand.Append("-");
            dateCommand.Append(localtime.Hour.ToString()); dateCommand.Append(":");
            dateCommand.Append(localtime.Minute.ToString());

            this.SendCommand(dateCommand.ToString(), Reply, 100);

        }

        public int loadFpgaImage(uint imageNumber)
        {
            StringBuilder progImageCmd = new StringBuilder();
            StringBuilder ImageCtrlReply = new StringBuilder();

            progImageCmd.Append("/flash/opt/feldspar/bin/receiverControl -p ");
            progImageCmd.Append(imageNumber.ToString());

            // Returns the SendCommand status: -1 on a transport failure, otherwise the remote exit
            // status.
            return this.SendCommand(progImageCmd.ToString(), ImageCtrlReply, 10000);
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            // Always returns false, whether or not the wrapper was found. m_ReceiverApi is left
            // null when the lookup fails.
            return false;
        }

        // return number of bytes read
        public int SendCommand(string command, StringBuilder reply, int timeout)
        {
            NonTransparentBridgeDevice.NonTransparentBridgeChannel cmdChannel = null;
            // The shell request must fit in 128 bytes. "open " + command + "\n" + NUL is
            // command.Length + 7 bytes, so a command longer than 121 characters overruns the
            // buffer. That throws, and the catch turns it into -1.
            byte[] cmdBuffer = new byte[128];
            int returnStatus = 0;

            try
            {
                // form "open <command><NULL>
                // open and exec are required per the NTB script "writeShell"
                System.Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes("open "), 0, cmdBuffer, 0, 5);
                // This copies command.Length bytes, which matches the encoded length only for pure
                // ASCII. Non-ASCII characters each become one '?' byte.
                System.Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(command), 0, cmdBuffer, 5, command.Length);
                cmdBuffer[command.Length + 5] = System.Text.Encoding.ASCII.GetBytes("\n".ToCharArray())[0];
                cmdBuffer[command.Length + 6] = 0;
                // The length sent includes the newline but not the trailing NUL.
                int len = (command.Length + 6);


                // dump command into shell channel
                if (!devInfo.WriteToDevice(shellChannel, cmdBuffer, len))
                {
                    return -1;
                }

                // reply should be name of pipe file, extract it
                uint numRead;
                // The shell answers with the name of a per-command pipe. It is read one byte at a
                // time with a 1 s timeout per byte.
                if (!readLine(shellChannel, cmdBuffer, 128, 1000, out numRead))
                {
                    return -1;
                }

                // Replacing the newline with NUL leaves a NUL-terminated name in the buffer, which
                // is what OpenNewChannel is given.
                if (numRead > 0 && cmdBuffer[numRead - 1] == '\n')
                    cmdBuffer[numRead - 1] = 0;

                // open the pipe channel
                cmdChannel = devInfo.OpenNewChannel(cmdBuffer, true);

                // read reply from pipe
                if (!readReply(cmdChannel, reply, timeout, ref returnStatus))
                    return -1;
            }
            catch
            {
                // On exception return fail status
                return -1;
            }
            finally
            {
                // close channel
                if (cmdChannel != null)
                    cmdChannel.Dispose();
            }

            return returnStatus;
        } // closes method

        // Moves a file or collection of bytes to an executing Feldspar via a write channel
        public bool SendBytesToFile(byte[] data, string RemoteFileName, int msTimeout = 1000)
        {
            try
            {
                using (NonTransparentBridgeDevice.NonTransparentBridgeChannel cmdChannel = OpenChannelToFile(RemoteFileName))
                {
                    // A null channel from OpenChannelToFile throws inside the using block, and
                    // that surfaces as false.
                    if (!devInfo.WriteToDevice(cmdChannel, data, data.Length, msTimeout))
                        return false;
                }
            }
            catch   // On exception return fail status
            {
                return false;
            }

            return true;
        }
        // Moves a file to an executing Feldspar via a write channel
        public bool SendFile(string LocalFileName, string RemoteFileName)
        {
            NonTransparentBridgeDevice.NonTransparentBridgeChannel cmdChannel = null;
            byte[] fileBuffer = new byte[512];
            int returnStatus = 0;

            // The local file name is copied into fileBuffer, but that content is overwritten by
            // the first read. A name of 512 characters or more throws here, outside any try.
            Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(LocalFileName), 0, fileBuffer, 0, LocalFileName.Length);
            fileBuffer[LocalFileName.Length] = 0;

            using (IOSession cmdIo = new IOSession(LocalFileName, FileAccess.Read, FileShare.None, false))
            {
                try
                {
                    cmdChannel = OpenChannelToFile(RemoteFileName);
                    if (cmdChannel == null)
                        return false;

                    while (true)
                    {
                        // read a 512-byte segment
                        IOResult ioRes = cmdIo.Read(new SafePinnedObject(fileBuffer, 0, 0), (uint)512);
                        uint bytesRead = ioRes.NumBytesTransferred;

                        // no warning about overlapped reads - I/O is synchronous
                        if (!ioRes.IsCompleted)
                        {
                            cmdChannel.Dispose();
                            return false;
                        }

                        if (bytesRead == 0)
                            break;

                        // send it to feldspar
                        if (!devInfo.WriteToDevice(cmdChannel, fileBuffer, (int)bytesRead, 1000))
                        {
                            cmdChannel.Dispose();
                            return false;
                        }
                    }

                    // finished - send an EOM command
                    devInfo.WriteIobToDevice(cmdChannel, 1, 100);

                    StringBuilder reply = new StringBuilder();
                    if (!readReply(cmdChannel, reply, 100000, ref returnStatus) || returnStatus != 0)
                        return false;
                }
                catch
                {
                    // On exception return fail status
                    return false;
                }
                finally
                {
                    // close channel
                    if (cmdChannel != null)
                        cmdChannel.Dispose();
                }
            }

            return true;
        } // closes method

        // Creates a network or SAS/SATA write channel to a file on a Feldspar instance
        private NonTransparentBridgeDevice.NonTransparentBridgeChannel OpenChannelToFile(string RemoteFileName)
        {
            // The encoder uses exception fallbacks, so a non-ASCII remote file name throws instead
            // of being written as '?'.
            Encoding enc = Encoding.GetEncoding(Encoding.ASCII.WebName, new EncoderExceptionFallback(), new DecoderExceptionFallback());
            string line = String.Format("open dd of={0}\n\0", RemoteFileName);

            byte[] outbytes = enc.GetBytes(line);
            if (!devInfo.WriteToDevice(shellChannel, outbytes, outbytes.Length))
            {
                return null;
            }

            // reply should be name of pipe file, extract it
            uint numRead;
            // The buffer is 129 bytes while readLine is capped at 128. This keeps room for the NUL
            // terminator even when a full 128-byte line arrives.
            byte[] buffer = new byte[129];
            if (!readLine(shellChannel, buffer, 128, 1000, out numRead))
                return null;

            if (numRead > 0 && buffer[numRead - 1] == '\n')
                buffer[numRead - 1] = 0;

            // open the pipe channel
            return devInfo.OpenNewChannel(buffer, true);
        } // closes method

        // never returns, reads message from Linux syslogd
        public virtual void SyslogRelay()
        {
            StringBuilder sbReply = new StringBuilder();
            // Entries go to source "Physics" in the "SA" log. The first WriteEntry fails if that
            // source is not registered, and the catch below swallows every failed write. Where the
            // system has no event log (EventLog throws PlatformNotSupportedException), the records
            // are still read off the channel and dropped, so the relay thread does not die.
            EventLog logFile = null;
            try
            {
                logFile = new EventLog();
                logFile.Source = "Physics";
                logFile.Log = "SA";
            }
            catch (PlatformNotSupportedException)
            {
            }

            if (logChannel != null && devInfo.Bound)
            {
                // Each record is 1 type byte, then a 4-byte length, then length bytes of ASCII
                // text. All reads use timeout -1, so the thread blocks until the board sends data.
                do
                {
                    byte LogType;
                    byte[] logTypeBuff = new byte[1];
                    byte[] lenBuff = new byte[4];
                    byte[] dataBuff = new byte[512];

                    EventLogEntryType elType;	// event log entry type
                    int length;					// length of the entry

                    devInfo.ReadFromDevice(logChannel, logTypeBuff, 1, -1);			// read type of entry
                    devInfo.ReadFromDevice(logChannel, lenBuff, lenBuff.Length, -1);   // read length of log entry
                    LogType = logTypeBuff[0];
                    // The length is decoded in host byte order. A zero or negative length produces
                    // an empty message, but the entry is still logged.
                    length = BitConverter.ToInt32(lenBuff, 0);

                    // the type of the log is not put into the message text
                    sbReply.Clear();

                    if (length > 0)
                    {
                        // read the entry in buffer-sized pieces
                        int remaining = length;
                        // Reading in chunks of at most 512 bytes keeps the stream aligned for the
                        // next record. For example, 1300 bytes is read as 512 + 512 + 276.
                        while (remaining > 0)
                        {
                            int chunk = Math.Min(remaining, dataBuff.Length);
                            devInfo.ReadFromDevice(logChannel, dataBuff, chunk, -1);
                            sbReply.Append(Encoding.ASCII.GetString(dataBuff, 0, chunk));
                            remaining -= chunk;
                        }
                    }

                    // set LogEntry to the matching predefined type - use Information for all others
                    switch (LogType)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            elType = EventLogEntryType.Error;			// kern.emerg .. kern.err
                            break;
                        case 4:
                            elType = EventLogEntryType.Warning;			// kern.warning
                            break;
                        default:
                            elType = EventLogEntryType.Information;
                            break;
                    }

                    // Sometimes, we get a value we can't write.  That exception
                    // terminates the thread, and events stop impacting all threads.
                    // Let's catch write execptions only.
                    try
                    {
                        if (logFile != null)
                            logFile.WriteEntry(sbReply.ToString(), elType);
                    }
                    catch
                    {
                    }

                } while (true);
            }
        }

        // read a zero-terminated string from a device channel
        // max length including zero terminator is maxLen
        // return true if successful, false on error
        private bool readLine(NonTransparentBridgeDevice.NonTransparentBridgeChannel channel, byte[] buffer, uint maxLen, int timeOut, out uint numRead)
        {
            numRead = 0;
            byte[] readBuff = new byte[1];

            // At most maxLen bytes are read, and reading stops after a newline. When the limit is
            // hit, no terminator is written, so the caller's buffer must be bigger than maxLen or
            // must not be scanned for a NUL.
            while (numRead < maxLen)
            {
                try
                {
                    if (!devInfo.ReadFromDevice(channel, readBuff, 1, timeOut))
                        return false;
                }
                catch
                {
                    return false;
                }

                buffer[numRead] = readBuff[0];
                numRead++;

                if (buffer[numRead - 1] == '\n')
                    break;
            }

            if (numRead < maxLen)
                buffer[numRead] = 0;

            return true;
        }
        /// <summary>
        /// obtain number of bytes available to read
        /// </summary>
        /// <param name="channel">channel from which to read</param>
        /// <param name="timeOut">timeout value in milliseconds</param>
        /// <param name="numToRead">number of bytes available</param>
        private bool GetNumToRead(NonTransparentBridgeDevice.NonTransparentBridgeChannel channel, int timeOut, out uint numToRead)
        {
            uint[] numBytesBuf = new uint[1];
            uint bytesReturned = 0;
            // The available byte count comes back through a one-element uint array, which is 4
            // bytes of output.
            if (!devInfo.DeviceControl(channel, IoControlCodes.AvailDataControl, null, 0, numBytesBuf, 4,
                out bytesReturned, timeOut))
            {
                numToRead = 0;
                return false;
            }
            numToRead = numBytesBuf[0];
            return true;
        }

        private bool readReply(NonTransparentBridgeDevice.NonTransparentBridgeChannel channel, StringBuilder reply, int timeOut, ref int returnStatus)
        {
            int ctrlBuff = 0;
            uint bytesReturned;
            bool controlComplete = false;
            uint bytesToRead = 0;
            bool isPending = false;
            IOResult readResult = null;
            sbyte[] buffer = new sbyte[512];
            OverlapInfo<sbyte> roInfo = new OverlapInfo<sbyte>();
            List<WaitHandle> handles = new List<WaitHandle>();
            // readReply runs the exec control and the data read together. The exec completes when
            // the remote command exits and writes its status into the pinned ctrlBuff. Data keeps
            // arriving until the pipe is drained.
            IOSession io = new IOSession(channel.Fd, true);

            // setup an exec on the channel
            SafePinnedObject ctrlPinned = new SafePinnedObject(ctrlBuff);
            IOResult control = io.BeginControl(IoControlCodes.ExecControl, new SafePinnedObject(), ctrlPinned);
            handles.Add(control.AsyncWaitHandle);

            if (control.CompletedSynchronously)
            {
                controlComplete = true;
                returnStatus = (int)ctrlPinned.Target;

                if (!GetNumToRead(channel, timeOut, out bytesToRead))
                    return false;
            }
            else
            {
                if (!control.IOPending)
                {
                    throw new Exception("FeldsparWBIFUtil:readReply: control.IOPending");
                }
            }

            // read until data/pipe or EOF/control delivered
            while (bytesToRead > 0 || !controlComplete)
            {
                // start/continue a read for the data
                if (!isPending)
                {
                    roInfo.ClearOverlap();
                    readResult = io.BeginRead(new SafePinnedObject(buffer), (uint)buffer.Length, roInfo);

                    if (readResult.CompletedSynchronously)
                    {
                        uint bytesRead = readResult.NumBytesTransferred;
                        reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(Array)buffer, 0, (int)bytesRead));

                        if (controlComplete && !GetNumToRead(channel, timeOut, out bytesToRead))
                            return false;

                        continue;
                    }

                    isPending = true;

                    if (!readResult.IOPending)
                    {
                        throw new Exception("FeldsparWBIFUtil:readReply: readResult.IOPending");
                    }
                }

                // Waits on the read together with the handles in the list, which hold only the
                // control handle until the exec completes. Any status other than Success, Signaled
                // or Timeout goes round again.
                switch (io.EndIO(readResult, handles, timeOut))
                {
                    case IOResult.IOStatus.Success:
                        isPending = false;
                        uint bytesRead;

                        if (!io.GetResult(readResult, out bytesRead))
                            throw new Exception("FeldsparWBIFUtil:readReply: readResult io.GetResult");

                        reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(Array)buffer, 0, (int)bytesRead));

                        if (controlComplete && !GetNumToRead(channel, timeOut, out bytesToRead))
                            return false;

                        break;


                    case IOResult.IOStatus.Signaled:
                        // exit if control complete
                        if (!io.GetResult(control, out bytesReturned))
                            throw new Exception("FeldsparWBIFUtil:readReply: control io.GetResult");

                        returnStatus = (int)ctrlPinned.Target;

                        // The control handle is removed so that later waits cover only the read.
                        handles.Remove(control.AsyncWaitHandle);
                        controlComplete = true;

                        // continue to loop until we get the remaining data
                        if (!GetNumToRead(channel, timeOut, out bytesToRead))
                            return false;

                        // quit when no more data available AND read handle not pending
                        // This conditional added since a read handle with all data already read will remain pending
                        // for quite awhile before actually returning.
                        if (bytesToRead == 0)
                        {
                            // if we get a control message with no data, then there is
                            // no reason to continue - quit with success.
                            if (isPending)
                            {
                                Thread.Yield();
                                uint result = 0;
                                // STATUS_IO_PENDING
                                if (!io.GetResult(readResult, out result))
                                {
                                    int err = io.GetLastError();
                                    if (err != 997 && err != 996)
                                        throw new Exception("FeldsparWBIFUtil:readReply: DeviceIoControl readResult io.GetResult");
                                }
                                else
                                    reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(Array)buffer, 0, (int)result));
                            }
                        }

                        controlComplete = true;

                        break;


                    case IOResult.IOStatus.Timeout:
                        // cancel the link IO
                        io.CancelIO();
                        return false;
                }
            }

            return true;
        }
    }
}
