/*
 * Combines several measured flatness correction curves, each a frequency list with a matching
 * amplitude list, into one total correction curve, and answers temperature and delta PAA
 * compensation queries. Each curve is stored in a private dictionary keyed by component type,
 * mixing mode and a secondary flag. That dictionary creates an empty entry the first time a key is
 * read, and the public properties reach the entries for whichever MixingModeType is current.
 * CreateFlatnessCorrection and CreateRFPreselFlatnessCorrection build the total in fixed stages:
 * first a sorted union of reference and relative frequencies, then amplitudes from reference plus
 * relative curves, then coupling, port, RF IO loopback or preselector contributions, each stage
 * reading the total left by the one before. The port and loopback stages hand their frequency
 * basis to each other through the two construction lists, so their order cannot change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Every public curve property resolves its key from the current MixingModeType, so assigning
    /// that property redirects all accessors, including FrequencyList and AmplitudeList, to another
    /// mode's lists. The build methods, Equals, GetHashCode and ToString all work on the current
    /// mode only.
    /// </summary>
    public class CorrectionVector
    {
        /// <summary>
        /// Shared FreqRespUtility instance. The merge stages use FindIndex to place a frequency
        /// among sorted points, treating 0 and the array length as outside the points, and
        /// DetermineValue to read a curve at a frequency that is not one of its points.
        /// </summary>
        FreqRespUtility m_Evaluator;

        /// <summary>
        /// This section is dedicated to the temperature and temperature slope compensation
        /// factors. This is required as a PIO dependency and is handled in the following
        /// manner. Upon a HADS flatness update on a PRO module board a set of temperature
        /// and temperature slope compensation factors are calculated and placed into a
        /// correction vector.
        /// </summary>
        private Dictionary<int, TemperatureCompensation> m_TemperatureCompensation;
        /// <summary>
        /// Delta PAA parameters
        /// </summary>
        private ArrayList m_DeltaPAA;
        /// <summary>
        /// A place to store the freuqencies during the construction of the final total flatness correction.
        /// </summary>
        private List<Double> m_ConstructionFrequencyList;
        /// <summary>
        /// Frequency basis after the RF IO loopback points are added. It starts as a copy of
        /// m_ConstructionFrequencyList (the basis left by the port stage) and becomes FrequencyList
        /// at the end of ContributeRFIOLoopbackToAmplitudes.
        /// </summary>
        private List<Double> m_ConstructionFrequencyList2;

        /// <summary>
        /// Holds every component curve for every mixing mode. Its indexer never returns null for a
        /// missing key; it adds an empty entry instead, so merely reading a property creates that
        /// entry.
        /// </summary>
        private CorrectionVectorDictionary m_CorrectionVectors;

        /// <summary>
        /// Selects which mode's entries the properties address. It holds the enum default until
        /// MixingModeType is first assigned, and that default is not recorded in
        /// m_ActiveMixingModeTypes.
        /// </summary>
        private UserSweepTypeEnum m_MixingModeType;
        /// <summary>
        /// Every mode ever assigned through MixingModeType, in order of first assignment and
        /// without duplicates. RefreshRFBands walks this list.
        /// </summary>
        private List<UserSweepTypeEnum> m_ActiveMixingModeTypes;

        /// <summary>
        /// This is the constructor
        /// </summary>
        public CorrectionVector()
        {
            // Starts with no temperature entries; callers fill the dictionary through
            // TempCompensation, which exposes it but has no setter.
            m_TemperatureCompensation = new Dictionary<int, TemperatureCompensation>();
            m_DeltaPAA = new ArrayList();
            m_ConstructionFrequencyList = new List<Double>();
            m_ConstructionFrequencyList2 = new List<double>();
            m_CorrectionVectors = new CorrectionVectorDictionary();
            m_Evaluator = FreqRespUtility.Instance;
            m_ActiveMixingModeTypes = new List<UserSweepTypeEnum>();
        }

        /// <summary>
        /// Total curve frequencies for the current mode. The getter returns the stored list itself,
        /// so Sort, Add or Insert on it change the stored total; the setter replaces the stored
        /// reference without copying.
        /// </summary>
        public List<Double> FrequencyList
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Total, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Total, m_MixingModeType)].Freq = value;
            }
        }

        /// <summary>
        /// Total curve amplitudes, index-aligned with FrequencyList. There is no setter, so every
        /// build stage clears and refills this same list object in place.
        /// </summary>
        public List<Double> AmplitudeList
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Total, m_MixingModeType)].Amp;
            }
        }

        /// <summary>
        /// One band per FrequencyList entry, in the same order, written by RecordRFBands.
        /// InvalidBand marks frequencies that no band covers.
        /// </summary>
        public List<MixFreqBandRouteSelectEnum> RFBandList
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Total, m_MixingModeType)].RFBands;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Total, m_MixingModeType)].RFBands = value;
            }
        }

        /// <summary>
        /// Reference curve frequencies for the current mode. GenerateCorrespondingAmplitudes takes
        /// the base amplitude of each total point from this curve, and the stages treat it as
        /// sorted ascending.
        /// </summary>
        public List<Double> ReferenceCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].Freq = value;
            }
        }

        /// <summary>
        /// Reference amplitudes, index-aligned with ReferenceCorrectionFreq. Points above the last
        /// reference frequency reuse the last value in this list.
        /// </summary>
        public List<Double> ReferenceCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].Amp = value;
            }
        }

        /// <summary>
        /// Raw cal file values kept beside the reference curve. GetCalFileVector returns this same
        /// list for ReferenceData.
        /// </summary>
        public List<Double> ReferenceCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType)].CalFileEntries = value;
            }
        }

        /// <summary>
        /// Relative curve frequencies. These are added on top of the reference, but only inside
        /// their own first-to-last range.
        /// </summary>
        public List<Double> RelativeCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].Freq = value;
            }
        }


        public List<Double> RelativeCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].Amp = value;
            }
        }

        public List<Double> RelativeCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType)].CalFileEntries = value;
            }
        }

        /// <summary>
        /// Secondary entries share the Reference and Relative types but carry the secondary flag in
        /// their key, so they are stored apart from the primary ones. MergeSecondaryAndPrimary
        /// folds them into the primary entries.
        /// </summary>
        public List<Double> SecondaryReferenceCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].Freq = value;
            }
        }

        public List<Double> SecondaryReferenceCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].Amp = value;
            }
        }

        public List<Double> SecondaryReferenceCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].CalFileEntries;
            }
            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true)].CalFileEntries = value;
            }
        }

        public List<Double> SecondaryRelativeCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].Freq = value;
            }
        }


        public List<Double> SecondaryRelativeCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].Amp = value;
            }
        }

        public List<Double> SecondaryRelativeCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true)].CalFileEntries = value;
            } 
        }

        /// <summary>
        /// Coupling curve. ContributeCouplingFactors adds it to the total, spreading it linearly
        /// between its own points unless every amplitude is zero.
        /// </summary>
        public List<Double> CouplingCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].Freq = value;
            } 
        }


        public List<Double> CouplingCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].Amp = value;
            } 
        }

        public List<Double> CouplingCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType)].CalFileEntries = value;
            } 
        }

        /// <summary>
        /// Port curve frequencies. AddPortFactorsToFrequencyList unions them into
        /// m_ConstructionFrequencyList before ContributePortFactors applies the amplitudes.
        /// </summary>
        public List<Double> PortCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].Freq = value;
            } 
        }

        public List<Double> PortCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].Amp = value;
            } 
        }

        public List<Double> PortCorrectionCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType)].CalFileEntries = value;
            } 
        }

        /// <summary>
        /// IF path curve. It joins the relative curve as a second relative contribution in both
        /// build methods.
        /// </summary>
        public List<Double> IFPathCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].Freq = value;
            } 
        }

        public List<Double> IFPathCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].Amp = value;
            } 
        }

        public List<Double> IFPathCorrectionCalFileVector
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].CalFileEntries;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType)].CalFileEntries = value;
            } 
        }
        /// <summary>
        /// Holds the temperature compensation factors for the different bands in HADS
        /// </summary>
        public Dictionary<int, TemperatureCompensation> TempCompensation
        {
            // The live dictionary is returned, so callers add entries directly. Keys are the
            // integers built by BandPathHashKey.BuildMixingModePathHashKey from band and mixing
            // mode.
            get { return m_TemperatureCompensation; }
        }

        /// <summary>
        /// GetDeltPAACompensation casts every element to PAACompensationPointInformation, so this
        /// list must hold only that type. Each band's points must be in ascending frequency order
        /// for its search to work.
        /// </summary>
        public ArrayList DeltaPAACompensation
        {
            get { return m_DeltaPAA; }
            set { m_DeltaPAA = value; }
        }

        /// <summary>
        /// Preselector input-through-path curve, applied by ContributeRFPreselInputThroughFactors.
        /// Above its last point it keeps adding its last amplitude.
        /// </summary>
        public List<Double> RFPreselThruPathCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselThruPath, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselThruPath, m_MixingModeType)].Amp = value;
            } 
        }

        public List<Double> RFPreselThruPathCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselThruPath, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselThruPath, m_MixingModeType)].Freq = value;
            } 
        }

        /// <summary>
        /// Preselector radiated band curve, applied last in CreateRFPreselFlatnessCorrection using
        /// the same rules as the through-path curve.
        /// </summary>
        public List<Double> RFPreselRadiatedBandCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRadiatedBand, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRadiatedBand, m_MixingModeType)].Amp = value;
            } 
        }

        public List<Double> RFPreselRadiatedBandCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRadiatedBand, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRadiatedBand, m_MixingModeType)].Freq = value;
            } 
        }

        public List<Double> RFPreselReferenceEAttenCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselReferenceEAtten, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselReferenceEAtten, m_MixingModeType)].Freq = value;
            } 
        }

        public List<Double> RFPreselReferenceEAttenCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselReferenceEAtten, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselReferenceEAtten, m_MixingModeType)].Amp = value;
            } 
        }

        /// <summary>
        /// Preselector relative electronic-attenuator curve, added point by point by
        /// ContributeRFPreselEAttenRelativeFactors.
        /// </summary>
        public List<Double> RFPreselRelativeEAttenCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRelativeEAtten, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRelativeEAtten, m_MixingModeType)].Freq = value;
            } 
        }

        public List<Double> RFPreselRelativeEAttenCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRelativeEAtten, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRelativeEAtten, m_MixingModeType)].Amp = value;
            } 
        }

        /// <summary>
        /// RF IO loopback curve. CreateFlatnessCorrection applies it after the port stage whenever
        /// both of its lists are non-null.
        /// </summary>
        public List<Double> RFIOLoopbackCorrectionFreq
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFIOLoopback, m_MixingModeType)].Freq;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFIOLoopback, m_MixingModeType)].Freq = value;
            } 
        }


        public List<Double> RFIOLoopbackCorrectionAmp
        {
            get
            {
                return m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFIOLoopback, m_MixingModeType)].Amp;
            }

            set
            {
                m_CorrectionVectors[new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFIOLoopback, m_MixingModeType)].Amp = value;
            } 
        }

        /// <summary>
        /// The reference curve decides validity first, but a through-path curve with more than two
        /// points overrides it. For example, a reference with 1 point makes validity false, and a
        /// through path with 3 points sets it back to true. A through path with exactly 2 points
        /// does not override.
        /// </summary>
        public bool ValidCorrectionVector
        {
            get
            {
                bool validity = true;
                if (ReferenceCorrectionFreq != null)
                {
                    if (ReferenceCorrectionFreq.Count < 2)
                    {
                        validity = false;
                    }
                }
                else
                {
                    validity = false;
                }

                if( RFPreselThruPathCorrectionFreq != null &&
                    RFPreselThruPathCorrectionFreq.Count > 2)
                {
                    validity = true;
                }

                return validity;
            }
        }

        /// <summary>
        /// Assigning a mode both switches every accessor to that mode and registers the mode as
        /// active.
        /// </summary>
        public UserSweepTypeEnum MixingModeType
        {
            get
            {
                return m_MixingModeType;
            }
            set
            {
                // A linear Contains check keeps ActiveMixingModeTypes free of duplicates.
                if (!m_ActiveMixingModeTypes.Contains(value))
                {
                    m_ActiveMixingModeTypes.Add(value);
                }
                m_MixingModeType = value;
            }
        }

        /// <summary>
        /// The live list is returned, so callers can change which modes RefreshRFBands will visit.
        /// </summary>
        public List<UserSweepTypeEnum> ActiveMixingModeTypes
        {
            get
            {
                return m_ActiveMixingModeTypes;
            }
        }

        /// <summary>
        /// Finds the lowest frequency of the correction vectors.
        /// </summary>
        /// <returns>The lowest frequency in the correction vectors.</returns>
        public double LowestFrequency()
        {
            // Returns Double.MaxValue when no entry has any frequency. Only the first element of
            // each list is read, so this result relies on every list being sorted ascending.
            double freq = Double.MaxValue;
            if (m_CorrectionVectors != null)
            {
                // This scans every type, mode and secondary entry, including Total and empty
                // entries created by earlier reads.
                foreach (CorrectionVectorComponentKey key in m_CorrectionVectors.Keys)
                {
                    if (m_CorrectionVectors[key].Freq != null && m_CorrectionVectors[key].Freq.Count > 0)
                    {
                        double vfreq = m_CorrectionVectors[key].Freq[0];
                        if (vfreq < freq)
                        {
                            freq = vfreq;
                        }
                    }
                }
            }

            return freq;
        }

        /// <summary>
        /// Compiles the corrections contained in the relative correction vector,
        /// reference correction vector and the coupling correction vector and
        /// merges them synthesizing a total correction list. This correction list
        /// is divided into two lists, a list containing all of the frequencies 
        /// that we have a correction for and the amplitude of the correction for 
        /// the list of frequencies.
        /// </summary>
        public void CreateFlatnessCorrection(IList<FreqRespBand> bands)
        {
            // The property getters create empty lists for missing entries, so these checks fail
            // only when a caller has assigned null through a setter. The secondary lists are
            // checked here but are not used by this build.
            if (ReferenceCorrectionFreq != null && ReferenceCorrectionAmp != null &&
                RelativeCorrectionFreq != null && RelativeCorrectionAmp != null &&
                SecondaryReferenceCorrectionFreq != null && SecondaryReferenceCorrectionAmp != null &&
                SecondaryRelativeCorrectionFreq != null && SecondaryRelativeCorrectionAmp != null &&
                CouplingCorrectionFreq != null && CouplingCorrectionAmp != null &&
                PortCorrectionFreq != null && PortCorrectionAmp != null &&
                IFPathCorrectionFreq != null && IFPathCorrectionAmp != null)
            {
                // The relative and IF path curves are passed together so that the frequency union
                // and the amplitude pass treat them alike. Index i of the frequency list pairs
                // with index i of the amplitude list.
                List<List<double>> relativeFreq = new List<List<double>>() { RelativeCorrectionFreq, IFPathCorrectionFreq };
                List<List<double>> relativeAmp = new List<List<double>>() { RelativeCorrectionAmp, IFPathCorrectionAmp };

                // The order matters. Amplitudes need the total frequency list. Coupling may insert
                // points, so the port frequencies are merged only after coupling, and
                // ContributePortFactors iterates the list that AddPortFactorsToFrequencyList just
                // built.
                GenerateFrequencyList(relativeFreq);
                GenerateCorrespondingAmplitudes(relativeFreq, relativeAmp);
                ContributeCouplingFactors();
                AddPortFactorsToFrequencyList();
                ContributePortFactors();
            }

            // Loopback reads m_ConstructionFrequencyList as the frequency basis of the current
            // amplitudes. That list is set by the port stage, so loopback has to follow it.
            if (RFIOLoopbackCorrectionFreq != null && RFIOLoopbackCorrectionAmp != null)
            {
                AddRFIOLoopbackToFrequencyList();
                ContributeRFIOLoopbackToAmplitudes();
            }

            // Bands are tagged even when neither block ran, so RFBandList always matches the
            // current FrequencyList length.
            RecordRFBands(bands);
        }

        public void RefreshRFBands(IList<FreqRespBand> bands)
        {
            // Each active mode's band list is rebuilt from its own total frequencies. Restoring
            // through the setter adds the original mode to ActiveMixingModeTypes if it was never
            // assigned before.
            UserSweepTypeEnum originalType = MixingModeType;
            for (int i = 0; i < ActiveMixingModeTypes.Count; i++)
            {
                MixingModeType = ActiveMixingModeTypes[i];
                RecordRFBands(bands);
            }
            MixingModeType = originalType;
        }

        private void RecordRFBands(IList<FreqRespBand> bands)
        {
            // A single forward walk pairs the sorted total frequencies with the bands. currentBand
            // never moves back, so bands must be ordered by frequency. Example with bands A [1,3]
            // and B [5,8]: 0.5 lies before any band and is invalid; 2 gets A; 4 fails A, so A
            // becomes prev, and since A stops below 4 and B starts above it, 4 gets B; 9 lies past
            // the last band's stop and is invalid.
            int currentBand = 0;
            List<MixFreqBandRouteSelectEnum> bandList = new List<MixFreqBandRouteSelectEnum>();
            FreqRespBand prev = null;
            bool foundFirst = false;

            for (int i = 0; i < FrequencyList.Count; i++)
            {
                bool set = false;
                double freq = FrequencyList[i];

                // The loop repeats only when the final branch advances to the next band. Every
                // other branch adds exactly one entry for this frequency.
                while (!set)
                {
                    set = true;
                    //Skip to first band that's valid for MixingModeType
                    for (; currentBand < bands.Count && bands[currentBand].SMixingMode != m_MixingModeType; currentBand++) ;

                     //Case if range does not cover correction point.
                   
                     if (!foundFirst && currentBand < bands.Count && bands[currentBand].Start > freq)
                     {
                         // Frequencies before the first band of this mode are marked invalid until
                         // some frequency has been assigned.
                         bandList.Add(MixFreqBandRouteSelectEnum.InvalidBand);
                    }
                     else if (currentBand >= bands.Count) //Case if range does not cover correction point.
                    {
                        // All bands of this mode have been passed, so this frequency and every
                        // later one are invalid.
                        bandList.Add(MixFreqBandRouteSelectEnum.InvalidBand);
                    }
                    else if (currentBand == bands.Count - 1 && bands[currentBand].Stop < freq) //Case if range does not cover correction point 2.
                    {
                        // Only the band at the last index of the whole list is tested here. An
                        // earlier band of this mode that ends below freq reaches the final branch
                        // instead.
                        bandList.Add(MixFreqBandRouteSelectEnum.InvalidBand);
                    }
                    else if (!foundFirst && bands[currentBand].Start < freq) //Make sure the first correction point has band filled in
                    {
                        // The first assigned frequency takes the current band as soon as the band
                        // starts below it, even if the frequency lies past that band's stop.
                        bandList.Add(bands[currentBand].MixingBand);
                        foundFirst = true;
                    }
                    else if (bands[currentBand].Start <= freq && bands[currentBand].Stop >= freq) //Case if correction point is between band start and band stop.
                    {
                        bandList.Add(bands[currentBand].MixingBand);
                        foundFirst = true;
                    }
                    //Case where correction point exist in between 2 bands
                    else if (prev != null && prev.Stop < freq && bands[currentBand].Start >= freq)
                    {
                        // A frequency in the gap between two bands goes to the higher band.
                        bandList.Add(bands[currentBand].MixingBand);
                        foundFirst = true;
                    }
                    else
                    {
                        // The band ends below freq, so it becomes prev and the walk moves on. The
                        // skip loop then passes over bands of other modes.
                        prev = bands[currentBand];
                        currentBand++;
                        set = false;
                    }
                }
            }
            RFBandList = bandList;
        }

        public void MergeSecondaryAndPrimary()
        {
            // When neither primary curve has points, the primary entries take the secondary list
            // objects themselves, so later changes to one side show in the other.
            if (ReferenceCorrectionFreq.Count == 0 && RelativeCorrectionFreq.Count == 0)
            {
                ReferenceCorrectionFreq = SecondaryReferenceCorrectionFreq;
                ReferenceCorrectionAmp = SecondaryReferenceCorrectionAmp;
                RelativeCorrectionFreq = SecondaryRelativeCorrectionFreq;
                RelativeCorrectionAmp = SecondaryRelativeCorrectionAmp;
                return;
            }
            // Reference and relative are merged separately, each into its primary entry.
            tempMerge(new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType), new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true));
            tempMerge(new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType), new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true));
        }

        private void tempMerge(CorrectionVectorComponentKey masterKey, CorrectionVectorComponentKey fromKey)
        {
            // Union drops duplicate frequencies, and the sort is needed because Union keeps
            // first-seen order. For example, master {1, 2} and from {2, 3} give {1, 2, 3}.
            List<double> mergedFreq = m_CorrectionVectors[masterKey].Freq.Union(m_CorrectionVectors[fromKey].Freq).ToList();
            mergedFreq.Sort();

            List<Double> mergedAmp = new List<Double>();
            for (int i = 0; i < mergedFreq.Count;i++)//Every unique frequency
            {
                // At a shared frequency the two amplitudes add. For example, master 0.2 at 2 plus
                // from 0.05 at 2 gives 0.25.
                if (m_CorrectionVectors[masterKey].Freq.Contains(mergedFreq[i]) && m_CorrectionVectors[fromKey].Freq.Contains(mergedFreq[i]))//Both contain a point
                {
                    int masterIndex = m_CorrectionVectors[masterKey].Freq.IndexOf(mergedFreq[i]);
                    int fromIndex = m_CorrectionVectors[fromKey].Freq.IndexOf(mergedFreq[i]);

                    mergedAmp.Add(m_CorrectionVectors[masterKey].Amp[masterIndex] + m_CorrectionVectors[fromKey].Amp[fromIndex]);
                }
                else if (m_CorrectionVectors[masterKey].Freq.Contains(mergedFreq[i]))//Master contains it
                {
                    // The secondary curve is read at the master point through DetermineValue, even
                    // when the point lies outside the secondary range.
                    int masterIndex = m_CorrectionVectors[masterKey].Freq.IndexOf(mergedFreq[i]);
                    mergedAmp.Add( m_CorrectionVectors[masterKey].Amp[masterIndex] + m_Evaluator.DetermineValue(m_CorrectionVectors[fromKey].Freq, m_CorrectionVectors[fromKey].Amp, m_CorrectionVectors[masterKey].Freq[masterIndex]));
                }
                else if (m_CorrectionVectors[fromKey].Freq.Contains(mergedFreq[i]))//From contians it
                {
                    // Inside the master's range the master is read at this point and added. Above
                    // the master's last point, or when the master is empty, the secondary
                    // amplitude is used alone; with master ending at 2 and from 0.07 at 3, the
                    // result at 3 is 0.07.
                    if (m_CorrectionVectors[masterKey].Freq.Count > 0 && mergedFreq[i] <= m_CorrectionVectors[masterKey].Freq[m_CorrectionVectors[masterKey].Freq.Count - 1])
                    {
                        int fromIndex = m_CorrectionVectors[fromKey].Freq.IndexOf(mergedFreq[i]);
                        mergedAmp.Add( m_CorrectionVectors[fromKey].Amp[fromIndex] + m_Evaluator.DetermineValue(m_CorrectionVectors[masterKey].Freq, m_CorrectionVectors[masterKey].Amp, m_CorrectionVectors[fromKey].Freq[fromIndex]));
                    }
                    else
                    {
                        int fromIndex = m_CorrectionVectors[fromKey].Freq.IndexOf(mergedFreq[i]);
                        mergedAmp.Add(m_CorrectionVectors[fromKey].Amp[fromIndex]);
                    }
                }
            }
            // New list objects replace the master's lists, so references taken earlier still point
            // to the old lists.
            m_CorrectionVectors[masterKey].Freq = mergedFreq;
            m_CorrectionVectors[masterKey].Amp = mergedAmp;
        }

        public void CreateRFPreselFlatnessCorrection()
        {
             // The radiated band curve is not checked here because its stage does nothing unless
             // both of its lists are non-empty and of equal length.
             if (ReferenceCorrectionFreq != null && ReferenceCorrectionAmp != null &&
                RelativeCorrectionFreq != null && RelativeCorrectionAmp != null &&
                CouplingCorrectionFreq != null && CouplingCorrectionAmp != null &&
                RFPreselThruPathCorrectionFreq != null && RFPreselThruPathCorrectionAmp != null &&
                RFPreselRelativeEAttenCorrectionFreq != null && RFPreselRelativeEAttenCorrectionAmp != null)
            {
                List<List<double>> relativeFreq = new List<List<double>>() { RelativeCorrectionFreq, IFPathCorrectionFreq };
                List<List<double>> relativeAmp = new List<List<double>>() { RelativeCorrectionAmp, IFPathCorrectionAmp };
                
                GenerateFrequencyList(relativeFreq);
                GenerateCorrespondingAmplitudes(relativeFreq, relativeAmp);
                // Coupling runs on the reference plus relative total. The three preselector stages
                // then each read the total left by the previous one. There is no port, loopback or
                // band tagging in this build.
                ContributeCouplingFactors();

                ContributeRFPreselInputThroughFactors();
                ContributeRFPreselEAttenRelativeFactors();
                ContributeRFPreselRBandCompensationFactors();
            }
        }

        /// <summary>
        /// Converts the List<double> CorrectionVector components into a string.
        /// </summary>
        /// <returns>The string representation of the Correction Vector List.</returns>
        public override string ToString()
        {
            // An empty total, or lists of unequal length, give the fixed error text instead of any
            // lines.
            if (FrequencyList.Count != AmplitudeList.Count || FrequencyList.Count <= 0 || AmplitudeList.Count <= 0)
            {
                return "Error: The length of Frequency NOT equal to the lengh of Amplitude in CorrectionVector!";
            }

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < FrequencyList.Count; i++)
            {
                // One line per point, with frequency and amplitude separated by a tab and
                // terminated by CRLF, both in the current culture's default number format.
                builder.Append(String.Format("{0}\t{1}\r\n", FrequencyList[i], AmplitudeList[i]));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Allows public access to temperature compensation calculation.  This is required for remote front ends.
        /// </summary>
        /// <param name="currentTemp">current temperature</param>
        /// <param name="freq">current frequency</param>
        /// <param name="band">the current band</param>
        /// <param name="PAAflag">is PAA flag set or not</param>
        /// <returns></returns>
        public double GetTemperatureSlopeCompensation(double currentTemp, double freq, MixFreqBandRouteSelectEnum band, bool PAAflag, UserSweepTypeEnum mixingMode)
        {
            double calcCompensation = 0;

            // Temperature entries are keyed by band and mixing mode together, so a band without an
            // entry for this mode yields 0.
            int hash = BandPathHashKey.BuildMixingModePathHashKey(band, mixingMode);

            TemperatureCompensation tc = FindTempComp(hash);
            if (tc != null)
            {
                // The PAA flag only chooses which of the entry's two slope formulas is used.
                if (PAAflag)
                    calcCompensation = tc.CalculateTemperatureSlopeCompensationPAA(currentTemp, freq);
                else
                    calcCompensation = tc.CalculateTemperatureSlopeCompensation(currentTemp, freq);
            }

            return calcCompensation;
        }

        /// <summary>
        /// get Delta PAA compensation
        /// </summary>
        /// <param name="freq">current freq</param>
        /// <param name="band">the current band</param>
        /// <returns></returns>
        public double GetDeltPAACompensation(double freq, MixFreqBandRouteSelectEnum band)
        {
            double calcCompensation = 0;

            // Without the PAA option this method returns 0 without reading the points.
            if (PathModelOptions.Instance.IsOption("PAA"))
            {
                // ArrayList.ToArray(Type) throws InvalidCastException if any element is not a
                // PAACompensationPointInformation.
                PAACompensationPointInformation[] Array = (PAACompensationPointInformation[])m_DeltaPAA.ToArray(typeof(PAACompensationPointInformation));

                ArrayList FilteredList = new ArrayList();
                // Keeps only the points of this band, in their stored order, comparing the stored
                // integer band against the enum value.
                for (int i = 0; i < m_DeltaPAA.Count; i++)
                {
                    if (Array[i].Band == (int)band)
                    {
                        FilteredList.Add(Array[i]);
                    }
                }

                PAACompensationPointInformation[] Filter =
                    (PAACompensationPointInformation[])FilteredList.ToArray(typeof(PAACompensationPointInformation));


                // With no points for the band the loop does not run and 0 is returned. The range
                // checks use the first and last filtered points, so in practice they are decided
                // on the first pass.
                for (int i = 0; i < FilteredList.Count; i++)
                {
                    // Below the first point, the first delta is held flat; above the last point,
                    // the last delta is held flat.
                    if (Filter[0].Frequency > freq)
                    {
                        calcCompensation = Filter[0].AmplitudeDelta;
                        return calcCompensation;
                    }
                    else if (Filter[FilteredList.Count - 1].Frequency < freq)
                    {
                        calcCompensation = Filter[FilteredList.Count - 1].AmplitudeDelta;
                        return calcCompensation;
                    }
                    // An exact frequency match returns its delta with no interpolation.
                    if (Filter[i].Frequency == freq)
                    {
                        calcCompensation = Filter[i].AmplitudeDelta;
                        return calcCompensation;
                    }
                    else if ((Filter[i].Frequency < freq) && (Filter[i + 1].Frequency > freq))
                    {
                        // Linear interpolation between the bracketing points. For example, (1.0,
                        // 0.2) and (2.0, 0.4) give a slope of 0.2 per unit, so freq 1.5 returns
                        // 0.2 + 0.5 × 0.2 = 0.3.
                        double freqA = Filter[i].Frequency;
                        double freqB = Filter[i + 1].Frequency;
                        //Delta PAA values
                        double ampA = Filter[i].AmplitudeDelta;
                        double ampB = Filter[i + 1].AmplitudeDelta;

                        double slope = (ampB - ampA) / (freqB - freqA);

                        calcCompensation = ((freq - freqA) * slope) + ampA;

                        return calcCompensation;
                    }                    
                }
            }
            return calcCompensation;
        }

        /// <summary>
        /// Allows public access to temperature compensation calculation.  This is required for remote front ends.
        /// </summary>
        /// <param name="currentTemp">current temperature</param>
        /// <param name="band">the current band</param>
        /// <param name="PAAflag">is PAA turned on or not</param>
        /// <returns></returns>
        public double GetTemperatureOffsetCompensation(double currentTemp, MixFreqBandRouteSelectEnum band, bool PAAflag, UserSweepTypeEnum mixingMode)
        {
            double calcCompensation = 0;

            // Same lookup as the slope method. The offset depends only on temperature, not
            // frequency.
            int hash = BandPathHashKey.BuildMixingModePathHashKey(band, mixingMode);

            TemperatureCompensation tc = FindTempComp(hash);
            if (tc != null)
            {
                if (PAAflag)
                {
                    calcCompensation = tc.CalculateTemperatureOffsetCompensationPAA(currentTemp);
                }
                else
                {
                    calcCompensation = tc.CalculateTemperatureOffsetCompensation(currentTemp);
                }
            }

            return calcCompensation;
        }

        #region Override Methods

        /// <summary>
        /// Compares flatness correction vectors (HADS::CorrectionVector object) 
        /// with this correction vector object and returns true if correction
        /// vectors are the same.
        /// </summary>
        /// <param name="peer">HADS::CorrectionVector object to be compared</param>
        /// <returns>true if they are equal, false if they are not equal</returns>
        public override bool Equals(object peer)
        {
            // Only the current mode's total curve is compared. Other modes, components, bands and
            // temperature data take no part.
            CorrectionVector correction = peer as CorrectionVector;
            if (correction == null)
            {
                return false;
            }
            // Lengths must match on both sides, and within this object, before any values are
            // compared.
            bool b = (this.FrequencyList.Count == correction.FrequencyList.Count) && (this.AmplitudeList.Count == correction.AmplitudeList.Count) && (this.FrequencyList.Count == this.AmplitudeList.Count);

            if (!b)
            {
                return false;
            }

            for (int i = 0; i < this.FrequencyList.Count; i++)
            {
                // Values closer than 0.0001 count as equal. For example, 1.00003 and 1.00007
                // match, while 1.0 and 1.0002 do not.
                b = b && (Math.Abs(Convert.ToDouble(this.FrequencyList[i]) - Convert.ToDouble(correction.FrequencyList[i])) < 0.0001);
                b = b && (Math.Abs(Convert.ToDouble(this.AmplitudeList[i]) - Convert.ToDouble(correction.AmplitudeList[i])) < 0.0001);
                if (!b)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a hashed key for this correction vector object
        /// </summary>
        /// <returns>key</returns>
        public override int GetHashCode()
        {
            // Built from the counts and the values rounded to four decimals, matching the
            // tolerance that Equals uses.
            int hash = this.FrequencyList.Count.GetHashCode() ^ this.AmplitudeList.Count.GetHashCode();
            if (this.FrequencyList.Count != this.AmplitudeList.Count)
            {
                return hash;
            }

            for (int i = 0; i < this.FrequencyList.Count; i++)
            {
                hash ^= Math.Round(((double)this.FrequencyList[i]), 4).GetHashCode();
                hash ^= Math.Round(((double)this.AmplitudeList[i]), 4).GetHashCode();
            }
            return hash;
        }
        #endregion

        /// <summary>
        /// Generates the over all frequency list based on all of the 
        /// available relative corrections.
        /// </summary>
        /// <param name="relativeList">A list of list of frequencies that we have corrections for.</param>
        private void GenerateFrequencyList(List<List<double>> relativeList)
        {
            // The reference frequencies come first, and each relative list is unioned in, dropping
            // duplicates. For example, reference {1, 3} with relative {2, 3} and IF {4} gives {1,
            // 3, 2, 4} before sorting.
            IEnumerable<Double> list = ReferenceCorrectionFreq;
            foreach (List<Double> relativeCorrection in relativeList)
            {
                list = list.Union(relativeCorrection);
            }

            // The union might not need to be sorted as Reference should come first but is kept.
            FrequencyList = list.ToList();
            // Sorting through the getter sorts the list that was just stored. Every later stage
            // needs ascending order.
            FrequencyList.Sort();
        }

        private void AddPortFactorsToFrequencyList()
        {
            // The total is copied even when there are no port points, because the loopback stage
            // later reads m_ConstructionFrequencyList as the basis of the current amplitudes.
            List<double> portCorrectionFreq = PortCorrectionFreq;
            m_ConstructionFrequencyList = new List<double>(FrequencyList);
            if (portCorrectionFreq.Count > 0)
            {
                for (int i = 0; i < portCorrectionFreq.Count; i++)
                {
                    //Compensates for the port correction factors
                    if (!m_ConstructionFrequencyList.Contains(portCorrectionFreq[i]))
                    {
                        m_ConstructionFrequencyList.Add(portCorrectionFreq[i]);
                    }
                }
                // Port frequencies are appended without checking order, so the list is sorted
                // again. For example, total {1, 2, 3} with port {2.5} gives {1, 2, 2.5, 3}.
                m_ConstructionFrequencyList.Sort();
            }    
        }

        private void GenerateCorrespondingAmplitudes(List<List<double>> relativeFrequencies, List<List<double>> relativeAmplitudes)
        {
            // Build a list of everything to iterate over.
            List<IEnumerator<CorrectionPoint>> relativeIterators = new List<IEnumerator<CorrectionPoint>>();
            // Empty relative curves are skipped, so no enumerator is made without a first point.
            for (int i = 0; i < relativeFrequencies.Count; i++)
            {
                if (relativeFrequencies[i].Count == 0)
                {
                    continue;
                }

                CorrectionPoints relativeCorrectionPoints = new CorrectionPoints(relativeFrequencies[i], relativeAmplitudes[i]);
                IEnumerator<CorrectionPoint> relativeIterator = relativeCorrectionPoints.GetEnumerator();
                relativeIterators.Add(relativeIterator);
                // Each enumerator is moved onto its first point, so Current can be compared
                // straight away in the loop below.
                relativeIterator.MoveNext();
            }

            // The amplitude list is reset to one zero per total frequency before any points are
            // built over it.
            AmplitudeList.Clear();
            AmplitudeList.Capacity = FrequencyList.Count;
            AmplitudeList.AddRange(Enumerable.Repeat(0.0, FrequencyList.Count));

            // Without a reference curve every amplitude stays 0, and relative curves are not
            // applied either.
            if (ReferenceCorrectionFreq.Count == 0)
            {
                return;
            }

            CorrectionPoints total = new CorrectionPoints(FrequencyList, AmplitudeList);
            CorrectionPoints reference = new CorrectionPoints(ReferenceCorrectionFreq, ReferenceCorrectionAmp);

            IEnumerator<CorrectionPoint> referenceIterator = reference.GetEnumerator();
            // The reference enumerator only moves forward as total frequencies rise, so the whole
            // pass is a single merge over sorted lists.
            referenceIterator.MoveNext();

            foreach (CorrectionPoint point in total)
            {
                // A point equal to the current reference point takes its amplitude and still
                // receives the relative contributions below.
                if (point.Frequency == referenceIterator.Current.Frequency)
                {
                    point.Amplitude = referenceIterator.Current.Amplitude;
                }
                else if (ReferenceCorrectionFreq.Count > 0 && point.Frequency < ReferenceCorrectionFreq[0])
                {
                    // Points below the reference range get 0 and skip the relative curves entirely
                    // because of the continue.
                    point.Amplitude = 0;
                    continue;
                }
                else if (ReferenceCorrectionFreq.Count > 0 && point.Frequency > ReferenceCorrectionFreq[ReferenceCorrectionFreq.Count - 1])
                {
                    // Above the reference range the last reference amplitude is held flat, and
                    // relative curves still add on top.
                    point.Amplitude = ReferenceCorrectionAmp[ReferenceCorrectionAmp.Count - 1];
                }
                else
                {
                    // Advances until the reference point is at or above this frequency. MoveNext
                    // failing leaves Current on the last point.
                    do
                    {
                        //Do nothing
                    } while (referenceIterator.Current.Frequency < point.Frequency &&
                            referenceIterator.MoveNext());

                    if (point.Frequency == referenceIterator.Current.Frequency)
                    {
                        point.Amplitude = referenceIterator.Current.Amplitude;
                    }
                    else
                    {
                        // Between two reference points the amplitude comes from the point just
                        // above, through AmplitudeAt.
                        point.Amplitude = referenceIterator.Current.AmplitudeAt(point.Frequency);
                    }
                }

                // Each relative curve adds its value on top of the reference-based amplitude.
                foreach (IEnumerator<CorrectionPoint> relativeIterator in relativeIterators)
                {
                    // An exact match adds that point's amplitude without moving the enumerator.
                    if (point.Frequency == relativeIterator.Current.Frequency)
                    {
                        point.Amplitude += relativeIterator.Current.Amplitude;
                        continue;
                    }
                    else if (point.Frequency < relativeIterator.Current.Frequency && 
                        relativeIterator.Current.IsFirst)
                    {
                        // Don't extrapolate off of FirstOffset.
                        continue;
                    }
                    else if (point.Frequency > relativeIterator.Current.Frequency &&
                        relativeIterator.Current.IsLast)
                    {
                        //Don't extrapolate off of LastOffset.
                        continue;
                    }
                    else
                    {
                        // Advances this relative curve's enumerator to the first point at or above
                        // the frequency, then adds the exact or AmplitudeAt value.
                        do
                        {
                            //Do nothing
                        } while (relativeIterator.Current.Frequency < point.Frequency &&
                                relativeIterator.MoveNext());

                        if (point.Frequency == relativeIterator.Current.Frequency)
                        {
                            point.Amplitude += relativeIterator.Current.Amplitude;
                        }
                        else
                        {
                            point.Amplitude += relativeIterator.Current.AmplitudeAt(point.Frequency);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Corrects the AmplitudeList by taking into account the 
        /// coupling factors that we have a correction for.
        /// </summary>
        private void ContributeCouplingFactors()
        {
            // Coupling is skipped when every coupling amplitude is zero or there are none, and
            // when the total is empty or misaligned.
            if (!isReferenceStateCouplingFactors() && FrequencyList.Count == AmplitudeList.Count && FrequencyList.Count > 0 && AmplitudeList.Count > 0)
            {
                // First pass: each coupling point is either added to an existing total point or
                // inserted as a new point in FrequencyList.
                for (int i = 0; i < CouplingCorrectionFreq.Count; i++)
                {
                    if (FrequencyList.Contains(CouplingCorrectionFreq[i]))
                    {
                        int index = FrequencyList.IndexOf(CouplingCorrectionFreq[i]);
                        AmplitudeList[index] += CouplingCorrectionAmp[i];
                    }
                    else
                    {
                        // The index is used as the insertion position, which keeps FrequencyList
                        // sorted.
                        int index = m_Evaluator.FindIndex(FrequencyList.ToArray(), CouplingCorrectionFreq[i]);

                        // A point below the first total point gets the old first amplitude plus
                        // coupling. Because AmplitudeList has not been shifted yet,
                        // AmplitudeList[0] is still the old first value.
                        if (index == 0)
                        {
                            FrequencyList.Insert(index, CouplingCorrectionFreq[i]);
                            AmplitudeList.Insert(index, AmplitudeList[index] + CouplingCorrectionAmp[i]);
                        }
                        else if (index == FrequencyList.Count)
                        {
                            // A point past the last total point gets the last amplitude plus
                            // coupling.
                            FrequencyList.Insert(index, CouplingCorrectionFreq[i]);
                            AmplitudeList.Insert(index, AmplitudeList[index - 1] + CouplingCorrectionAmp[i]);
                        }
                        else
                        {
                            // The amplitude is inserted before the frequency, and both ToArray
                            // snapshots are taken before either insert, so DetermineValue sees
                            // aligned arrays. Inserting the frequency first would give it one
                            // extra point.
                            AmplitudeList.Insert(index, CouplingCorrectionAmp[i] + m_Evaluator.DetermineValue(FrequencyList.ToArray(), AmplitudeList.ToArray(), CouplingCorrectionFreq[i]));
                            FrequencyList.Insert(index, CouplingCorrectionFreq[i]);
                        }
                    }
                }

                // Second pass: collect the coupling points in ascending order together with their
                // positions in the updated FrequencyList.
                ArrayList Frequency = new ArrayList();
                ArrayList Amplitude = new ArrayList();
                ArrayList Position = new ArrayList();

                for (int i = 0; i < CouplingCorrectionFreq.Count; i++)
                {
                    int index = FrequencyList.IndexOf(CouplingCorrectionFreq[i]);
                    // Inserting at FindIndex keeps these lists sorted, whatever order the coupling
                    // points arrive in.
                    int insert = m_Evaluator.FindIndex((double[])Frequency.ToArray(typeof(Double)), Convert.ToDouble(CouplingCorrectionFreq[i]));

                    Frequency.Insert(insert, Convert.ToDouble(CouplingCorrectionFreq[i]));
                    Amplitude.Insert(insert, Convert.ToDouble(CouplingCorrectionAmp[i]));
                    Position.Insert(insert, index);
                }

                double slope = 0;

                // Total points strictly between two consecutive coupling points get a linear ramp
                // between those coupling amplitudes. For example, coupling 0.2 at 1 and 0.6 at 3
                // give a slope of 0.2, so a point at 2 gains 0.2 + 0.2 × 1 = 0.4. Points outside
                // the outermost coupling points gain nothing here.
                for (int i = 0; i < Frequency.Count - 1; i++)
                {
                    slope = (Convert.ToDouble(Amplitude[i + 1]) - Convert.ToDouble(Amplitude[i])) / (Convert.ToDouble(Frequency[i + 1]) - Convert.ToDouble(Frequency[i]));
                    for (int j = Convert.ToInt32(Position[i]) + 1; j < Convert.ToInt32(Position[i + 1]); j++)
                    {
                        AmplitudeList[j] = Convert.ToDouble(AmplitudeList[j]) + Convert.ToDouble(Amplitude[i]) + (slope * (Convert.ToDouble(FrequencyList[j]) - Convert.ToDouble(Frequency[i])));
                    }
                }
            }
        }


        /// <summary>
        /// Port corrections are supposed to be freq response only not freq response + amp flatness
        /// so we take out the amp flatness before applying the port correction.
        /// </summary>
        private void ContributePortFactors()
        {                   
            // Snapshots of the total before the amplitudes are rebuilt. freqRefRelative and
            // ampRefRelative stay aligned with each other.
            double[] freqRefRelative = FrequencyList.ToArray();
            double[] freqPort = PortCorrectionFreq.ToArray();

            double[] ampRefRelative = AmplitudeList.ToArray();
            double[] ampPort = PortCorrectionAmp.ToArray();

            // With no port points the total is left as it is, and m_ConstructionFrequencyList
            // still holds the same frequencies as FrequencyList.
            if (freqPort.Length != 0)
            {
                AmplitudeList.Clear();
            }
            else
            {
                return;
            }

            // One amplitude is produced per frequency in the merged port basis, in its sorted
            // order.
            for (int i = 0; i < m_ConstructionFrequencyList.Count; i++)
            {
                // At a shared frequency the total and port amplitudes add.
                if (freqRefRelative.Contains(m_ConstructionFrequencyList[i]) && freqPort.Contains(m_ConstructionFrequencyList[i]))
                {
                    AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, m_ConstructionFrequencyList[i])] + ampPort[Array.IndexOf(freqPort, m_ConstructionFrequencyList[i])]);
                }
                else if (freqRefRelative.Contains(m_ConstructionFrequencyList[i]))
                {
                    int index = m_Evaluator.FindIndex(freqPort, Convert.ToDouble(m_ConstructionFrequencyList[i]));
                    // Outside the port range the total amplitude is kept unchanged; port values
                    // are not extended beyond their points.
                    if (index == freqPort.Length)
                    {
                        AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, m_ConstructionFrequencyList[i])]);
                    }
                    else if (index == 0)
                    {
                        AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, m_ConstructionFrequencyList[i])]);
                    }
                    else
                    {
                        // Inside the port range the port curve's value at this frequency is added.
                        AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, m_ConstructionFrequencyList[i])] + m_Evaluator.DetermineValue(freqPort, ampPort, Convert.ToDouble(m_ConstructionFrequencyList[i])));
                    }                    
                }
                else if (freqPort.Contains(m_ConstructionFrequencyList[i]))
                {
                    // A port point above the last total point adds to the last total amplitude.
                    // For example, a total ending at 0.3 and a port value of 0.05 give 0.35.
                    if (freqRefRelative.Length != 0 && Convert.ToDouble(m_ConstructionFrequencyList[i]) > freqRefRelative[freqRefRelative.Length - 1])
                    {
                        AmplitudeList.Add(ampRefRelative[ampRefRelative.Length - 1] + ampPort[Array.IndexOf(freqPort, m_ConstructionFrequencyList[i])]);
                        continue;
                    }

                    // Port points below the total's range get 0. Port points between total points
                    // add to the total's value read through DetermineValue.
                    int index = m_Evaluator.FindIndex(freqRefRelative, Convert.ToDouble(m_ConstructionFrequencyList[i]));
                    if (index == freqRefRelative.Length)
                    {
                        AmplitudeList.Add(0);
                    }
                    else if (index == 0)
                    {
                        AmplitudeList.Add(0);
                    }
                    else
                    {
                        AmplitudeList.Add(ampPort[Array.IndexOf(freqPort, m_ConstructionFrequencyList[i])] + m_Evaluator.DetermineValue(freqRefRelative, ampRefRelative, Convert.ToDouble(m_ConstructionFrequencyList[i])));
                    }
                }
                else
                {
                    // A frequency in neither list gets 0.
                    AmplitudeList.Add(0);
                }
            }

            // FrequencyList now refers to the same list object as m_ConstructionFrequencyList, so
            // a later in-place change to either shows in both.
            FrequencyList = m_ConstructionFrequencyList; 
        }
        




        /// <summary>
        /// Adds the RF Preselector InputThrough Flatness to the List
        /// from the PetiteFactory
        /// </summary>
        private void ContributeRFPreselInputThroughFactors()
        {
            // Snapshots taken before FrequencyList is extended in place, so the old total can
            // still be read by value and position.
            double[] freqRefRelative = FrequencyList.ToArray();
            double[] ampRefRelative = AmplitudeList.ToArray();
            double[] freqRF = RFPreselThruPathCorrectionFreq.ToArray();
            double[] ampRF = RFPreselThruPathCorrectionAmp.ToArray();

            // The curve applies only when its lists are non-empty and of equal length; otherwise
            // the total stays as it is.
            if (freqRF.Length == ampRF.Length && freqRF.Length != 0 && ampRF.Length != 0)
            {
                AmplitudeList.Clear();

                // New through-path frequencies are added to the live total list, which is then
                // sorted. AmplitudeList stays empty until the loop below refills it.
                for (int i = 0; i < RFPreselThruPathCorrectionFreq.Count; i++)
                {
                    if (!FrequencyList.Contains(freqRF[i]))
                    {
                        FrequencyList.Add(freqRF[i]);
                    }
                }
                FrequencyList.Sort();

                for (int i = 0; i < FrequencyList.Count; i++)
                {
                    // At a shared frequency the old total and through-path amplitudes add.
                    if (RFPreselThruPathCorrectionFreq.Contains(FrequencyList[i]) && freqRefRelative.Contains(FrequencyList[i]))
                    {
                        AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])] + ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                    }
                    else if (freqRefRelative.Contains(FrequencyList[i]))
                    {
                        int index = m_Evaluator.FindIndex(freqRF, Convert.ToDouble(FrequencyList[i]));


                        // Above the through-path range its last amplitude is held and added. For
                        // example, a last value of 0.7 and a total of 0.3 give 1.0. Below the
                        // range only the total is kept.
                        if (freqRF.Length != 0 && Convert.ToDouble(FrequencyList[i]) > freqRF[freqRF.Length - 1])
                        {
                            AmplitudeList.Add(ampRF[ampRF.Length - 1] + ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])]);
                        }
                        else if (index == 0)
                        {
                            AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])]);
                        }
                        else
                        {
                            AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])] + m_Evaluator.DetermineValue(freqRF, ampRF, Convert.ToDouble(FrequencyList[i])));
                        }
                    }
                    else if (RFPreselThruPathCorrectionFreq.Contains(FrequencyList[i]))
                    {
                        // A through-path point above the old total's range takes the through-path
                        // amplitude alone, with no total added.
                        if (freqRefRelative.Length != 0 && Convert.ToDouble(FrequencyList[i]) > freqRefRelative[freqRefRelative.Length - 1])
                        {
                            AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                        }
                        else
                        {
                            // Below the old total's range only the through-path amplitude is used;
                            // between total points the total's value is added to it.
                            int index = m_Evaluator.FindIndex(freqRefRelative, Convert.ToDouble(FrequencyList[i]));
                            if (index == freqRefRelative.Length)
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                            }
                            else if (index == 0)
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                            }
                            else
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])] + m_Evaluator.DetermineValue(freqRefRelative, ampRefRelative, Convert.ToDouble(FrequencyList[i])));
                            }
                        }
                    }
                    else
                    {
                        // A frequency in neither list gets 0.
                        AmplitudeList.Add(0);
                    }
                }

            }
        }

        /// <summary>
        /// Not Used
        /// </summary>
        private void ContributeRFPreselEAttenReferenceFactors()
        {
            if (FrequencyList.Count == AmplitudeList.Count && FrequencyList.Count > 0 && AmplitudeList.Count > 0)
            {
                for (int i = 0; i < RFPreselReferenceEAttenCorrectionFreq.Count; i++)
                {
                    if (FrequencyList.Contains(RFPreselReferenceEAttenCorrectionFreq[i]))
                    {
                        int index = FrequencyList.IndexOf(RFPreselReferenceEAttenCorrectionFreq[i]);
                        AmplitudeList[index] = Convert.ToDouble(AmplitudeList[index]) + Convert.ToDouble(RFPreselReferenceEAttenCorrectionAmp[i]);
                    }
                    else
                    {
                        int index = m_Evaluator.FindIndex(FrequencyList.ToArray(), Convert.ToDouble(RFPreselReferenceEAttenCorrectionFreq[i]));

                        if (index == 0)
                        {
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselReferenceEAttenCorrectionFreq[i]));
                            AmplitudeList.Insert(index, Convert.ToDouble(AmplitudeList[index]) + Convert.ToDouble(RFPreselReferenceEAttenCorrectionAmp[i]));
                        }
                        else if (index == FrequencyList.Count)
                        {
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselReferenceEAttenCorrectionFreq[i]));
                            AmplitudeList.Insert(index, Convert.ToDouble(AmplitudeList[index - 1]) + Convert.ToDouble(RFPreselReferenceEAttenCorrectionAmp[i]));
                        }
                        else
                        {
                            AmplitudeList.Insert(index, Convert.ToDouble(RFPreselReferenceEAttenCorrectionAmp[i]) + m_Evaluator.DetermineValue(FrequencyList.ToArray(), AmplitudeList.ToArray(), RFPreselReferenceEAttenCorrectionFreq[i]));
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselReferenceEAttenCorrectionFreq[i]));
                        }
                    }
                }
            }
        }

        private void ContributeRFPreselEAttenRelativeFactors()
        {
            if (FrequencyList.Count == AmplitudeList.Count && FrequencyList.Count > 0 && AmplitudeList.Count > 0)
            {
                // Each point is added in place or inserted. There is no ramp between these points,
                // so total points that do not coincide with one keep their amplitude.
                for (int i = 0; i < RFPreselRelativeEAttenCorrectionFreq.Count; i++)
                {
                    // An existing frequency simply gains the attenuator amplitude.
                    if (FrequencyList.Contains(RFPreselRelativeEAttenCorrectionFreq[i]))
                    {
                        int index = FrequencyList.IndexOf(RFPreselRelativeEAttenCorrectionFreq[i]);
                        AmplitudeList[index] = Convert.ToDouble(AmplitudeList[index]) + Convert.ToDouble(RFPreselRelativeEAttenCorrectionAmp[i]);
                    }
                    else
                    {
                        // The index is used as the insertion position; 0 and Count mean below and
                        // above the current total.
                        int index = m_Evaluator.FindIndex(FrequencyList.ToArray(), Convert.ToDouble(RFPreselRelativeEAttenCorrectionFreq[i]));

                        // A new lowest point takes the old first amplitude plus the attenuator
                        // amplitude, read before AmplitudeList shifts.
                        if (index == 0)
                        {
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselRelativeEAttenCorrectionFreq[i]));
                            AmplitudeList.Insert(index, Convert.ToDouble(AmplitudeList[index]) + Convert.ToDouble(RFPreselRelativeEAttenCorrectionAmp[i]));
                        }
                        else if (index == FrequencyList.Count)
                        {
                            // A new highest point takes the last amplitude plus the attenuator
                            // amplitude.
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselRelativeEAttenCorrectionFreq[i]));
                            AmplitudeList.Insert(index, Convert.ToDouble(AmplitudeList[index - 1]) + Convert.ToDouble(RFPreselRelativeEAttenCorrectionAmp[i]));
                        }
                        else
                        {
                            // The amplitude is computed and inserted before the frequency, from
                            // snapshots taken before either insert, keeping DetermineValue's
                            // inputs aligned.
                            AmplitudeList.Insert(index, Convert.ToDouble(RFPreselRelativeEAttenCorrectionAmp[i]) + m_Evaluator.DetermineValue(FrequencyList.ToArray(), AmplitudeList.ToArray(), Convert.ToDouble(RFPreselRelativeEAttenCorrectionFreq[i])));
                            FrequencyList.Insert(index, Convert.ToDouble(RFPreselRelativeEAttenCorrectionFreq[i]));
                        }
                    }
                }
            }
        }


        private void ContributeRFPreselRBandCompensationFactors()
        {
            // Same rules as the through-path stage, applied to the radiated band curve and reading
            // the total that the attenuator stage produced.
            double[] freqRefRelative = FrequencyList.ToArray();
            double[] ampRefRelative = AmplitudeList.ToArray();
            double[] freqRF = RFPreselRadiatedBandCorrectionFreq.ToArray();
            double[] ampRF = RFPreselRadiatedBandCorrectionAmp.ToArray();

            // The stage is skipped unless the radiated band lists are non-empty and of equal
            // length.
            if (freqRF.Length == ampRF.Length && freqRF.Length != 0 && ampRF.Length != 0)
            {
                AmplitudeList.Clear();

                for (int i = 0; i < RFPreselRadiatedBandCorrectionFreq.Count; i++)
                {
                    if (!FrequencyList.Contains(freqRF[i]))
                    {
                        FrequencyList.Add(freqRF[i]);
                    }
                }
                FrequencyList.Sort();

                for (int i = 0; i < FrequencyList.Count; i++)
                {
                    if (RFPreselRadiatedBandCorrectionFreq.Contains(FrequencyList[i]) && freqRefRelative.Contains(FrequencyList[i]))
                    {
                        AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])] + ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                    }
                    else if (freqRefRelative.Contains(FrequencyList[i]))
                    {
                        int index = m_Evaluator.FindIndex(freqRF, Convert.ToDouble(FrequencyList[i]));


                        // Above the radiated band range its last amplitude is held and added to
                        // the total; below it only the total is kept.
                        if (freqRF.Length != 0 && Convert.ToDouble(FrequencyList[i]) > freqRF[freqRF.Length - 1])
                        {
                            AmplitudeList.Add(ampRF[ampRF.Length - 1] + ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])]);
                        }
                        else if (index == 0)
                        {
                            AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])]);
                        }
                        else
                        {
                            AmplitudeList.Add(ampRefRelative[Array.IndexOf(freqRefRelative, FrequencyList[i])] + m_Evaluator.DetermineValue(freqRF, ampRF, Convert.ToDouble(FrequencyList[i])));
                        }

                    }
                    else if (RFPreselRadiatedBandCorrectionFreq.Contains(FrequencyList[i]))
                    {
                        // Radiated band points beyond or below the old total's range contribute
                        // alone, with no total added.
                        if (freqRefRelative.Length != 0 && Convert.ToDouble(FrequencyList[i]) > freqRefRelative[freqRefRelative.Length - 1])
                        {
                            AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                        }
                        else
                        {
                            int index = m_Evaluator.FindIndex(freqRefRelative, Convert.ToDouble(FrequencyList[i]));
                            if (index == freqRefRelative.Length)
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                            }
                            else if (index == 0)
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])]);
                            }
                            else
                            {
                                AmplitudeList.Add(ampRF[Array.IndexOf(freqRF, FrequencyList[i])] + m_Evaluator.DetermineValue(freqRefRelative, ampRefRelative, Convert.ToDouble(FrequencyList[i])));
                            }
                        }
                    }
                    else
                    {
                        AmplitudeList.Add(0);
                    }
                }

            }
            
        }

        private void AddRFIOLoopbackToFrequencyList()
        {
            // The loopback points are merged into a copy of the port basis, not into
            // FrequencyList.
            List<double> newFreq = RFIOLoopbackCorrectionFreq;
            // This copy is made even with no loopback points, so m_ConstructionFrequencyList2 is
            // always refreshed before the amplitude step.
            m_ConstructionFrequencyList2 = new List<double>(m_ConstructionFrequencyList);
            if (newFreq.Count > 0)
            {
                for (int i = 0; i < newFreq.Count; i++)
                {
                    if (!m_ConstructionFrequencyList2.Contains(newFreq[i]))
                    {
                        m_ConstructionFrequencyList2.Add(newFreq[i]);
                    }
                }
                m_ConstructionFrequencyList2.Sort();
            }
        }

        private void ContributeRFIOLoopbackToAmplitudes()
        {
            // The port basis describes the current AmplitudeList: after a port merge the two are
            // aligned, and without port points it equals FrequencyList.
            double[] freqRefRelativePort = m_ConstructionFrequencyList.ToArray();
            double[] freqRFIO = RFIOLoopbackCorrectionFreq.ToArray();

            double[] ampRefRelativePort = AmplitudeList.ToArray();
            double[] ampRFIO = RFIOLoopbackCorrectionAmp.ToArray();

            // With no loopback points the amplitudes and FrequencyList are left unchanged.
            if (freqRFIO.Length != 0)
            {
                AmplitudeList.Clear();
            }
            else
            {
                return;
            }

            // Same rules as the port stage. Loopback values are not extended outside their points,
            // and a loopback point above the current total adds to the last total amplitude.
            for (int i = 0; i < m_ConstructionFrequencyList2.Count; i++)
            {
                if (freqRefRelativePort.Contains(m_ConstructionFrequencyList2[i]) && freqRFIO.Contains(m_ConstructionFrequencyList2[i]))
                {
                    AmplitudeList.Add(ampRefRelativePort[Array.IndexOf(freqRefRelativePort, m_ConstructionFrequencyList2[i])] + ampRFIO[Array.IndexOf(freqRFIO, m_ConstructionFrequencyList2[i])]);
                }
                else if (freqRefRelativePort.Contains(m_ConstructionFrequencyList2[i]))
                {
                    // Outside the loopback range the current amplitude is kept unchanged.
                    int index = m_Evaluator.FindIndex(freqRFIO, Convert.ToDouble(m_ConstructionFrequencyList2[i]));
                    if (index == freqRFIO.Length)
                    {
                        AmplitudeList.Add(ampRefRelativePort[Array.IndexOf(freqRefRelativePort, m_ConstructionFrequencyList2[i])]);
                    }
                    else if (index == 0)
                    {
                        AmplitudeList.Add(ampRefRelativePort[Array.IndexOf(freqRefRelativePort, m_ConstructionFrequencyList2[i])]);
                    }
                    else
                    {
                        AmplitudeList.Add(ampRefRelativePort[Array.IndexOf(freqRefRelativePort, m_ConstructionFrequencyList2[i])] + m_Evaluator.DetermineValue(freqRFIO, ampRFIO, Convert.ToDouble(m_ConstructionFrequencyList2[i])));
                    }
                }
                else if (freqRFIO.Contains(m_ConstructionFrequencyList2[i]))
                {
                    // For example, a last amplitude of 0.35 and a loopback value of 0.1 at a
                    // higher frequency give 0.45.
                    if (freqRefRelativePort.Length != 0 && Convert.ToDouble(m_ConstructionFrequencyList2[i]) > freqRefRelativePort[freqRefRelativePort.Length - 1])
                    {
                        AmplitudeList.Add(ampRefRelativePort[ampRefRelativePort.Length - 1] + ampRFIO[Array.IndexOf(freqRFIO, m_ConstructionFrequencyList2[i])]);
                        continue;
                    }

                    // Loopback points below the current range get 0; between points they add to
                    // the current amplitude read through DetermineValue.
                    int index = m_Evaluator.FindIndex(freqRefRelativePort, Convert.ToDouble(m_ConstructionFrequencyList2[i]));
                    if (index == freqRefRelativePort.Length)
                    {
                        AmplitudeList.Add(0);
                    }
                    else if (index == 0)
                    {
                        AmplitudeList.Add(0);
                    }
                    else
                    {
                        AmplitudeList.Add(ampRFIO[Array.IndexOf(freqRFIO, m_ConstructionFrequencyList2[i])] + m_Evaluator.DetermineValue(freqRefRelativePort, ampRefRelativePort, Convert.ToDouble(m_ConstructionFrequencyList2[i])));
                    }
                }
                else
                {
                    AmplitudeList.Add(0);
                }
            }

            // FrequencyList now shares its list object with m_ConstructionFrequencyList2.
            FrequencyList = m_ConstructionFrequencyList2; 
        }

        /// <summary>
        /// See if this is an active point or not.
        /// </summary>
        /// <returns></returns>
        private bool isReferenceStateCouplingFactors()
        {
            // Sorting puts the smallest amplitude first and the largest last, so checking both
            // ends tests whether every value is zero. For example, {0, 0.1} fails on the last
            // element, and {0, 0} returns true.
            List<Double> sortedAmplitudes = new List<Double>();
            sortedAmplitudes.AddRange(CouplingCorrectionAmp);
            sortedAmplitudes.Sort();

            //empty reference vector
            if (sortedAmplitudes.Count == 0)
                return true;
            //0 amp last freq
            if (sortedAmplitudes[sortedAmplitudes.Count - 1] != 0 ||
                (sortedAmplitudes[0] != 0))
                return false;

            // Returns true when every coupling amplitude is exactly zero;
            // ContributeCouplingFactors then skips coupling entirely.
            return true;
        }

        private TemperatureCompensation FindTempComp(int band)
        {
            // Returns null for an absent key, and both public temperature methods turn that into a
            // compensation of 0.
            TemperatureCompensation tc;
            if (m_TemperatureCompensation.TryGetValue(band, out tc))
                return tc;
            else
                return null;
        }

        /// <summary>
        /// Internal method to get the correction vector 
        /// built from the relative/referencen points stored
        /// in the cal file
        /// </summary>
        /// <returns></returns>
        public List<Double> GetCalFileVector(FlatnessCorrFactors flatnessType)
        {
            // Each cal file type maps to the same key that the matching property uses. A type not
            // listed here leaves key null, and the method returns null.
            CorrectionVectorComponentKey key = null;
            switch (flatnessType)
            {
                case FlatnessCorrFactors.CouplingData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Coupling, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.IFPath:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.IFPath, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.PortData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Port, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.ReferenceData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.RelativeData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.RFPreselRBandCompensationData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRadiatedBand, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.RFPreselRefEAttenData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselReferenceEAtten, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.RFPreselRelEAttenData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselRelativeEAtten, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.RFPreselThruPathData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.RFPreselThruPath, m_MixingModeType);
                    break;
                case FlatnessCorrFactors.SecondaryReferenceData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Reference, m_MixingModeType, true);
                    break;
                case FlatnessCorrFactors.SecondaryRelativeData:
                    key = new CorrectionVectorComponentKey(CorrectionVectorComponentType.Relative, m_MixingModeType, true);
                    break;
            }
            if (key != null)
            {
                // Returns the stored list itself, so changes made by the caller show in the
                // component, and the entry is created if it did not exist.
                return m_CorrectionVectors[key].CalFileEntries;
            }

            return null;
        }

        #region CorrectionVectorComponent Support

        /// <summary>
        /// Dictionary key for a component curve. Value equality means that the new key objects each
        /// property builds still find the same entry.
        /// </summary>
        private class CorrectionVectorComponentKey : IEquatable<CorrectionVectorComponentKey>
        {
            private CorrectionVectorComponentType m_Type;
            private UserSweepTypeEnum m_MixingType;
            private bool m_Secondary;
            public CorrectionVectorComponentKey(CorrectionVectorComponentType typeIn, UserSweepTypeEnum mixingTypeIn, bool secondaryIn = false)
            {
                m_Type = typeIn;
                m_MixingType = mixingTypeIn;
                m_Secondary = secondaryIn;
            }

            public bool Equals(CorrectionVectorComponentKey other)
            {
                if (other == null)
                {
                    return false;
                }

                // Two keys match only when type, mixing mode and secondary flag all agree, so
                // secondary and primary curves of one type never mix.
                return other.m_Type == m_Type &&
                    other.m_MixingType == m_MixingType &&
                    other.m_Secondary == m_Secondary;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }
                return (obj is CorrectionVectorComponentKey) && Equals(obj as CorrectionVectorComponentKey);
            }

            /// <summary>
            /// Combines the three fields with XOR, consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return m_Type.GetHashCode() ^ m_MixingType.GetHashCode() ^ m_Secondary.GetHashCode();
            }
        }

        /// <summary>
        /// One component's lists. Every list starts empty, and the setters replace references
        /// without copying.
        /// </summary>
        private class CorrectionVectorComponents
        {
            private List<Double> m_Freq;
            private List<Double> m_Amp;
            private List<Double> m_CalFileEntries;
            private List<MixFreqBandRouteSelectEnum> m_RFBands;

            public CorrectionVectorComponents()
            {
                m_Freq = new List<double>();
                m_Amp = new List<double>();
                m_CalFileEntries = new List<double>();
                m_RFBands = new List<MixFreqBandRouteSelectEnum>();
            }

            public List<Double> Freq
            {
                get { return m_Freq; }
                set { m_Freq = value; }
            }

            public List<Double> Amp
            {
                get { return m_Amp; }
                set { m_Amp = value; }
            }

            public List<Double> CalFileEntries
            {
                get { return m_CalFileEntries; }
                set { m_CalFileEntries = value; }
            }

            public List<MixFreqBandRouteSelectEnum> RFBands
            {
                get { return m_RFBands; }
                set { m_RFBands = value; }
            }
        }

        /// <summary>
        /// Wraps the dictionary so that a missing key never throws.
        /// </summary>
        private class CorrectionVectorDictionary
        {
            private Dictionary<CorrectionVectorComponentKey, CorrectionVectorComponents> m_Dictionary;

            public CorrectionVectorDictionary()
            {
                m_Dictionary = new Dictionary<CorrectionVectorComponentKey, CorrectionVectorComponents>();
            }

            public Dictionary<CorrectionVectorComponentKey, CorrectionVectorComponents>.KeyCollection Keys
            {
                get { return m_Dictionary.Keys; }
            }


            /// <summary>
            /// Reading a missing key stores and returns a new empty component. This is why the
            /// getters in the outer class always return a list unless null was assigned through a
            /// setter.
            /// </summary>
            public CorrectionVectorComponents this[CorrectionVectorComponentKey key]
            {
                get
                {
                    if (m_Dictionary.ContainsKey(key))
                    {
                        return m_Dictionary[key];
                    }
                    else
                    {
                        CorrectionVectorComponents comp = new CorrectionVectorComponents();
                        m_Dictionary[key] = comp;
                        return comp;
                    }
                }
            }
        }
        #endregion

        #region CorrectionVectorComponentEnum
    /// <summary>
    /// Curve types that make up the dictionary keys. Total holds the built result rather than cal
    /// file data.
    /// </summary>
    public enum CorrectionVectorComponentType
        {
            /// <summary>
            /// The flatness factors acquired when a PowerSweepTest is performed
            /// </summary>
            Relative,
            /// <summary>
            /// The overall correction factors acquired when the Reference measurement
            /// is performed or through a fit of all 4 measurement stages
            /// </summary>
            Reference,
            /// <summary>
            /// The correctiopn factors acquired during the FS1 measurement; 
            /// EquipState1 for ExternalMixer
            /// </summary>
            Coupling,
            /// <summary>
            /// The port correction factors applied
            /// </summary>
            Port,
            /// <summary>
            /// The IF Path flatness factors
            /// </summary>
            IFPath,

            /// <summary>
            /// The RF IO Loopback flatness factors
            /// </summary>
            RFIOLoopback,

            /// <summary>
            /// The RFPrecelector InputThroughPath Flatness factors
            /// </summary>
            RFPreselThruPath,

            /// <summary>
            /// The RFPrecelector RadiatedBandCompensation Flatness factors
            /// </summary>
            RFPreselRadiatedBand,

            /// <summary>
            /// The RFPrecelector relative EAtten Flatness factors
            /// </summary>
            RFPreselRelativeEAtten,

            /// <summary>
            /// The RFPrecelector reference EAtten Flatness factors
            /// </summary>
            RFPreselReferenceEAtten,

            /// <summary>
            /// Following entries are not part of cal file terms.
            /// </summary>

            Total
        }
        #endregion

    }
}
