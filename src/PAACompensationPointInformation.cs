/*
 * Holds plain data records for PAA compensation. One type pairs a frequency with an amplitude
 * delta and a band number. The other stores a frequency, a band and a DAC value, plus one
 * preamp-on reading and one preamp-off reading for each setting from 0 to 70 dB in 2 dB steps.
 * Neither type has logic beyond get/set properties backed by private fields, so nothing here
 * checks ranges, units or consistency. Both have a parameterless constructor and settable public
 * properties, so they can be built empty and filled field by field.
 */
namespace HADS
{
    /// <summary>
    /// One compensation point: an amplitude delta tied to a frequency and a band number, with no
    /// relation checked between the three.
    /// </summary>
    public class PAACompensationPointInformation 
    {
        private double m_Frequency;
        /// <summary>
        /// The delta is stored exactly as given; nothing here reads, scales or converts it.
        /// </summary>
        private double m_AmplitudeDelta;
        /// <summary>
        /// Band is a plain int rather than the MixFreqBandRouteSelectEnum used by the compensators,
        /// so any integer is accepted.
        /// </summary>
        private int m_Band;

        public PAACompensationPointInformation()
        {
            // A new point starts in band 15, not 0, so an object whose Band is never set still
            // reports 15. Frequency and delta start at zero.
            m_Band = 15;
            m_Frequency = 0;
            m_AmplitudeDelta = 0;         
        }

        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public double AmplitudeDelta
        {
            get { return m_AmplitudeDelta; }
            set { m_AmplitudeDelta = value; }
        }

        public int Band
        {
            get { return m_Band; }
            set { m_Band = value; }
        }
    }
    
    /// <summary>
    /// One calibration row: a frequency, a band and a DAC value, then one reading per column named
    /// for a preamp state and a dB setting. The preamp-on state has a single 30 dB column.
    /// Preamp-off has 36 columns covering 0 to 70 dB in 2 dB steps.
    /// </summary>
    public class PAACalibrationDataInformation 
    {
        private double m_Frequency;
        private int m_Band;
        /// <summary>
        /// Stored as an int, so the DAC value is whole-numbered; no range is enforced.
        /// </summary>
        private int m_DACValue;
        /// <summary>
        /// The only preamp-on reading; no other setting has a preamp-on field in this type.
        /// </summary>
        private double m_PreampOn_30dB;
        /// <summary>
        /// Preamp-off readings exist only at even settings, so a setting such as 3 dB has no field.
        /// A setting maps to its property by name; for example, 24 maps to PreampOff_24dB.
        /// </summary>
        private double m_PreampOff_0dB;
        private double m_PreampOff_2dB;
        private double m_PreampOff_4dB;
        private double m_PreampOff_6dB;
        private double m_PreampOff_8dB;
        private double m_PreampOff_10dB;
        private double m_PreampOff_12dB;
        private double m_PreampOff_14dB;
        private double m_PreampOff_16dB;
        private double m_PreampOff_18dB;
        private double m_PreampOff_20dB;
        private double m_PreampOff_22dB;
        private double m_PreampOff_24dB;
        private double m_PreampOff_26dB;
        private double m_PreampOff_28dB;
        private double m_PreampOff_30dB;
        private double m_PreampOff_32dB;
        private double m_PreampOff_34dB;
        private double m_PreampOff_36dB;
        private double m_PreampOff_38dB;
        private double m_PreampOff_40dB;
        private double m_PreampOff_42dB;
        private double m_PreampOff_44dB;
        private double m_PreampOff_46dB;
        private double m_PreampOff_48dB;
        private double m_PreampOff_50dB;
        private double m_PreampOff_52dB;
        private double m_PreampOff_54dB;
        private double m_PreampOff_56dB;
        private double m_PreampOff_58dB;
        private double m_PreampOff_60dB;
        private double m_PreampOff_62dB;
        private double m_PreampOff_64dB;
        private double m_PreampOff_66dB;
        private double m_PreampOff_68dB;
        private double m_PreampOff_70dB;

