/*
 * Holds one cached calibration outcome: the requested frequency and amplitude, the mode flags, the
 * ALC, attenuator and IQ settings, and the external switch-box state in force when it was
 * computed, with a validity flag and timestamps. The constructor gives a result that is not yet
 * valid and has one external path. SetExternalSwitchDefault then sizes the per-path arrays from a
 * segment and fills their TxOut states. CopyTo overwrites another result field by field, giving it
 * fresh per-path arrays. ToString renders the contents for diagnostics, adding per-path entries
 * only when the switch box is used without GPS out.
 */
using System;
using System.Text;

using Agilent.Physics;

namespace HADS
{
    // for storing calibration data
    public class CRFSCalibrationResult
    {
        // frequency being calibrated
        public double Frequency;

        // amplitude being calibrated
        public double UserAmplitude;

        // low noise mode?
        public Boolean LowNoiseMode;

        //Is ALc Open loop?
        public Boolean AlcOpenLoop;

        // ALC calibration results
        public int ALCLogOffsetDac;
        /// <summary>
        /// Plain DAC codes from the ALC calibration; CopyTo carries each one to the target
        /// unchanged.
        /// </summary>
        public int ALCModBiasDac;
        public int ALCBulkRefDac;
        public int ALCModOffsetDac;
        public int ALCDetOffsetDac;
        public int ALCTempCompDac;
        public int ALCRefDac;
        public int ALCDetBW;

        // Final compensated amplitude
        public double CompensatedAmplitude;

        // Attenuator calibration results
        public int OutputAttenuator;
        public int AT1Attenuator;
        public int AT2Attenuator;
        public int AT3Attenuator;
        public int TOPSInputAttenuator;
        public int TOPSOutputAttenuator;

        /// <summary>
        /// These fields hold DAC codes, IQ offsets, gains and RMS values as the calibration left
        /// them; this class applies no ranges or units to them.
        /// </summary>
        public int QuadDac;
        public int PrelevelRefDac;
        public int VBLODac;
        /// <summary>
        /// IQ offsets and gains are ints, while imbalance, RMS target and runtime scaling are
        /// floats; CopyTo keeps each type as it is.
        /// </summary>
        public int iqIOffset;
        public int iqQOffset;
        public float iqIGainImb;
        public float iqQGainImb;
        public float iqRmsTarget;
        public float iqRuntimeScaling;
        public int iqIGain;
        public int iqQGain;
        public double feldsparIGain;
        public double feldsparQGain;
        public double IQDacRms;

        //
        // keep track of state information when calibration was performed. 
        // This will tell us if the calibration data is useful next time we
        // come in for a peek
        //

        public int ActualOpStageAttenuation;

        // is this calibration valid for use?
        public bool IsValid;

        // if is external switch box enabled
        public bool UseExternalSwitchBox;
        /// <remarks>whether to use external GPS out</remarks>
        public bool UseExternalGpsOut;

        /// <summary>
        /// Number of external paths; the constructor and SetExternalSwitchDefault size
        /// ExternalTxOutOn and ExternalTxAttenStep to this, and CopyTo and ToString index both
        /// arrays up to it, so the count and the arrays must stay in step.
        /// </summary>
        public int ExtNumOfPaths;

        // TxOut state
        public bool[] ExternalTxOutOn;

        // Tx Step Atten setting
        public int[] ExternalTxAttenStep;

        /// <summary>
        /// Holds EXT_OPT_MAX from the constructor until SetExternalSwitchDefault copies the
        /// segment's hint.
        /// </summary>
        public ExternalSignalInput ExternalInputHint;

        /// <summary>
        /// SetExternalSwitchDefault resets this to false; within this class only CopyTo and
        /// ToString read it.
        /// </summary>
        public bool ExternalTxLowPowerPath;

        // when was this calibration created
        public DateTime TimeStamp;

        // when was this last accessed
        public DateTime LastAccess;

