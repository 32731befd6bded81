using System;
using System.Diagnostics;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace  HADS
{
    /// <summary>
    /// Switch control for the RF input/output board. The 4-bit switch word holds the receiver route
    /// in bits 3..2 and the source route in bits 1..0. All reads and writes go to the RFIORF block
    /// when it was found at Bind, otherwise to this object's own latches.
    /// </summary>
    public class RFIOControl : LogicalMeasHW
    {
        public RFIOControl()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RFIOControl object");
        }

        /// <summary>
        /// Both hop RAM enable groups: receiver bits 0xC together with source bits 0x3.
        /// </summary>
        private const uint mc_HopRamAllEnable = 0x0000000F;
        /// <summary>
        /// Enable bits for the source (output) half of the hop RAM; they match bits 1..0 of the
        /// switch word.
        /// </summary>
        private const uint mc_HopRamSourceEnable = 0x00000003;
        /// <summary>
        /// Enable bits for the receiver (input) half of the hop RAM; they match bits 3..2 of the
        /// switch word.
        /// </summary>
        private const uint mc_HopRamReceiverEnable = 0x0000000C;
        /// <summary>
        /// Nominal gain of the RF input port in dB. GetNominalInputPortGainInDB subtracts
        /// DefaultRfioGain from it.
        /// </summary>
        private const double mc_NominalRfInGain = -6.0;

      public Latch m_RfioCSwitchCtrlLatch;
      public Latch m_RfioCSdaOutLatch;
      public Latch m_RfioCSclOutLatch;
      public Latch m_RfioCSdaInLatch;
      public Latch m_RfioCSclInLatch;
      public Latch m_RfioCCdcRdyLatch;
        
        // This variable describles the nominal RFIO attenuation being used in the test
        // system being used. This variable without any correction can be used by the measurements 
        // to determine the amount of attenuation inserted between the EXT  port for CW measurements.
        // The amount of setability in RFIO attenuation can be positive or negative, hence the double
        // type.

      public double DefaultRfioGain = 0.0;
        


        // This class member is used to store hardware statistics.

      protected HardwareStatistics m_hardwareStatistics;

        // This class member used to provide the ability for the device to be controlled by the new RFIORF
        // register block.  When this variable is non-null then all the functions in this class will
        // refer to the new device driver, and not the old HW objects.

      private RFIORF m_RFIORF = null;


      // Current Source Path Out

      public CRFSourceRFIO CurrentSourcePathOut
      {
          get
          {
              // Stays CRFSourceRFIOError when the low two bits do not match any of the cases
              // below.
              CRFSourceRFIO currentSourcePathOut = CRFSourceRFIO.CRFSourceRFIOError;
              // The low two bits are the source route. Values 1 and 3 both mean RFIO1, so 0x7 and
              // 0x5 decode alike.
              switch (RfioSwitchCtrl & 0x03)
              {
                  // Because the value is already masked to 0..3, only the low two bits of these
                  // constants matter here.
                  case RfioPathEnum.RfioPathInRfInOutRfio1:
                      currentSourcePathOut = CRFSourceRFIO.CRFSourceRFIO3;
                      break;
                  case RfioPathEnum.RfioPathInRfInOutRfOutN:
                  case RfioPathEnum.RfioPathInRfInOutRfOutN1:
                      currentSourcePathOut = CRFSourceRFIO.CRFSourceRFIO1;
                      break;
                  case RfioPathEnum.RfioPathInRfInOutRfio2N:
                      currentSourcePathOut = CRFSourceRFIO.CRFSourceRFIO2;
                      break;
              }
              return currentSourcePathOut;
          }
      }

        // Current Receiver Path In

      public SignalInput CurrentReceiverPathIn
      {
          get
          {
              // Default receiver input, used when the upper bits match no case.
              SignalInput currentReceiverPathIn = SignalInput.SignalInput2;

              // Shifting right by 2 keeps the receiver route. Each case constant divided by 4
              // gives the same two bits, so for example 0x0C / 4 = 3 selects SignalInput3.
              switch (RfioSwitchCtrl >> 2)
              {
                  // 0x00 / 4 and 0x04 / 4 give routes 0 and 1, and both are reported as
                  // SignalInput2.
                  case RfioPathEnum.RfioPathInRfInOutRfio1 / 4:
                  case RfioPathEnum.RfioPathInRfInOutRfio1N / 4:
                      currentReceiverPathIn = SignalInput.SignalInput2;
                      break;
                  // Route 2 is written for SignalInput4 by SetupAnaRfPathIn (0x0A / 4 = 2), so the
                  // read and write sides match.
                  case RfioPathEnum.RfioPathInRfio2OutRfio1 / 4:
                      currentReceiverPathIn = SignalInput.SignalInput4;
                      break;
                  case RfioPathEnum.RfioPathInRfio1OutRfio1 / 4:
                      currentReceiverPathIn = SignalInput.SignalInput3;
                      break;
              }

              return currentReceiverPathIn;
          }
      }

      /// <summary>
      /// Returns DefaultRfioGain without any correction applied.
      /// </summary>
      public double NominalRfioGainIndB
      {
          get { return DefaultRfioGain; }
      }

      public uint RfioSwitchCtrl
      {
          get
          {
              // A non-null RFIORF found at Bind takes priority over the local latch.
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfSwitchCtrl;
              }
              return (uint)this.m_RfioCSwitchCtrlLatch.Value;
          }
          set
          {
              if (m_RFIORF != null)
              {
                  this.m_RFIORF.RfioRfSwitchCtrl = value;
              }
              else
              {
                  this.m_RfioCSwitchCtrlLatch.Set(value);
              }
          }
      }

      public uint RfioSdaOut
      {
          get
          {
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfSdaOut;
              }
              return (uint)this.m_RfioCSdaOutLatch.Value;
          }
          set
          {
              if (m_RFIORF != null)
              {
                  this.m_RFIORF.RfioRfSdaOut = value;
              }
              else
              {
                  this.m_RfioCSdaOutLatch.Set(value);
              }
          }
      }

      public uint RfioSclOut
      {
          get
          {
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfSclOut;
              }
              return (uint)this.m_RfioCSclOutLatch.Value;
          }
          set
          {
              if (m_RFIORF != null)
              {
                  this.m_RFIORF.RfioRfSclOut = value;
              }
              else
              {
                  this.m_RfioCSclOutLatch.Set(value);
              }
          }
      }

      public uint RfioSdaIn
      {
          get
          {
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfSdaIn;
              }
              return (uint)this.m_RfioCSdaInLatch.Value;
          }
      }

      public uint RfioSclIn
      {
          get
          {
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfSclIn;
              }
              return (uint)this.m_RfioCSclInLatch.Value;
          }
      }

      public uint RfioCdcRdy
      {
          get
          {
              if (m_RFIORF != null)
              {
                  return this.m_RFIORF.RfioRfCdcRdy;
              }
              return (uint)this.m_RfioCCdcRdyLatch.Value;
          }
      }

        /// <summary>
        /// Switch words as 4-bit values: the high two bits (value / 4) are the input route and the
        /// low two bits (value % 4) are the output route. Several names share the same bit halves.
        /// </summary>
        public static class RfioPathEnum
        {
            public const uint RfioPathInRfInOutRfio1 = 0x00;
            public const uint RfioPathInRfInOutRfOutN = 0x01;
            public const uint RfioPathInRfInOutRfio2N = 0x02;
            public const uint RfioPathInRfInOutRfOutN1 = 0x03;
            public const uint RfioPathInRfInOutRfio1N = 0x04;
            public const uint RfioPathInRfInOutRfOutN2 = 0x05;
            public const uint RfioPathInRfInOutRfio2 = 0x06;
            public const uint RfioPathInRfInOutRfOut = 0x07;
            public const uint RfioPathInRfio2OutRfio1 = 0x08;
            public const uint RfioPathInRfio2OutRfOut = 0x09;
            public const uint RfioPathInRfio2OutRfio2 = 0x0A;
            public const uint RfioPathInRfio2OutRfOutN = 0x0B;
            public const uint RfioPathInRfio1OutRfio1 = 0x0C;
            public const uint RfioPathInRfio1OutRfOutN = 0x0D;
            public const uint RfioPathInRfio1OutRfio2 = 0x0E;
            public const uint RfioPathInRfio1OutRfOut = 0x0F;
        }

        /// <summary>
        /// Bind this object with hardware manager
        /// </summary>
        /// <param name="hwMgr">reference to hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            this.m_RfioCSwitchCtrlLatch.Bind(hwMgr);
            this.m_RfioCSdaOutLatch.Bind(hwMgr);
            this.m_RfioCSclOutLatch.Bind(hwMgr);
            this.m_RfioCSdaInLatch.Bind(hwMgr);
            this.m_RfioCSclInLatch.Bind(hwMgr);
            this.m_RfioCCdcRdyLatch.Bind(hwMgr);
            // Stays null when the hardware manager returns no RFIORF. The hop RAM methods below
            // then dereference it without checking.
            this.m_RFIORF = hwMgr.GetHardware("RFIORF") as RFIORF;
        }

        /// <summary>
        /// Initialize this object.
        /// This function overrides the virtual function in "LogicalMeasHW" class.  
        /// If you want to initialize some member variable, you can do it here.
        /// </summary>
        public override void Init()
        {
        }

    /// <summary>
    /// Reset RFIO memory buffer pointers.
    /// </summary>
    public void Reset()
    {
      // The reset strobe is only issued while some hop RAM enable bit is set.
      if (m_RFIORF != null && m_RFIORF.RfioHopRamEnableMask != 0)
      {
        this.m_RFIORF.RfioHopRamResetStrobe = 1;
      }
    }


    /// <summary>
    /// Setup the input path of RFIO board.
    /// </summary>
    /// <param name="AnaRfPathIn">The setting for input path.</param>
    public void SetupAnaRfPathIn(SignalInput AnaRfPathIn)
    {
      uint RfioSetting = 0;
      uint newInputRouting = 0;
      uint currentRfioValue = 0;

      // The current word is read first so that the source bits can be kept.
      currentRfioValue = RfioSwitchCtrl;

      switch (AnaRfPathIn)
      {
        case SignalInput.SignalInput2: newInputRouting = RfioPathEnum.RfioPathInRfInOutRfio1 / 4; break;
        case SignalInput.SignalInput3: newInputRouting = RfioPathEnum.RfioPathInRfio1OutRfio1 / 4; break;
        case SignalInput.SignalInput4: newInputRouting = RfioPathEnum.RfioPathInRfio2OutRfio2 / 4; break;
        default: newInputRouting = RfioPathEnum.RfioPathInRfInOutRfio1 / 4; break;
      }

      // The source bits 1..0 are kept and only bits 3..2 are replaced. For example, current 0x7
      // with SignalInput3 (route 3) gives 3 + 12 = 0xF.
      RfioSetting = (currentRfioValue & 0x03) + (newInputRouting << 2);
      SetRfioPath(RfioSetting);
    }

    

    /// <summary>
    /// Setup the source path of RFIO board.
    /// </summary>
    /// <param name="SrcRfPathOut">The setting for source path.</param>
    public void SetupSrcRfPathOut(CRFSourceRFIO SrcRfPathOut)
    {
        uint RfioSetting = 0;
        uint newOutputRouting = 0;
        uint currentRfioValue = 0;

        currentRfioValue = RfioSwitchCtrl;

        switch (SrcRfPathOut)
        {
            case CRFSourceRFIO.CRFSourceRFIO1: newOutputRouting = RfioPathEnum.RfioPathInRfInOutRfOutN % 4; break;
            case CRFSourceRFIO.CRFSourceRFIO3: newOutputRouting = RfioPathEnum.RfioPathInRfInOutRfio1 % 4; break;
            case CRFSourceRFIO.CRFSourceRFIO2: newOutputRouting = RfioPathEnum.RfioPathInRfInOutRfio2N % 4; break;
            default: newOutputRouting = RfioPathEnum.RfioPathInRfInOutRfOutN % 4; break;
        }

        // Shifting right then left by 2 clears the low bits and keeps the receiver route. For
        // example, current 0xE with RFIO1 gives 0xC + 1 = 0xD, which ComputeRfioSetting maps to
        // 0xF.
        RfioSetting = (currentRfioValue >> 2 << 2) + newOutputRouting;

        SetRfioPath(RfioSetting);
    }

        /// <summary>
        /// Setup the sequence table for sequenced input/output of RF IO board.
        /// </summary>
        /// <param name="sequencedInput">The flag indicates whether sequence RFIO input or not.</param>
        /// <param name="inputs">The sequence table of input.</param>
        /// <param name="sequencedOutput">The flag indicates whether sequence RFIO output or not.</param>
        /// <param name="outputs">The sequence table of output.</param>
        public void SetupRfioSequence(bool sequencedInput, SignalInput[] inputs, bool sequencedOutput, CRFSourceRFIO[] outputs)
        {
            // Starts at Int32.MaxValue so that Math.Min picks the output length when only outputs
            // are sequenced.
            int numberOfLines = Int32.MaxValue;
            uint hopRamProgMask = 0;
            // Determine how many hop RAM points are to be programmed
            if (sequencedInput)
            {
                if (inputs != null)
                {
                    numberOfLines = inputs.Length;
                    hopRamProgMask = mc_HopRamReceiverEnable;
                }
                else
                {
                    // A null table turns off sequencing for that side instead of throwing.
                    sequencedInput = false;
                }
            }

            if (sequencedOutput)
            {
                if (outputs != null)
                {
                    // When both sides are sequenced, only the shorter table's length is
                    // programmed.
                    numberOfLines = Math.Min(outputs.Length, numberOfLines);
                    hopRamProgMask |= mc_HopRamSourceEnable;
                }
                else
                {
                    sequencedOutput = false;
                }
            }


            // Setup the Hop RAM
            uint bitPattern = 0;
            // Rows are written starting at the current start address, which RFIORF.Init sets to 0.
            uint hopRamStartAddress = this.m_RFIORF.RfioHopRamStartAddress;

            // When neither side is sequenced, nothing is written and the enable mask is left as it
            // was.
            if (sequencedInput || sequencedOutput)
            {
                this.m_RFIORF.RfioHopRamEnableMask = hopRamProgMask;
                // An empty table gives zero rows, and the stop address then equals the start
                // address.
                for (int lineIndex = 0; lineIndex < numberOfLines; lineIndex++)
                {
                    // Set the default reset position
                    SignalInput inpuInstatement = CurrentReceiverPathIn;
                    CRFSourceRFIO outputRFIOstatement = CurrentSourcePathOut;

                    if (sequencedInput)
                    { inpuInstatement = inputs[lineIndex]; }
                    if (sequencedOutput)
                    { outputRFIOstatement = outputs[lineIndex]; }

                    bitPattern = ComputeRfioSetting(inpuInstatement, outputRFIOstatement);

                    WriteToHopRam(bitPattern, (uint)(lineIndex + hopRamStartAddress));
                }
                // The stop address is one past the last written row. For example, start 0 with 3
                // rows gives stop 3.
                this.m_RFIORF.RfioHopRamStopAddress = (uint)(hopRamStartAddress + numberOfLines);
            }

        }

    /// <summary>
    /// Disable the sequence for RFIO control.
    /// </summary>
    public void DisableSequencing()
    {
      // Clearing the mask before the addresses matches the order SetRfioPath relies on.
      if (m_RFIORF != null)
      {
        this.m_RFIORF.RfioHopRamEnableMask = 0;
        this.m_RFIORF.RfioHopRamStartAddress = 0;
        this.m_RFIORF.RfioHopRamStopAddress = 0;
      }
    }


        ///<summary>
        /// Get nominal input port gain in dB.This method is used to represent the gain is affected by port, 
        /// without considering the frequency band
        ///</summary>
        public double GetNominalInputPortGainInDB(SignalInput signalInput)
        {
            double gainInDB = 0.0;

            // Only SignalInput2 gets a nominal gain; every other input returns 0 dB.
            if (signalInput == SignalInput.SignalInput2)
            {
                // For example, with DefaultRfioGain 0 this gives -6 dB, and with 2 it gives -8 dB.
                gainInDB = mc_NominalRfInGain - NominalRfioGainIndB;
            }

            return gainInDB;
        }




        /// <summary>
        /// Set the RFIO hardware to use the given path.  This method is responsible for overwriting
        /// any paths set by the sequencing operation.
        /// </summary>
        /// <param name="RfioSetting">Set Rfio Setting</param>
        private void SetRfioPath(uint RfioSetting)
        {
            // Sequencing must be disabled before the direct write, otherwise the hop RAM would
            // keep overriding this path.
            if (m_RFIORF != null)
            {
                this.m_RFIORF.RfioHopRamEnableMask = 0;
            }
            RfioSwitchCtrl = ComputeRfioSetting(RfioSetting);
        }

        /// <summary>
        /// Compute appropriate RFIO (as opposed to IF) bit pattern
        /// to write to Hop Ram as a function of desired source and
        /// receiver paths
        /// </summary>
        /// <param name="receiverInput">set receiver input</param>
        /// <param name="sourceOutput">set source output</param>
        /// <returns>RFIO setting</returns>
        private uint ComputeRfioSetting(SignalInput receiverInput, CRFSourceRFIO sourceOutput)
        {
            uint receiverRoute = 0;
            uint sourceRoute = 0;

            // Determine receiver route
            switch (receiverInput)
            {
                case SignalInput.SignalInput2: receiverRoute = RfioPathEnum.RfioPathInRfInOutRfio1 / 4; break;
                case SignalInput.SignalInput3: receiverRoute = RfioPathEnum.RfioPathInRfio1OutRfio1 / 4; break;
                case SignalInput.SignalInput4: receiverRoute = RfioPathEnum.RfioPathInRfio2OutRfio2 / 4; break;
                // Unknown inputs fall back to SignalInput2's route 0.
                default: receiverRoute = RfioPathEnum.RfioPathInRfInOutRfio1 / 4; break;
            }

            // Determine source route
            switch (sourceOutput)
            {
                case CRFSourceRFIO.CRFSourceRFIO1: sourceRoute = RfioPathEnum.RfioPathInRfInOutRfOutN % 4; break;
                case CRFSourceRFIO.CRFSourceRFIO3: sourceRoute = RfioPathEnum.RfioPathInRfInOutRfio1 % 4; break;
                case CRFSourceRFIO.CRFSourceRFIO2: sourceRoute = RfioPathEnum.RfioPathInRfInOutRfio2N % 4; break;
                // The source default here is route 0 (RFIO3), while SetupSrcRfPathOut defaults to
                // route 1 (RFIO1).
                default: sourceRoute = RfioPathEnum.RfioPathInRfInOutRfio1 % 4; break;
            }

            // The combined word still passes through the remap below.
            return ComputeRfioSetting((receiverRoute << 2) + sourceRoute);
        }
			
    /// <summary>
    /// Compute the RFIO settings on base of input
    /// </summary>
    /// <param name="RfioSetting">The requested setting</param>
    /// <returns>The exact RFIO setting</returns>
    private uint ComputeRfioSetting(uint RfioSetting)
    {
      uint newRfioSetting = RfioSetting;

      switch (RfioSetting)
      {
        case 1:
          newRfioSetting = 7;
          break;
        case 2:
          newRfioSetting = 6;
          break;
        case 3:
          newRfioSetting = 7;
          break;
        case 4:
          newRfioSetting = 0;
          break;
        case 5:
          newRfioSetting = 7;
          break;
        case 11:
          newRfioSetting = 9;
          break;
        case 13:
          newRfioSetting = mc_HopRamAllEnable;
          break;
        default:
          // Do Nothing
          break;
      }

      return newRfioSetting;
    }

    /// <summary>
    /// Write to used RFIO hopping RAM
    /// </summary>
    /// <param name="bitPattern">The bit pattern to program</param>
    /// <param name="address"> memory address to program</param>
    private void WriteToHopRam(uint bitPattern, uint address)
    {

      // The address must be latched before the data write that stores the row.
      this.m_RFIORF.RfioHopRamAddress = address;
      this.m_RFIORF.RfioHopRamWriteSwitchControlAll = bitPattern;

    }
  }
}
