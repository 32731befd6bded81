/////////////////////////////////////////////////////////////////////////////
//  FILE:   ToronadoAdcSystem.cs
//
//  PURPOSE:
//      Concrete class of ToronadoAdcSystem which implements all methods
//      of the base class.
/////////////////////////////////////////////////////////////////////////////

using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
  /// <summary>
  /// Tracks whether the SNS is connected through the SRQn status bits, and chooses JTAG or
  /// base-class assembly update.
  /// </summary>
  public class ToronadoAdcSystem : AdcSystem
  {
    protected enum ProgSupport
    {
      /// <summary>
      /// Both values are compared against version readings in IsProgramable and are not dates or
      /// masks.
      /// </summary>
      FirstJTAGcapableCpld = 2, // Control Code version 2 was the first to support JTAG.
      FirstProgramableVersion = 13075 // May 06.  Control Code version 2.
    }

    private enum CalFileNumbers
    {
      FaultDetectiveFileNum = 501
    }

    public Latch InterruptsStatusLatch;
    public Latch InterruptsEnableLatch;
    public Latch InterruptsClearLatch;
    public Latch ml_ILBctrlVersion;
    public EepromLatch ml_FaultDetLatch;
    public EepromLatch ml_JTAGioPort;

    private ILBControl        m_BusCtrl;
    private EventHandler      m_EventHandler;
    private ToronadoDigitalIf m_ToronadoDigitalIf;

    private const double m_CrossBw = 1e6;

    public ToronadoAdcSystem()
    {
      m_BusCtrl = null;
      m_EventHandler = null;
      m_ToronadoDigitalIf = null;
    }

    #region Overridden methods

    public override ushort ControlCodeVersion
    {
      get
      {
        ushort controlCodeVersion = 0;
        // An unbound version latch reads as 0, which makes IsProgramable false.
        if (ml_ILBctrlVersion.Bound)
        {
          ml_ILBctrlVersion.Get(ref controlCodeVersion);
        }
        return controlCodeVersion;
      }
    }

    public override ushort ProgramableControlCode
    {
      get
      {
        ushort versionNumber = 0;
        if (m_ToronadoDigitalIf != null)
        {
          versionNumber = m_ToronadoDigitalIf.ControlCodeVersion;
        }
        return versionNumber;
      }
    }

    /// <summary>
    /// Attach this object with the VXA system.
    /// </summary>
    /// <param name="hwMgr">VXA Instrument Firmware.</param>
    public override void Bind(HardwareManager hwMgr)
    {
      InterruptsStatusLatch.Bind(hwMgr);
      InterruptsEnableLatch.Bind(hwMgr);
      InterruptsClearLatch.Bind(hwMgr);

      ml_ILBctrlVersion.Bind(hwMgr);
      ml_FaultDetLatch.Bind(hwMgr);
      ml_JTAGioPort.Bind(hwMgr);

      // Now bind our event so we get called when the SRQn (SNS connected) changes.
      m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

      if (m_BusCtrl != null)
      {
        // Register event handler for SRQn
        m_BusCtrl.SRQnInterrupt += 
          m_EventHandler = new EventHandler(StatusInterrupt);
      }

      m_ToronadoDigitalIf = 
        (m_BusCtrl != null) ? (ToronadoDigitalIf) hwMgr.GetHardware("ToronadoDigitalIf", m_BusCtrl.Suffix) : null; 
    }

    /// <summary>
    /// Initialize this object once the VXA system is ready.
    /// </summary>
    public override void Init()
    {
      ushort status = 0;

      // Loop until we get a valid answer, or we timeout
      Agilent.Physics.Timing.DelayTimer delay = 
        new Agilent.Physics.Timing.DelayTimer(0.5);   // 0.5 second timeout
      // Loops until exactly one of status bits 0x02 and 0x04 is set. Neither or both means the
      // board has not settled.
      while ((status & 0x06) == 0 ||
             (status & 0x06) == 0x06)  // probably not connected yet
      {
        // On the 0.5 s timeout, status is forced to 0, so the invalid-status branch below throws.
        if (delay.DelayDone())
        {
          status = 0;
          break;
        }
        // D5 of the latch reports the status of the SNSconnected.
        // The decision is made by looking for bits 2 & 3 in the upper byte
        // of the bus_B status.
        InterruptsStatusLatch.Get(ref status);
        // Clean up old interrupts so we can be certain of new ones, 
        // note we're not setting A13 (the Clear All On Read flag) here
        // since we want to get a nice clean read.
        InterruptsEnableLatch.Set((ushort)0);  // Disabled
        // Writes back the bits just read to clear those pending interrupts before reading again.
        InterruptsClearLatch.Set(status);
        // now check interrupt latch to see what assembly is connected to Roof 
        InterruptsStatusLatch.Get(ref status); 
      }
      // default
      if ((status & 0x02) != 0)
      {
        // we are connected to Sapphire
        m_SNSConnected = true;
        // While connected, only the disconnect bit 0x04 is watched. The disconnected branch
        // watches 0x02. Each state arms the interrupt for the opposite transition.
        m_SRQnMask = 0x04;
        m_StatusReporter.SetSNSConnected();
      }
      else if ((status & 0x04) != 0)
      {
        // as we default to not-connected
        m_SNSConnected = false;
        m_SRQnMask = 0x02;
        m_StatusReporter.ClearSNSConnected();
      }
      else // got back some invalid status, probably sleeping
      {
        // A zero mask makes StatusInterrupt ignore all later interrupts.
        m_SRQnMask = 0;
        throw new Exception("ToronadoAdcSystem::Init(), Digital IF assembly status error");
      }
      // enable interrupts for either rooftop connected or disconnected, configure 
      //  clear when read flag (A13)
      InterruptsEnableLatch.Set((ushort)(m_SRQnMask | (ushort)0x01));
    }

    /// <summary>
    /// Shutdown this object once the VXA system is shutting down.
    /// </summary>
    public override void Shutdown()
    {
      // Disable interrupts from BUS_CIRCRON, 
      // that's the only interrupt handler we have.
      InterruptsEnableLatch.Set((ushort)0);

      // Unregister event handler.
      if (m_BusCtrl != null && m_EventHandler != null)
      {
        // Detaches the same delegate instance that Bind attached.
        m_BusCtrl.SRQnInterrupt -= m_EventHandler;
      }

      m_EventHandler = null;
    }

    /// <summary>
    /// Determines if the FPGA on this hardware is capable of being reprogrammed after it has left the factory.
    /// If it is, set up access to the JTAG port used for programming, which already exists at the hardware
    /// level.
    /// </summary>
    /// <returns>True if the device is programmable, false otherwise</returns>
    public override bool IsProgramable()
    {
      bool ret = false;
      if (m_BusCtrl != null)
      {
        // All four conditions must hold. A null bus controller always yields false.
        ret = (m_BusCtrl.JTAGcapable() && (ml_JTAGioPort.Bound) &&
               (ControlCodeVersion >= (int)ProgSupport.FirstJTAGcapableCpld) && 
               (ProgramableControlCode >= (int)ProgSupport.FirstProgramableVersion));
        // Control code version must be at least 2 and the programmable control code must be
        // at least as advanced as what added JTAG support.
      }
      return ret;
    }

    /// <summary>
    /// Overrides the base class implementation so that we can try to use JTAG
    /// to update the assembly.
    /// </summary>
    /// <param name="srcFile">Raw data file for updated assembly to download. </param>
    public override void UpdateAssembly(string srcFile)
    {
      // JTAG is used only when the board reports itself programmable. Otherwise the base class
      // performs the update.
      if (IsProgramable())
      {
        m_BusCtrl.AssemblyUpdate(srcFile, ml_JTAGioPort);
      }
      else
      {
        base.UpdateAssembly(srcFile);
      }
    }

    /// <summary>
    /// Is SNS connected to this?
    /// </summary>
    /// <returns>True for yes, false for no.</returns>
    public bool IsSNSConnected()
    {
      return m_SNSConnected;
    }

    /// <summary>
    /// This is called back when the B_INT line is asserted asynchronously.
    /// </summary>
    /// <param name="obj">Null.</param>
    /// <param name="ev">Null.</param>
    public override void StatusInterrupt(object obj, EventArgs ev)
    {
      // A zero mask means Init or the last SRQ hit an invalid status, so interrupts are ignored.
      if (m_SRQnMask != 0)
      {
        ushort srq = 0;

        // Get the status.
        InterruptsStatusLatch.Get(ref srq);

        // mask off the other non-SRQ interrupt sources. If the interrupt came from a
        // mask bit we do not want to send the interrupt.  
        if ((srq & 0x0001) != 0)
        {
          // disable while we handle
          InterruptsEnableLatch.Set((ushort)0);

          // handle real SRQ
          HandleSRQ(srq);
        }
      }
    }

    /// <summary>
    /// Debounces the line, then records the connection state and rearms the interrupt for the
    /// opposite transition.
    /// </summary>
    public virtual void HandleSRQ(ushort SRQstatus)
    {
      Agilent.Physics.Timing.DelayTimer timer = 
        new Agilent.Physics.Timing.DelayTimer(0.5);

      // Each state change restarts the 0.5 s timer. The loop exits only after the status holds
      // steady for 0.5 s, so a line that keeps toggling keeps the caller here.
      do
      {
        // D5 of the latch reports the status of the SNSconnected.
        // The decision is made by looking for bits 2 & 3 in the upper byte
        // of the bus_B status.
        InterruptsClearLatch.Set(SRQstatus);
        InterruptsStatusLatch.Get(ref SRQstatus);
        // Connected counts only when the status equals exactly 0x0002. Any extra set bit reads as
        // disconnected for debouncing.
        bool connected = (SRQstatus == 0x0002);
        if (m_PrevConnState != connected)
        {
          m_PrevConnState = connected;
          timer.SetDelay(0.5);
        }
        // Line is flakey if it changes faster than 2 hz.
        // Update bus if it has been stable for over 1 second,
        // and we're back in business.
      } while (timer.DelayDone() == false);

      // default
      if ((0x0002 & SRQstatus) != 0)
      {
        // really connected
        m_SNSConnected = true;
        m_SRQnMask = 0x0004;
        m_StatusReporter.SetSNSConnected();
      }
      else if ((0x0004 & SRQstatus) != 0)
      {
        // as we default to not-connected
        m_SNSConnected = false;
        m_SRQnMask = 0x0002;
        m_StatusReporter.ClearSNSConnected();
      }
      else // got back some invalid status, probably sleeping
      {
        // The interrupt stays disabled after this throw, because the enable latch was zeroed in
        // StatusInterrupt.
        m_SRQnMask = 0;
        throw new Exception("ToronadoAdcSystem::StatusInterrupt(), Digital IF assembly status error");
      }

      // re-enable interrupt
      InterruptsEnableLatch.Set(m_SRQnMask | 0x0001);
    }
    #endregion

    /// <summary>
    /// Handles writing the CalFector data for ADC Debug (fault condition handling)
    /// </summary>
    /// <param name="fileN">File number 501 expected for this type</param>
    /// <param name="file">raw cal file</param>
    public override void WriteCalFile(int fileN, BasicCalFile file)
    {
      // File 501 is the only file number handled. Any other number is only traced.
      if (((int)CalFileNumbers.FaultDetectiveFileNum) == fileN)
      {
        WriteFaultDetectiveData(file, ml_FaultDetLatch);
      }
      else
      {
        Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, String.Format("ToronadoAdcSystem::WriteCalFile: File number {0} not supported", fileN));
      }
    }

    /// <summary>
    /// Handles reading the CalFector data for ADC Debug (fault condition handling)
    /// </summary>
    /// <param name="fileN">File number 501 expected for this type</param>
    /// <param name="file">raw cal file</param>
    public override void ReadCalFile(int fileN, BasicCalFile file)
    {
      if (((int)CalFileNumbers.FaultDetectiveFileNum) == fileN)
      {
        ReadFaultDetectiveData(file, ml_FaultDetLatch);
      }
      else
      {
        Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, String.Format("ToronadoAdcSystem::ReadCalFile: File number {0} not supported", fileN));
      }
    }
  }
}
