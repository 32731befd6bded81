// Stand-in for the host framework's logging and bus driver codes (namespace
// Agilent.Physics.Logging): traces go to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Agilent.Physics.Logging
{
    /// <summary>The framework's trace sink.</summary>
    public static class PhysicsTrace
    {
        /// <summary>The trace levels that the host set (the flags of a trace source's switch).</summary>
        public static SourceLevels TraceLevel { get; set; } = SourceLevels.Warning;

        /// <summary>The level as a number: 0 off, 1 errors, 2 warnings, 3 information, 4 verbose.</summary>
        public static int ConvertTraceLevelToInt(SourceLevels level)
        {
            SourceLevels[] levels = { SourceLevels.Verbose, SourceLevels.Information, SourceLevels.Warning, SourceLevels.Error };
            for (int i = 0; i < levels.Length; i++)
            {
                if ((level & levels[i]) == levels[i])
                    return levels.Length - i;
            }
            return 0;
        }

        public static void Trace(TraceEventType eventType, string message)
        {
            System.Diagnostics.Trace.WriteLine(eventType + ": " + message);
        }

        /// <summary>A trace of a composite format and its arguments.</summary>
        public static void Trace(TraceEventType eventType, string format, params object[] args)
        {
            Trace(eventType, string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
        }

        public static void TraceException(string message, Exception ex)
        {
            Trace(TraceEventType.Error, message + ": " + ex);
        }

        public static void PostToLog(EventLogEntryType entryType, string message)
        {
            Trace(TraceEventType.Warning, message);
        }
    }

    /// <summary>Control codes of the bus SRQn latch.</summary>
    public static class SrqnCmdCodes
    {
        public const int Write_ConfigReg = 0x101;
        public const int Read_Wait_Pending_LastShot = 0x102;
        public const int Off_Queue_Active = 0x103;
    }

    /// <summary>Control codes of the bus sync latch.</summary>
    public static class SyncIoCmdCodes
    {
        public const int SyncIo_Identify_Device = 0x201;
        public const int SyncIo_FlushBegin = 0x202;
        public const int SyncIo_EnableCmdLog = 0x203;
        public const int SyncIo_DisableCmdLog = 0x204;
    }
}

namespace Agilent.Physics.Logging
{
    public partial class HWAccListInfo
    {
        public double EAtten { get; set; }
    }
    public partial class HWAccListIQInfoForLS : global::Agilent.Physics.Logging.HWAccListInfo
    {
        public double AutoFEGain { get; set; }
        public global::Agilent.Physics.PreAmpMode PreAmpMode { get; set; }
        public bool EAttenBypass { get; set; }
        public int MixingBand { get; set; }
    }
    public partial class HWAccListSweepInfoForLS : global::Agilent.Physics.Logging.HWAccListInfo
    {
        public global::Agilent.Physics.PreAmpMode PreAmpMode { get; set; }
        public bool EAttenBypass { get; set; }
        public int MixingBand { get; set; }
    }
    public partial class hwUpdateIntervalInfo
    {
    }
    /// <summary>The streaming states by name: Off is the state of no IQ streaming.</summary>
    public partial class IQStreamingType
    {
        public static global::Agilent.Physics.IQStreamingState Off { get; } = global::Agilent.Physics.IQStreamingState.Off;
    }
    public partial class MixerBand
    {
        /// <summary>The regular (RF, band 0) mixer band.</summary>
        public static global::HADS.MixFreqBandRouteSelectEnum BandReg { get; } = global::HADS.MixFreqBandRouteSelectEnum.RFBand0;
    }
    public partial class PowerDetectorType
    {
    }
    public partial class PowerMeasurementMethod
    {
    }
    public partial class PowerResolutionBandwidthMode
    {
    }
    public partial class UpdateIntervalInfo
    {
    }
    public partial class USBDeviceType
    {
        public static object External_Mixer { get; set; }
        public static object PSA_Series_Instrument { get; set; }
        public static object DeviceNoiseSource { get; set; }
        public static object ExternalUsbPreamp { get; set; }
        public static object SaTriggerComputer { get; set; }
    }

}
