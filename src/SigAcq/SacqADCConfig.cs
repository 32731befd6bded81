/*
 * Holds the settings for an ADC acquisition request: decimation ratio, output format, ramp flag
 * and channel, on top of the shared request settings of SacqBaseConfig. The constructor marks the
 * request as an ADC acquisition, and copyFrom writes this class's values and then lets the base
 * class copy its own.
 */
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS.SigAcq
{
    public class SacqADCConfig : SacqBaseConfig
    {
        /// <summary>
        /// Selects how ADC data is represented; ADCRegister has the value 0 and is the default the
        /// constructor sets.
        /// </summary>
        public enum ADCFormatType
        {
            ADCRegister = 0,
            ADCVolts
        }

        private int m_DecimationRatio;
        private ADCFormatType m_ADCFormat;
        private bool m_RampOn;
        private int m_Channel;

        public SacqADCConfig() : base()
        {
            // The default ratio is 1, and the setter below stores any int without checking it.
            m_DecimationRatio=1;
            m_ADCFormat = ADCFormatType.ADCRegister;
            m_SacqReqType = SacqReqTypes.ADCAcq;
        }
        public int DecimationRatio
        {
            get
            {
                return m_DecimationRatio;
            }
            set
            {
                m_DecimationRatio = value;
            }
        }
        public ADCFormatType ADCFormat
        {
            get
            {
                return m_ADCFormat;
            }
            set
            {
                m_ADCFormat = value;
            }
        }
        public bool UseRamp
        {
            get
            {
                return m_RampOn;
            }
            set
            {
                m_RampOn = value;
            }
        }
        public int Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
            }
        }
        /// <summary>
        /// Copies the decimation ratio, format and channel only when the source is a SacqADCConfig;
        /// any other source only logs a trace. The base settings are copied afterwards in both
        /// cases.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            SacqADCConfig adcConfigSource = source as SacqADCConfig;
            if (adcConfigSource != null)
            {
                m_DecimationRatio = adcConfigSource.m_DecimationRatio;
                m_ADCFormat = adcConfigSource.m_ADCFormat;
                m_Channel = adcConfigSource.m_Channel;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Warning: SacqADCConfig::copyFrom()source not same type.");
            }
            base.copyFrom(source);
        }
    }
}