        /// <summary>
        /// Every field starts at zero, including Band, unlike PAACompensationPointInformation whose
        /// Band starts at 15. An unfilled reading therefore looks the same as a measured value of
        /// 0.
        /// </summary>
        public PAACalibrationDataInformation()
        {
            m_Frequency = 0;
            m_Band = 0;
            m_DACValue = 0;
            m_PreampOn_30dB = 0;
            m_PreampOff_0dB = 0;
            m_PreampOff_2dB = 0;
            m_PreampOff_4dB = 0;
            m_PreampOff_6dB = 0;
            m_PreampOff_8dB = 0;
            m_PreampOff_10dB = 0;
            m_PreampOff_12dB = 0;
            m_PreampOff_14dB = 0;
            m_PreampOff_16dB = 0;
            m_PreampOff_18dB = 0;
            m_PreampOff_20dB = 0;
            m_PreampOff_22dB = 0;
            m_PreampOff_24dB = 0;
            m_PreampOff_26dB = 0;
            m_PreampOff_28dB = 0;
            m_PreampOff_30dB = 0;
            m_PreampOff_32dB = 0;
            m_PreampOff_34dB = 0;
            m_PreampOff_36dB = 0;
            m_PreampOff_38dB = 0;
            m_PreampOff_40dB = 0;
            m_PreampOff_42dB = 0;
            m_PreampOff_44dB = 0;
            m_PreampOff_46dB = 0;
            m_PreampOff_48dB = 0;
            m_PreampOff_50dB = 0;
            m_PreampOff_52dB = 0;
            m_PreampOff_54dB = 0;
            m_PreampOff_56dB = 0;
            m_PreampOff_58dB = 0;
            m_PreampOff_60dB = 0;
            m_PreampOff_62dB = 0;
            m_PreampOff_64dB = 0;
            m_PreampOff_66dB = 0;
            m_PreampOff_68dB = 0;
            m_PreampOff_70dB = 0;
        }
       
        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public int Band
        {
            get { return m_Band; }
            set { m_Band = value; }
        }

        public int DACValue
        {
            get { return m_DACValue; }
            set { m_DACValue = value; }
        }
        /// <summary>
        /// Each property reads and writes only its own backing field, with no validation or side
        /// effects, so setting one never changes another.
        /// </summary>
        public double PreampOn_30dB
        {
            get { return m_PreampOn_30dB; }
            set { m_PreampOn_30dB = value; }
        }

        public double PreampOff_0dB
        {
            get { return m_PreampOff_0dB; }
            set { m_PreampOff_0dB = value; }
        }

        public double PreampOff_2dB
        {
            get { return m_PreampOff_2dB; }
            set { m_PreampOff_2dB = value; }
        }

        public double PreampOff_4dB
        {
            get { return m_PreampOff_4dB; }
            set { m_PreampOff_4dB = value; }
        }

        public double PreampOff_6dB
        {
            get { return m_PreampOff_6dB; }
            set { m_PreampOff_6dB = value; }
        }

        public double PreampOff_8dB
        {
            get { return m_PreampOff_8dB; }
            set { m_PreampOff_8dB = value; }
        }

        public double PreampOff_10dB
        {
            get { return m_PreampOff_10dB; }
            set { m_PreampOff_10dB = value; }
        }

        public double PreampOff_12dB
        {
            get { return m_PreampOff_12dB; }
            set { m_PreampOff_12dB = value; }
        }

        public double PreampOff_14dB
        {
            get { return m_PreampOff_14dB; }
            set { m_PreampOff_14dB = value; }
        }

        public double PreampOff_16dB
        {
            get { return m_PreampOff_16dB; }
            set { m_PreampOff_16dB = value; }
        }

