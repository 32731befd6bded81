/*
 * Keeps one process-wide registry of external amplitude-correction tables. Each table is a
 * frequency array and an amplitude array stored under a string ID, with an owning Guid and a
 * description. ExternalAmpCorManager holds two Hashtables keyed by the same ID, one with the full
 * data and one with only the description, and updates them together.
 * ExternalAmplitudeCorrectionCompensator must be bound first, which picks up the registry and the
 * FreqRespUtility evaluator. GetExtAmpCorPoints then sums the selected tables at each requested
 * frequency and adds the sums into the caller's flatness array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// singleton
    /// </summary>
    public class ExternalAmpCorManager
    {
        private static ExternalAmpCorManager m_instance;

        /// <summary>
        /// Keyed by ID, with AmplitudeCorrectionData values. The info table maps the same IDs to
        /// their descriptions for listing.
        /// </summary>
        private System.Collections.Hashtable m_AmpCorDataHT;
        private System.Collections.Hashtable m_AmpCorInfoHT;

        public static ExternalAmpCorManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// The static constructor creates the single instance before Instance is first read, and
        /// the private constructor keeps any other instance from being made.
        /// </summary>
        static ExternalAmpCorManager()
        {
            m_instance = new ExternalAmpCorManager();
        }

        private ExternalAmpCorManager()
        {
            m_AmpCorDataHT = new Hashtable();
            m_AmpCorInfoHT = new Hashtable();
        }

        public void AddAmpCorData(Guid owner, string id, string description, double[] frequency, double[] amplitude)
        {
            // A missing ID yields null from the Hashtable indexer, which leads to a fresh add.
            AmplitudeCorrectionData data = (m_AmpCorDataHT[id]) as AmplitudeCorrectionData;

            if (data != null)
            {
                // Only the owning Guid may replace an existing ID. The old entries are removed
                // from both tables so that the Add calls below do not fail on a duplicate key.
                if (data.IsOwner(owner))
                {
                    m_AmpCorDataHT.Remove(id);
                    m_AmpCorInfoHT.Remove(id);
                }
                else
                {
                    throw new Exception("Specified Amp Cor ID already exists. Can't modify its data except its owner.");
                }
            }

            data = new AmplitudeCorrectionData(owner, id, description, frequency, amplitude);

            m_AmpCorDataHT.Add(id, data);
            m_AmpCorInfoHT.Add(id, description);
        }

        /// <summary>
        /// Both a missing ID and a caller that is not the owner raise an exception.
        /// </summary>
        public void RemoveAmpCorData(Guid owner, string ampCorID)
        {
            AmplitudeCorrectionData data = (m_AmpCorDataHT[ampCorID]) as AmplitudeCorrectionData;

            if (data != null)
            {
                if (data.IsOwner(owner))
                {
                    m_AmpCorDataHT.Remove(ampCorID);
                    m_AmpCorInfoHT.Remove(ampCorID);
                }
                else
                {
                    throw new Exception("Can't remove the specified Amp Cor data except its owner");
                }
            }
            else
            {
                throw new Exception("Specified Amp Cor ID does not exist");
            }
        }

        public void ModifyAmpCorData(Guid owner, string ampCorID, string newDescription)
        {
            AmplitudeCorrectionData data = (m_AmpCorDataHT[ampCorID]) as AmplitudeCorrectionData;

            if (data != null)
            {
                data.ModifyDescription(newDescription);

                // The info entry is removed and re-added so that the listed description matches
                // the data object.
                m_AmpCorInfoHT.Remove(ampCorID);
                m_AmpCorInfoHT.Add(ampCorID, newDescription);
            }
            else
            {
                throw new Exception("Specified Amp Cor ID does not exist");
            }
        }

        /// <summary>
        /// Swaps in new arrays for an owned table. ModifyData stores the arrays as given and does
        /// not copy them.
        /// </summary>
        public void ModifyAmpCorData(Guid owner, string ampCorID, double[] newFreq, double[] newAmp)
        {
            AmplitudeCorrectionData data = (m_AmpCorDataHT[ampCorID]) as AmplitudeCorrectionData;

            if (data != null)
            {
                if (data.IsOwner(owner))
                {
                    data.ModifyData(newFreq, newAmp);
                }
                else
                {
                    throw new Exception("Can't modify Amp Cor data except its owner");
                }
            }
            else
            {
                throw new Exception("Specified Amp Cor ID does not exist");
            }
        }

        public Hashtable GetAmpCorInfo()
        {
            // Returns the live description table, so callers see later changes, and any edit they
            // make changes the registry.
            return m_AmpCorInfoHT;
        }

        public AmplitudeCorrectionData GetAmpCorDataByID(string ampCorID)
        {
            // Returns null when the ID is unknown.
            return m_AmpCorDataHT[ampCorID] as AmplitudeCorrectionData;
        }
    }

    /// <summary>
    /// Holds the caller's arrays by reference, and the frequency and amplitude getters return those
    /// same arrays.
    /// </summary>
    public class AmplitudeCorrectionData
    {
        private string m_ID;
        private string m_Description;
        private Guid m_OwnerGuid;
        private double[] m_Frequency;
        private double[] m_Amplitude;

        public AmplitudeCorrectionData(Guid owner, string id, string description, double[] frequency, double[] amplitude)
        {
            m_OwnerGuid = owner;
            m_ID = id;
            m_Description = description;
            m_Frequency = frequency;
            m_Amplitude = amplitude;
        }

        public string ID
        {
            get { return m_ID; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public void ModifyDescription(string newDescription)
        {
            m_Description = newDescription;
        }

        public void ModifyData(double[] newFreq, double[] newAmp)
        {
            m_Frequency = newFreq;
            m_Amplitude = newAmp;
        }

        public double[] GetAmpCorFrequency()
        {
            return m_Frequency;
        }

        public double[] GetAmpCorAmplitude()
        {
            return m_Amplitude;
        }

        public bool IsOwner(Guid guid)
        {
            return (guid == m_OwnerGuid);
        }
    }

    public class ExternalAmplitudeCorrectionCompensator : CompensatorHw
    {
        ExternalAmpCorManager m_ExtAmpCorMgr;
        FreqRespUtility m_Evaluator;

        public ExternalAmplitudeCorrectionCompensator()
        {
        }

        /// <summary>
        /// Bind only caches the two singletons, and GetExtAmpCorPoints needs it to have run.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_ExtAmpCorMgr = ExternalAmpCorManager.Instance;
            m_Evaluator= FreqRespUtility.Instance;
        }

        /// <summary>
        /// Both segments are accessed through Array plus Offset, so only their windows in the
        /// underlying arrays are used. magnitudePoints must hold at least frequencyPoints.Count
        /// elements.
        /// </summary>
        public void GetExtAmpCorPoints(string[] ampCorIDs, ArraySegment<double> frequencyPoints,
            ArraySegment<double> magnitudePoints, out double triggerCorrection)
        {
            int ampCorIndex;
            int freqPointIndex;

            int freqArrayLength = frequencyPoints.Count;
            string id;
            double[] totalCorPoints = new double[freqArrayLength];

            for (freqPointIndex = 0; freqPointIndex < freqArrayLength; freqPointIndex++)
            {
                totalCorPoints[freqPointIndex] = 0;
            }

            // Each ID's table is evaluated at every frequency and the results are summed. Tables
            // that give 1.5 dB and -0.5 dB at a point add 1.0 dB there.
            for (ampCorIndex = 0; ampCorIndex < ampCorIDs.Length; ampCorIndex++)
            {
                id = ampCorIDs[ampCorIndex];

                AmplitudeCorrectionData ampCorData = m_ExtAmpCorMgr.GetAmpCorDataByID(id);

                if (ampCorData != null)
                {
                    double[] ampCorFrequency = ampCorData.GetAmpCorFrequency();
                    double[] ampCorAmplitude = ampCorData.GetAmpCorAmplitude();

                    for (freqPointIndex = 0; freqPointIndex < freqArrayLength; freqPointIndex++)
                    {
                        totalCorPoints[freqPointIndex] = totalCorPoints[freqPointIndex]
                            + m_Evaluator.DetermineValue(ampCorFrequency, ampCorAmplitude, frequencyPoints.Array[freqPointIndex+frequencyPoints.Offset]);
                    }
                }
                else
                {
                    // An unknown ID ends the call before anything is added to magnitudePoints,
                    // because the sums are applied only after every ID has been found.
                    throw new Exception("A specified Amp Cor ID does not exist");
                }
            }

            AddAmpCorToRfFlatness(totalCorPoints, magnitudePoints);

            // The middle sum becomes the trigger correction: index 2 for 5 points, and also index
            // 2, the upper middle, for 4 points. With no frequency points the array is empty and
            // this index throws.
            triggerCorrection = totalCorPoints[totalCorPoints.Length / 2];
        }

        private void AddAmpCorToRfFlatness(double[] ampCorPoints, ArraySegment<double> rfFlatnessPoints)
        {
            for (int freqPointIndex = 0; freqPointIndex < ampCorPoints.Length; freqPointIndex++)
            {
                // Adds in place into the caller's underlying array at the segment's offset.
                rfFlatnessPoints.Array[freqPointIndex + rfFlatnessPoints.Offset] = rfFlatnessPoints.Array[freqPointIndex + rfFlatnessPoints.Offset] + ampCorPoints[freqPointIndex];
             }
        }
    }
}
