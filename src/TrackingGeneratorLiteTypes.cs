/*
 * Plain data holders for tracking-generator calibration and settings, with no logic beyond field
 * access. FrequencyPoint pairs a frequency with a DAC delta, and TemperatureCoefficient holds one
 * temperature plus an ArrayList of such points.
 * TrackingGeneratorLite.GetTemperatureCoefficientRowChanged fills a TemperatureCoefficient one
 * cell at a time: cell 0 goes to Temperature, and later cells alternate between a new point's
 * Frequency and its DeltaDACValue. InflectionPoint and CalibrationDataInfo form a similar
 * point-and-list pair. InternalTGInformation carries a single snapshot of tracking-generator
 * settings.
 */
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Summary description for FrequencyPoint.
    /// </summary>
    public class FrequencyPoint
    {
        private double m_Frequency = 0; //(Hz)
        /// <summary>
        /// Filled from the odd-numbered cells after the temperature cell, so it always belongs to
        /// the point whose Frequency came from the cell just before it.
        /// </summary>
        private double m_DeltaDACValue = 0;

        /// <summary>
        /// Sets both fields to zero again, matching their initializers, so a new point reads as 0
        /// Hz with no DAC change.
        /// </summary>
        public FrequencyPoint()
        {
            m_Frequency = 0;
            m_DeltaDACValue = 0;
        }

        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }

        public double DeltaDACValue
        {
            get
            {
                return m_DeltaDACValue;
            }
            set
            {
                m_DeltaDACValue = value;
            }
        }
    }
	
    /// <summary>
    /// Summary description for TemperatureCoefficient.
    /// </summary>
    public class TemperatureCoefficient
    {
        private double m_Temperature = 0;

        /// <summary>
        /// Untyped list. Readers cast each entry to FrequencyPoint, so adding any other type fails
        /// later with an InvalidCastException at the cast, not when it is added.
        /// </summary>
        private ArrayList m_FrequencyPoint;

        public TemperatureCoefficient()
        {
            m_Temperature = 0;

            // initialize array if necessary
            if(m_FrequencyPoint == null)
            {
                m_FrequencyPoint = new ArrayList();
            }
        }

        /// <summary>
        /// Set from cell index 0 of a calibration row by the row-changed handler, which then
        /// returns without touching the point list.
        /// </summary>
        public double Temperature
        {
            get
            {
                return m_Temperature;
            }
            set
            {
                m_Temperature = value;
            }
        }

        /// <summary>
        /// Only the getter exists, so callers can't replace the list but do change its contents.
        /// For example, with one point already stored, cell index 3 becomes row 1, column 0: row 1
        /// differs from Count-1 (0), so a new point is appended and gets the frequency. Cell index
        /// 4 then maps to row 1, column 1 and sets that point's DeltaDACValue.
        /// </summary>
        public ArrayList FrequencyPoint
        {
            get
            {
                return m_FrequencyPoint;
            }
        }
    }
	
    /// <summary>
    /// Summary description for InflectionPoint.
    /// </summary>
    public class InflectionPoint
    {
        private double m_Frequency = 0; //(Hz)
        /// <summary>
        /// Unsigned, so negative dB values cannot be stored here. A negative value has to be
        /// converted by the caller, and how that behaves depends on the caller's cast.
        /// </summary>
        private uint m_AttenuatorValue = 0; //(dB)
        private uint m_DACValue = 0;
        private double m_Amplitude = 0;

        public InflectionPoint()
        {
            m_Frequency = 0;
            m_AttenuatorValue = 0;
            m_DACValue = 0;
            m_Amplitude = 0;
        }

        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }

        public uint AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }

        public uint DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                m_DACValue = value;
            }
        }

        public double Amplitude
        {
            get
            {
                return m_Amplitude;
            }
            set
            {
                m_Amplitude = value;
            }
        }
    }

    /// <summary>
    /// Summary description for CalibrationDataInfo.
    /// </summary>
    public class CalibrationDataInfo
    {
        /// <summary>
        /// Kept separately from InflectionPoints.Count. Setting one never updates the other, so
        /// whoever fills the list must keep them in step.
        /// </summary>
        private uint m_LengthOfInflectionPoints = 0;

        /// <summary>
        /// Holds InflectionPoint objects untyped, and is created once by the constructor.
        /// </summary>
        private ArrayList m_InflectionPoints;
		
        public CalibrationDataInfo()
        {
            m_LengthOfInflectionPoints = 0;

            // initialize array if necessary
            if(m_InflectionPoints == null)
            {
                m_InflectionPoints = new ArrayList();
            }
        }
        public uint LengthOfInflectionPoints
        {
            get
            {
                return m_LengthOfInflectionPoints;
            }
            set
            {
                m_LengthOfInflectionPoints = value;
            }
        }
        public ArrayList InflectionPoints
        {
            get
            {
                return m_InflectionPoints;
            }
        }
    }
    /// <summary>
    /// Summary description for InternalTGInformation.
    /// </summary>
    public class InternalTGInformation
    {
        /// <summary>
        /// These defaults mostly match TrackingGeneratorLite's own fields, including band lock -1.
        /// The temperature gain switch is the exception: it starts false here but true there.
        /// </summary>
        protected bool m_InternalTGRFOn = false;
        protected bool m_InternalTGState = false;
        protected bool m_InternalTGTemperatureGainSwitch = false;
        protected double m_InternalTGStartFreq = 0;
        protected double m_InternalTGStopFreq = 0;
        protected double m_InternalTGStartAmpl = 0;
        protected double m_InternalTGStopAmpl = 0;
        protected int m_InternalTGBandLock = -1;
        protected double m_ManualTrackDelayTime = 0;
        protected double m_TGFreqOffset = 0;

        /// <summary>
        /// Repeats the field initializers, so every new instance starts with RF off, zero
        /// frequencies and amplitudes, and band lock -1.
        /// </summary>
        public InternalTGInformation()
        {
            m_InternalTGRFOn = false;
            m_InternalTGState = false;
            m_InternalTGTemperatureGainSwitch = false;
            m_InternalTGStartFreq = 0;
            m_InternalTGStopFreq = 0;
            m_InternalTGStartAmpl = 0;
            m_InternalTGStopAmpl = 0;
            m_InternalTGBandLock = -1;
            m_ManualTrackDelayTime = 0;
            m_TGFreqOffset =0;
        }

        public bool InternalTGRFOn
        {
            get
            {
                return m_InternalTGRFOn;
            }
            set
            {
                m_InternalTGRFOn = value;
            }
        }

        public bool InternalTGState
        {
            get
            {
                return m_InternalTGState;
            }
            set
            {
                m_InternalTGState = value;
            }
        }

        public bool InternalTGTemperatureGainSwitch
        {
            get
            {
                return m_InternalTGTemperatureGainSwitch;
            }
            set 
            {
                m_InternalTGTemperatureGainSwitch = value;
            }
        }

        public double InternalTGStartFreq
        {
            get
            {
                return m_InternalTGStartFreq;
            }
            set
            {
                m_InternalTGStartFreq = value;
            }
        }

        public double InternalTGStopFreq
        {
            get
            {
                return m_InternalTGStopFreq;
            }
            set
            {
                m_InternalTGStopFreq = value;
            }
        }

        public double InternalTGStartAmpl
        {
            get
            {
                return m_InternalTGStartAmpl;
            }
            set
            {
                m_InternalTGStartAmpl = value;
            }
        }

        public double InternalTGStopAmpl
        {
            get
            {
                return m_InternalTGStopAmpl;
            }
            set
            {
                m_InternalTGStopAmpl = value;
            }
        }

        public int InternalTGBandLock
        {
            get
            {
                return m_InternalTGBandLock;
            }
            set
            {
                m_InternalTGBandLock = value;
            }
        }

        public double ManualTrackDelayTime
        {
            get
            {
                return m_ManualTrackDelayTime;
            }
            set
            {
                m_ManualTrackDelayTime = value;
            }
        }

        /// <summary>
        /// In the base TrackingGeneratorLite the FreqOffset property always returns 0 and ignores
        /// writes, so any nonzero value must come from a derived class or be set directly here.
        /// </summary>
        public double TGFreqOffset
        {
            get
            {
                return m_TGFreqOffset;
            }
            set 
            {
                m_TGFreqOffset = value;
            }
        }

    }
}