        public double PreampOff_18dB
        {
            get { return m_PreampOff_18dB; }
            set { m_PreampOff_18dB = value; }
        }

        public double PreampOff_20dB
        {
            get { return m_PreampOff_20dB; }
            set { m_PreampOff_20dB = value; }
        }

        public double PreampOff_22dB
        {
            get { return m_PreampOff_22dB; }
            set { m_PreampOff_22dB = value; }
        }

        public double PreampOff_24dB
        {
            get { return m_PreampOff_24dB; }
            set { m_PreampOff_24dB = value; }
        }

        public double PreampOff_26dB
        {
            get { return m_PreampOff_26dB; }
            set { m_PreampOff_26dB = value; }
        }

        public double PreampOff_28dB
        {
            get { return m_PreampOff_28dB; }
            set { m_PreampOff_28dB = value; }
        }

        public double PreampOff_30dB
        {
            get { return m_PreampOff_30dB; }
            set { m_PreampOff_30dB = value; }
        }

        public double PreampOff_32dB
        {
            get { return m_PreampOff_32dB; }
            set { m_PreampOff_32dB = value; }
        }

        public double PreampOff_34dB
        {
            get { return m_PreampOff_34dB; }
            set { m_PreampOff_34dB = value; }
        }

        public double PreampOff_36dB
        {
            get { return m_PreampOff_36dB; }
            set { m_PreampOff_36dB = value; }
        }

        public double PreampOff_38dB
        {
            get { return m_PreampOff_38dB; }
            set { m_PreampOff_38dB = value; }
        }

        public double PreampOff_40dB
        {
            get { return m_PreampOff_40dB; }
            set { m_PreampOff_40dB = value; }
        }

        public double PreampOff_42dB
        {
            get { return m_PreampOff_42dB; }
            set { m_PreampOff_42dB = value; }
        }

        public double PreampOff_44dB
        {
            get { return m_PreampOff_44dB; }
            set { m_PreampOff_44dB = value; }
        }

        public double PreampOff_46dB
        {
            get { return m_PreampOff_46dB; }
            set { m_PreampOff_46dB = value; }
        }

        public double PreampOff_48dB
        {
            get { return m_PreampOff_48dB; }
            set { m_PreampOff_48dB = value; }
        }

        public double PreampOff_50dB
        {
            get { return m_PreampOff_50dB; }
            set { m_PreampOff_50dB = value; }
        }

        public double PreampOff_52dB
        {
            get { return m_PreampOff_52dB; }
            set { m_PreampOff_52dB = value; }
        }

        public double PreampOff_54dB
        {
            get { return m_PreampOff_54dB; }
            set { m_PreampOff_54dB = value; }
        }

        public double PreampOff_56dB
        {
            get { return m_PreampOff_56dB; }
            set { m_PreampOff_56dB = value; }
        }

        public double PreampOff_58dB
        {
            get { return m_PreampOff_58dB; }
            set { m_PreampOff_58dB = value; }
        }

        public double PreampOff_60dB
        {
            get { return m_PreampOff_60dB; }
            set { m_PreampOff_60dB = value; }
        }

        public double PreampOff_62dB
        {
            get { return m_PreampOff_62dB; }
            set { m_PreampOff_62dB = value; }
        }

        public double PreampOff_64dB
        {
            get { return m_PreampOff_64dB; }
            set { m_PreampOff_64dB = value; }
        }

        public double PreampOff_66dB
        {
            get { return m_PreampOff_66dB; }
            set { m_PreampOff_66dB = value; }
        }

        public double PreampOff_68dB
        {
            get { return m_PreampOff_68dB; }
            set { m_PreampOff_68dB = value; }
        }

        /// <summary>
        /// This is the last preamp-off column; 70 dB is the highest setting a row can hold.
        /// </summary>
        public double PreampOff_70dB
        {
            get { return m_PreampOff_70dB; }
            set { m_PreampOff_70dB = value; }
        }
    }
}
