/*
 * Drives the transmit-side FPGA on top of ReceiverApiWrapper. Bind binds every register latch,
 * collects the register latches in latchList and, on real hardware, opens the device session. Init
 * then builds the Btcs.Source object over DevicePort and sets the rates of its serial buses. Bind
 * must run before Init, because InstantiateSourceApi uses the PLL status object, the serial device
 * and the DevicePort that Bind prepares. A named system mutex guards the control-stream flag: the
 * status, error and event dumps hold it and read FPGA registers only while control-stream mode is
 * off. Shutdown undoes the handle sharing that Init sets up.
 */
using System;
using System.Text;
using Agilent.Physics;
using Btcs = Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Extends the receiver wrapper with the transmit side. It owns the Btcs.Source object, the
    /// extra DMA, field, sequence and symbol-map latches, and the mutex that serialises access to
    /// control-stream mode.
    /// </summary>
    public class SourceApiWrapper : ReceiverApiWrapper
    {
        public Latch FeldsparDRAMDataLatch; // 0x08
        public Latch FeldsparDma0LocalAddress;  // 0x08
        public Latch FeldsparDmaControl;    // 0x01
        public Latch FeldsparDmaCmd;        // 0x04
        public Latch FeldsparDma1Free;      // 0x08
        public Latch FeldsparDma2Cnt;       // 0x08
        public Latch FeldsparDma3Cnt;       // 0x08
        public Latch FeldsparCrfsData;      // 0x08
        public Latch FeldsparCrfsWrite;     // 0x04
        public Latch FeldsparFadeFilter;    // 0x10
        public Latch FeldsparBlockRam;      // 0x30
        public Latch FeldsparFieldParameters;   // 0x08
        public Latch FeldsparFieldLength;   // 0x30
        public Latch FeldsparFieldStartAddress; // 0x20
        public Latch FeldsparSequenceList;  // 0x20
        public Latch FeldsparSequenceRepeats;   // 0x20
        public Latch FeldsparSymbolMap; // 0x30

        /// <summary>
        /// Created in InstantiateSourceApi, so SourceApi is null until Init has run after Bind.
        /// </summary>
        private Btcs.Source m_SourceApi;
        public Btcs.Source SourceApi { get { return m_SourceApi; } }
        /// <summary>
        /// Taken from the Source object's SlugBus so that its read and write rates can be set once
        /// during Init.
        /// </summary>
        private Btcs.SlugBus m_SlugILB;
        /// <summary>
        /// Looked up by name in Bind, whether or not the hardware is simulated. Init gives it the
        /// raw OS handle of the serial bus mutex, and Shutdown clears that handle.
        /// </summary>
        private HwMgr.Devices.CrfsSerialDevice m_SerialIlbDevice;
        private Btcs.IQDac m_IQDac;
        public Btcs.IQDac IQDac { get { return m_IQDac; } }

        public SRCCAnalog testSRCC;
        /// <summary>
        /// Filled in Bind; InstantiateSourceApi reads AnyUnlocked from it, so Bind must come first.
        /// </summary>
        SRCCPllLockStatus m_pllLockStatus;

        /// <summary>
        /// The mutex is named, so every process on the machine that opens TxControlStreamModeLock
        /// shares it. It starts unowned, so the first WaitOne succeeds at once.
        /// </summary>
        public SourceApiWrapper() : base() { m_ControlStreamModeLock = new System.Threading.Mutex(false, "TxControlStreamModeLock"); }
        private System.Threading.Mutex m_ControlStreamModeLock;

        /// <summary>
        /// Cast directly to Btcs.BaudRate as the slug bus write rate in InstantiateSourceApi, so it
        /// must hold a valid BaudRate value before Init is called; if it is never set it is 0.
        /// </summary>
        public int DefaultBridgeBaudRate;

        #region Public Methods

        /// <summary>
        /// Binds every latch to the hardware manager and registers the register latches in
        /// latchList, calling Finish after the last Add. Only for real hardware does it then open
        /// the IO session and give DevicePort the handle and the latch list.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            FeldsparPLLLVDSLatch.Bind(hwMgr);

            VersionLatch.Bind(hwMgr);
            ReceiverRegisters.Bind(hwMgr);

            FeldsparControlRegisters.Bind(hwMgr);
            FeldsparPllRegisters.Bind(hwMgr);
            FeldsparGateARegisters.Bind(hwMgr);
            FeldsparGateBRegisters.Bind(hwMgr);
            FeldsparFilt2Registers.Bind(hwMgr);
            FeldsparFilt1Registers.Bind(hwMgr);
            FeldsparDRAMDataLatch.Bind(hwMgr);       //0x08
            FeldsparDma0LocalAddress.Bind(hwMgr);    //0x08
            FeldsparDmaControl.Bind(hwMgr);          //0x01
            FeldsparDmaCmd.Bind(hwMgr);              //0x04
            FeldsparDma1Free.Bind(hwMgr);            //0x08
            FeldsparDma2Cnt.Bind(hwMgr);             //0x08
            FeldsparDma3Cnt.Bind(hwMgr);             //0x08
            FeldsparCrfsData.Bind(hwMgr);            //0x08
            FeldsparCrfsWrite.Bind(hwMgr);           //0x04
            FeldsparFadeFilter.Bind(hwMgr);          //0x10
            FeldsparBlockRam.Bind(hwMgr);            //0x30
            FeldsparFieldParameters.Bind(hwMgr);     //0x08
            FeldsparFieldLength.Bind(hwMgr);         //0x30
            FeldsparFieldStartAddress.Bind(hwMgr);   //0x20
            FeldsparSequenceList.Bind(hwMgr);        //0x20
            FeldsparSequenceRepeats.Bind(hwMgr);     //0x20
            FeldsparSymbolMap.Bind(hwMgr);           //0x30

            // Both objects are looked up by name and cast explicitly, so an object of another type
            // throws InvalidCastException here.
            testSRCC = (SRCCAnalog)hwMgr.GetHardware("SRCCAnalog");
            m_pllLockStatus = (SRCCPllLockStatus)hwMgr.GetHardware("SRCCPllLockStatus");


            latchList.Add(ReceiverRegisters);
            latchList.Add(FeldsparControlRegisters);
            latchList.Add(FeldsparPllRegisters);
            latchList.Add(FeldsparGateARegisters);
            latchList.Add(FeldsparGateBRegisters);
            latchList.Add(FeldsparFilt1Registers);
            latchList.Add(FeldsparFilt2Registers);
            latchList.Add(FeldsparDRAMDataLatch);       //0x08
            latchList.Add(FeldsparDma0LocalAddress);    //0x08
            latchList.Add(FeldsparDmaControl);          //0x01
            latchList.Add(FeldsparDmaCmd);              //0x04
            latchList.Add(FeldsparDma1Free);            //0x08
            latchList.Add(FeldsparDma2Cnt);             //0x08
            latchList.Add(FeldsparDma3Cnt);             //0x08
            latchList.Add(FeldsparCrfsData);            //0x08
            latchList.Add(FeldsparCrfsWrite);           //0x04
            latchList.Add(FeldsparFadeFilter);          //0x10
            latchList.Add(FeldsparBlockRam);            //0x30
            latchList.Add(FeldsparFieldParameters);     //0x08
            latchList.Add(FeldsparFieldLength);         //0x30
            latchList.Add(FeldsparFieldStartAddress);   //0x20
            latchList.Add(FeldsparSequenceList);        //0x20
            latchList.Add(FeldsparSequenceRepeats);     //0x20
            latchList.Add(FeldsparSymbolMap);           //0x30
            latchList.Finish();

            // With simulated hardware no session is opened, and DevicePort gets no handle and no
            // latch list.
            if (false == SimulatedHardware)
            {
                NativeWrapper.IOSession theSession = new NativeWrapper.IOSession(DeviceName, Suffix);
                DevicePort.SetDeviceHandle(theSession);
                DevicePort.SetLatchList(latchList);

                // Don't need to do this, but it makes Source faster to instantiate
                DevicePort.SetDeviceInfo(HwMgr.HardwareManager.Instance.GetPciDeviceExtension(DeviceName, Suffix) as HwMgr.Devices.NonTransparentBridgeDevice);
            }
            // The as cast yields null if the named device is not a CrfsSerialDevice; Init and
            // Shutdown both use this reference.
            m_SerialIlbDevice = HwMgr.HardwareManager.Instance.GetPciDeviceExtension("FeldsparSRCCDigitalSerialBus", Suffix) as HwMgr.Devices.CrfsSerialDevice;
        }
        /// <summary>
        /// Base initialisation runs first, then the Source API is built on the DevicePort that Bind
        /// prepared.
        /// </summary>
        public override void Init()
        {
            base.Init();
            InstantiateSourceApi();
        }
        /// <summary>
        /// Clears the serial device's copy of the mutex handle before releasing the reference added
        /// in InstantiateSourceApi, so the device is not left holding a handle whose extra
        /// reference has already been dropped.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            m_SerialIlbDevice.SetLockHandle(System.IntPtr.Zero);
            m_SourceApi.TxFpga.SerialBus.Mutex.SafeWaitHandle.DangerousRelease();
        }
        /// <summary>
        /// Changes the flag while holding the named mutex, so a status, error or event dump already
        /// in progress finishes its register reads before the mode changes.
        /// </summary>
        public void SetControlStreamMode(bool mode)
        {
            LockControlStreamMode();
            try
            {
                SourceApi.ControlStream.Enabled = mode;
            }
            finally
            {
                UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// Reads the flag without taking the lock; a caller that needs the value to stay fixed must
        /// hold LockControlStreamMode, as the dump methods do.
        /// </summary>
        public bool GetCurrentControlStreamMode()
        {
            return SourceApi.ControlStream.Enabled;
        }
        /// <summary>
        /// Blocks until the named mutex is free. Each call must be paired with
        /// UnlockControlStreamMode on the same thread, because only the owning thread can release a
        /// mutex. The mutex is re-entrant, so a thread that holds it may call SetControlStreamMode,
        /// but it must unlock once for each lock.
        /// </summary>
        public void LockControlStreamMode()
        {
            m_ControlStreamModeLock.WaitOne();
        }
        public void UnlockControlStreamMode()
        {
            m_ControlStreamModeLock.ReleaseMutex();
        }
        /// <summary>
        /// Refreshes the registers from hardware and returns one "Name : value" line per TxFpga
        /// status bit. While control-stream mode is on it returns an empty string and does not
        /// touch the hardware.
        /// </summary>
        public string StatusString()
        {
            StringBuilder statusString = new StringBuilder();
            try
            {
                LockControlStreamMode();
                // Register reads are skipped while the control stream is enabled, and the held
                // lock stops the mode from being switched on partway through the dump.
                if (false == GetCurrentControlStreamMode())
                {
                    SourceApi.TxFpga.UpdateFromHardware();
                    statusString.Append("FeldStat : " + SourceApi.TxFpga.Status.FeldStat.ToString() + "\n");
                    statusString.Append("Stall : " + SourceApi.TxFpga.Status.Stall.ToString() + "\n");
                    statusString.Append("Timer : " + SourceApi.TxFpga.Status.Timer.ToString() + "\n");
                    statusString.Append("CrfsDone : " + SourceApi.TxFpga.Status.CrfsDone.ToString() + "\n");
                    statusString.Append("CrfsRfd : " + SourceApi.TxFpga.Status.CrfsRfd.ToString() + "\n");
                    statusString.Append("Arm : " + SourceApi.TxFpga.Status.Arm.ToString() + "\n");
                    statusString.Append("Pause : " + SourceApi.TxFpga.Status.Pause.ToString() + "\n");
                    statusString.Append("Stop : " + SourceApi.TxFpga.Status.Stop.ToString() + "\n");
                    statusString.Append("Sync : " + SourceApi.TxFpga.Status.Sync.ToString() + "\n");
                    statusString.Append("Idle : " + SourceApi.TxFpga.Status.Idle.ToString() + "\n");
                    statusString.Append("Run : " + SourceApi.TxFpga.Status.Run.ToString() + "\n");
                    statusString.Append("Trig : " + SourceApi.TxFpga.Status.Trig.ToString() + "\n");
                }
            }
            finally
            {
                // The release is in finally, so an exception from UpdateFromHardware or from
                // formatting does not leave other users blocked.
                UnlockControlStreamMode();
            }
            return statusString.ToString();
        }
        /// <summary>
        /// Same pattern as StatusString, applied to the TxFpga error bits; the result is empty
        /// while control-stream mode is on.
        /// </summary>
        public string ErrorString()
        {
            StringBuilder errorStr = new StringBuilder();
            try
            {
                LockControlStreamMode();
                if (false == GetCurrentControlStreamMode())
                {
                    SourceApi.TxFpga.UpdateFromHardware();
                    errorStr.Append("SlugErr : " + SourceApi.TxFpga.Error.SlugErr.ToString() + "\n");
                    errorStr.Append("DspDrop : " + SourceApi.TxFpga.Error.DspDrop.ToString() + "\n");
                    errorStr.Append("FadeDrop : " + SourceApi.TxFpga.Error.FadeDrop.ToString() + "\n");
                    errorStr.Append("FadeOvld : " + SourceApi.TxFpga.Error.FadeOvld.ToString() + "\n");
                    errorStr.Append("FeldPll : " + SourceApi.TxFpga.Error.FeldPll.ToString() + "\n");
                    errorStr.Append("FeldDcm : " + SourceApi.TxFpga.Error.FeldDcm.ToString() + "\n");
                    errorStr.Append("FeldInPll : " + SourceApi.TxFpga.Error.FeldInPll.ToString() + "\n");
                    errorStr.Append("MrkErr : " + SourceApi.TxFpga.Error.MrkErr.ToString() + "\n");
                    errorStr.Append("DacDrop : " + SourceApi.TxFpga.Error.DacDrop.ToString() + "\n");
                    errorStr.Append("DacOvld : " + SourceApi.TxFpga.Error.DacOvld.ToString() + "\n");
                    errorStr.Append("IlbErr : " + SourceApi.TxFpga.Error.IlbErr.ToString() + "\n");
                }
            }
            finally
            {
                UnlockControlStreamMode();
            }
            return errorStr.ToString();
        }
        /// <summary>
        /// Same pattern applied to the TxFpga event bits; the last four lines are labelled Dma3 to
        /// Dma0 and come from the DmaNDone fields.
        /// </summary>
        public string EventString()
        {
            StringBuilder eventStr = new StringBuilder();
            try
            {
                LockControlStreamMode();
                if (false == GetCurrentControlStreamMode())
                {
                    SourceApi.TxFpga.UpdateFromHardware();
                    eventStr.Append("Error : " + SourceApi.TxFpga.Event.Error.ToString() + "\n");
                    eventStr.Append("SlugSrq : " + SourceApi.TxFpga.Event.SlugSrq.ToString() + "\n");
                    eventStr.Append("CrfsDone : " + SourceApi.TxFpga.Event.CrfsDone.ToString() + "\n");
                    eventStr.Append("CrfsEvent : " + SourceApi.TxFpga.Event.CrfsEvent.ToString() + "\n");
                    eventStr.Append("FeldStat : " + SourceApi.TxFpga.Event.FeldStat.ToString() + "\n");
                    eventStr.Append("Stall : " + SourceApi.TxFpga.Event.Stall.ToString() + "\n");
                    eventStr.Append("Timer : " + SourceApi.TxFpga.Event.Timer.ToString() + "\n");
                    eventStr.Append("User1 : " + SourceApi.TxFpga.Event.User1.ToString() + "\n");
                    eventStr.Append("User0 : " + SourceApi.TxFpga.Event.User0.ToString() + "\n");
                    eventStr.Append("Arm : " + SourceApi.TxFpga.Event.Arm.ToString() + "\n");
                    eventStr.Append("Pause : " + SourceApi.TxFpga.Event.Pause.ToString() + "\n");
                    eventStr.Append("Stop : " + SourceApi.TxFpga.Event.Stop.ToString() + "\n");
                    eventStr.Append("Sync : " + SourceApi.TxFpga.Event.Sync.ToString() + "\n");
                    eventStr.Append("Idle : " + SourceApi.TxFpga.Event.Idle.ToString() + "\n");
                    eventStr.Append("Run : " + SourceApi.TxFpga.Event.Run.ToString() + "\n");
                    eventStr.Append("Trig : " + SourceApi.TxFpga.Event.Trig.ToString() + "\n");
                    eventStr.Append("Dma3 : " + SourceApi.TxFpga.Event.Dma3Done.ToString() + "\n");
                    eventStr.Append("Dma2 : " + SourceApi.TxFpga.Event.Dma2Done.ToString() + "\n");
                    eventStr.Append("Dma1 : " + SourceApi.TxFpga.Event.Dma1Done.ToString() + "\n");
                    eventStr.Append("Dma0 : " + SourceApi.TxFpga.Event.Dma0Done.ToString() + "\n");
                }
            }
            finally
            {
                UnlockControlStreamMode();
            }
            return eventStr.ToString();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// The order matters. DevicePort is switched to source mode before the Source object is
        /// built on it. TxFpga is initialised before the PLL lock check and before SlugBus and
        /// IQDac are cached.
        /// </summary>
        private void InstantiateSourceApi()
        {
            DevicePort.ConfigureForSource();
            m_SourceApi = new Btcs.Source(DevicePort, Btcs.HardwareType.PEGASUS);
            m_SourceApi.TxFpga.Initialize();
            // A PLL that failed to lock is only logged as a warning, and initialisation continues.
            if (m_pllLockStatus.AnyUnlocked)
            {
                insertError(ReportEnumType.WARNING_LOG, "One of the Source PLLs failed to lock");
            }
            m_SlugILB = m_SourceApi.TxFpga.SlugBus;
            m_IQDac = m_SourceApi.TxFpga.IQDac;

            // Shares the serial bus mutex with the serial ILB device through its raw OS handle.
            // DangerousAddRef stops the SafeWaitHandle from closing the handle while the device
            // holds it; the matching DangerousRelease is in Shutdown.
            System.Threading.Mutex theMutex = m_SourceApi.TxFpga.SerialBus.Mutex;
            bool lockTaken = false;
            theMutex.SafeWaitHandle.DangerousAddRef(ref lockTaken);
            System.IntPtr theIntPtr = theMutex.SafeWaitHandle.DangerousGetHandle();
            m_SerialIlbDevice.SetLockHandle(theIntPtr);

            // Can't read out fast enough to 1 MHz or 50 MHz input clock
            // 312 kHz is maximum
            m_SlugILB.ReadRate = Btcs.BaudRate.RATE_312500;
            // 10 MHz or 50 MHz output clock
            m_SlugILB.WriteRate = (Btcs.BaudRate)DefaultBridgeBaudRate;
        }
        #endregion
    }
}
