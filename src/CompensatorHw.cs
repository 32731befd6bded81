using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Xml.Serialization;

using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.HardwareManager;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    /// <summary>
    /// A physical calibration is defined as a calibration sweep that is used to
    /// determine the per-unit response of the instrument.  This response is 
    /// removed from the sweep data for subsequent measurements.
    /// </summary>
    public class CompensatorHw : Compensator
    {
        // **************************************************************************
        // Read-only Properties
        // **************************************************************************
        #region Read-only Properties

        public double[] FlatnessData
        {
            // Queries flatness using fixed default parameters: mechanical attenuator, preselector
            // on, band 0, no options.
            get
            {
                #region build FlatnessParameters
                int hashIndex = 0;
                string preselectorMode = "mech";
                bool preselector = true;
                bool rfAttenCompMode = false;
                bool eAttenMode = false;
                bool pa = false;
                bool lownoisepa = false;
                int band = 0;
                bool bypass = false;
                bool fp2ndRf = false;
                IFTypes iftype = IFTypes.Normal;
                bool emb_apc_supported = false;
                int mixingMode = -1;
                int sIFFrequency = -1;
                // The arguments are passed in an order that differs from the order in
                // GetFlatnessData below, so both calls must be checked against
                // GetEntityParameters.
                FlatnessParameters para = FlatnessCalFile.GetEntityParameters(preselectorMode, preselector, eAttenMode, rfAttenCompMode, pa, lownoisepa, hashIndex, band,
                    bypass, fp2ndRf, iftype, emb_apc_supported, mixingMode, sIFFrequency);
                #endregion

                // The 'as' cast gives null if the RFFlatness file is not a FlatnessCalFile, and
                // the next call then throws.
                FlatnessCalFile flatCalFile = AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile;

                List<RFFlatnessValue> flatnessData = flatCalFile.FlatnessEntityQuery(para);

                double[] flatness = new double[flatnessData.Count];
                for (int i = 0; i < flatnessData.Count; i++)
                {
                    RFFlatnessValue valueElement = flatnessData[i];
                    // Each entry is placed by its own Index rather than by list order, so every
                    // Index must lie between 0 and Count-1.
                    flatness[valueElement.Index] = valueElement.Value;
                }

                return flatness;
            }
        }

        /// <summary>
        /// Assembles the flatness parameters from the given path options and
        /// returns the matching flatness data.
        /// </summary>
        /// <returns>Flatness data of the path</returns>
        public static List<double> GetFlatnessData(string attenType, bool preselector, bool pa, 
            bool ac, bool LowBandSwitchOff, bool preselectorAbsent, int band, int atten, 
            bool MechAttenBypass, bool FpSecondaryRf, IFTypes ifType, bool LowNoisePA,
            int sMixingMode, int sIFFrequency)
        {   // assemble path hashkey from parsed control
            FlatnessParameters parameters = FlatnessCalFile.GetEntityParameters(attenType, preselector, pa, ac, 
                LowBandSwitchOff, preselectorAbsent, band, atten, MechAttenBypass, FpSecondaryRf, ifType, LowNoisePA, 
                sMixingMode, sIFFrequency);
            return GetFlatnessData(parameters);
            
        }

        public static List<double> GetFlatnessData(FlatnessParameters parameters)
        {
            // query correction file
            FlatnessCalFile flatCalFile = AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile;
            // Query first, then convert; the result of RfFlatnessToCalFileNumber is not used here.
            List<RFFlatnessValue> flatnessData = flatCalFile.FlatnessEntityQuery(parameters);
            FlatnessCalFile.RfFlatnessToCalFileNumber(parameters);

            // assemble flatness data
            List<double> data = new List<double>();
            if (flatnessData.Count > 0)
            {
                for (int i = 0; i < flatnessData.Count; i++)    // put in a list
                    data.Add(flatnessData[i].Value);

                // count len should match that of the path table
                bool moreToCount = true;
                int index = 0;
                // -9999 marks the end of valid data: the first such entry and everything after it
                // are removed.
                if (data.Count > 0 && data.Contains(-9999))
                {
                    while (moreToCount && index < data.Count)
                    {
                        if (Convert.ToDouble(data[index]) == -9999)
                        {
                            data.RemoveRange(index, data.Count - index);
                            moreToCount = false;
                        }
                        else
                            index++;
                    }
                }
                // Data must come in pairs, so an odd count is treated as invalid and an empty list
                // is returned.
                if (data.Count > 0 && data.Count % 2 != 0)
                    data.Clear();
            }
            return data;

        }

        #endregion

        // **************************************************************************
        // Overridden methods
        // **************************************************************************
        #region Overridden methods
        /// <summary>
        /// Called pre-hardware-initialization, provides a reference to the 
        /// hardware abstraction layer.
        /// </summary>
        /// <param name="hwMgr">Hardware abstraction layer</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // cache reference to the align data factory
            m_AlignDataFactory = AlignDataFactory.Instance;
        }
        #endregion
    }

    /// <summary>
    /// An RF source compensator represents an entity that compensates for different
    /// source behaviors and reports an ideal value to the user.  For example a PreAmp
    /// compensator attempts to remove preamp gain effects and report a value as 
    /// if the preamp wasn't present.  This applies to pre-amp gain, level corrections,
    /// and spectral purity corrections.
    /// </summary>
    #region class Compensator : LogicalMeasHW
    public abstract class Compensator : LogicalMeasHW
    {
        #region Data
        /// <summary>
        /// Name of the correction
        /// </summary>
        public string CorrectionName;
        /// <summary>
        /// Compensator state for standard compensation.
        /// </summary>
        protected bool m_CompensationState = true;
        private CompensatorTypeAttribute m_TypeAttribute;
        #endregion

        #region Construction

        public Compensator()
        {
            // Read once per instance from the concrete subclass; without the attribute both type
            // properties report Unknown.
            m_TypeAttribute = Attribute.GetCustomAttribute(this.GetType(), typeof(CompensatorTypeAttribute)) as CompensatorTypeAttribute;
        }
        #endregion

        #region Overridden methods

        public virtual bool CompensationState
        {
            get { return m_CompensationState; }
            set { m_CompensationState = value; }
        }

        public virtual CompensatorAttributeType.CompensatorType CompensationType
        {
            get
            {
                // Default to unknown if have no attribute.
                CompensatorAttributeType.CompensatorType theType = CompensatorAttributeType.CompensatorType.UnknownCompensator;

                if (m_TypeAttribute != null)
                {// Override with known type.
                    theType = m_TypeAttribute.CompensationType;
                }

                return theType;
            }
        }

        public virtual CompensatorAttributeType.CompensatorImplementationType ImplementationType
        {
            get
            {
                // Default to unknown if have no attribute.
                CompensatorAttributeType.CompensatorImplementationType theImplementation = CompensatorAttributeType.CompensatorImplementationType.UnknownCompensation;
                
                if (m_TypeAttribute != null)
                {// Override with known type.
                    theImplementation = m_TypeAttribute.ImplementationType;
                }

                return theImplementation;
            }
        }

        public virtual void SaveState(Hashtable stateTable)
        {
            // Hashtable.Add throws if Name is already a key, so each compensator needs a unique
            // name in a shared table.
            stateTable.Add(this.Name, this.CompensationState);
        }

        public virtual void RecallState(Hashtable stateTable)
        {
            // A name missing from the table leaves the current state unchanged.
            if (stateTable.ContainsKey(this.Name))
            {
                this.CompensationState = (bool)stateTable[this.Name];
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Identifies the general type of a compensator.
    /// </summary>
    #region class CompensatorTypeAttribute : Attribute
    public class CompensatorTypeAttribute : Attribute
    {
        #region Data
        private CompensatorAttributeType.CompensatorType m_Type;
        private CompensatorAttributeType.CompensatorImplementationType m_Implementation;
        #endregion

        #region Construction
        public CompensatorTypeAttribute(
            CompensatorAttributeType.CompensatorType type,
            CompensatorAttributeType.CompensatorImplementationType how)
        {
            m_Type = type;
            m_Implementation = how;
        }
        #endregion

        #region Properties
        public CompensatorAttributeType.CompensatorType CompensationType
        {
            get { return m_Type; }
        }

        public CompensatorAttributeType.CompensatorImplementationType ImplementationType
        {
            get { return m_Implementation; }
        }
        #endregion
    }
    #endregion
}
