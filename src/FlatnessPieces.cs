/*
 * Registers flatness-correction keys in a static dictionary shared by every instance, then loads
 * and joins the matching correction data for a measurement. BuildFlatnessPieces turns range and
 * list strings plus IF paths into keys with empty data lists. setFlatnessPiecesHTKeys must then
 * supply a key snapshot before ConfigureRFFlatnessCompensation walks it. That walk matches each
 * key against parameter variants derived from the request and calls AddCorrectionFactor.
 * AddCorrectionFactor loads data through CompensatorHw on first use, caches it under a Cache=true
 * copy of the key, and trims and appends it to the caller's vector. The cache is emptied once it
 * grows past MaxCacheSize.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Keysight.Physics;

namespace HADS
{
    public class FlatnessPieces
    {
        /// <summary>
        /// Reference attenuation range in the "start~stop:step" form read by ParsePath.
        /// </summary>
        protected string m_sRefs;
        protected string m_sRels;
        protected string m_sCouplings;        //"AC=0|DC=2"
        /// <summary>
        /// "|"-separated "port=atten" pairs; the port names recognised are the ones BuildPortPieces
        /// compares against.
        /// </summary>
        protected string m_sPorts;
        protected IFPathList m_IfPaths;

        /// <summary>
        /// Key snapshot walked by ConfigureRFFlatnessCompensation; it must be set before that call,
        /// because iterating a null Array throws.
        /// </summary>
        private static Array                                                    m_FlatnessDataHTKeys;
        /// <summary>
        /// Maps each key to its data list: empty for keys only registered, loaded data for keys
        /// stored with Cache set.
        /// </summary>
        private static Dictionary<FlatnessParameters, List<double>>             m_FlatnessDataHT = new Dictionary<FlatnessParameters, List<double>>();  //hashtable containing already read flatness correction

        /// <summary>
        /// Counts the loads done by AddCorrectionFactor since the last clear, not the number of
        /// dictionary entries.
        /// </summary>
        private static Int32    m_CurCacheSize = 0;             // Number of correction factors present in the Dictionary
        private const Int32     MaxCacheSize = 100;             // For safety reason. Hard limit on cache size

        public FlatnessPieces()
        {
            // The static field is created at type load, so this branch runs only if the field has
            // become null.
            if (m_FlatnessDataHT == null)
            {
                m_FlatnessDataHT = new Dictionary<FlatnessParameters, List<double>>();  //Hash is taken into account data such as
                //referrence atten, relative atten, coupling, port, and if path correction.
            }
        }
        public string References
        {
            set
            {
                m_sRefs = value;   //e.g. "6~30:10" means the reference attenuation combination from 6 to 30 with 10 step interval
            }
            get
            {
                return m_sRefs;
            }
        }

        public string Relatives
        {
            set
            {
                m_sRels = value;
            }
            get
            {
                return m_sRels;
            }
        }

        public string Ports
        {
            set
            {
                m_sPorts = value;
            }
            get
            {
                return m_sPorts;
            }
        }

        public string Couplings
        {
            set
            {
                m_sCouplings = value;
            }
            get
            {
                return m_sCouplings;
            }
        }

        public IFPathList IFPaths
        {
            set
            {
                m_IfPaths = value;
            }
            get
            {
                return m_IfPaths;
            }
        }

        /// <summary>
        /// Each non-null source adds keys: the reference and relative ranges, the coupling and port
        /// lists, and each IF path; null sources are skipped.
        /// </summary>
        public virtual void BuildFlatnessPieces(FlatnessParameters parameters)
        {
            if (m_sRefs != null)
            {
                int nStep = 1;
                int[] path = ParsePath(m_sRefs);

                if (path[2] != 0)
                {
                    // Integer division sets the count: "6~30:10" parses to [6,30,10], giving
                    // 1+24/10 = 3 keys at 6, 16 and 26. A single value such as "20" has step 0 and
                    // gives one key.
                    nStep += (path[1] - path[0]) / path[2];
                }
                for (int i = 0; i < nStep; i++)
                {
                    int attenValue = System.Convert.ToInt32(path[0] + path[2] * i);
                    BuildReferencePieces(parameters, attenValue);
                }
            }

            if (m_sRels != null)
            {
                int nStep = 1;
                int[] path = ParsePath(m_sRels);

                if (path[2] != 0)
                {
                    nStep += (path[1] - path[0]) / path[2];
                }
                for (int i = 0; i < nStep; i++)
                {
                    int attenValue = System.Convert.ToInt32(path[0] + path[2] * i);
                    BuildRelativePieces(parameters, attenValue);
                }
            }

            if (m_sCouplings != null)
            {
                // "AC=0|DC=2" gives BuildCouplingPieces(…, 0, "AC") and (…, 2, "DC"). Entries
                // without '=' are skipped, and a non-numeric value makes Convert.ToInt32 throw.
                string[] strCoupling = m_sCouplings.Split("|".ToCharArray());
                for (int i = 0, nCount = strCoupling.Length; i < nCount; i++)
                {
                    int pos = strCoupling[i].IndexOf('=');
                    if (pos != -1)
                    {
                        string sAC = strCoupling[i].Substring(0, pos);
                        int attenValue = System.Convert.ToInt32(strCoupling[i].Substring(pos + 1));
                        BuildCouplingPieces(parameters, attenValue, sAC);
                    }
                }
            }

            if (m_sPorts != null)
            {
                // Parsed the same way as couplings: the text before '=' is the port name and the
                // text after it is the attenuation.
                string[] strPort = m_sPorts.Split("|".ToCharArray());
                for (int i = 0, nCount = strPort.Length; i < nCount; i++)
                {
                    int pos = strPort[i].IndexOf('=');
                    if (pos != -1)
                    {
                        string port = strPort[i].Substring(0, pos);
                        int attenValue = System.Convert.ToInt32(strPort[i].Substring(pos + 1));
                        BuildPortPieces(parameters, attenValue, port);
                    }
                }
            }
            if (m_IfPaths != null && m_IfPaths.PathList != null)
            {
                foreach (FlatnessIFPath path in m_IfPaths.PathList)
                {
                    BuildIFPiece(parameters, path);
                }
            }
        }

        /// <summary>
        /// "a~b:c" gives [a,b,c], "a~c" gives [a,0,c] with the second value taken as the step, "a"
        /// gives [a,0,0], and null gives all zeros.
        /// </summary>
        protected int[] ParsePath(string arg)
        {
            // arrStepRange has 3 elements:
            // [0] for Start, [1] for Stop, [2] for Step
            int[] arrStepRange = new Int32[3];
            for (int i = 0; i < 3; i++)
            {
                arrStepRange[i] = 0;
            }

            if (arg != null)
            {
                int pos = arg.IndexOf('~');
                int pos1 = arg.IndexOf(':');        // Assuming the string is like 10~30:10..for 10 to 30 in step of 10
                if (pos != -1)
                {
                    arrStepRange[0] = System.Convert.ToInt32(arg.Substring(0, pos));    // Substring "10"
                    if (pos1 != -1)
                    {
                        arrStepRange[1] = System.Convert.ToInt32(arg.Substring(pos + 1, pos1 - pos - 1));   //Substring "30"
                        arrStepRange[2] = System.Convert.ToInt32(arg.Substring(pos1 + 1));   // Substring "10"
                    }
                    else
                    {
                        arrStepRange[2] = System.Convert.ToInt32(arg.Substring(pos + 1));
                    }
                }
                else
                {
                    arrStepRange[0] = System.Convert.ToInt32(arg);
                }

            }
            return (arrStepRange);
        }

        /// <summary>
        /// Each data vector receives the pieces whose keys match the variant for its category.
        /// Every matching key appends another segment, so one call can add several pieces to the
        /// same vector.
        /// </summary>
        public static void ConfigureRFFlatnessCompensation(FlatnessParameters parameters,
            CorrectionVector theFlatness,                                                     //  The Flatness [correction] data vector
            FreqRespBand refBand, FreqRespBand currentBand,                                    //  The requested band and the Reference Start/Stop Freqs
            List<double> refCalFileVector, List<double> relCalFileVector,                      //  reference and relative correction data from the CalDataManager
            List<double> secondaryRefCalFileVector,
            List<double> secondaryRelCalFileVector,
            List<double> couplingCalFileVector,                                         //  caldata coupling freq vector    
            List<double> portCalFileVector,                                             //  caldata port flatness freq vector
            List<double> IFCalFileVector)
        {
            //  Parse out the various [correction factor] parameters

            FlatnessParameters refParam = new FlatnessParameters(parameters);  // reference corr
            FlatnessParameters relativeParam = new FlatnessParameters(parameters);  // relative corr
            FlatnessParameters secondaryRefParam = null;  // SA reference corr
            FlatnessParameters secondaryRelativeParam = null;  // SA relative corr
            FlatnessParameters ifParam = new FlatnessParameters(parameters);  // IF
            FlatnessParameters couplingParam = new FlatnessParameters(parameters);  // coupling corr
          
            // With electronic attenuation, relative keys are looked up with EAtten off and
            // Preselector on, which is how BuildRelativePieces stores them. Reference lookups use
            // Preselector off.
            if (parameters.EAtten)
            {
              relativeParam.EAtten = false;
              relativeParam.Preselector = true;
              refParam.Preselector = false;
            }

            // The S-path fields are cleared so reference and relative lookups match main-path keys
            // only.
            relativeParam.SAtten = false;
            relativeParam.SMixingMode = UserSweepTypeEnum.InvalidSweepType;
            relativeParam.SIFFrequency = -1;

            refParam.SAtten = false;
            refParam.SMixingMode = UserSweepTypeEnum.InvalidSweepType;
            refParam.SIFFrequency = -1;

            ifParam.SMixingMode = UserSweepTypeEnum.InvalidSweepType;
            ifParam.SIFFrequency = -1;

            // Secondary variants exist only when SAtten is set; they switch off every front-end
            // option and force WidebandIF1, so only the plain secondary path matches.
            if (parameters.SAtten)
            {
              secondaryRefParam  = new FlatnessParameters(parameters);
              secondaryRelativeParam = new FlatnessParameters(parameters);
              secondaryRefParam.EAtten = false;
              secondaryRefParam.Preselector = false;
              secondaryRefParam.LowNoisePA = false;
              secondaryRefParam.LowBandSwitchOff = false;
              secondaryRefParam.Preamp = false;
              secondaryRefParam.MechAttenBypass = false;
              secondaryRefParam.IFType = IFTypes.WidebandIF1;
              secondaryRefParam.FpSecondaryRf = false;
              
              secondaryRelativeParam.EAtten = false;
              secondaryRelativeParam.Preselector = false;
              secondaryRelativeParam.LowNoisePA = false;
              secondaryRelativeParam.LowBandSwitchOff = false;
              secondaryRelativeParam.Preamp = false;
              secondaryRelativeParam.MechAttenBypass = false;
              secondaryRelativeParam.IFType = IFTypes.WidebandIF1;
              secondaryRelativeParam.FpSecondaryRf = false;

              refParam.FpSecondaryRf = false;
              relativeParam.FpSecondaryRf = false;
            }
            refParam.IFType = IFTypes.WidebandIF1; //necessary for 85703A
            relativeParam.IFType = IFTypes.WidebandIF1; //necessary for 85703A

            // Coupling settings are normalised into a single key.
            couplingParam.ACCoupling = false;
            couplingParam.Preselector = false;
            couplingParam.MAttenValue = 10;
            couplingParam.EAtten = false;
            couplingParam.Preamp = false;
            couplingParam.SAtten = false;
            
            // The loop runs over the snapshot rather than the dictionary, because
            // AddCorrectionFactor removes and adds entries, and changing a Dictionary while
            // enumerating it throws.
            foreach (FlatnessParameters o in m_FlatnessDataHTKeys )
            {
              FlatnessParameters param = o;
              switch (param.FlatnessType)
              {
                case FlatnessTypes.Reference:
                  if (param.MajorEquals(refParam))
                  {
                    if (!param.AutoFeGainMode)
                    {
                      // Outside auto gain mode a reference key matches in two cases. Its EAtten is
                      // set and its EAttenValue equals the request's. Or both its EAtten and
                      // SAtten are off and the mechanical values are equal or either one is 99.
                      if (param.EAtten && param.EAttenValue == parameters.EAttenValue ||
                          !param.EAtten && !param.SAtten && (param.MAttenValue == 99 ||
                          parameters.MAttenValue == 99 || param.MAttenValue == parameters.MAttenValue)
                         )
                        FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, refCalFileVector);
                    }
                    else
                    {
                      // In auto gain mode only the AutoFeGain value must match; the attenuation
                      // fields are ignored.
                      if (param.AutoFeGain == parameters.AutoFeGain)
                        FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, refCalFileVector);
                    }
                  }
                  // Secondary reference keys follow the same rule on SAttenValue, with 99 on
                  // either side accepted.
                  if (secondaryRefParam != null && param.MajorEquals(secondaryRefParam) && 
                       (param.SAttenValue == 99 || parameters.SAttenValue == 99 || param.SAttenValue == parameters.SAttenValue))
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, secondaryRefCalFileVector);
                  break;
                case FlatnessTypes.Relative:
                  // Relative keys need an exact MAttenValue match, with no 99 rule.
                  if (param.MajorEquals(relativeParam) && param.MAttenValue == parameters.MAttenValue)
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, relCalFileVector);
                  if (secondaryRelativeParam != null && param.MajorEquals(secondaryRelativeParam) && param.SAttenValue == parameters.SAttenValue)
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, secondaryRelCalFileVector);
                  break;
                // Port keys are compared with the relative variant, so the EAtten and Preselector
                // changes above apply to them too.
                case FlatnessTypes.Port:
                  if (param.MajorEquals(relativeParam) && param.Port == parameters.Port)
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, portCalFileVector);
                  break;
                case FlatnessTypes.Coupling:
                  // Coupling keys are matched against the IF variant, where only the sweep fields
                  // were cleared, plus the AC/DC setting.
                  if (param.MajorEquals(ifParam) && param.ACCoupling == parameters.ACCoupling)
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, couplingCalFileVector);
                  break;
                case FlatnessTypes.IF:
                  // The lookup uses the matched IF key.
                  if (param.MajorEquals(parameters))
                    FlatnessPieces.AddCorrectionFactor(param, refBand, currentBand, IFCalFileVector);
                  break;
              }
            }

        }

        /// <summary>
        /// Returns the live shared dictionary, so changes made by callers affect every instance.
        /// </summary>
        public static Dictionary<FlatnessParameters, List<double>> getFlatnessPiecesHT()
        {
            return m_FlatnessDataHT;
        }

        public static void setFlatnessPiecesHTKeys(Array arg)
        {
            m_FlatnessDataHTKeys = arg;
        }

        /// <summary>
        /// Only entries loaded with Cache set are emptied and removed; an uncached placeholder key
        /// takes their place, so the data is loaded again on the next request.
        /// </summary>
        public static void ClearFlatnessPiecesHT()
        {
            // Does nothing while no data has been loaded since the last clear.
            if (m_CurCacheSize > 0)
            {
                Dictionary<FlatnessParameters, List<double>>.Enumerator e = m_FlatnessDataHT.GetEnumerator();
                // Keys are collected first and removed afterwards, because a Dictionary cannot be
                // changed while it is being enumerated.
                System.Collections.ArrayList keys = new System.Collections.ArrayList();

                while (e.MoveNext())
                {
                    KeyValuePair<FlatnessParameters, List<double>> pair = e.Current;
                    FlatnessParameters thisParam = pair.Key;
                    if (thisParam.Cache)
                    {
                        pair.Value.Clear();
                        keys.Add(thisParam);
                    }
                }
                foreach (FlatnessParameters key in keys)
                {
                    m_FlatnessDataHT.Remove(key);
                    FlatnessParameters placeholder = new FlatnessParameters(key);
                    placeholder.Cache = false;
                    // The check avoids a duplicate-key exception when an uncached copy of the key
                    // is already present.
                    if (!m_FlatnessDataHT.ContainsKey(placeholder))
                        m_FlatnessDataHT.Add(placeholder, new List<double>());
                }
                m_CurCacheSize = 0;
            }
        }

        /// <summary>
        /// Both vectors hold [freq, value] pairs in frequency order. Leading pairs of tempVector
        /// below tempBand.Start are dropped, and trailing pairs of RefVector above refBand.Stop are
        /// dropped, with a point interpolated at the band edge where the edge falls between two
        /// pairs. RefVector is trimmed in place and the trimmed tempVector is returned.
        /// </summary>
        public static List<double> TrimFlatnessData(List<double> RefVector, FreqRespBand refBand,
            List<double> tempVector, FreqRespBand tempBand)
        {
            bool bLoopFlag = true;
            int j;
            double dPos0, dPos2;
            FreqRespUtility fruInst = FreqRespUtility.Instance;

            // With nothing accumulated yet, the new piece is returned untrimmed.
            if (RefVector.Count == 0)
                return tempVector;

            // Example: [1,a,3,b,5,c] with Start=4. Pair (1,a) is dropped, then 4 lies between 3
            // and 5, so the first pair becomes (4, interpolated value).
            if (tempVector.Count >= 4 && (tempVector.Count % 2) == 0)
            {
                bLoopFlag = true;
                j = 0;
                // The loop stops when fewer than two points remain.
                while (bLoopFlag && j + 3 < tempVector.Count)
                {
                    dPos0 = Convert.ToDouble(tempVector[j]);
                    dPos2 = Convert.ToDouble(tempVector[j + 2]);

                    if (tempBand.Start == dPos0)
                        bLoopFlag = false;
                    else if (tempBand.Start < dPos0)
                        bLoopFlag = false;
                    else if (tempBand.Start > dPos0 && tempBand.Start < dPos2)
                    {
                        // Need to interpolate
                        double a1 = Convert.ToDouble(tempVector[j + 1]);
                        double a2 = Convert.ToDouble(tempVector[j + 3]);
                        tempVector[j + 1] = fruInst.GetInterpolatedValue(dPos2, dPos0, a2, a1, tempBand.Start);
                        tempVector[j] = tempBand.Start;
                        bLoopFlag = false;
                    }
                    else
                    {
                        // Remove the entry
                        tempVector.RemoveRange(j, 2);
                    }
                }
            }

            // Example: RefVector [1,a,3,b,5,c] with Stop=4. The last frequency 5 is above Stop and
            // 3 is below it, so the last pair becomes (4, interpolated value).
            if (RefVector.Count >= 4 && (tempVector.Count % 2) == 0)
            {
                bLoopFlag = true;
                while (bLoopFlag && RefVector.Count >= 4)
                {
                    j = RefVector.Count - 2;
                    dPos0 = Convert.ToDouble(RefVector[j]);
                    dPos2 = Convert.ToDouble(RefVector[j - 2]);
                    if (refBand.Stop == dPos0)
                        bLoopFlag = false;
                    else if (dPos0 < refBand.Stop)
                        bLoopFlag = false;
                    else if (dPos0 > refBand.Stop && dPos2 < refBand.Stop)
                    {
                        // Need to interpolate
                        double a1 = Convert.ToDouble(RefVector[j + 1]);
                        double a2 = Convert.ToDouble(RefVector[j - 1]);
                        RefVector[j + 1] = fruInst.GetInterpolatedValue(dPos0, dPos2, a1, a2, refBand.Stop);
                        RefVector[j] = refBand.Stop;
                        bLoopFlag = false;
                    }
                    else
                    {
                        // Remove the entry
                        RefVector.RemoveRange(j, 2);
                    }
                }
            }

            return tempVector;
        }

        /// <summary>
        /// Checks only the even-indexed entries, the frequency slots of the pairs; an empty vector
        /// returns false.
        /// </summary>
        public static bool VectorIsNonZero(List<double> theVector)
        {
            for (int i = 0; i < theVector.Count; i += 2)
            {
                if (0.0 != theVector[i])
                    return (true);
            }

            return (false);
        }

        /// <summary>
        /// Only one attenuation field takes the value. AutoFeGain wins in auto gain mode, then
        /// MAttenValue when neither E nor S attenuation is on, then EAttenValue when only E is on.
        /// SAttenValue takes it otherwise, including when both are on.
        /// </summary>
        protected virtual void BuildReferencePieces(FlatnessParameters parameters, int refAttenValue)
        {
            FlatnessParameters flatnessParameters = new FlatnessParameters(parameters);
            flatnessParameters.FlatnessType = FlatnessTypes.Reference;
            if (parameters.AutoFeGainMode)
            {
                flatnessParameters.AutoFeGain = refAttenValue;
            }
            else if (!(parameters.EAtten || parameters.SAtten))
            {
                flatnessParameters.MAttenValue = refAttenValue;
            }
            else if (!parameters.SAtten)
            {
                flatnessParameters.EAttenValue = refAttenValue;
            }
            else
            {
                flatnessParameters.SAttenValue = refAttenValue;
            }
            AddFlatnessDataToHastTable(flatnessParameters);
        }

        protected virtual void BuildRelativePieces(FlatnessParameters parameters, int attenValue)
        {
              //Since MXA EA012, Preselector is always on when EAtten is large a value, so here we will simulate this firmware change by set Preselctor true.
              FlatnessParameters flatnessParameters = new FlatnessParameters(parameters);
              flatnessParameters.FlatnessType = FlatnessTypes.Relative;
              flatnessParameters.MAttenValue = attenValue;
              // Relative keys are stored with EAtten off and Preselector on;
              // ConfigureRFFlatnessCompensation looks them up the same way.
              if(flatnessParameters.EAtten)
              {
                 flatnessParameters.EAtten = false;
                 flatnessParameters.Preselector = true;
              }
              // With S attenuation the value moves to SAttenValue and MAttenValue is set to 0.
              if (flatnessParameters.SAtten)
              {
                  flatnessParameters.MAttenValue = 0;
                  flatnessParameters.SAttenValue = attenValue;
              }
              AddFlatnessDataToHastTable(flatnessParameters);
        }

        /// <summary>
        /// The value goes to MAttenValue without electronic attenuation and to EAttenValue with it.
        /// Coupling names are compared without regard to case, and other names leave ACCoupling as
        /// copied.
        /// </summary>
        protected virtual void BuildCouplingPieces(FlatnessParameters parameters, int attenValue, string sCoupling)
        {
            FlatnessParameters flatnessParameters = new FlatnessParameters(parameters);
            flatnessParameters.FlatnessType = FlatnessTypes.Coupling;
            if (!parameters.EAtten)
            {
                flatnessParameters.MAttenValue = attenValue;
            }
            else
            {
                flatnessParameters.EAttenValue = attenValue;
            }
            // if AC then flatnessParameters.ACCoupling = true, if DC then flatnessParameters.ACCoupling = false
            if (string.Compare(sCoupling,"AC",true)==0)
            {
                flatnessParameters.ACCoupling = true;
            }
            else if (string.Compare(sCoupling, "DC", true) == 0)
            {
                flatnessParameters.ACCoupling = false;
            }
            AddFlatnessDataToHastTable(flatnessParameters);
        }

        /// <summary>
        /// EAtten is always cleared. Port names other than the two compared here leave Port as
        /// copied, and the key is still added.
        /// </summary>
        protected virtual void BuildPortPieces(FlatnessParameters parameters, int attenValue, string sPort)
        {
            FlatnessParameters flatnessParameters = new FlatnessParameters(parameters);  // for lowband
            flatnessParameters.FlatnessType = FlatnessTypes.Port;
            flatnessParameters.EAtten = false;
            flatnessParameters.MAttenValue = attenValue;
            if (string.Compare( sPort, "RFInput1", true) == 0)
            {
                flatnessParameters.Port = SignalInput.IBHNRF;
            }
            else if (string.Compare(sPort, "RFInputOutput2", true) == 0)
            {
                flatnessParameters.Port = SignalInput.IBHNRFSecondary;
            }
            AddFlatnessDataToHastTable(flatnessParameters);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here. An unknown or null name is caught and reported as a
        /// construction error, and no key is added.
        /// </summary>
        protected virtual void BuildIFPiece(FlatnessParameters parameters, FlatnessIFPath ifPath)
        {
            FlatnessParameters flatnessParameters = new FlatnessParameters(parameters);  // for lowband
            flatnessParameters.MAttenValue = ifPath.MAtten;
            flatnessParameters.FlatnessType = FlatnessTypes.IF;
            try
            {
                flatnessParameters.IFType = (IFTypes)Enum.Parse(typeof(IFTypes), ifPath.Name);
                AddFlatnessDataToHastTable(flatnessParameters);
            }
            catch
            {
                HadsErrorBuilder.Instance.insertConstructionError(HadsError.FlatnessPieceError, "Flatness Piece Error", "Can't parse " + ifPath.Name, "");
            }
        }

        /// <summary>
        /// Registers the key with an empty list; an existing key keeps its list.
        /// </summary>
        protected void AddFlatnessDataToHastTable(FlatnessParameters parameters)
        {
            if (!m_FlatnessDataHT.ContainsKey(parameters))
            {
                m_FlatnessDataHT.Add(parameters, new List<double>());
            }
        }

        protected static List<double> GetFlatnessPiece(FlatnessParameters parameters)
        {
            return CompensatorHw.GetFlatnessData(parameters);
        }

        /// <summary>
        /// On a cache miss, the data is loaded and the uncached placeholder key is removed. The
        /// data is then stored under a Cache=true copy of the key, and the load counter goes up.
        /// </summary>
        protected static void AddCorrectionFactor(FlatnessParameters parameters, FreqRespBand refBand, FreqRespBand currentBand, List<double> refVector)
        {
            List<double> flatnessPiece = new List<double>();
            FlatnessParameters Cachedparams = new FlatnessParameters(parameters);
            Cachedparams.Cache = true;          // Parameters with Cache True will be cached

            // The check uses >, so the cache is cleared on the call after the 101st load, before
            // anything new is stored.
            if (m_CurCacheSize > MaxCacheSize)
            {
                ClearFlatnessPiecesHT();
            }

            if (!m_FlatnessDataHT.ContainsKey(Cachedparams))
            {
                flatnessPiece = GetFlatnessPiece(parameters);
                m_FlatnessDataHT.Remove(parameters);
                m_FlatnessDataHT.Add(Cachedparams, flatnessPiece);
                m_CurCacheSize++;
            }
            else
            {
                flatnessPiece = m_FlatnessDataHT[Cachedparams];
            }

            // The object flatnessPiecein here will be a reference type, the original data will be unchanged.
            if (flatnessPiece != null && VectorIsNonZero(flatnessPiece))
            {
                // A copy of the cached list is trimmed, so cached data stays intact. Null pieces
                // and pieces whose frequency slots are all zero are skipped.
                refVector.AddRange(FlatnessPieces.TrimFlatnessData(refVector, refBand, new List<double>(flatnessPiece), currentBand));
            }

        }
    }
}
