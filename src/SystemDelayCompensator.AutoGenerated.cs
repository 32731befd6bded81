/*
 * Sums calibrated and hardware-reported delays into trigger-to-data latency figures for the signal
 * path. Bind must run first: it allocates the per-IF delay tables, looks up the trigger, digital
 * IF, front-end, analog IF, wideband IF and preselector parts by name from the hardware manager,
 * and subscribes to three calibration files whose row-change events fill the tables and the FMT
 * slope and offset. GetSystemDelay and GetIQTriggerLatency then add a table entry, the trigger
 * delay, the front-end and preselector delays and the IF route delays chosen by trigger source and
 * IF type. Each hardware term is skipped when its part was not found. Init copies coefficient
 * columns from the Ref10 delay file into the coefficient buffers.
 */
using Agilent.Physics;
using Agilent.SAPhysics;
using System;
using System.Linq;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Alignment.HardwareControl;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.BackusDsp;
using Agilent.Physics.HardwareManager.General;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.HardwareControl;
namespace HADS
{
[CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.DelayCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
public class SystemDelayCompensator : CompensatorHw 
{

/// <summary>
/// Each hardware reference is filled in Bind with an as-cast, so it is null when the part is absent
/// or of another type; the delay methods check each one before use.
/// </summary>
private HADS.SigAcq.ToronadoTrigger m_ToronadoTrigger;
private HADS.SigAcq.ToronadoDigitalIf m_ToronadoDigitalIf;
private FESignalRoute m_FESignalRoute;
private SAAifSignalRoute m_AifSignalRoute;
private Aif255SignalRoute m_WideBandAifSignalRoute;
private Preselector m_Preselector;
private HWCapabilitiesContainer m_HWCapabilitiesContainer;
/// <summary>
/// Three per-IF delays from the SystemDelay cal file, rows 1 to 3 in order: slot 0 serves
/// full-bandwidth IF types and the TriggerSource overload, slot 1 DCBypassUltraWideband, slot 2
/// DCBypassWideband. It is allocated in Bind, so it is null until then.
/// </summary>
private double[] m_SystemDelay;
/// <summary>
/// Filled from rows 1 to 3 of the MasterSlaveRef10Delays file by Ref10SystemDelayRowChanged.
/// </summary>
private double[] m_Ref10SystemDelay;
private double[] m_Ref10VideoTriggerSystemDelay;
/// <summary>
/// Coefficient buffers sized by the m_numCoeffs counts below; Init fills each one from consecutive
/// Ref10 file columns, starting one past the matching index field.
/// </summary>
private double[] m_NBCoeffs;
private double[] m_DIF10Coeffs;
private double[] m_MBCoeffs;
private double m_FreeRunRef10TriggerDelay;
private int m_numCoeffsNB;
private int m_numCoeffsDIF10;
private int m_numCoeffsMB;
/// <summary>
/// Row numbers in the MasterSlaveRef10Delays file. Ref10SystemDelayRowChanged compares against the
/// same values 11, 21 and 31 written as literals, so changing one here means changing that handler
/// too.
/// </summary>
private int m_NBCoeffsIndex;
private int m_DIF10CoeffsIndex;
private int m_MBCoeffsIndex;
private int m_FreeRunRef10TriggerDelayIndex;
private double m_FMTTriggerDelayCompensationSlope;
private double m_FMTTriggerDelayCompensationOffset;

/// <summary>
/// Inclusive range of SystemDelay cal rows that map onto m_SystemDelay: row 1 lands in slot 0 and
/// row 3 in slot 2, which matches the three-element array from Bind.
/// </summary>
private const int sm_startSystemDelayIndex = 1;
private const int sm_stopSystemDelayIndex = 3;

private double m_ExtraDelay;
// ===================================
/// <summary>
/// SystemDelayCompensator
/// </summary>
public SystemDelayCompensator()
{

// Each array must keep the length of its count, because Init writes exactly that many entries into
// it.
m_numCoeffsNB = 0;
 m_NBCoeffs = new double[m_numCoeffsNB];
m_numCoeffsDIF10 = 0;
 m_DIF10Coeffs = new double[m_numCoeffsDIF10];
m_numCoeffsMB= 0;
 m_MBCoeffs = new double[m_numCoeffsMB];
m_FreeRunRef10TriggerDelay = 0.000000000000000e+000;

// Column numbers in the Ref10 delay file; each coefficient block starts at the column after its
// index.
m_NBCoeffsIndex= 11;
m_DIF10CoeffsIndex= 21;
m_MBCoeffsIndex= 31;
m_FreeRunRef10TriggerDelayIndex= 41;
m_ExtraDelay = 0;

}
// ===================================
public double ExtraDelay
{
    // Added at the end of GetIQTriggerLatency on every path, including the Immediate and
    // ExternalPerSweep cases that otherwise report zero.
    get {
        return m_ExtraDelay;
    }
    set {
        m_ExtraDelay = value;
    }
}
/// <summary>
/// Bind
/// </summary>
public override void Bind(HardwareManager hwMgr)
{
// The tables exist before the cal-file handlers are attached below, since those handlers write
// straight into them; any row never reported stays zero.
m_SystemDelay = new double[3];
m_Ref10SystemDelay = new double[3];
m_Ref10VideoTriggerSystemDelay = new double[3];
base.Bind (hwMgr);

m_ToronadoTrigger = hwMgr.GetHardware(("ToronadoTrigger")) as HADS.SigAcq.ToronadoTrigger;
m_ToronadoDigitalIf = hwMgr.GetHardware(("ToronadoDigitalIf")) as HADS.SigAcq.ToronadoDigitalIf;
m_FESignalRoute = hwMgr.GetHardware(("FESignalRoute")) as FESignalRoute;
m_AifSignalRoute = hwMgr.GetHardware(("AifSignalRoute")) as SAAifSignalRoute;
m_WideBandAifSignalRoute = hwMgr.GetHardware(("WideBandAifSignalRoute")) as Aif255SignalRoute;
m_Preselector = hwMgr.GetHardware(("Preselector")) as Preselector;
m_HWCapabilitiesContainer = hwMgr.GetHardware(("HWCapabilitiesContainer")) as HWCapabilitiesContainer;

// Each of the three cal files is optional: when the factory returns no BasicCalFile, its handler
// is not attached and the values it would supply keep their defaults.
BasicCalFile tempBasicCalFile;
tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SystemDelay") as BasicCalFile;
if (tempBasicCalFile != null)
{
    tempBasicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemDelayRowChanged);
}
tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("MasterSlaveRef10Delays") as BasicCalFile;
if (tempBasicCalFile != null)
{
    tempBasicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Ref10SystemDelayRowChanged);
}
tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("FmtTriggerDelayCompensation") as BasicCalFile;
if (tempBasicCalFile != null)
{
    tempBasicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FmtTriggerDelayCompensationRowChanged);
}
}
// ===================================
public override void Init()
{
    // Without the Ref10 delay file the coefficient arrays keep their current contents.
    BasicCalFile delayOffsetsCalibrationFile = AlignDataFactory.Instance.GetCalFile("MasterSlaveRef10Delays") as BasicCalFile;
    if (delayOffsetsCalibrationFile != null)
    {
        // The first NB coefficient is column 12, since m_NBCoeffsIndex is 11; with two
        // coefficients, columns 12 and 13 would fill slots 0 and 1.
        int calColIndex = m_NBCoeffsIndex + 1;
        if (m_numCoeffsNB > 0)
        {
            for (int i = 0; i < m_numCoeffsNB; i++)
            {
                m_NBCoeffs[i] = delayOffsetsCalibrationFile.GetValue(calColIndex);
                calColIndex += 1;
            }
        }

        calColIndex = m_DIF10CoeffsIndex + 1;
        for (int i = 0; (i < m_numCoeffsDIF10); i++)
        {
            m_DIF10Coeffs[i] = delayOffsetsCalibrationFile.GetValue(calColIndex);
            calColIndex += 1;
        }

        calColIndex = m_MBCoeffsIndex + 1;
        if (m_numCoeffsMB > 0)
        {
            for (int i = 0; i < m_numCoeffsMB; i++)
            {
                m_MBCoeffs[i] = delayOffsetsCalibrationFile.GetValue(calColIndex);
                calColIndex += 1;
            }
        }
    }
}

