/*
 * Drives a frequency reference board through hardware latches. Its properties turn timebase,
 * divider, PLL bandwidth and divide-mode choices into latch writes, and most of them read the
 * latches back. Init writes power-up latch values in a fixed order and then calls
 * SetTimebaseState, which disables interrupts, programs the divider and fractional-N sweep, and
 * computes the 100 MHz PLL loop-gain register twice around a lock wait before restoring the
 * caller's PLL settings. SetupInterruptRegister arms, for each status pair, the edge opposite to
 * the current real-time state, and HandleSRQ flips that choice on every event. Calibration-file
 * events update the tuning-curve validity flag, the coefficients and the DAC value, and set
 * m_NeedPllGainCalc so the next SetTimebaseState reprograms even when the source has not changed.
 */
using System;
using System.Text;
using System.Net;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.SignalDefs;
using Agilent.SAPhysics.HighLevelFunctions;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS
{
  /// <summary>
  /// Adds output, path, multiplier, divider, PPS, gain and divide-mode latches plus a tuning-curve
  /// EEPROM to the base reference, and replaces its timebase programming, loop-gain calculation,
  /// interrupt handling and calibration-file I/O.
  /// </summary>
  public class GenovaFrequencyReferencePlus : GenovaFrequencyReferencePerfP2
  {
    /// <summary>
    /// None of these latch fields is created in this class, yet Bind, Init and the properties
    /// dereference all of them, so each must be assigned before Bind is called.
    /// </summary>
    public Latch RefIntOutputEnableLatch;
    public Latch RefIntPathEnableLatch;
    public Latch TimebaseMultEnableLatch;
    public Latch TimebaseMultGainLatch;
    public Latch RefDividerPathEnableLatch;
    public Latch RefPpsSourceSelectLatch;
    public Latch RefPllGainZeroLatch;
    public Latch RefPllDiv6ModeLatch;
    public Latch RefPllDiv2ModeLatch;
    public EepromLatch RefTuningCurveEepromLatch;

    /// <summary>
    /// Written to ReferenceLOBiasPwrLatch to power the internal reference, and used as the starting
    /// value of the output-enable read in InternalRefEnabled.
    /// </summary>
    private const int IntRefPowerOnValue = 0;//ref freq control latch section

    private const int SelectInternalReferenceValue = 2;
    private const int SelectExternalReferenceValue = 1;

    /// <summary>
    /// Path latches use 2 for disabled and 1 for enabled. The same pair is also written to
    /// TimebaseRfPathLatch, RefIntOutputEnableLatch and RefDividerPathEnableLatch.
    /// </summary>
    private const int RefPathDisableValue = 2;
    private const int RefPathEnableValue = 1;

    /// <summary>
    /// The multiplier latch uses the opposite sense to the path latches: 2 turns it on and 1 turns
    /// it off.
    /// </summary>
    private const int TbMultEnableValue = 2;
    private const int TbMultDisableValue = 1;

    /// <summary>
    /// Gain-zero latch codes for the three loop bandwidths. Code 1 is never written, and the getter
    /// maps it, like any other unknown code, to the narrow bandwidth.
    /// </summary>
    private const int PllGainPoleNarrowValue = 0;
    private const int PllGainPoleMedValue = 2;
    private const int PllGainPoleWideValue = 3;

    private const double TimebaseDetectorVoltageScaling = 0.1637;

    /// <summary>
    /// Stays false until a RefPlusTuningCurveCoefficients change event reports exactly 1.0 at the
    /// validity index, so Init reports a calibration error until then on real hardware.
    /// </summary>
    private bool m_TuningCurveCoefficientsValid = false;
    /// <summary>
    /// Byte layout of the 51-byte tuning-curve EEPROM block: a validity byte at offset 10, then
    /// five 8-byte coefficients at offsets 11, 19, 27, 35 and 43. The last coefficient ends at byte
    /// 50, the final byte of the block.
    /// </summary>
    private const int TUNINGCURVEEEPROMBYTELEN = 51;
    private const int VALIDCOEFFSINDEX = 10;
    private const int COEFFICIENTAINDEX = 11;
    private const int COEFFICIENTBINDEX = 19;
    private const int COEFFICIENTCINDEX = 27;
    private const int COEFFICIENTDINDEX = 35;
    private const int COEFFICIENTEINDEX = 43;

    /// <summary>
    /// Selects which of the two PLL divide latches is set. Default clears both, and setting both at
    /// once is never written.
    /// </summary>
    protected enum PllDivMode
    {
      Default,
      Div2,
      Div6
    }

    /// <summary>
    /// Write-only. Writing true puts 2 (disabled) in the external path latch and false puts 1
    /// (enabled).
    /// </summary>
    public override bool DisableExternalReferencePath
    {
      set
      {
        if (value)
          this.DisableExtRefPath.Set(GenovaFrequencyReferencePlus.RefPathDisableValue);
        else
          this.DisableExtRefPath.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
      }
    }

    /// <summary>
    /// While auto-detect is on, the getter reports AutoSenseExternalReference whatever source was
    /// last programmed. Otherwise it returns the source most recently saved by SetTimebaseState.
    /// </summary>
    public override GenovaFrequencyReference.TimebaseSource TimebaseSelection
    {
      get
      {
        GenovaFrequencyReference.TimebaseSource source =
          GenovaFrequencyReference.TimebaseSource.InternalReference;

        if (m_AutoDetect)
        {
          source = GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference;
          return source;
        }

        source = m_TimebaseSource;

        return source;
      }

      set
      {
        // Choosing AutoSense only raises the flag and programs no hardware. Any other source
        // clears the flag and reprograms through SetTimebaseState.
        if (value != GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference)
        {
          m_AutoDetect = false;
          SetTimebaseState(value);
        }
        else
        {
          m_AutoDetect = true;
        }
      }
    }

    /// <summary>
    /// The value is the divide ratio. The getter returns 1 when the divider path latch reads 0, and
    /// otherwise the divider latch plus one, so a latch holding 3 reads back as 4.
    /// </summary>
    public override int ReferenceDivider
    {
      get
      {
        int returnValue = 1;

        this.RefDividerPathEnableLatch.Get(ref returnValue);
        if (returnValue == 0)
        {
          return 1;
        }

        this.RefDividerLatch.Get(ref returnValue);
        return (returnValue + 1);
      }

      set
      {
        int intValue;

        // A ratio of 1 only turns the divider path off and leaves the old divider latch value in
        // place.
        if (value == 1)
        {
          intValue = 0;
          this.RefDividerPathEnableLatch.Set(intValue);
        }
        else if ((value > 1) && (value <= 256))
        {
          intValue = value - 1;
          this.RefDividerLatch.Set(intValue);
          intValue = 1;
          this.RefDividerPathEnableLatch.Set(intValue);
        }
      }
    }

    public override GenovaFrequencyReference.Ref100MHZTuneSource Ref100MHZTuneSelect
    {
      get
      {
        // Any latch value other than 0, including the -1 left if Get does not overwrite it, reads
        // as StaticTune.
        int intValue = -1;
        this.Ref100MHZTuneSelLatch.Get(ref intValue);
        if (intValue == 0)
          return GenovaFrequencyReference.Ref100MHZTuneSource.InternalPLL;
        else
          return GenovaFrequencyReference.Ref100MHZTuneSource.StaticTune;
      }
      set
      {
        switch (value)
        {
          case GenovaFrequencyReference.Ref100MHZTuneSource.StaticTune:
            this.Ref100MHZTuneSelLatch.Set(1);
            break;
          // Switching to the internal PLL also forces the narrow loop bandwidth through the
          // Ref100MHZPLLAmpMode setter.
          case GenovaFrequencyReference.Ref100MHZTuneSource.InternalPLL:
            this.Ref100MHZTuneSelLatch.Set(0);
            this.Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
            break;
        }
      }
    }

    /// <summary>
    /// The getter decodes the gain-zero latch, not the cached m_Ref100MHZPLLAmpMode, so it reflects
    /// the hardware even when the two differ. Code 2 maps to WideLoopBW and 3 to XWideLoopBW.
    /// </summary>
    public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
    {
      get
      {
        int intValue = -1;
        this.RefPllGainZeroLatch.Get(ref intValue);
        switch (intValue)
        {
          case GenovaFrequencyReferencePlus.PllGainPoleNarrowValue:
            return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
          case GenovaFrequencyReferencePlus.PllGainPoleMedValue:
            return GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
          case GenovaFrequencyReferencePlus.PllGainPoleWideValue:
            return GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
          default:
            return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
        }
      }
      set
      {
        // Latches are written only when the requested mode differs from the cached one. A repeated
        // value therefore writes nothing and does not set m_NeedPllGainCalc.
        if (this.m_Ref100MHZPLLAmpMode != value)
        {
          this.m_Ref100MHZPLLAmpMode = value;

          // The gain-zero and pole latches always receive the same code: 0, 2 or 3 for narrow,
          // wide and extra-wide.
          switch (value)
          {
            case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
              this.RefPllGainZeroLatch.Set(0);
              this.Ref100MHZPLLPoleLatch.Set(0);
              break;
            case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
              this.RefPllGainZeroLatch.Set(2);
              this.Ref100MHZPLLPoleLatch.Set(2);
              break;
            case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
              this.RefPllGainZeroLatch.Set(3);
              this.Ref100MHZPLLPoleLatch.Set(3);
              break;
          }
          // A bandwidth change invalidates the loop-gain register, so the next SetTimebaseState
          // runs in full even if the timebase source is unchanged.
          this.m_NeedPllGainCalc = true;
        }
      }
    }

    /// <summary>
    /// Reports enabled only when both the output latch and the path latch read 1. If Get leaves the
    /// initial values (0 and 2), the result is false.
    /// </summary>
    public virtual bool InternalRefEnabled
    {
      get 
      {
        int returnValue1 = GenovaFrequencyReferencePlus.IntRefPowerOnValue;
        int returnValue2 = GenovaFrequencyReferencePlus.RefPathDisableValue;

        this.RefIntOutputEnableLatch.Get(ref returnValue1);
        this.RefIntPathEnableLatch.Get(ref returnValue2);

        if ((returnValue1 == 1) && (returnValue2 == 1))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      set
      {

        if (value)
        {
          // Enabling also writes the power-on value to the LO bias latch. Disabling leaves that
          // bias latch alone and writes only the two enable latches.
          this.RefIntOutputEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
          this.RefIntPathEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
          this.ReferenceLOBiasPwrLatch.Set(GenovaFrequencyReferencePlus.IntRefPowerOnValue);
        }
        else
        {
          this.RefIntOutputEnableLatch.Set(0);
          this.RefIntPathEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathDisableValue);
        }
      }
    }

    /// <summary>
    /// True only when the multiplier latch reads exactly 2. A value of 1, 0 or anything else reads
    /// as disabled.
    /// </summary>
    public virtual bool TimebaseMultEnabled
    {
      get 
      {
        int returnValue = 0;

        this.TimebaseMultEnableLatch.Get(ref returnValue);
        if (returnValue == GenovaFrequencyReferencePlus.TbMultEnableValue)
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      set
      {
        if (value)
        {
          this.TimebaseMultEnableLatch.Set(GenovaFrequencyReferencePlus.TbMultEnableValue);
        }
        else
        {
          this.TimebaseMultEnableLatch.Set(GenovaFrequencyReferencePlus.TbMultDisableValue);
        }
      }
    }

    public override bool IsExtRefLockBWPathXWideAvailable
    {
      get
      {
        // Always true, so callers may select the extra-wide external-lock bandwidth on this
        // hardware.
        return true;
      }
    }

    //--------------------------------------------------------------------------------------
    // FUNCTION:    TuningCurveEepromCalFile
    //--------------------------------------------------------------------------------------
    // DESCRIPTION: RefTuningCurveEepromCalFile
    //--------------------------------------------------------------------------------------
    public override BasicCalFile TuningCurveEepromCalFile
    {
      get
      {
        // Looked up by name on every access. The direct cast throws InvalidCastException if the
        // factory returns some other type.
        return (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients");
      }
    }
    
    public override bool TuningCurveCoefficientsValid
    {
      get { return this.m_TuningCurveCoefficientsValid; }
    }

    /// <summary>
    /// Decodes the two divide latches: exactly one of them at 1 gives Div2 or Div6. Both at 0, or a
    /// sum other than 1 such as both at 1, reads as Default.
    /// </summary>
    protected virtual PllDivMode PllDivideMode
    {
      get
      {
        int returnValue1 = 0;
        int returnValue2 = 0;

        this.RefPllDiv6ModeLatch.Get(ref returnValue1);
        this.RefPllDiv2ModeLatch.Get(ref returnValue2);

        if ((returnValue1 + returnValue2) == 1)
        {
          if (returnValue2 == 1)
          {
            return PllDivMode.Div2;
          }
          else
          {
            return PllDivMode.Div6;
          }
        }
        return PllDivMode.Default;
      }

      set
      {
        switch (value)
        {
          case PllDivMode.Default:
            // Each case writes both latches, so switching modes never leaves the two divide bits
            // set together.
            this.RefPllDiv6ModeLatch.Set(0);
            this.RefPllDiv2ModeLatch.Set(0);
            break;
          case PllDivMode.Div2:
            this.RefPllDiv6ModeLatch.Set(0);
            this.RefPllDiv2ModeLatch.Set(1);
            break;
          case PllDivMode.Div6:
            this.RefPllDiv6ModeLatch.Set(1);
            this.RefPllDiv2ModeLatch.Set(0);
            break;
        }
      }
    }

    //--------------------------------------------------------------------------------------
    // FUNCTION:    Bind
    //--------------------------------------------------------------------------------------
    // DESCRIPTION: 
    // Function:    Binds this instance to the HardwareManager to subscribe to hardware change event.
    //
    //  Parameters:      
    //      hwMgr           - HardwareManager that this instance of the GenovaFrequencyReference will be bound to.
    //--------------------------------------------------------------------------------------
    public override void Bind(HardwareManager hwMgr)
    {
      // The base binding runs first, then the added latches, then the calibration-file
      // subscriptions. A cal file missing from the factory is skipped without error.
      base.Bind(hwMgr);

      this.RefIntOutputEnableLatch.Bind(hwMgr);
      this.RefIntPathEnableLatch.Bind(hwMgr);
      this.TimebaseMultEnableLatch.Bind(hwMgr);
      this.TimebaseMultGainLatch.Bind(hwMgr);
      this.RefDividerPathEnableLatch.Bind(hwMgr);
      this.RefPpsSourceSelectLatch.Bind(hwMgr);
      this.RefPllGainZeroLatch.Bind(hwMgr);
      this.RefPllDiv6ModeLatch.Bind(hwMgr);
      this.RefPllDiv2ModeLatch.Bind(hwMgr);
      this.RefTuningCurveEepromLatch.Bind(hwMgr);

      BasicCalFile calFileReference1 = AlignDataFactory.Instance.GetCalFile("ReferencePlusMainTimebase10MHz") as BasicCalFile;
      if (calFileReference1 != null)
      {
        // Timebase DAC updates arrive through this file instead of the base class's handler, which
        // is overridden below to do nothing.
        calFileReference1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefPlusTimebase10MHzRowChanged);
      }

      calFileReference1 = AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients") as BasicCalFile;
      if (calFileReference1 != null)
      {
        // This subscription keeps m_TuningCurveCoefficientsValid and the coefficient array in step
        // with the tuning-curve calibration file.
        calFileReference1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefPlusTuningCurveChanged);
      }

      calFileReference1 = AlignDataFactory.Instance.GetCalFile("RefForceSensitiveLockMode") as BasicCalFile;
      if (calFileReference1 != null)
      {
        // Index 0 of this file drives Ref100MHZPLLUnlockSrc through
        // RefForceSensitiveLockModeChanged.
        calFileReference1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefForceSensitiveLockModeChanged);
      }

    }

    //-----------------------------------------------------------------------------
    // FUNCTION:    Init()
    //-----------------------------------------------------------------------------
    // DESCRIPTION: Latch sets when unit boots. To change power-up state, latches 
    //              defaults in VHDL must be updated.
    //-----------------------------------------------------------------------------
    public override void Init()
    {
      //Enable sync flag
      m_sync = true;

      //The 10MHz to 2.9686GHz power and driver control must be done first!!!
      this.ReferenceLOBiasPwrLatch.Set(GenovaFrequencyReferencePlus.IntRefPowerOnValue);
      // The bias power and output enable are written before base.Init, matching the order the
      // comment above requires.
      this.RefIntOutputEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
      base.Init();

      //Put back into sync mode 
      m_sync = true;

      // m_sync is true again before these writes, so the TimebaseSelection assignment below runs
      // SetTimebaseState in full even when the saved source is already InternalReference.
      this.RefIntPathEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathDisableValue);
      this.TimebaseMultEnableLatch.Set(GenovaFrequencyReferencePlus.TbMultDisableValue);
      this.TimebaseMultGainLatch.Set(0);
      this.RefDividerPathEnableLatch.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
      this.RefPpsSourceSelectLatch.Set(0);
      this.RefPllGainZeroLatch.Set(GenovaFrequencyReferencePlus.PllGainPoleNarrowValue);
      this.RefPllDiv6ModeLatch.Set(0);
      this.RefPllDiv2ModeLatch.Set(0);

      // m_NeedPllGainCalc is forced true straight after, because the setter skips its latch writes
      // and the flag when the cached mode is already narrow.
      this.Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
      this.m_NeedPllGainCalc = true;

      //Set up internal timebase by default
      this.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.InternalReference;

      // Interrupts are armed only after the timebase is programmed, so the real-time status read
      // reflects the new configuration.
      this.SetupInterruptRegister();

      // The calibration error is raised only on real hardware whose tuning-curve validity flag has
      // not been reported as 1 by the cal file.
      if ((!this.TuningCurveCoefficientsValid) && (!this.SimulatedHardware))
      {
        this.insertError(ReportEnumType.CalibrationError, "Tuning curve coefficients are not valid.  Run VCXOTuningCurvePretest alignment then SERV:CAL:STOR 626");
      }

      //Disable sync flag
      m_sync = false;
    }

    /// <summary>
    /// Runs when the source changes, while m_sync is set, or after a bandwidth or coefficient
    /// change has raised m_NeedPllGainCalc. Otherwise the call does nothing.
    /// </summary>
    protected override void SetTimebaseState(GenovaFrequencyReference.TimebaseSource arg)
    {
      if ((m_TimebaseSource != arg) || m_sync || m_NeedPllGainCalc)
      {
        //Save the clock source
        m_TimebaseSource = arg;

        //Save external reference settings
        GenovaFrequencyReference.Vcxo100MHzPLLMode userSelectedPllMode
          = this.m_Ref100MHZPLLAmpMode;
        // The cached bandwidth and the current unlock-source setting are saved so they can be
        // restored after programming, which forces extra-wide bandwidth and unlock source true.
        bool userSelectedPllSource = Ref100MHZPLLUnlockSrc;

        // Interrupts stay disabled through the lock waits, so lock transitions during
        // reprogramming do not reach HandleSRQ.
        DisableInterrupts();

        //100MHzPll setting is used during Internal timebase programming
        this.Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
        this.Ref100MHZPLLUnlockSrc = true;

        // Internal and pulse references enable the internal path and block the external and RF
        // paths. External reference does the reverse. AutoSense matches no case here and leaves
        // the paths as they were.
        switch (m_TimebaseSource)
        {
          case GenovaFrequencyReference.TimebaseSource.InternalReference:
          case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
            this.InternalRefEnabled = true;
            this.DisableExternalReferencePath = true;
            this.TimebaseRfPathLatch.Set(GenovaFrequencyReferencePlus.RefPathDisableValue);
            break;
          case GenovaFrequencyReference.TimebaseSource.ExternalReference:
            this.DisableExternalReferencePath = false;
            this.InternalRefEnabled = false;
            this.TimebaseRfPathLatch.Set(GenovaFrequencyReferencePlus.RefPathEnableValue);
            break;
        }

        // The divider and phase-detector frequency must be set before the gain calculation, which
        // reads m_PhaseDetFreq.
        this.ProgramDividerAndPresto();
        // The first pass uses the nominal slope and the extra-wide mode forced above. After the
        // lock wait, the second pass recomputes with the non-nominal slope.
        this.Calculate100MHZPllGainSetting(this.m_PhaseDetFreq, true);

        //Need to wait for the PLL locked status
        this.WaitFor100MHzPLLUnlockStatus();
        // Calculate again at special filter marginal stability setting
        this.Calculate100MHZPllGainSetting(this.m_PhaseDetFreq, false);

        // Return settings to their original
        this.Ref100MHZPLLAmpMode = userSelectedPllMode;
        // Restoring a mode other than extra-wide makes the setter set m_NeedPllGainCalc again. The
        // flag is cleared at the end of this method, so that clear must stay last.
        this.Ref100MHZPLLUnlockSrc = userSelectedPllSource;

        this.WaitFor100MHzPLLUnlockStatus();
        // Pending interrupts raised during reprogramming are cleared before enabling, so the
        // handler does not see stale edges.
        this.ClearInterrupts();
        this.EnableInterrupts();

        // Only the three concrete sources update the status reporter. Any other value leaves the
        // reported timebase unchanged.
        switch (m_TimebaseSource)
        {
          case GenovaFrequencyReference.TimebaseSource.InternalReference:
            this.m_StatusReporter.SetTimebaseState(FrequencyReferenceType.InternalSingleSynthesizer);
            break;
          case GenovaFrequencyReference.TimebaseSource.ExternalReference:
            this.m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalDivided);
            break;
          case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
            this.m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalPulse);
            break;
        }
        m_NeedPllGainCalc = false;
      }
    }

    protected override void ProgramDividerAndPresto()
    {
      // For the external reference, an input of 50 MHz gives ratio 2 and a 25 MHz phase detector,
      // and the sweep is set up at 2 × 25 MHz = 50 MHz with its start at 600 MHz. Internal and
      // pulse references use the fixed high-performance settings.
      switch (m_TimebaseSource)
      {
        case GenovaFrequencyReference.TimebaseSource.InternalReference:
        case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
          this.EnableHighPerformanceMode();
          break;

        case GenovaFrequencyReference.TimebaseSource.ExternalReference:
          this.TimebaseMultEnabled = false;
          // ReferenceDivider is read back from the latches on the next line, so m_PhaseDetFreq
          // uses whatever ratio the hardware actually holds.
          this.ReferenceDivider = this.FindFreqDividerNumber(this.ExternalReferenceFrequency);

          this.m_PhaseDetFreq = this.ExternalReferenceFrequency / this.ReferenceDivider;
          this.PllDivideMode = PllDivMode.Div2;

          ReferenceLOFracNSweepInfo FracNInfo 
            = new ReferenceLOFracNSweepInfo(2.0 * this.m_PhaseDetFreq);
          FracNInfo.Start.Freq = 600e+6;
          this.m_FracN.SetupSweep(FracNInfo);

          break;
      }
    }

    /// <summary>
    /// Converts the loop bandwidth for the current mode into an 8-bit-style register value
    /// g·256/(g+1). When that value is not a whole number, it picks whichever of its floor and
    /// ceiling reproduces the target bandwidth more closely.
    /// </summary>
    protected override void Calculate100MHZPllGainSetting(
      double phaseDetectorFreq,
      bool setToNominalValue) // if false, calculate based on maximum instability, not nominal
    {
      double loopBandwidth;
      double impedanceFactor;
      const double PHASE_DETECTOR_GAIN = .51; /*Volts/Radian*/
      // Ratio of 600 MHz to the phase-detector frequency: 6 in high-performance mode (100 MHz) and
      // 24 for a 25 MHz external phase detector.
      double multFactor = 600e+6 / phaseDetectorFreq;

      // XWide = 120Hz, Wide = 60Hz, Narrow = 15Hz
      const double FILTER_RESISTOR = 6.682;

      // The mode is read back from the gain-zero latch, so during SetTimebaseState this is
      // extra-wide (120 Hz, factor 6.45).
      GenovaFrequencyReference.Vcxo100MHzPLLMode pllMode 
        = this.Ref100MHZPLLAmpMode;
      switch (pllMode)
      {
        case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
          loopBandwidth = 15.0;
          impedanceFactor = 1.24;
          break;

        case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
          loopBandwidth = 60.0;
          impedanceFactor = 4.67;
          break;

        case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
        default:
          loopBandwidth = 120.0;
          impedanceFactor = 6.45;
          break;
      }

      // Gain needed for the target bandwidth, scaled by the multiplication ratio and divided by
      // the phase-detector gain times six times the tuning slope.
      double requiredGain
        = loopBandwidth * multFactor / (PHASE_DETECTOR_GAIN * (DetermineSlopeAtTuneVoltage(setToNominalValue) * 6.0));

      requiredGain /= FILTER_RESISTOR * impedanceFactor;

      // Maps gain g into the range 0 to 256 for positive g: g = 1 gives 128, and g = 3 gives 192.
      double desiredRegisterValue = 256.0 * requiredGain / (requiredGain + 1.0);

      // An exact integer is written directly and the rounding comparison is skipped.
      if (Math.Round(desiredRegisterValue) == desiredRegisterValue)
      {
        this.RefVcxo100MHzPLLLoopGainAlign = (int)desiredRegisterValue;
        return;
      }

      double ceiling = Math.Ceiling(desiredRegisterValue);
      double floor = Math.Floor(desiredRegisterValue);

      // Inverts the register formula for each candidate n: the effective resistor is 6.682 ×
      // impedance × n/(256-n), and the resistor is then turned back into a bandwidth with the same
      // slope and ratio.
      double requiredResistor1 = FILTER_RESISTOR * (-ceiling / (ceiling - 256.0)) * impedanceFactor;
      double requiredResistor2 = FILTER_RESISTOR * (-floor / (floor - 256.0)) * impedanceFactor;

      double requiredPllBw1 = PHASE_DETECTOR_GAIN * requiredResistor1 * DetermineSlopeAtTuneVoltage(setToNominalValue) * 6.0 / multFactor;
      double requiredPllBw2 = PHASE_DETECTOR_GAIN * requiredResistor2 * DetermineSlopeAtTuneVoltage(setToNominalValue) * 6.0 / multFactor;

      double error1 = Math.Abs(requiredPllBw1 - loopBandwidth) / loopBandwidth;
      double error2 = Math.Abs(requiredPllBw2 - loopBandwidth) / loopBandwidth;

      // The candidate with the smaller relative bandwidth error wins. On a tie the floor is used.
      if (error1 < error2)
      {
        this.RefVcxo100MHzPLLLoopGainAlign = (int)ceiling;
      }
      else
      {
        this.RefVcxo100MHzPLLLoopGainAlign = (int)floor;
      }
    }


    /// <summary>
    /// The checks run in a fixed priority: external-RF detection, then lock status, then
    /// external-frequency validity. Only the first group with a set bit is handled, and each
    /// handled pair disarms both edges, clears them and arms the opposite edge.
    /// </summary>
    protected override void HandleSRQ(UInt32 SRQstatus)
    {
      /**
         *    Disable SRQ
         */
      this.SRQ_EnableLatch.Set(0);

      /**
       *    If masked bit is set, disable the interrupt
       *    and prevent value from being written into
       *    SRQ detect latch
       */
      SRQstatus &= m_SRQnMask;

      // ExtRefDetection (0x1e) also covers bits 0x8 and 0x10. When only those are set, this branch
      // is entered but neither case below acts.
      if ((SRQstatus & StatusBits.ExtRefDetection) != 0)
      {
        if ((SRQstatus & StatusBits.ExtRFRefNotDetected) != 0)
        {
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearExtRFDetectedInterrupt;
          this.InterruptEnableMask = enableMask;
          // 6 is ExtRFRefDetected | ExtRFRefNotDetected (0x2 | 0x4), the same pair the detected
          // case clears.
          this.InterruptClear = 6;
          this.InterruptEnableMask |= StatusBits.ExtRFRefDetected;

          // Losing the external RF reference reports the internal synthesizer, and the next
          // interrupt armed is the detected edge.
          this.m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalSingleSynthesizer);
          CurrentReference = GenovaFrequencyReference.DetectedRefSource.None;
        }
        else if ((SRQstatus & StatusBits.ExtRFRefDetected) != 0)
        {
          //disable int. polling
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearExtRFDetectedInterrupt;
          this.InterruptEnableMask = enableMask;

          /**
           *    Clear Pending interrupts
           */
          this.InterruptClear = (StatusBits.ExtRFRefDetected | StatusBits.ExtRFRefNotDetected);

          /**
           *    Enable The Next Check Interrupt
           */
          this.InterruptEnableMask |= StatusBits.ExtRFRefNotDetected;

          this.m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalDivided);
          CurrentReference = GenovaFrequencyReference.DetectedRefSource.ExternalRF;

        }
      }
      else if ((SRQstatus & StatusBits.LockStatus) != 0)
      {
        if ((SRQstatus & StatusBits.VCXOUnlocked) != 0)
        {
          //disable int. polling
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearVCXOInterrupt;
          this.InterruptEnableMask = enableMask;
          this.InterruptClear = (StatusBits.VCXOUnlocked | StatusBits.VCXOLocked);
          this.InterruptEnableMask |= StatusBits.VCXOLocked;

          m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.VCXOUnlocked);
          m_VCXOLockStatus = false;
        }
        else if ((SRQstatus & StatusBits.VCXOLocked) != 0)
        {
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearVCXOInterrupt;
          this.InterruptEnableMask = enableMask;
          this.InterruptClear = (StatusBits.VCXOUnlocked | StatusBits.VCXOLocked);
          this.InterruptEnableMask |= StatusBits.VCXOUnlocked;

          m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.VCXOLocked);
          m_VCXOLockStatus = true;
        }

        /***
         *  2G Lock status effects overall RF status.  It is an overiding status.  
         *  If both are locked, the whole Ref is locked
         */
        if (m_SecondLOLockStatus && m_VCXOLockStatus)
        {
          m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
        }
        else
        {
          m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
        }
      }
      else if ((SRQstatus & (StatusBits.ExtFreqRefValid | StatusBits.ExtFreqRefNotValid)) != 0)
      {
        if ((SRQstatus & StatusBits.ExtFreqRefNotValid) != 0)
        {
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearExtFreqRefValidStatus;
          this.InterruptEnableMask = enableMask;
          this.InterruptClear = (StatusBits.ExtFreqRefValid | StatusBits.ExtFreqRefNotValid);
          this.InterruptEnableMask |= StatusBits.ExtFreqRefValid;

          this.m_StatusReporter.SetExtFreqRefValid(false);
          this.ExternalFrequencyValid = false;
        }
        else if ((SRQstatus & StatusBits.ExtFreqRefValid) != 0)
        {
          uint enableMask = this.InterruptEnableMask;
          enableMask &= DisableInterruptEnums.ClearExtFreqRefValidStatus;
          this.InterruptEnableMask = enableMask;
          this.InterruptClear = (StatusBits.ExtFreqRefValid | StatusBits.ExtFreqRefNotValid);
          this.InterruptEnableMask |= StatusBits.ExtFreqRefNotValid;

          this.m_StatusReporter.SetExtFreqRefValid(true);
          this.ExternalFrequencyValid = true;
        }
      }
      else
      {
        // For any other enabled bit, every enabled source is cleared and the enable mask is
        // rewritten unchanged.
        this.InterruptClear = this.InterruptEnableMask;
        this.InterruptEnableMask = this.InterruptEnableMask;
      }
    }

    /// <summary>
    /// Set up interrupt mask register
    /// </summary>
    /// <remarks>
    /// The general setup is to from realtimestatus latch.  
    /// we set interrupt to the next check
    /// </remarks>
    public override void SetupInterruptRegister()
    /**
     *    Function:   SetupInterruptRegister
     *
     *    Description:    When ever instance is turned on, timebase configuration
     *                    or reference frequency configuration is called. We need
     *                    to setup all deal with all possible outcome. this function
     *                    serves as the load/reload function for that.
     *
     */
    {
      // Rebuilds the enable mask from scratch: for each of the three conditions it reports the
      // current real-time state and arms only the opposite edge. A set unlock bit 0x40, for
      // example, arms VCXOLocked (0x800).
      uint enableInterruptMask = 0;
      // SRQ is disabled and InterruptClear is written 0 before the status read, so no handler runs
      // on a half-built mask.
      this.SRQ_EnableLatch.Set(0);
      this.InterruptClear = 0;

      uint intValue = (uint)this.RealTimeStatusLatch.Value;

      if ((intValue & RealTimeStatus.RealTimeVCXOUnlockStatus) != 0)
      {
        enableInterruptMask |= StatusBits.VCXOLocked;
        this.m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.VCXOUnlocked);
        m_VCXOLockStatus = false;
      }
      else
      {
        enableInterruptMask |= StatusBits.VCXOUnlocked;
        this.m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.VCXOLocked);
        m_VCXOLockStatus = true;
      }

      if ((intValue & RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0)
      {
        enableInterruptMask |= StatusBits.ExtRFRefNotDetected;
        this.m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalDivided);
        CurrentReference = GenovaFrequencyReference.DetectedRefSource.ExternalRF;
      }
      else
      {
        enableInterruptMask |= StatusBits.ExtRFRefDetected;
        this.m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalSingleSynthesizer);
        CurrentReference = GenovaFrequencyReference.DetectedRefSource.None;
      }

      if ((intValue & RealTimeStatus.RealTimeExtRefFreqValidStatus) != 0)
      {
        enableInterruptMask |= StatusBits.ExtFreqRefNotValid;
        this.m_StatusReporter.SetExtFreqRefValid(true);
        this.ExternalFrequencyValid = true;
      }
      else
      {
        enableInterruptMask |= StatusBits.ExtFreqRefValid;
        this.m_StatusReporter.SetExtFreqRefValid(false);
        this.ExternalFrequencyValid = false;
      }

      // The whole mask is written at once after all three conditions are decided, and then the
      // daughter-board interrupts are set up.
      this.InterruptEnableMask = enableInterruptMask;
      SetupDaughterBoardInterruptRegister();
    }

    /// <summary>
    /// Left empty because 10 MHz DAC updates come through RefPlusTimebase10MHzRowChanged on a
    /// differently named cal file.
    /// </summary>
    protected override void ReferenceMainTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
    {
      //this function gets overridden and does nothing.
    }


    protected virtual void RefPlusTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
    {
      // Only the DAC index (1) is applied. The cast to uint drops any fractional part of the cal
      // value.
      if (e.Index == EepromCalDataEnum.Timebase10MHzFreqDACIndex)
      {
        uint intValue = (uint)e.Value;
        this.InternalTimebaseDacValue = intValue;
      }
    }

    /// <summary>
    /// Set timebase hardware to high performance mode for internal and pulse reference.
    /// </summary>
    private void EnableHighPerformanceMode()
    {
      // Internal and ExternalPulse are two very specific conditions.
      // If we do not have a 10MHz external, the only other option is 
      // the internal reference.
      if (this.InternalRefEnabled ||
          ((!this.InternalRefEnabled) && (this.ExternalReferenceFrequency == 10e+6)))
      {
        this.TimebaseMultEnabled = true;
      }
      else
      {
        this.TimebaseMultEnabled = false;
      }

      this.ReferenceDivider = 1;
      this.PllDivideMode = PllDivMode.Div6;
      this.m_PhaseDetFreq = 100e+6;
    }

    /// <summary>
    /// Find the division number of the freq divider
    /// </summary>
    protected int FindFreqDividerNumber(double externalRefFreq)
    {
      /* t - largest frequency value divider can handle */
      double t = 30e6;
      int vcoDividerValue = 2;    /* vcoDividerValue > t; t = maximum frequency allowed to hit PLL */

      if (externalRefFreq <= t)  // Set to no divider
      {
        return 1;
      }
      else
      {
        // If no ratio up to 255 qualifies (input above 7.65 GHz), the loop never breaks and the
        // initial 2 is returned.
        for (int i = 2; i <= 255; i++)
        {
          if ((externalRefFreq / (double)i) <= t)
          {
            vcoDividerValue = i;
            break;
          }
        }
        if (vcoDividerValue == 3)
        {
          vcoDividerValue = 4;
        }
      }
      return vcoDividerValue;
    }

    protected virtual void RefPlusTuningCurveChanged(object sender, CalFileChangedEventArgs e)
    {
      // Index 1 sets validity only when the value is exactly 1.0. Index 0 (date) is ignored.
      int index = e.Index;

      if (index == EepromCalFileIndex.ValidCoeffsIndex)
      {
        this.m_TuningCurveCoefficientsValid = (e.Value == 1.0) ? true : false;
      }
      else if ((index > EepromCalFileIndex.ValidCoeffsIndex) && (index < 10))
      {
        this.m_NeedPllGainCalc = true;
        this.m_TuningCurveCoefficients[index - 2] = e.Value;
      }
    }

    protected override void VCXOTuningCurveRowChanged(
      object sender,
      CalFileChangedEventArgs e)
    {
      // this is not used for the genova platform
      // leave it here as place holder
    }

    private void RefForceSensitiveLockModeChanged(object sender, CalFileChangedEventArgs e)
    {
      if (e.Index == 0)
      {
        // Any non-zero value at index 0 selects the sensitive unlock source, and 0 clears it.
        Ref100MHZPLLUnlockSrc = !(e.Value == 0);
      }
    }

    //--------------------------------------------------------------------------
    // FUNCTION:    ReadCalFile
    //--------------------------------------------------------------------------
    // DESCRIPTION: This function will read calibration data doc from DMove/PMove/Nonvolatile
    //              memory. Calibration data will be copied from corresponding DataTable to input CalDataStore object, 
    //              allow caller to take further action on the CalDataStore object.
    //
    // PARAMETERS:  fileN       - [Input] file number that we are interested.  
    //                                            
    //              file        - [Input] File that includes all necessary
    //                                    information to process calibration data
    //--------------------------------------------------------------------------
    public override void ReadCalFile(int fileN, BasicCalFile file)
    {
      // Selects the reader by calibration file number. Unknown numbers are only traced and do not
      // throw.
      switch (fileN)
      {
        case EepromCalDataEnum.TimebaseFreqFileNum:
          Read10MHzFreqDACAdjust(file);
          break;
        case EepromCalDataEnum.PotsAdjustFileNum:
          ReadPotsAdjust(file);
          break;
        case EepromCalDataEnum.FaultDetectiveFileNum:
          ReadFaultDetectiveData(file, this.RefFaultDetLatch);
          break;
        case EepromCalDataEnum.TuningCurveFileNum:
          ReadTuningCurveEeprom(file);
          break;
        default:
          PhysicsTrace.Trace(
            System.Diagnostics.TraceEventType.Information,
            string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
          break;

      }
    }

    /// <summary>
    /// Writes a calibration file
    /// </summary>
    /// <param name="file">calibration file</param>
    /// <param name="fileN">The file number to write</param>
    public override void WriteCalFile(int fileN, BasicCalFile file)
    {
      // Mirrors ReadCalFile with the matching writers. Unknown file numbers are traced, not
      // thrown.
      switch (fileN)
      {
        case EepromCalDataEnum.TimebaseFreqFileNum:
          Write10MHzFreqDACAdjust(file);
          break;
        case EepromCalDataEnum.PotsAdjustFileNum:
          WritePotsAdjust(file);
          break;
        case EepromCalDataEnum.FaultDetectiveFileNum:
          WriteFaultDetectiveData(file, this.RefFaultDetLatch);
          break;
        case EepromCalDataEnum.TuningCurveFileNum:
          WriteTuningCurveEeprom(file);
          break;
        default:
          PhysicsTrace.Trace(
            System.Diagnostics.TraceEventType.Information,
            string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
          break;

      }
    }

    protected void ReadTuningCurveEeprom(BasicCalFile file)
    {
      // The file must list exactly seven indices, one per field of the tuning-curve block.
      // Otherwise nothing is read.
      if (file.Indices == null || file.Indices.Count != 7)
      {
        throw new Exception(string.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable count error",
          file.FileName));
      }

      // The EEPROM block is read before any file value is written. A checksum mismatch throws and
      // leaves the calibration file untouched.
      TuningCurveData tuningCurveData = new TuningCurveData(this.RefTuningCurveEepromLatch);
      tuningCurveData.Read();
      // The stored checksum is kept in network (big-endian) byte order, so it is converted to host
      // order before it is compared with the freshly computed sum.
      if (IPAddress.NetworkToHostOrder(tuningCurveData.CheckSum) != tuningCurveData.ComputeCheckSum())
      {
        throw new Exception(string.Format("GenovaFrequencyReference::ReadTuningCurveEeprom: {0} Checksum failure - {1}", this.RefTuningCurveEepromLatch.Name, EepromCalDataEnum.TuningCurveFileNum.ToString()));
      }

      // iterate over all the indices we need
      foreach (int index in file.Indices)
      {
        // Index i maps to field i (date, validity, then A to E). Any other index throws, even if
        // earlier indices were already copied.
        switch (index)
        {
          case EepromCalFileIndex.DateTimeIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.DateTime);
            break;
          case EepromCalFileIndex.ValidCoeffsIndex:
            file[index] = (double)tuningCurveData.ValidCoefficients;
            break;
          case EepromCalFileIndex.CoefficientAIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.CoefficientA);
            break;
          case EepromCalFileIndex.CoefficientBIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.CoefficientB);
            break;
          case EepromCalFileIndex.CoefficientCIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.CoefficientC);
            break;
          case EepromCalFileIndex.CoefficientDIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.CoefficientD);
            break;
          case EepromCalFileIndex.CoefficientEIndex:
            file[index] = EepromConverter.ConvertEepromDataToCalData(tuningCurveData.CoefficientE);
            break;
          default:
            throw new Exception(string.Format("GenovaFrequencyReferencePlus::TuningCurveCoefficients: {0}; DataTable overflow", file.FileName));
        }
      }
    }

    /// <summary>
    /// Builds a new block from the file's seven values rather than reading the EEPROM first.
    /// Validity is cast straight to a byte, while the date and coefficients go through the 64-bit
    /// converter.
    /// </summary>
    protected void WriteTuningCurveEeprom(BasicCalFile file)
    {
      double newValue;

      //Check to make sure that we have the right numbers of calData
      if (file.Indices == null || file.Indices.Count != 7)
      {
        throw new Exception(string.Format("GenovaFrequencyReferencePlus::WriteTuningCurveEeprom: {0}; DataTable count error",
          file.FileName));
      }

      // pull the data from the .cal file
      TuningCurveData tuningCurveData = new TuningCurveData(this.RefTuningCurveEepromLatch);
      foreach (int index in file.Indices)
      {
        newValue = file.GetValue(index);
        switch (index)
        {
          case EepromCalFileIndex.DateTimeIndex:
            tuningCurveData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          case EepromCalFileIndex.ValidCoeffsIndex:
            tuningCurveData.ValidCoefficients = (byte)newValue;
            break;
          case EepromCalFileIndex.CoefficientAIndex:
            tuningCurveData.CoefficientA = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          case EepromCalFileIndex.CoefficientBIndex:
            tuningCurveData.CoefficientB = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          case EepromCalFileIndex.CoefficientCIndex:
            tuningCurveData.CoefficientC = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          case EepromCalFileIndex.CoefficientDIndex:
            tuningCurveData.CoefficientD = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          case EepromCalFileIndex.CoefficientEIndex:
            tuningCurveData.CoefficientE = (ulong)EepromConverter.ConvertCalDataToEepromData(newValue, EepromConverter.EepromDataType.UInt64);
            break;
          default:
            throw new Exception(string.Format("GenovaFrequencyReferencePlus::WriteTuningCurveEeprom: {0}; DataTable overflow", file.FileName));
        }
      }
      // The checksum is computed after all fields are set and stored in network order, which is
      // the counterpart of the conversion in ReadTuningCurveEeprom.
      tuningCurveData.CheckSum = IPAddress.HostToNetworkOrder(tuningCurveData.ComputeCheckSum());
      tuningCurveData.Write();
    }

    //
    // Eeprom definitions
    //
    private class TuningCurveData : EepromCalData
    {
      /// <summary>
      /// Sizes the base buffer to the 51-byte layout described by the constants above.
      /// </summary>
      public TuningCurveData(EepromLatch eepromLatch)
        : base(eepromLatch, TUNINGCURVEEEPROMBYTELEN)
      {
      }

      public ulong DateTime;
      public byte ValidCoefficients;
      public ulong CoefficientA;
      public ulong CoefficientB;
      public ulong CoefficientC;
      public ulong CoefficientD;
      public ulong CoefficientE;

      /// <summary>
      /// Converts between m_EepromData and the fields using BitConverter's machine byte order.
      /// Bytes 0 and 1 are never touched here.
      /// </summary>
      public override void Synchronize(EepromCalDataSyncOptions direction)
      {
        if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
        {
          this.DateTime = BitConverter.ToUInt64(m_EepromData, 2);
          this.ValidCoefficients = m_EepromData[VALIDCOEFFSINDEX];
          this.CoefficientA = BitConverter.ToUInt64(m_EepromData, COEFFICIENTAINDEX);
          this.CoefficientB = BitConverter.ToUInt64(m_EepromData, COEFFICIENTBINDEX);
          this.CoefficientC = BitConverter.ToUInt64(m_EepromData, COEFFICIENTCINDEX);
          this.CoefficientD = BitConverter.ToUInt64(m_EepromData, COEFFICIENTDINDEX);
          this.CoefficientE = BitConverter.ToUInt64(m_EepromData, COEFFICIENTEINDEX);
        }
        else // From fields to the byte array
        {
          Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
          // The validity byte is widened to UInt16 but only its first byte is copied, which is the
          // low byte on little-endian machines.
          Buffer.BlockCopy(BitConverter.GetBytes((UInt16)ValidCoefficients), 0, m_EepromData, VALIDCOEFFSINDEX, 1);
          Buffer.BlockCopy(BitConverter.GetBytes(CoefficientA), 0, m_EepromData, COEFFICIENTAINDEX, 8);
          Buffer.BlockCopy(BitConverter.GetBytes(CoefficientB), 0, m_EepromData, COEFFICIENTBINDEX, 8);
          Buffer.BlockCopy(BitConverter.GetBytes(CoefficientC), 0, m_EepromData, COEFFICIENTCINDEX, 8);
          Buffer.BlockCopy(BitConverter.GetBytes(CoefficientD), 0, m_EepromData, COEFFICIENTDINDEX, 8);
          Buffer.BlockCopy(BitConverter.GetBytes(CoefficientE), 0, m_EepromData, COEFFICIENTEINDEX, 8);
        }
      }
    }


    /// <summary>
    /// Each constant is the complement of the mask in its comment. ANDing it into the enable mask
    /// clears that interrupt pair: ClearVCXOInterrupt drops 0x800 and 0x1000.
    /// </summary>
    private static class DisableInterruptEnums
    {
      public const UInt32
        ClearVCXOInterrupt = 0xffffe7ff,    // mask = 0x00001800
        ClearSecondLOInterrupt = 0xfff9ffff,    // mask = 0x00060000
        ClearExtRFDetectedInterrupt = 0xfffffff9,   // mask = 0x00000006
        ClearExtPPSDetectedInterrupt = 0xffffffe7,   // mask = 0x00000018
        ClearExtFreqRefValidStatus = 0xe7ffffff, // mask = 0x18000000
        Clear10MHzInternalTimebase = 0xffffff9f,  // mask = 0x00000060

        Clear2400MHzVCOUsable = 0xfcffffff;    // mask = 0x03000000
    }

    /// <summary>
    /// File numbers choose the branch in ReadCalFile and WriteCalFile. Several index constants
    /// share the value 1 because they index different files.
    /// </summary>
    private static class EepromCalDataEnum
    {
      public const int
        Timebase10MHzFreqDACIndex = 1,
        RefLOCenteringPotIndex = 1,
        LOMultALCLevelPotIndex = 2,
        LoPhaseDetSenseIndex = 1,
        TimebaseFreqFileNum = 625,
        FaultDetectiveFileNum = 610,
        PotsAdjustFileNum = 624,
        TuningCurveFileNum = 626;
    }

    /// <summary>
    /// Row indices inside the tuning-curve file, in the same order as the TuningCurveData fields.
    /// </summary>
    private static class EepromCalFileIndex
    {
      public const int
        DateTimeIndex = 0,
        ValidCoeffsIndex = 1,
        CoefficientAIndex = 2,
        CoefficientBIndex = 3,
        CoefficientCIndex = 4,
        CoefficientDIndex = 5,
        CoefficientEIndex = 6;
    }

    /// <summary>
    /// Bits of RealTimeStatusLatch, not of the interrupt registers. The same value can mean
    /// different things there: 0x40 here is the VCXO unlock bit, while in StatusBits it is
    /// Internal10MHzTimebaseDead.
    /// </summary>
    private static class RealTimeStatus
    {
      public const UInt32
        RealTimeExtRFRefDetectedStatus = 0x2,
        RealTimeInternal10MHzNoSignalStatus = 0x8,
        RealTimeVCXOUnlockStatus = 0x40,
        RealTimeExtRefFreqValidStatus = 0x100000;
    }

    /// <summary>
    /// Most conditions come as a pair of opposite-edge bits, such as 0x800 and 0x1000 for VCXO
    /// locked and unlocked. The group masks ExtRefDetection, ExtFreqRefValidStatus and LockStatus
    /// span several pairs.
    /// </summary>
    private static class StatusBits
    {
      public const UInt32
        SRQEnable = 0x1,
        ExtRFRefDetected = 0x2,
        ExtRFRefNotDetected = 0x4,
        ExtRefDetection = 0x1e,
        Internal10MHzTimebaseAlive = 0x20,
        Internal10MHzTimebaseDead = 0x40,
        InternalTimebaseUnlocked = 0x100,
        InternalTimebaseLocked = 0x80,
        VCXOUnlocked = 0x1000,
        VCXOLocked = 0x800,
        VCXO100MHzSignal = 0x200,
        VCXO100MHzNoSignal = 0x400,
        REF300MHzUnleveled = 0x2000,
        REF300MHzLeveled = 0x4000,
        REF50MHzCalLeveled = 0x80000,
        REF50MHzCalUnLeveled = 0x100000,
        REF4800MHzCalLeveled = 0x200000,
        REF4800MHzCalUnLeveled = 0x400000,
        ExtFreqRefValid = 0x8000000,
        ExtFreqRefNotValid = 0x10000000,
        ExtFreqRefValidStatus = 0x18000000,
        RefUnlockedStatus = 0x1000,
        RefLockedStatus = 0x800,
        LockStatus = 0x061800;
    }


  } // END CLASS
} // END NAMESPACE