        // constructor
        public CRFSCalibrationResult()
        {
            // A new result is not usable until a caller fills it and sets IsValid. One default
            // path keeps the per-path arrays non-null, so CopyTo and ToString can index them at
            // once.
            IsValid = false;
            ExtNumOfPaths = 1;
            ExternalTxOutOn = new bool[ExtNumOfPaths];		// default external Tx output power - off
            ExternalTxAttenStep = new int[ExtNumOfPaths];		// default external Tx attenuator setting - 0dB
            ExternalInputHint = ExternalSignalInput.EXT_OPT_MAX; 
        }
        /// <summary>
        /// Sets the default switch configuration for each path in the CRFS cal results
        /// </summary>
        /// <param name="input">The segment is aquiring data for and needs a cal result for</param>
        public void SetExternalSwitchDefault(CWSourceSegmentInfo input)
        {
            // Read once so the same value is both stored and used to decide whether the TxOut loop
            // runs.
            Boolean externalSwitchBoxEnabled = input.UseExternalSwitchBox;
            UseExternalSwitchBox = externalSwitchBoxEnabled;
            UseExternalGpsOut = input.UseExternalGpsOut;

            // The segment's path count replaces the current one, so a result built with 1 path
            // becomes, say, 4 paths here.
            int numOfPaths = input.GetNumberOfExtPaths();
            ExternalInputHint = input.ExternalInputHint;
            ExternalTxLowPowerPath = false;
            ExtNumOfPaths = numOfPaths;
            // Fresh arrays discard any earlier per-path values; ExternalTxAttenStep stays all
            // zeros because only TxOut states are taken from the segment.
            ExternalTxOutOn = new bool[numOfPaths];
            ExternalTxAttenStep = new int[numOfPaths];
            // With the switch box off, every ExternalTxOutOn entry stays false even though the
            // arrays still have numOfPaths entries.
            if (externalSwitchBoxEnabled)
            {
                
                for (int i = 0; i < numOfPaths; i++)
                {
                    // Index i is passed straight to the segment, so it must hold TxOut state for
                    // each path from 0 to numOfPaths - 1.
                    ExternalTxOutOn[i] = input.GetExternalTxOutOn(i);
                }
            }
            return;
        }//end SetExternalSwitchDefault