// ===================================
public double GetSystemDelay(TriggerSource trigger)
{
    // Needs Bind first, because the non-sweep path indexes m_SystemDelay. Per-sweep external
    // triggers get only the trigger hardware's own delay. Every other source adds table slot 0,
    // the trigger delay, the prefilter delay, the front-end delay, the preselector delay for bands
    // above RFBand0 and the analog IF route delay, plus that route's RF burst delay for
    // ExternalPerBurst.
    double systemDelay = 0;
    if (trigger == TriggerSource.ExternalPerSweep) // don't compensate for ext/sweep trigger but still return ToronoadoTrigger
    {
        if (m_ToronadoTrigger != null)
        {
            systemDelay += m_ToronadoTrigger.GetSystemDelay(trigger);
        }
    }
    else
    {
        // Slot 0 is the full-bandwidth entry, taken from cal row 1.
        systemDelay += m_SystemDelay[sm_startSystemDelayIndex - 1];

        if (m_ToronadoTrigger != null)
        {
            systemDelay += m_ToronadoTrigger.GetSystemDelay(trigger);
        }

        if (m_ToronadoDigitalIf != null && m_AifSignalRoute != null)
        {
            // The prefilter is the analog IF route's; without that route there is none to compensate.
            systemDelay += m_ToronadoDigitalIf.PreviewPrefilterCompensationDelay(m_AifSignalRoute.PrefilterBandWidthInHz, m_AifSignalRoute.Prefilter, m_ToronadoDigitalIf.IQDecRate);
        }

        if (m_FESignalRoute != null)
        {
            systemDelay += m_FESignalRoute.SystemDelay;

            if (m_Preselector != null)
            {
                // Relies on enum order: only bands declared after RFBand0 pass through the
                // preselector term.
                if (m_FESignalRoute.MixFreqBandRoute > MixFreqBandRouteSelectEnum.RFBand0)
                {
                    systemDelay += m_Preselector.SystemDelay;
                }
            }

        }

        if (m_AifSignalRoute != null)
        {
            systemDelay += m_AifSignalRoute.SystemDelay;

            if (trigger == TriggerSource.ExternalPerBurst)
            {
                systemDelay += m_AifSignalRoute.RFBurstDelay;
            }
        }
    }

    return systemDelay;
}

