/////////////////////////////////////////////////////////////////////////////
//	FILE:	 ToronadoAdcSystemRev1.cs
//
//	PURPOSE:
//	    concrete class of ToronadoAdcSystem which implements 
//      differences for Rev1.
/////////////////////////////////////////////////////////////////////////////

using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
  ///////////////////////
  /// TORONADO ADC 
  ///////////////////////

  public class ToronadoAdcSystemRev1 : ToronadoAdcSystem
  {
    /// <summary>
    /// Rev1 reads the connection state from a real-time latch rather than the interrupt status.
    /// </summary>
    public Latch ml_SNScontrol;
    public Latch RealTimeStatusLatch; 

    // in realtime status latch, the SNS Connected state is D0.
    const ushort RtSNSconnected = 0x0001;


    #region Overridden methods
    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);
      ml_SNScontrol.Bind(hwMgr);
      RealTimeStatusLatch.Bind(hwMgr);
    }

    /// <summary>
    /// Initialize this object once the VXA system is ready.
    /// </summary>
    public override void Init()
    {
      ushort status = 0;

      // clear interrupts to force new ones
      m_SRQnMask = 0;
      // Disables all interrupts before HandleSRQ rearms them, so stale ones cannot fire during
      // setup.
      InterruptsEnableLatch.Set(m_SRQnMask);

      // force new interrupts if we are connected
      InterruptsStatusLatch.Get(ref status);
      // Reuses the debounce path so startup and interrupts share the same state logic.
      HandleSRQ(status);

    }

    /// <summary>
    /// handles SRQ from digital IF.
    /// </summary>
    /// <param name="SRQstatus">status obtained with the SRQn</param>
    public override void HandleSRQ(ushort SRQstatus)
    {
      // On the bench it takes over 200ms for things to start working after powerup.
      Agilent.Physics.Timing.DelayTimer timer = 
        new Agilent.Physics.Timing.DelayTimer(0.5);

      do
      {
        // The real-time latch reflects the live line without clearing IRQs, so it can be polled
        // repeatedly.
        bool connected = SNSisConnected();
        if (m_PrevConnState != connected)
        {
          m_PrevConnState = connected;
          timer.SetDelay(0.5);
        }
      } while (timer.DelayDone() == false);

      // clear the handled interrupts
      InterruptsClearLatch.Set(SRQstatus);

      // default
      if (SNSisConnected())
      {
        m_SNSConnected = true;
        m_SRQnMask = 0x0004;
        m_StatusReporter.SetSNSConnected();
      }
      else 
      {
        // as we default to not-connected
        m_SNSConnected = false;
        m_SRQnMask = 0x0002;
        m_StatusReporter.ClearSNSConnected();
      }

      // re-enable interrupt
      if (m_SRQnMask != 0)
      {
        // Bit 0x01 is enabled together with the transition bit that StatusInterrupt requires.
        InterruptsEnableLatch.Set(m_SRQnMask | 0x0001);
      }
    }

    #endregion

    private bool SNSisConnected()
    {
      ushort statusRegister = 0;

      // this latch does not interfere with the IRQs
      RealTimeStatusLatch.Get(ref statusRegister);

      // Only D0 is tested. Every other bit of the register is ignored.
      return (statusRegister & RtSNSconnected) != 0x0000;
    }
  }
}
