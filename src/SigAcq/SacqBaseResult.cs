/*
 * Holds the values that one signal acquisition reports back: a status code, overrange and
 * data-lost flags, the IF bandwidth, decimation and sample period actually used, trigger timing in
 * seconds, and data-format settings. Every value is a plain read-write property over a private
 * field, with no checks on range or on consistency between values. The constructor seeds DBFS with
 * double.MinValue, while every other field starts at its type default. copyFrom duplicates the
 * whole state field by field, so a derived result can call it to copy the shared part before its
 * own. SetBufferRef and SetDataBufferSize are empty virtual hooks at this level.
 */
using Agilent.SA.Physics.CommonStructures;
using Agilent.Physics;

namespace HADS.SigAcq
{
	public class SacqBaseResult
	{
		private int m_AcquiredPoints;
		/// <summary>
		/// Kept apart from the acquisition fields and exposed by the PreviewOnly property at the
		/// end of the class; copyFrom copies it like the rest.
		/// </summary>
		private bool m_PreviewOnly;


		private bool m_AcqWasAutoTrig;
		private double m_ActualIFBW;
		private bool m_SpectralInversion;
		private int m_DecimationRatio;
		private int m_IfBwDelay;
		private bool m_ADCOverRange;
		private bool m_FIROverRange;
		private bool m_DataLost;
		private double m_TriggerInterpTimeInSecs;
		private double m_TriggerDelayRemainderInSecs;
		private double m_SyncTriggerDelayInSecs;
		private int m_ActualVideoDecimation;
		private SacqStatusCODE m_SacqStatus;
		private ulong m_SweepLength;
		private double m_AuxTriggerDelayInSecs;
		private double m_ActualSamplePeriod;
		private IFTypes m_ActualIFType;
		private bool m_RFPreselOverloaded;
		private bool m_BitPacking32Bits;
		private bool m_IFFlatnessExtended;
		private double m_DBFS;
		private AIFSignalRouteConfig.DualIFConfiguration m_DualIFSetting;
		private int m_MinNumberOfFFTs;
		private double m_TQTTimeStepSize;

		public SacqBaseResult()
		{
			// The other fields start at 0, false or the enum's zero value, but DBFS starts at the
			// most negative double. A result that is never assigned a DBFS therefore reads back as
			// about -1.8e308 instead of 0.
			m_DBFS = double.MinValue;
		}

		/// <summary>
		/// This property is virtual, as are ActualIFBW, ActualVideoDecimation and
		/// ActualSamplePeriod. copyFrom reads the source's backing fields directly, so an override
		/// that returns a computed value does not change what gets copied.
		/// </summary>
		public virtual int AcquiredPoints
		{
			get { return m_AcquiredPoints; }
			set { m_AcquiredPoints = value; }
		}

		public virtual double ActualIFBW
		{
			get { return m_ActualIFBW; }
			set { m_ActualIFBW = value; }
		}

		public int DecimationRatio
		{
			get { return m_DecimationRatio; }
			set { m_DecimationRatio = value; }
		}

		public int IfBwDelay
		{
			get { return m_IfBwDelay; }
			set { m_IfBwDelay = value; }
		}

		public bool AcqWasAutoTrig
		{
			get { return m_AcqWasAutoTrig; }
			set { m_AcqWasAutoTrig = value; }
		}

		public SacqStatusCODE SacqStatus
		{
			get { return m_SacqStatus; }
			set { m_SacqStatus = value; }
		}

		public bool SpectralInversion
		{
			get { return m_SpectralInversion; }
			set { m_SpectralInversion = value; }
		}
		public bool ADCOverRange
		{
			get { return m_ADCOverRange; }
			set { m_ADCOverRange = value; }
		}
		public bool FIROverRange
		{
			get { return m_FIROverRange; }
			set { m_FIROverRange = value; }
		}
		public bool DataLost
		{
			get { return m_DataLost; }
			set { m_DataLost = value; }
		}
		public double TriggerInterpTimeInSecs
		{
			get { return m_TriggerInterpTimeInSecs; }
			set { m_TriggerInterpTimeInSecs = value; }
		}
		public double TriggerDelayRemainderInSecs
		{
			get { return m_TriggerDelayRemainderInSecs; }
			set { m_TriggerDelayRemainderInSecs = value; }
		}
		public double SyncTriggerDelayInSecs
		{
			get { return m_SyncTriggerDelayInSecs; }
			set { m_SyncTriggerDelayInSecs = value; }
		}
		public ulong SweepLength
		{
			get { return m_SweepLength; }
			set { m_SweepLength = value; }
		}
		public virtual int ActualVideoDecimation
		{
			get { return m_ActualVideoDecimation; }
			set { m_ActualVideoDecimation = value; }
		}