public double GetIQTriggerLatency(IFTypes ifType, TriggerSource trigger)
{
    // Needs Bind first, because the table lookup reads m_SystemDelay. Unlike GetSystemDelay,
    // Immediate also reports zero here, and the starting table value depends on the IF type.
    // Example: DCBypassWideband with ExternalPerBurst sums table slot 2, the trigger delay, the
    // front-end and preselector terms and the wideband IF route delay. The analog route and its
    // burst delay are skipped, so burst triggering adds nothing extra for that IF type.
    double systemDelay;

    if ((trigger == TriggerSource.ExternalPerSweep) || (trigger == TriggerSource.Immediate))
    {
        systemDelay = 0;
    }
    else
    {
        systemDelay = GetSystemDelay(ifType);

		if (m_ToronadoTrigger != null)
		{
		    systemDelay += m_ToronadoTrigger.GetSystemDelay(trigger);
		}

        if (m_FESignalRoute != null)
        {
            systemDelay += m_FESignalRoute.SystemDelay;

            if (m_Preselector != null)
            {
                if (m_FESignalRoute.MixFreqBandRoute > MixFreqBandRouteSelectEnum.RFBand0)
                {
                    systemDelay += m_Preselector.SystemDelay;
                }
            }
        }

        // The analog IF route is counted only for IF types other than Full and the two DC-bypass
        // types.
        if ((ifType != IFTypes.Full) && 
            (ifType != IFTypes.DCBypassWideband) &&
            (ifType != IFTypes.DCBypassUltraWideband) &&
            (m_AifSignalRoute != null))
        {
            systemDelay += m_AifSignalRoute.SystemDelay;

            if (trigger == TriggerSource.ExternalPerBurst)
			{
				systemDelay += m_AifSignalRoute.RFBurstDelay;
			}
		}

        // Only DCBypassWideband adds the wideband IF route; DCBypassUltraWideband gets neither IF
        // route term.
        if ((ifType == IFTypes.DCBypassWideband) && (m_WideBandAifSignalRoute != null))
        {
            systemDelay += m_WideBandAifSignalRoute.SystemDelay;
        }
    }

    // Applied after the branch, so the extra delay is reported even when the trigger source gives
    // zero.
    systemDelay += m_ExtraDelay;

    return systemDelay;
}

public double GetSyncRef10SystemDelay(IFTypes ifType, TriggerSource trigger, double sampleTime)
{
    // don't compensate for free_running
    return 0;
}

