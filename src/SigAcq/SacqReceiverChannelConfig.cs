/*
 * Holds the receiver channel settings: input selection, block layout, sample rate and centre
 * frequency, output data type, gain compensation, channel and input filter descriptions, deep
 * capture, auxiliary mux routing, accumulation and bit packing. The constructor fills in defaults,
 * the properties read and write the fields, and the virtual copyFrom copies every field from
 * another instance. Two properties do more than pass values through: BlockSize adds the adjustment
 * when read, and ChannelFilterTaps copies the caller's array instead of keeping it.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.BBIQ;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.Signals;
using Agilent.PhysicsServices;
using HADS.SigAcq;

namespace HADS.SigAcq
{
    public class SacqReceiverChannelConfig
    {
        private InputModeEnum m_ChannelDataInput;
        private int m_BlockSize;
        private int m_BlockSizeAdjust;
        private int m_BlocksPerCapture;
        private double m_SampleRate;
        private double m_CenterFrequency;
        private OutputDataTypeEnum m_OutputDataType;
        private double m_GainCompensation;
        private double m_ChannelFilterAlpha;
        private double m_ChannelFilterBandwidth;
		private double m_ChannelFilterDelay;
        private int m_ChannelFilterTapCount;
        private ChannelFilterShapeEnum m_ChannelFilterShape;
        private double[] m_ChannelFilterTaps;
        private Agilent.CommonBaseband.HWControl.Filter.FilterModes m_ChannelFilterMode;
        private double m_InputFilterAlpha;
        private double m_InputFilterBandwidth;
		private double m_InputFilterDelay;
        private int m_InputFilterTapCount;
        private ChannelFilterShapeEnum m_InputFilterShape;
        private double[] m_InputFilterTaps;
        private bool m_DeepCapture;
        private AuxiliaryMuxConnections m_AuxiliaryMuxConnection;
        /// <summary>
        /// The three accumulation fields are not set in the constructor, so they start at their
        /// type's zero value.
        /// </summary>
        private AccumulationModeEnum m_AccumulationMode;
        private int m_AccumulationCount;
        private int m_AccumulationPeriod;
        private Agilent.Physics.CaptureBitPackingEnum m_BitPacking;

        /// <summary>
        /// The channel and input filters start with the same alpha, bandwidth and tap count and no
        /// filter shape, and both tap arrays start null. The sample rate starts at 50,000,000 and
        /// gain compensation at 1.0.
        /// </summary>
        public SacqReceiverChannelConfig()
        {
            m_ChannelDataInput = InputModeEnum.ChannelInputNone;
            m_BlockSize = 1024;
            m_BlockSizeAdjust = 0;
            m_BlocksPerCapture = 1;
            m_SampleRate = 50000000;
            m_CenterFrequency = 0.0;
            m_OutputDataType = OutputDataTypeEnum.ComplexFloat32;
            m_GainCompensation = 1.0;
            m_ChannelFilterAlpha = 0.2;
            m_ChannelFilterBandwidth = 0.8;
			m_ChannelFilterDelay = 0;
            m_ChannelFilterTapCount = 256;
            m_ChannelFilterShape = ChannelFilterShapeEnum.FilterNone;
            m_ChannelFilterTaps = null;
            m_ChannelFilterMode = Agilent.CommonBaseband.HWControl.Filter.FilterModes.OUTPUT_FILTER;
            m_InputFilterAlpha = 0.2;
            m_InputFilterBandwidth = 0.8;
			m_InputFilterDelay = 0;
            m_InputFilterTapCount = 256;
            m_InputFilterShape = ChannelFilterShapeEnum.FilterNone;
            m_InputFilterTaps = null;
            m_DeepCapture = false;
            m_AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
            m_BitPacking = Agilent.Physics.CaptureBitPackingEnum.OneBit;
        }
        public InputModeEnum ChannelDataInput
        {
            get { return m_ChannelDataInput; }
            set { m_ChannelDataInput = value; }
        }
        /// <summary>
        /// The getter returns the stored size plus BlockSizeAdjust, while the setter stores the raw
        /// size, so reading a value and writing it back does not give the same result. Example:
        /// with BlockSize set to 1024 and BlockSizeAdjust set to 16, BlockSize reads as 1040;
        /// assigning that 1040 back stores 1040, which then reads as 1056.
        /// </summary>
        public int BlockSize
        {
            get { return m_BlockSize + m_BlockSizeAdjust; }
            set { m_BlockSize = value; }
        }
        /// <summary>
        /// Added to the stored block size on every BlockSize read; the stored size itself is never
        /// changed by it.
        /// </summary>
        public int BlockSizeAdjust
        {
            get { return m_BlockSizeAdjust; }
            set { m_BlockSizeAdjust = value; }
        }
        public int BlocksPerCapture
        {
            get { return m_BlocksPerCapture; }
            set { m_BlocksPerCapture = value; }
        }
        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }
        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }
        public OutputDataTypeEnum OutputDataType
        {
            get { return m_OutputDataType; }
            set { m_OutputDataType = value; }
        }
        public double GainCompensation
        {
            get { return m_GainCompensation; }
            set { m_GainCompensation = value; }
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
        public int ChannelFilterTapCount
        {
            get { return m_ChannelFilterTapCount; }
            set { m_ChannelFilterTapCount = value; }
        }
        public ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }
        /// <summary>
        /// The setter never keeps the caller's array. Passing null clears the taps; otherwise the
        /// values are copied in, so later changes to the caller's array do not reach this config.
        /// </summary>
        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTaps; }
            set
            {
                if (value != null)
                {
                    // When the lengths match, the existing buffer is reused and overwritten in
                    // place, so any reference already taken from the getter sees the new values. A
                    // different length gets a new array, and earlier references keep the old
                    // values. Example: when 256 taps are held, setting 256 taps overwrites them,
                    // while setting 128 taps replaces the array.
                    if (m_ChannelFilterTaps != null && value.Length == m_ChannelFilterTaps.Length)
                        value.CopyTo(m_ChannelFilterTaps, 0);
                    else
                    {
                        m_ChannelFilterTaps = new double[value.Length];
                        value.CopyTo(m_ChannelFilterTaps, 0);
                    }
                }
                else
                    m_ChannelFilterTaps = null;
            }
        }
        public Agilent.CommonBaseband.HWControl.Filter.FilterModes ChannelFilterMode
        {
            get { return m_ChannelFilterMode; }
            set { m_ChannelFilterMode = value; }
        }
        public double InputFilterAlpha
        {
            get { return m_InputFilterAlpha; }
            set { m_InputFilterAlpha = value; }
        }
        public double InputFilterBandwidth
        {
            get { return m_InputFilterBandwidth; }
            set { m_InputFilterBandwidth = value; }
        }
        public double InputFilterDelay
        {
            get { return m_InputFilterDelay; }
            set { m_InputFilterDelay = value; }
        }
        public int InputFilterTapCount
        {
            get { return m_InputFilterTapCount; }
            set { m_InputFilterTapCount = value; }
        }
        public ChannelFilterShapeEnum InputFilterShape
        {
            get { return m_InputFilterShape; }
            set { m_InputFilterShape = value; }
        }
        /// <summary>
        /// Unlike ChannelFilterTaps, this setter keeps the caller's array reference, so the array
        /// is shared with whoever supplied it.
        /// </summary>
        public double[] InputFilterTaps
        {
            get { return m_InputFilterTaps; }
            set { m_InputFilterTaps = value; }
        }

        public bool DeepCapture
        {
            get { return m_DeepCapture; }
            set { m_DeepCapture = value; }
        }
        public AuxiliaryMuxConnections AuxiliaryMuxConnection
        {
            get { return m_AuxiliaryMuxConnection; }
            set { m_AuxiliaryMuxConnection = value; }
        }
        public AccumulationModeEnum AccumulationMode
        {
            get { return m_AccumulationMode; }
            set { m_AccumulationMode = value; }
        }
        public int AccumulationCount
        {
            get { return m_AccumulationCount; }
            set { m_AccumulationCount = value; }
        }
        public int AccumulationPeriod
        {
            get { return m_AccumulationPeriod; }
            set { m_AccumulationPeriod = value; }
        }
        public Agilent.Physics.CaptureBitPackingEnum BitPacking
        {
            get { return m_BitPacking; }
            set { m_BitPacking = value; }
        }

        /// <summary>
        /// Copies every field from source, which must not be null. It is declared virtual, so a
        /// derived configuration can override the copy.
        /// </summary>
        public virtual void copyFrom(SacqReceiverChannelConfig source)
        {
            m_ChannelDataInput = source.m_ChannelDataInput;
            m_BlockSizeAdjust = source.m_BlockSizeAdjust;
            // Both block size fields are copied raw, so the copy reports the same BlockSize sum as
            // source.
            m_BlockSize = source.m_BlockSize;
            m_BlocksPerCapture = source.m_BlocksPerCapture;
            m_SampleRate = source.m_SampleRate;
            m_CenterFrequency = source.m_CenterFrequency;
            m_OutputDataType = source.m_OutputDataType;
            m_GainCompensation = source.m_GainCompensation;
            m_ChannelFilterAlpha = source.m_ChannelFilterAlpha;
            m_ChannelFilterBandwidth = source.m_ChannelFilterBandwidth;
            m_ChannelFilterDelay = source.m_ChannelFilterDelay;
            m_ChannelFilterShape = source.m_ChannelFilterShape;
            // Goes through the ChannelFilterTaps setter, so this object gets its own copy of the
            // channel taps, reusing its buffer when the lengths match; a null source clears them.
            this.ChannelFilterTaps = source.m_ChannelFilterTaps;
            m_ChannelFilterTapCount = source.m_ChannelFilterTapCount;
            m_ChannelFilterMode = source.m_ChannelFilterMode;
            m_InputFilterAlpha = source.m_InputFilterAlpha;
            m_InputFilterBandwidth = source.m_InputFilterBandwidth;
            m_InputFilterDelay = source.m_InputFilterDelay;
            m_InputFilterTapCount = source.m_InputFilterTapCount;
            m_InputFilterShape = source.m_InputFilterShape;
            // The input taps are copied by reference, so after copyFrom both objects share one
            // array and a change to its elements shows in both.
            m_InputFilterTaps = source.m_InputFilterTaps;
            m_DeepCapture = source.m_DeepCapture;
            m_AuxiliaryMuxConnection = source.m_AuxiliaryMuxConnection;
            m_AccumulationMode = source.m_AccumulationMode;
            m_AccumulationCount = source.m_AccumulationCount;
            m_AccumulationPeriod = source.m_AccumulationPeriod;
            m_BitPacking = source.m_BitPacking;
        }
    }
}
