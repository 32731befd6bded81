/*
 * Stores frequency-reference capabilities as typed properties over one Hashtable keyed by property
 * name. Setters add or overwrite an entry. Getters unbox or cast it, and fall back to 0, 0.0,
 * false or null when the key is missing or the stored object has the wrong type. After Bind, the
 * minimum and maximum external reference frequencies follow the HWCapabilities cal file, since
 * each changed row is copied into the table. GetHashTable exposes the live table, so changes made
 * through it show up in the properties.
 */
using Agilent.Physics;
using System;
using System.Collections;
using System.Linq;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class FrequencyRefCapabilitiesContainer: LogicalMeasHW
    {
        #region general member declarations

        private Hashtable m_HashTable;
        #endregion

        #region attribute-properties definations
        /// <summary>
        /// Defaults to 14 from the constructor; every other property starts absent and reads as its
        /// default.
        /// </summary>
        public virtual int RefTimebaseDACBitness
        {
            get
            {
                return GetIntValue("RefTimebaseDACBitness");
            }
            set
            {
                SetValue("RefTimebaseDACBitness", value);
            }
        }

        public virtual bool IsExtRefLockBWPathWideAvailable
        {
            get
            {
                return GetBoolValue("IsExtRefLockBWPathWideAvailable");
            }
            set
            {
                SetValue("IsExtRefLockBWPathWideAvailable", value);
            }
        }

        public virtual bool IsExtRefLockBWPathXWideAvailable
        {
            get
            {
                return GetBoolValue("IsExtRefLockBWPathXWideAvailable");
            }
            set
            {
                SetValue("IsExtRefLockBWPathXWideAvailable",value);
            }
        }

        public virtual bool ExtRefPulseCapable
        {
            get
            {
                return GetBoolValue("ExtRefPulseCapable");
            }
            set
            {
                SetValue("ExtRefPulseCapable", value);
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes to its elements are visible to later
        /// readers.
        /// </summary>
        public virtual Agilent.Physics.FrequencyReferenceType[] RefFreqSource
        {
            get
            {
                return GetFreqSourceArray("RefFreqSource");
            }
            set
            {
                SetValue("RefFreqSource", value);
            }
        }

        public virtual double MinExtRefFreq
        {
            get
            {
                return GetDoubleValue("MinExtRefFreq");
            }
            set
            {
                SetValue("MinExtRefFreq", value);
            }
        }
        public virtual double MaxExtRefFreq
        {
            get
            {
                return GetDoubleValue("MaxExtRefFreq");
            }
            set
            {
                SetValue("MaxExtRefFreq", value);
            }
        }
        #endregion

        #region HardwareObject Members
        public override void Bind(HardwareManager hardwareManager)
        {
            // get calfiles and subscribe to the calfile item changed event handler
            HwCapabilitiesCalFile calFile = (HwCapabilitiesCalFile)m_AlignDataFactory.GetCalFile("HWCapabilities");

            // Each ItemChanged from the HWCapabilities cal file calls HWCapabilitiesRowChanged,
            // which overwrites the two external reference frequency entries.
            calFile.ItemChanged += new HwCapabilitiesCalFile.ItemChangedEventHandler(HWCapabilitiesRowChanged);

        }

        public override void Init()
        {
       }
        #endregion

        #region public methods

        public Hashtable GetHashTable()
        {
            return m_HashTable;
        }
        #endregion

        #region private methods
        public FrequencyRefCapabilitiesContainer()
        {
            m_HashTable = new Hashtable();
            // Set through the property, so the value lands in the table under its key.
            RefTimebaseDACBitness = 14;
        }

        private void SetValue(string key, Object newValue)
        {
            // Has the same effect as a single indexer assignment; both paths leave exactly one
            // entry per key.
            if (m_HashTable.ContainsKey(key))
            {
                m_HashTable[key] = newValue;
            }
            else
            {
                m_HashTable.Add(key, newValue);
            }
        }

        private string GetStringValue(string key)
        {
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // A non-string value yields null here, not the empty string that a missing key
                    // gives.
                    return (m_HashTable[key] as string);
                }
                catch
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        private int GetIntValue(string key)
        {
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // Unboxing needs the exact stored type: a boxed long or double under this key
                    // throws, and the caller gets 0.
                    return (int)(m_HashTable[key]);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        private double GetDoubleValue(string key)
        {
            if (m_HashTable.Contains(key))
            {
                try
                {
                    return (double)(m_HashTable[key]);
                }
                catch
                {
                    return 0.0;
                }
            }
            else
            {
                return 0.0;
            }
        }

        private bool GetBoolValue(string key)
        {
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // A stored non-bool, such as the string "true", throws on unboxing and reads
                    // as false.
                    return (bool)(m_HashTable[key]);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private Agilent.Physics.FrequencyReferenceType[] GetFreqSourceArray(string key)
        {
            if(m_HashTable.Contains(key))
            {
                try
                {
                    // The as cast does not throw, so a wrong type also gives null, the same as a
                    // missing key.
                    return (m_HashTable[key] as Agilent.Physics.FrequencyReferenceType[]);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region Reader
        private void HWCapabilitiesRowChanged(object sender, HwCapabilitiesChangedEventArgs e)
        {
            // A null argument leaves both values unchanged. The row's values are cast to double
            // before storing, so the double getters can unbox them.
            if (e != null)
            {
                this.MinExtRefFreq = (double)e.Row.MinExtRefFreq;
                this.MaxExtRefFreq = (double)e.Row.MaxExtRefFreq;
            }
        }
        #endregion
    }
}