		public double AuxTriggerDelayInSecs
		{
			get { return m_AuxTriggerDelayInSecs; }
			set { m_AuxTriggerDelayInSecs = value; }
		}

		public virtual double ActualSamplePeriod
		{
			get { return m_ActualSamplePeriod; }
			set { m_ActualSamplePeriod = value; }
		}

		public IFTypes ActualIFType
		{
			get { return m_ActualIFType; }
			set { m_ActualIFType = value; }
		}
		public bool RFPreselOverloaded
		{
			get { return m_RFPreselOverloaded; }
			set { m_RFPreselOverloaded = value; }
		}
		public bool BitPacking32Bits
		{
			get { return m_BitPacking32Bits; }
			set { m_BitPacking32Bits = value; }
		}

		public bool IFFlatnessExtended
		{
			get { return m_IFFlatnessExtended; }
			set { m_IFFlatnessExtended = value; }
		}

		public double DBFS
		{
			get { return m_DBFS; }
			set { m_DBFS = value; }
		}

		public AIFSignalRouteConfig.DualIFConfiguration DualIFSetting
		{
			get { return m_DualIFSetting; }
			set { m_DualIFSetting = value; }
		}

		public int MinNumberOfFFTs
		{
			get { return m_MinNumberOfFFTs; }
			set { m_MinNumberOfFFTs = value; }
		}

		public double TQTTimeStepSize
		{
			get { return m_TQTTimeStepSize; }
			set { m_TQTTimeStepSize = value; }
		}

		/// <summary>
		/// Copies every field from source, including PreviewOnly, in place of one assignment per
		/// property. copyType is not read here; overrides receive it. A null source throws
		/// NullReferenceException at the first assignment.
		/// </summary>
		public virtual void copyFrom(SacqBaseResult source, SacqCopyType copyType)
		{
			// Reads the private fields of source directly, which C# allows because source is
			// declared as this class; a derived source contributes only its base-class fields
			// here.
			m_PreviewOnly = source.m_PreviewOnly;
			m_AcquiredPoints = source.m_AcquiredPoints;
			m_AcqWasAutoTrig = source.m_AcqWasAutoTrig;
			m_ActualIFBW = source.m_ActualIFBW;
			m_DecimationRatio = source.m_DecimationRatio;
			m_IfBwDelay = source.m_IfBwDelay;
			m_SpectralInversion = source.m_SpectralInversion;
			m_SacqStatus = source.m_SacqStatus;
			m_ADCOverRange = source.m_ADCOverRange;
			m_FIROverRange = source.m_FIROverRange;
			m_DataLost = source.m_DataLost;
			m_TriggerInterpTimeInSecs = source.m_TriggerInterpTimeInSecs;
			m_TriggerDelayRemainderInSecs = source.m_TriggerDelayRemainderInSecs;
			m_SyncTriggerDelayInSecs = source.m_SyncTriggerDelayInSecs;
			m_ActualVideoDecimation = source.m_ActualVideoDecimation;
			// Reads the SweepLength property rather than the field; the property is not virtual,
			// so the value is the same.
			m_SweepLength = source.SweepLength;
			m_AuxTriggerDelayInSecs = source.m_AuxTriggerDelayInSecs;
			m_ActualIFType = source.m_ActualIFType;
			m_ActualSamplePeriod = source.m_ActualSamplePeriod;
			m_RFPreselOverloaded = source.m_RFPreselOverloaded;
			m_BitPacking32Bits = source.m_BitPacking32Bits;
			m_IFFlatnessExtended = source.m_IFFlatnessExtended;
			m_DBFS = source.m_DBFS;
			m_DualIFSetting = source.m_DualIFSetting;
			m_MinNumberOfFFTs = source.m_MinNumberOfFFTs;
			m_TQTTimeStepSize = source.m_TQTTimeStepSize;
		}
		/// <summary>
		/// Empty at this level: a call on a plain SacqBaseResult changes nothing, and result is not
		/// read.
		/// </summary>
		public virtual void SetBufferRef(SacqBaseResult result)
		{
		}
		/// <summary>
		/// Also empty here: config is not read and no buffer is sized unless a derived class
		/// overrides it.
		/// </summary>
		public virtual void SetDataBufferSize(SacqBaseConfig config)
		{
		}

		public bool PreviewOnly
		{
			get { return m_PreviewOnly; }
			set { m_PreviewOnly = value; }
		}


	}
}
