/*
 * Holds the settings for one acquisition in a list sequence: sample count and rate, capture
 * segment, front-end and channel-filter values, trigger output choices, and a set of
 * power-accumulation configurations. Every property is a plain get and set over its field, with no
 * checking, so callers must keep related values consistent. copyFrom turns one instance into a
 * copy of another. It builds fresh power-accumulation objects and fresh tap and tail arrays, and
 * reuses this instance's trigger configuration object when one already exists.
 */
using System;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class SacqListSeqAcqConfig
    {
        Guid m_AcquisitionId = Guid.Empty;
        int m_AcquisitionPoints = 0;
        double m_SampleRate = 0;
        CaptureMemorySegment m_CaptureSegment;
        /// <summary>
        /// copyFrom uses this count to size and fill the power-accumulation array. Setting it does
        /// not resize m_PowerAccumulations, and assigning the array does not update this count.
        /// </summary>
        int m_NumPowerAccumulations = 0;
        SacqListSeqPowerAccConfig[] m_PowerAccumulations = null;
        Agilent.Physics.CaptureType m_CaptureType = 0;
        double m_IFBW = 0;
        double m_AcquisitionTime = 0;
        double m_AcquisitionRecovery = 0;
        bool m_SameAsPrevFrontEnd = false;
        double m_RFFlatnessPoint = 0;
        double m_FeGainPoint = 0;
        double m_CenterFrequency = 0;
        double m_ChannelFilterAlpha = 0;
        double m_ChannelFilterBandwidth = 0;
		double m_ChannelFilterDelay = 0;
        Agilent.Physics.ChannelFilterShapeEnum m_ChannelFilterShape = 0;
        int m_ChannelFilterTapCount = 0;
        double[] m_ChannelFilterTapsChB = null;
        double[] m_TailData = null;
        /// <summary>
        /// Stays null until it is set or until copyFrom creates one.
        /// </summary>
        SacqTriggerConfig m_TriggerConfig;
        Agilent.Physics.TriggerOutType m_Trigger1Output;
        Agilent.Physics.TriggerOutPolarity m_Trigger1OutputPolarity;
        bool m_InternalTriggerOutput = false;

        public Guid AcquisitionId
        {
            get { return m_AcquisitionId; }
            set { m_AcquisitionId = value; }
        }

        public int AcquisitionPoints
        {
            get { return m_AcquisitionPoints; }
            set { m_AcquisitionPoints = value; }
        }

        public double AcquisitionTime
        {
            get { return m_AcquisitionTime; }
            set { m_AcquisitionTime = value; }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public CaptureMemorySegment CaptureSegment
        {
            get { return m_CaptureSegment; }
            set { m_CaptureSegment = value; }
        }

        public int NumPowerAccumulations
        {
            get { return m_NumPowerAccumulations; }
            set { m_NumPowerAccumulations = value; }
        }
       
        public SacqListSeqPowerAccConfig[] PowerAccumulations
        {
            get { return m_PowerAccumulations; }
            set { m_PowerAccumulations = value; }
        }

        public Agilent.Physics.CaptureType CaptureType
        {
            get { return m_CaptureType; }
            set { m_CaptureType = value; }
        }

        public double IFBW
        {
            get { return m_IFBW; }
            set { m_IFBW = value; }
        }

        public double AcquisitionRecovery
        {
            get { return m_AcquisitionRecovery; }
            set { m_AcquisitionRecovery = value; }
        }

        public bool SameAsPrevFrontEnd
        {
            get { return m_SameAsPrevFrontEnd; }
            set { m_SameAsPrevFrontEnd = value; }
        }

        public double RFFlatnessPoint
        {
            get { return m_RFFlatnessPoint; }
            set { m_RFFlatnessPoint = value; }
        }


        public double FeGainPoint
        {
            get { return m_FeGainPoint; }
            set { m_FeGainPoint = value; }
        }

        public double ChannelFilterAlpha
        {
            get { return m_ChannelFilterAlpha; }
            set { m_ChannelFilterAlpha = value; }
        }

        public double ChannelFilterBandwidth
        {
            get { return m_ChannelFilterBandwidth; }
            set { m_ChannelFilterBandwidth = value; }
        }

        public double ChannelFilterDelay
        {
            get { return m_ChannelFilterDelay; }
            set { m_ChannelFilterDelay = value; }
        }

        public Agilent.Physics.ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }

        public int ChannelFilterTapCount
        {
            get { return m_ChannelFilterTapCount; }
            set { m_ChannelFilterTapCount = value; }
        }        

        /// <summary>
        /// The property hands out and stores the array reference itself, so a caller that changes
        /// the returned array also changes this configuration; only copyFrom makes a separate copy.
        /// </summary>
        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTapsChB; }
            set { m_ChannelFilterTapsChB = value; } 
        }        

        public SacqTriggerConfig TriggerConfig
        {
            get { return m_TriggerConfig; }
            set { m_TriggerConfig = value; } 
        }

        public Agilent.Physics.TriggerOutType Trigger1Output
        {
            get { return m_Trigger1Output; }
            set { m_Trigger1Output = value; } 
        }

        public Agilent.Physics.TriggerOutPolarity Trigger1OutputPolarity
        {
            get { return m_Trigger1OutputPolarity; }
            set { m_Trigger1OutputPolarity = value; } 
        }

        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }

        public bool InternalTriggerOutput
       {
            get { return m_InternalTriggerOutput; }
            set { m_InternalTriggerOutput = value; }
        }

        /// <summary>
        /// The array is stored and returned by reference, with the same sharing as
        /// ChannelFilterTaps.
        /// </summary>
        public double[] TailData
        {
            get { return m_TailData; }
            set { m_TailData = value; }
        }

        /// <summary>
        /// Copies every setting from src into this instance. src must not be null, and its
        /// power-accumulation array must have at least NumPowerAccumulations entries, because each
        /// one is read by index.
        /// </summary>
        public void copyFrom(SacqListSeqAcqConfig src)
        {
            m_AcquisitionId = src.AcquisitionId;
            // Fields are read directly from src rather than through properties; AcquisitionId is
            // the one value copied through its getter, which returns the same field.
            m_AcquisitionPoints = src.m_AcquisitionPoints;
            m_SampleRate = src.m_SampleRate;
            m_CaptureSegment = src.m_CaptureSegment;
            // A new array replaces the old one, so this instance never shares the array with src.
            // The new slots start null, so the loop below creates an object for each before
            // copying into it. Example: a count of 3 yields three fresh SacqListSeqPowerAccConfig
            // instances, each copied from the matching src entry.
            m_PowerAccumulations = new SacqListSeqPowerAccConfig[src.m_NumPowerAccumulations];
            m_NumPowerAccumulations = src.m_NumPowerAccumulations;
            for (int i = 0; i < m_NumPowerAccumulations; ++i)
            {
                if (m_PowerAccumulations[i] == null)
                    m_PowerAccumulations[i] = new SacqListSeqPowerAccConfig();
                 
                m_PowerAccumulations[i].copyFrom(src.m_PowerAccumulations[i]);    
            }
           
            m_AcquisitionTime = src.m_AcquisitionTime;
            m_CaptureType = src.m_CaptureType;
            m_IFBW = src.m_IFBW;
            m_CenterFrequency = src.m_CenterFrequency;
            m_AcquisitionRecovery = src.m_AcquisitionRecovery;                
            m_SameAsPrevFrontEnd = src.m_SameAsPrevFrontEnd;
            m_RFFlatnessPoint = src.m_RFFlatnessPoint; 
            m_FeGainPoint = src.m_FeGainPoint;
                       
            m_ChannelFilterAlpha = src.m_ChannelFilterAlpha;
            m_ChannelFilterBandwidth = src.m_ChannelFilterBandwidth;
            m_ChannelFilterDelay = src.m_ChannelFilterDelay;
            m_ChannelFilterShape = src.m_ChannelFilterShape;
            m_ChannelFilterTapCount = src.m_ChannelFilterTapCount;

            // Taps are copied element by element into a new array of the same length, so later
            // edits to either object's taps do not reach the other.
            if (src.m_ChannelFilterTapsChB != null)
            {
                m_ChannelFilterTapsChB = new double[src.m_ChannelFilterTapsChB.Length];
                Array.Copy(src.m_ChannelFilterTapsChB, m_ChannelFilterTapsChB, m_ChannelFilterTapsChB.Length);
            }

            if(src.m_TailData != null)
            {
                m_TailData = new double[src.m_TailData.Length];
                Array.Copy(src.m_TailData, m_TailData, m_TailData.Length);
            }
            

            // An existing trigger configuration object is kept and overwritten in place, so anyone
            // holding a reference to it sees the new values; a new one is made only when none
            // exists yet.
            if (m_TriggerConfig == null)
                m_TriggerConfig = new SacqTriggerConfig();

            m_TriggerConfig.copyFrom(src.m_TriggerConfig);
            m_Trigger1Output = src.m_Trigger1Output;
            m_Trigger1OutputPolarity = src.m_Trigger1OutputPolarity;
            m_InternalTriggerOutput = src.m_InternalTriggerOutput;
        }
    }
}
