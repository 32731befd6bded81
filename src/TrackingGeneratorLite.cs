using System;
using System.Collections.Generic;
using System.Collections;

using Agilent.PhysicsSvcs;
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Keysight.SAPhysics.Interfaces30;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.SA.BackusDsp;  


using Agilent.Physics.HardwareManager;

using Keysight.Physics.IVIDriverAdapter;
using Agilent.SAPhysics.Signal;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

using Agilent.Physics.NativeWrapper;
using AgInfraMeasLogicalDevice2Lib;

using HADS.TrackingGeneratorEnums;


namespace HADS
{
    /// <summary>
    /// Summary description for TrackingGeneratorLite.
    /// </summary>
    abstract public class TrackingGeneratorLite : SweptLogicalMeasHW
    {
        #region TG delay property
        public virtual double TGDelayTimeOfStandardCableForRFBand0
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfStandardCableForUWBand1
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfStandardCableForUWBand2
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfStandardCableForUWBand3
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfStandardCableForUWBand4
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented

            }

        }
        public virtual double TGDelayTimeOfDUTForRFBand0
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfDUTForUWBand1
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfDUTForUWBand2
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfDUTForUWBand3
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        public virtual double TGDelayTimeOfDUTForUWBand4
        {
            get
            {
                return 0;
            }
            set
            {
                // Not implemented
            }
        }
        #endregion
        #region TG Temperature Coefficient
        public virtual TemperatureCoefficient TGTemperatureCoefficientsOfLowTemperature
        {
            get { return new TemperatureCoefficient(); }
        }
        public virtual TemperatureCoefficient TGTemperatureCoefficientsOfNormalTemperature
        {
            get { return new TemperatureCoefficient(); }
        }
        public virtual TemperatureCoefficient TGTemperatureCoefficientsOfHighTemperature
        {
            get { return new TemperatureCoefficient(); }
        }
        #endregion
        protected bool m_InternalTGRFOn = false;
        protected bool m_InternalTGState = false;
        protected bool m_InternalTGTemperatureGainSwitch = true;
        protected int m_AttenuatorValue = 50;
        protected int m_InternalTGBandLock = -1;
        protected int m_MaxSweepPointsPerSegment = 40001;
        protected FrequencyBandEnum m_FrequencyBand = FrequencyBandEnum.InvalidBand;

        public virtual int MaxSweepPointsPerSegment { get { return m_MaxSweepPointsPerSegment; } }
        public virtual bool InternalTGRFOn
        {
            get { return m_InternalTGRFOn; }
            set { m_InternalTGRFOn = value; }
        }
        public virtual bool InternalTGState
        {
            get { return m_InternalTGState; }
            set { m_InternalTGState = value; }
        }
        public virtual FrequencyBandEnum FrequencyBand
        {
            get { return m_FrequencyBand; }
            set { m_FrequencyBand = value; }
        }
        public virtual int InternalTGBandLock
        {
            get { return m_InternalTGBandLock; }
            set { m_InternalTGBandLock = value; }
        }
        public virtual bool InternalTGTemperatureGainSwitch
        {
            get { return m_InternalTGTemperatureGainSwitch; }
            set { m_InternalTGTemperatureGainSwitch = value; }
        }
        public virtual double ManualTrackDelayTime
        {
            get {
                return 0;
            }
            set {
                // Not implemented
            }
        }

        public virtual int AttenuatorValue
        {
            get { return m_AttenuatorValue; }
            set { m_AttenuatorValue = value; }
        }
		public virtual double FreqOffset
		{
		    get {
                return 0;
            }
            set {
                // Not implemented
            }
		}
        public TrackingGeneratorLite()
            : base()
        {
        }
        #region ILogicalHW Members
        /// <summary>
        /// The Physics bind function.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Not implemented
        }
        /// <summary>
        /// The Physics init function.
        /// </summary>
        public override void Init()
        {
            // Not implemented
        }

        #endregion

        #region Communications
        /// <summary>
        /// Tracking Generator needs sweep to be setup.  
        /// </summary>
        public override void SetupSweep(double startFrequency, double stopFrequency,
            double sweepTime, int nBuckets)
        {
            // Not implemented
        }

        /// <summary>
        /// This function handles track to tuned frequency.
        /// This can be used for signle frequency track as well
        /// as center frequency tracking
        /// </summary>
        public override void Tune(double centerFrequency)
        {
            // Not implemented
        }
        /// <summary>
        /// Sweep Execution Lite: Setup interrupt register
        /// </summary>
        public virtual void SetupInterruptRegister()
        {
            // Not implemented
        }
        /// <summary>
        /// Sweep Execution Lite: Implement a call back function to respond to
        /// the interrupt each segment provides.
        /// Do nothing here, derived class IO library must implement this if used.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // Not implemented
        }

        /// <summary>
        /// Sweep Execution Lite: Setup the sweep for a segment
        /// </summary>
        public virtual new void SetupSweep(SweepSegmentInfo segment)
        {
            // Not implemented
        }


        /// <summary>
        /// Sweep Execution Lite: Prepare for this call back function for switching 
        /// internal TG hardware settings for mult-segment sweep
        /// </summary>
        public virtual new void PreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            // Running total of buckets handed to earlier stepped TG segments, so that the last
            // sweep segment can take whatever remains of its LO segment's bucket count.
            int bucketsToAdd = 0;
            try
            {
                // Every sweep segment's InternalTGSegments list is rebuilt from scratch here. A
                // segment with a null list aborts the whole preview through the throw below, which
                // the outer catch then swallows, so any later segments are left unbuilt.
                for (int i = 0; i < segments.Count; i++)    // i for sweep segments
                {
                    SweepSegmentInfo aSegment = segments[i];

                    //Initial with empty container
                    if (aSegment.InternalTGSegments != null)
                    {
                        aSegment.InternalTGSegments.Clear();
                    }
                    else
                    {
                        throw new Exception("TrackingGeneratorLite::PreviewFullSweep(); missing container");
                    }

                    for (int j = 0; j < aSegment.LOSegments.Count; j++)  // j for LO segments
                    {
                        LODataAcqSegment loSegment = (LODataAcqSegment)aSegment.LOSegments[j];
                        // A swept frequency range (start center freq differs from stop) gives a
                        // linear amplitude ramp. Equal frequencies give a zero-span case where the
                        // level is either stepped or held constant.
                        if (UserStartCenterFreq != UserStopCenterFreq)
                        {
                            InternalTGSegment tgSegment = new InternalTGSegment();
                            tgSegment.InternalTGRFOn = aSegment.InternalTGRFOn;
                            tgSegment.InternalTGState = aSegment.InternalTGState;
                            tgSegment.InternalTGFrequencyStart = loSegment.TGStart;
                            tgSegment.InternalTGFrequencyStop = loSegment.TGStop;
                            // This is linear interpolation of amplitude over frequency, anchored
                            // at the user start point. Example: start 1 GHz at -10 dBm, stop 3 GHz
                            // at -20 dBm, and a TG segment starting at 2 GHz gives -10 -
                            // (-10)*(1-2)/2 = -15 dBm. The guard above keeps the divisor non-zero.
                            tgSegment.InternalTGAmplitudeStart = UserStartCenterAmpl - (UserStopCenterAmpl - UserStartCenterAmpl) * (UserStartCenterFreq - tgSegment.InternalTGFrequencyStart) / (UserStopCenterFreq - UserStartCenterFreq);
                            tgSegment.InternalTGAmplitudeStop = UserStartCenterAmpl - (UserStopCenterAmpl - UserStartCenterAmpl) * (UserStartCenterFreq - tgSegment.InternalTGFrequencyStop) / (UserStopCenterFreq - UserStartCenterFreq);
                            tgSegment.InternalTGSweepTime = loSegment.TGSweepTime;
                            tgSegment.InternalTGBuckets = loSegment.NBuckets;
                            tgSegment.ManualTrackDelayTime = ManualTrackDelayTime;
                            tgSegment.InternalTGFrequencyOffset = FreqOffset;
                            
                            // The LO segment's RF band is cast straight to the mixer route enum,
                            // so the two enums must keep matching numeric values.
                            tgSegment.Apply((MixFreqBandRouteSelectEnum)loSegment.RFBand);
                            aSegment.InternalTGSegments.Add(tgSegment);
                        }
                        else
                        {
                            if (UserStartCenterAmpl != UserStopCenterAmpl)
                            {
                                // The step boundaries are the start amplitude, then every
                                // attenuator capability level strictly between start and stop,
                                // then the stop amplitude. With the base placeholder, which
                                // returns a single 0, a 0 dBm boundary is inserted only when 0
                                // lies strictly inside the range.
                                double[] al = CalculateAttenuatorCapability();
                                ArrayList alltemp = new ArrayList();
                                alltemp.Add( UserStartCenterAmpl);
                                for (int ial = 0; ial < al.Length; ial++)
                                {
                                    double amt = al[ial];
                                    if (UserStartCenterAmpl < UserStopCenterAmpl)
                                    {
                                        if (amt > UserStartCenterAmpl && amt < UserStopCenterAmpl)
                                        {
                                            alltemp.Add(amt);
                                        }
                                    }
                                    else if (UserStartCenterAmpl > UserStopCenterAmpl)
                                    {
                                        if (amt > UserStopCenterAmpl && amt < UserStartCenterAmpl)
                                        {
                                            alltemp.Add(amt);
                                        }
                                    }
                                }
                                alltemp.Add(UserStopCenterAmpl);
                                // For a falling level the list is sorted and then reversed so the
                                // boundaries run from start down to stop. A rising list is not
                                // sorted here, so the capability array must already be ascending
                                // for the steps to be in order.
                                if (UserStartCenterAmpl > UserStopCenterAmpl)
                                {
                                    alltemp.Sort();
                                    alltemp.Reverse();
                                }
                                double[] attr = (double[])alltemp.ToArray(typeof(double));
                                for (int i1 = 0; i1 < attr.Length-1; i1++)
                                {
                                    double ast = attr[i1];
                                    double ast1 = attr[i1 + 1];
                                    // Sweep segment i takes only the i-th amplitude step, from
                                    // attr[i] to attr[i+1]. If there are fewer steps than sweep
                                    // segments, the later segments get no TG segment at all.
                                    if (i1 == i)
                                    {
                                        InternalTGSegment tgSegment = new InternalTGSegment();
                                        tgSegment.InternalTGRFOn = aSegment.InternalTGRFOn;
                                        tgSegment.InternalTGState = aSegment.InternalTGState;
                                        tgSegment.InternalTGFrequencyStart = loSegment.TGStart;
                                        tgSegment.InternalTGFrequencyStop = loSegment.TGStop;
                                        tgSegment.InternalTGAmplitudeStart = ast;
                                        tgSegment.InternalTGAmplitudeStop = ast1;

                                        if (i != segments.Count - 1)
                                        {
                                            // Buckets are shared out in proportion to this step's
                                            // share of the total amplitude change. Example: 100
                                            // buckets and a step of -10 to -12 within -10 to -20
                                            // gives 100*(-2)/(-10) = 20. The cast truncates, which
                                            // is why the last segment takes the remainder instead.
                                            tgSegment.InternalTGBuckets = (int)(loSegment.NBuckets * (tgSegment.InternalTGAmplitudeStop - tgSegment.InternalTGAmplitudeStart) / (UserStopCenterAmpl - UserStartCenterAmpl));
                                            bucketsToAdd += tgSegment.InternalTGBuckets;
                                        }
                                        else
                                        {
                                            // The last sweep segment takes the leftover buckets so
                                            // that the truncated shares still sum to NBuckets.
                                            tgSegment.InternalTGBuckets = loSegment.NBuckets - bucketsToAdd;
                                        }
                                        double all = loSegment.NBuckets;
                                        double temp = tgSegment.InternalTGBuckets;
                                        // Sweep time is split in the same proportion as the
                                        // buckets. Example: 20 of 100 buckets over 1 s gives 0.2
                                        // s.
                                        tgSegment.InternalTGSweepTime = aSegment.SweepTime * (temp / all);
                                        
                                        tgSegment.ManualTrackDelayTime = ManualTrackDelayTime;
                                        tgSegment.InternalTGFrequencyOffset = FreqOffset;
                                        tgSegment.Apply((MixFreqBandRouteSelectEnum)loSegment.RFBand);
                                        aSegment.InternalTGSegments.Add(tgSegment);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                InternalTGSegment tgSegment = new InternalTGSegment();
                                tgSegment.InternalTGRFOn = aSegment.InternalTGRFOn;
                                tgSegment.InternalTGState = aSegment.InternalTGState;
                                tgSegment.InternalTGFrequencyStart = loSegment.TGStart;
                                tgSegment.InternalTGFrequencyStop = loSegment.TGStop;
                                tgSegment.InternalTGAmplitudeStart = UserStartCenterAmpl;
                                tgSegment.InternalTGAmplitudeStop = UserStopCenterAmpl;
                                tgSegment.InternalTGSweepTime = aSegment.SweepTime;
                                tgSegment.InternalTGBuckets = loSegment.NBuckets;
                                tgSegment.ManualTrackDelayTime = ManualTrackDelayTime;
                                tgSegment.InternalTGFrequencyOffset = FreqOffset;
                                tgSegment.Apply((MixFreqBandRouteSelectEnum)loSegment.RFBand);
                                aSegment.InternalTGSegments.Add(tgSegment);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Several functions that will not throw exceptions are already implemented
                // Keep the catch in case other functions in the future would throw exceptions
            }
        }
        /// <summary>
        /// Initial internal TG and TG Delay for a full sweep.
        /// This is a callback function for backus level switching.
        /// This is executed once and only once at the start of a sweep acquisition
        /// </summary>
        public virtual void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            // Any exception stops applying the remaining segments without being reported, and the
            // sweep goes on without that correction.
            try
            {
                for (int i = 0; i < segments.Count; i++)    // i for sweep segments
                {
                    SweepSegmentInfo aSegment = segments[i];    // hide vs base hw segment

                    for (int j = 0; j < aSegment.LOSegments.Count; j++)  // j for LO segments
                    {
                        LODataAcqSegment loSegment = (LODataAcqSegment)aSegment.LOSegments[j];

                        // LO backus settings
                        loSegment.Apply();

                        // TG hardware is applied only for data-acquisition LO segments, and it always uses
                        // the first TG segment of the sweep segment. For such segments,
                        // InternalTGSegments therefore needs to be filled by PreviewFullSweep
                        // before this runs.
                        if (loSegment.SegmentType == SegmentType.DataAcq)
                        {
                            // TG backus settings
                            InternalTGSegment tgSegment = (InternalTGSegment)(aSegment.InternalTGSegments[0]);
                            // setup TG detector input and the related cal then
                            tgSegment.Apply(loSegment);
                        }
                    }
                }
            }
            catch (Exception) // The exceptions that may throw will not cause problem, just no correction
            {
                // Several functions that will not throw exceptions are already implemented
                // Keep the catch in case other functions in the future would throw exceptions
            }
        }
        /// <summary>
        /// Sweep Execution Lite: Tracking Generator post preview full sweep
        /// </summary>
        public virtual void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
            // Too model specific   
            // Not implemented
        }
        /// <summary>
        /// Sweep Execution Lite: the capability for InternalTG Attenuator that can correct amplitude error
        /// </summary>
        public virtual double[] CalculateAttenuatorCapability()
        {
            // just a place holder
            return new double[1];
        }
        /// <summary>
        /// Sweep Execution Lite: the capability for InternalTG DAC that can correct amplitude error
        /// </summary>
        public virtual double[] CalculateFrequencyCapability()
        {
            // just a place holder
            return new double[1];
        }
        /// <summary>
        /// calculate TG settling time according to it's freq range
        /// </summary>
        public virtual double GetSettlingTime(double startFreq, double stopFreq)
        {
            // Not implemented
            return 0;
        }
        /// <summary>
        /// get TG specific data that will be changed because of source temperature.
        /// the parameters in the TG delay temperature coefficient files will change
        /// with temperature, that should be find by the related TG manufacturer.
        /// </summary>
        public virtual void GetTemperatureCoefficientRowChanged(TemperatureCoefficient tempTGData,
            CalFileChangedEventArgs e)
        {
            // Each event carries one cell of a coefficient row: cell 0 is the temperature,
            // followed by pairs of frequency and delta DAC value. Example: index 3 gives index 2,
            // which maps to row 1, col 0, a frequency cell.
            int index = e.Index;
            double val = e.Value;

            if (index == 0)//column 0 contains temperature
            {
                tempTGData.Temperature = val;
                return;
            }
            else
            {
                index = index - 1;//remove first column as it has temperature value
                uint row = (uint)(index / 2);
                uint col = (uint)(index % 2);
                FrequencyPoint fp;
                if (col == 0)//columns with 0 and all the even values contain freq points
                {
                    // A new point is appended unless this row is already the last existing point,
                    // in which case that point is reused. A frequency cell must therefore come
                    // before its DAC cell, and rows must arrive in order.
                    if (row != tempTGData.FrequencyPoint.Count - 1)
                    {
                        fp = new FrequencyPoint();
                        tempTGData.FrequencyPoint.Add(fp);
                    }
                    else
                    {
                        fp = (FrequencyPoint)tempTGData.FrequencyPoint[(int)row];
                    }
                }
                else//columns with odd values will contain corresponding DAC values
                {
                    // A DAC cell relies on its row's FrequencyPoint already existing; otherwise
                    // the ArrayList indexer throws.
                    fp = (FrequencyPoint)tempTGData.FrequencyPoint[(int)row];
                }

                switch (col)
                {
                    case 0:
                        fp.Frequency = val;
                        break;
                    case 1:
                        fp.DeltaDACValue = val;
                        break;
                }
            }
        }
        #endregion
    }
}