        // printable string version of contents
        public override string ToString()
        {
            // Builds one diagnostic string by appending each field in a fixed order through
            // String.Format; it changes no state.
            StringBuilder asString = new StringBuilder();

            asString.Append(String.Format("Frequency = {0},", Frequency));
            asString.Append(String.Format("UserAmplitude = {0},", UserAmplitude));
            asString.Append(String.Format("LowNoiseMode = {0},", LowNoiseMode));
            asString.Append(String.Format("AlcOpenLoop = {0},", AlcOpenLoop));
            asString.Append(String.Format("ALCLogOffsetDac = {0},", ALCLogOffsetDac));
            asString.Append(String.Format("ALCModBiasDac = {0},", ALCModBiasDac));
            asString.Append(String.Format("ALCBulkRefDac = {0},", ALCBulkRefDac));
            asString.Append(String.Format("ALCDetOffsetDac = {0},", ALCDetOffsetDac));
            asString.Append(String.Format("ALCTempCompDac = {0},", ALCTempCompDac));
            asString.Append(String.Format("ALCRefDac = {0},", ALCRefDac));
            asString.Append(String.Format("ALCDetBW = {0},", ALCDetBW));
            asString.Append(String.Format("CompensatedAmplitude = {0},", CompensatedAmplitude));
            asString.Append(String.Format("OutputAttenuator = {0},", OutputAttenuator));
            asString.Append(String.Format("AT1Attenuator = {0},", AT1Attenuator));
            asString.Append(String.Format("AT2Attenuator = {0},", AT2Attenuator));
            asString.Append(String.Format("AT3Attenuator = {0},", AT3Attenuator));
            asString.Append(String.Format("TOPSInputAttenuator = {0},", TOPSInputAttenuator));
            asString.Append(String.Format("TOPSOutputAttenuator = {0},", TOPSOutputAttenuator));
            asString.Append(String.Format("QuadDac = {0},", QuadDac));
            asString.Append(String.Format("PrelevelRefDac = {0},", PrelevelRefDac));
            asString.Append(String.Format("VBLODac = {0},", VBLODac));
            asString.Append(String.Format("iqIGainImb = {0},", iqIGainImb));
            asString.Append(String.Format("iqQGainImb = {0},", iqQGainImb));
            asString.Append(String.Format("iqIOffset = {0},", iqIOffset));
            asString.Append(String.Format("iqQOffset = {0},", iqQOffset));
            asString.Append(String.Format("iqRmsTarget = {0},", iqRmsTarget));
            asString.Append(String.Format("iqRuntimeScaling = {0},", iqRuntimeScaling));
            asString.Append(String.Format("iqIGain = {0},", iqIGain));
            asString.Append(String.Format("iqQGain = {0},", iqQGain));
            asString.Append(String.Format("IQDacRms = {0},", IQDacRms));
            asString.Append(String.Format("feldsparIGain = {0},", feldsparIGain));
            asString.Append(String.Format("feldsparQGain = {0},", feldsparQGain));
            
            asString.Append(String.Format("ActualOpStageAttenuation = {0}", ActualOpStageAttenuation));
            asString.Append(String.Format("IsValid = {0}", IsValid));
            asString.Append(String.Format("UseExternalSwitchBox = {0}", UseExternalSwitchBox));
            asString.Append(String.Format("UseExternalGpsOut = {0}", UseExternalGpsOut));
            asString.Append(String.Format("ExternalInputHint = {0}", ExternalInputHint));
            asString.Append(String.Format("ExternalTxLowPowerPath = {0}", ExternalTxLowPowerPath));
            // The same condition the cache key uses: per-path data matters only with the switch
            // box on and GPS out off. With 2 paths this adds 1 + 2 + 2 = 5 newline-ended entries.
            if (UseExternalSwitchBox && !UseExternalGpsOut)
            {
                int numOfPaths = ExtNumOfPaths;
                asString.Append(String.Format("ExtNumOfPaths = {0},\n", numOfPaths));
                for (int i = 0; i < numOfPaths; i++)
                {
                    asString.Append(String.Format("ExternalTxOutOn[{0}] = {1},\n", i, ExternalTxOutOn[i]));
                }
                for (int i = 0; i < numOfPaths; i++)
                {
                    asString.Append(String.Format("ExternalTxAttenStep[{0}] = {1},\n", i, ExternalTxAttenStep[i]));
                }
            }
            // Returns the text; nothing is cached between calls.
            return asString.ToString();
        }
        // make a copy of this calibration object
        public void CopyTo(CRFSCalibrationResult calResult)
        {
            // Overwrites each copied field of calResult, which must not be null. Value fields are
            // copied directly, and the target's earlier contents are lost.
            calResult.Frequency = Frequency;
            calResult.UserAmplitude = UserAmplitude;
            calResult.LowNoiseMode = LowNoiseMode;
            calResult.AlcOpenLoop = AlcOpenLoop;
            calResult.ALCLogOffsetDac = ALCLogOffsetDac;
            calResult.ALCModBiasDac = ALCModBiasDac;
            calResult.ALCModOffsetDac = ALCModOffsetDac;
            calResult.ALCBulkRefDac = ALCBulkRefDac;
            calResult.ALCDetOffsetDac = ALCDetOffsetDac;
            calResult.ALCTempCompDac = ALCTempCompDac;
            calResult.ALCRefDac = ALCRefDac;
            calResult.ALCDetBW = ALCDetBW;
            calResult.CompensatedAmplitude = CompensatedAmplitude;
            calResult.OutputAttenuator = OutputAttenuator;
            calResult.AT1Attenuator = AT1Attenuator;
            calResult.AT2Attenuator = AT2Attenuator;
            calResult.AT3Attenuator = AT3Attenuator;
            calResult.TOPSInputAttenuator = TOPSInputAttenuator;
            calResult.TOPSOutputAttenuator = TOPSOutputAttenuator;
            calResult.QuadDac = QuadDac;
            calResult.PrelevelRefDac = PrelevelRefDac;
            calResult.VBLODac = VBLODac;
            calResult.iqIGainImb = iqIGainImb;
            calResult.iqQGainImb = iqQGainImb;
            calResult.iqIOffset = iqIOffset;
            calResult.iqQOffset = iqQOffset;
            calResult.iqRmsTarget = iqRmsTarget;
            calResult.iqRuntimeScaling = iqRuntimeScaling;
            calResult.iqIGain = iqIGain;
            calResult.iqQGain = iqQGain;
            calResult.feldsparIGain = feldsparIGain;
            calResult.feldsparQGain = feldsparQGain;
            
            calResult.IQDacRms = IQDacRms;
            // State and validity fields are copied as well, so the target is valid for use exactly
            // when this object is.
            calResult.ActualOpStageAttenuation = ActualOpStageAttenuation;
            calResult.IsValid = IsValid;
            calResult.UseExternalSwitchBox = UseExternalSwitchBox;
            calResult.UseExternalGpsOut = UseExternalGpsOut;
            calResult.ExternalInputHint = ExternalInputHint;
            calResult.ExternalTxLowPowerPath = ExternalTxLowPowerPath;
            calResult.ExtNumOfPaths = ExtNumOfPaths;
            // The target gets new arrays, so later edits to either object's per-path arrays do not
            // reach the other. This object's arrays need at least ExtNumOfPaths entries, or the
            // loop throws IndexOutOfRangeException. TimeStamp and LastAccess are not copied, so
            // the target keeps its own times.
            calResult.ExternalTxOutOn = new bool[ExtNumOfPaths];
            calResult.ExternalTxAttenStep = new int[ExtNumOfPaths];
            for (int i = 0; i < ExtNumOfPaths; i++)
            {
                calResult.ExternalTxOutOn[i] = ExternalTxOutOn[i];
                calResult.ExternalTxAttenStep[i] = ExternalTxAttenStep[i];
            }
        }
    } // end of class CRFSCalibrationResult
} // end of namespace HADS
