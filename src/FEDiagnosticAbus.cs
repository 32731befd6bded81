/*
 * Holds one row of the diagnostic table: a display name, mux position, scale factor, inclusive
 * lower and upper limits, and a unit label. AddRow in the self-test fills it, and TestNode reads
 * it back to select, scale and check one ADC reading.
 */
using System;

namespace HADS
{
    /// <summary>
    /// This class is to provide information to set up ABUS APD file
    /// FEDiagnosticAbus.cs
    /// </summary>
    public class FEDiagnosticAbus
    {
        private string m_name;
        private UInt32 m_muxPos;
        private double m_scaleFactor;
        private double m_minValue;
        private double m_maxValue;
        private string m_unit;

        public string Name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        public UInt32 MuxPosition
        {
            set { m_muxPos = value; }
            get { return m_muxPos; }
        }

        /// <summary>
        /// This is multiplied into the converted voltage. A negative factor gives a negative
        /// result, which the negative-rail rows rely on to meet their negative limits.
        /// </summary>
        public double ScaleFactor
        {
            set { m_scaleFactor = value; }
            get { return m_scaleFactor; }
        }

        public double MinValue
        {
            set { m_minValue = value; }
            get { return m_minValue; }
        }

        public double MaxValue
        {
            set { m_maxValue = value; }
            get { return m_maxValue; }
        }

        public string Unit
        {
            set { m_unit = value; }
            get { return m_unit; }
        }

    }
}