// ===================================
private void FmtTriggerDelayCompensationRowChanged(object sender, CalFileChangedEventArgs e)
{
    // Rows 1 and 2 set the slope and offset read by GetFMTTriggerDelayCompensation; row 0 and any
    // other row change nothing.
    int index = e.Index;
    if (index == 0)  // Address
    {
    }
    else if (index == 1) // m_FMTTriggerDelayCompensationSlope
    {
        m_FMTTriggerDelayCompensationSlope = e.Value;
    }
    else if (index == 2) // m_FMTTriggerDelayCompensationOffset
    {
        m_FMTTriggerDelayCompensationOffset = e.Value;
    }
}

private double GetSystemDelay(IFTypes ifType)  // hz
{
    bool isFullBw = false;
    // Every IF type other than the two DC-bypass types counts as full bandwidth and uses slot 0.
    int systemDelayIndex = 0;
    double systemDelay = 0;
    switch (ifType) // positions are in order they were read in VA
    {
        case IFTypes.DCBypassWideband:
            systemDelayIndex = 2;
            break;
        case IFTypes.DCBypassUltraWideband:
            systemDelayIndex = 1;
            break;
        default:
            isFullBw = true;
            systemDelayIndex = 0;
            break;
    }

    // When the index is out of range the delay stays zero.
    if (systemDelayIndex < m_SystemDelay.Length)
    {
        systemDelay = m_SystemDelay[systemDelayIndex];
    }

    // if this is a DFO instrument, adjust the system delay if the capability for the current IFType is found in DifKeys.xml
    if (isFullBw && (m_HWCapabilitiesContainer != null))
    {	
        // The 10 ns adjustment applies only to full-bandwidth types, only on an instrument that
        // has wideband direct digitizers or a MaxFreq above 26.5e9, and only when the capability
        // list for this IF type names DCBypass4900.
        DifCapabilitiesContainer[] directDigitizers = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.DCBypassWideband);
        if ((directDigitizers != null && directDigitizers.Length > 0) || (m_HWCapabilitiesContainer.MaxFreq > 26.5e9))
        {
            if (m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType)).DeviceCapability.Contains(FpgaCapability.DCBypass4900.ToString()))
            {
                systemDelay += 10e-9; // 32768 x DBFx256 divided by 2vGHz is 16.3842us, so add 10ns to make it multiple of 2*Fs
            }
        }
   }

    return systemDelay;
}

// ===================================
// Fmt trigger delay systemDelay compensation
public double GetFMTTriggerDelayCompensation(double sampleTime)  // sec
{
    // Linear in sample time, then negated. Example: slope 2, offset 1e-9 and sample time 1e-8 give
    // -(2e-8 + 1e-9) = -2.1e-8. Both terms stay zero until the FMT cal file reports rows 1 and 2.
    return -1*(m_FMTTriggerDelayCompensationSlope*sampleTime + m_FMTTriggerDelayCompensationOffset);
}

// ===================================
private void SystemDelayRowChanged(object sender, CalFileChangedEventArgs e)
{
    // Maps cal rows 1 to 3 onto slots 0 to 2, so row 2 sets the DCBypassUltraWideband delay; rows
    // outside the range, including row 0, are dropped.
    int index = e.Index;
    if ((index >= sm_startSystemDelayIndex) && (index <= sm_stopSystemDelayIndex))
    {
         m_SystemDelay[index - sm_startSystemDelayIndex] = e.Value;
    }
}

private void Ref10SystemDelayRowChanged(object sender, CalFileChangedEventArgs e)
{
    // Rows 1 to 3 go to m_Ref10SystemDelay slots 0 to 2, and rows 11, 21 and 31 go to the three
    // video-trigger slots. The row held in m_FreeRunRef10TriggerDelayIndex, which the constructor
    // sets to 41, sets the free-run delay; other rows above 3 are ignored.
    int index = e.Index;
    if (index == 0) 
    {
    }
    else if (index <= 0x3)
    {
        m_Ref10SystemDelay[index -1] = e.Value;
    }
    else if (index == 0x000B) //m_NBCoeffsIndex
    {
        m_Ref10VideoTriggerSystemDelay[0] = e.Value;
    }
    else if (index == 0x0015) // m_DIF10CoeffsIndex
    {
        m_Ref10VideoTriggerSystemDelay[1] = e.Value;
    }
    else if (index == 0x001F) // m_MBCoeffsIndex
    {
        m_Ref10VideoTriggerSystemDelay[2] = e.Value;
    }
    else if (index == m_FreeRunRef10TriggerDelayIndex) // free run delay
    {
        m_FreeRunRef10TriggerDelay = e.Value;
    }

}

}
}
