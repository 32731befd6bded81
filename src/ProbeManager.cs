using System;
using System.Xml.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ProbeSetup;

namespace HADS
{
    /// <summary>
    /// This class manages interfacing to the probe hardware.
    /// </summary>
    public abstract class ProbeManager : LogicalMeasHW
    {
        /// <summary>
        /// returns the probe NPCS for each port.  Create a new probe with just the NPCs filled in.
        /// Use this new probe to setup the ProbeManager object that deals with the SCPI instrument drivers,
        /// and the ProbeManager objects that deals with the physical hardware.
        /// For X-series and PSA:
        /// Add up to the maximum number of ports with an empty probe   
        /// For ESA:
        /// Add one probe representing the ProbePower signal
        /// </summary>
        public abstract Probe[] ConnectedProbesPerInputPort { get; }

        /// <summary>
        /// number of probes for this instrument.
        /// X-Series = 8, PSA = 4, ESA = 1
        /// </summary>
        public abstract int NumberOfInputPorts { get; }

        /// <summary>
        /// Probe ID for the 1153A, which represents Analog IF; X-Series only, return 0 for other products
        /// </summary>
        public abstract int ProbeID_1153A { get; }

        /// <summary>
        /// Setup the ProbeManager object that deals with the hardware
        /// </summary>
        /// <param name="portIndex"></param>
        /// <returns></returns>
        public abstract bool UpdateStateAndSetupHW(int portIndex);

        /// <summary>
        /// AttenuationSetup
        /// </summary>
        /// <param name="index">Index of probe to attenuation setup</param>
        /// <param name="attenuation">Attenuation th be setup</param>
        public abstract void AttenuationSetup(int index, double attenuation);

        /// <summary>
        /// Coupling setup
        /// </summary>
        /// <param name="index">Index of probe to coupling setup</param>
        /// <param name="coupling">Coupling setting (AC or DC)</param>
        public abstract void CouplingSetup(int index, ProbeCouplingEnum coupling);

        /// <summary>
        /// Offset setup
        /// </summary>
        /// <param name="index">Index of probe to offset setup</param>
        /// <param name="offset">Offset setting</param>
        public abstract void OffsetSetup(int index, double offset);

        /// <summary>
        /// Offset setup
        /// </summary>
        /// <param name="index">Index of probe to offset setup</param>
        /// <param name="gain">Gain setting</param>
        /// <param name="impedance">Impedance setting</param>
        public abstract void OffsetSetup(int index, double gain, double impedance);

        /// <summary>
        /// Offset setup based on calibrated measured offset for X-series Analog IF probe
        /// </summary>
        /// <param name="index">Index of probe to offset setup</param>
        /// <param name="gain">Gain setting</param>
        /// <param name="impedance">Impedance setting</param>
        /// <param name="measuredOffsetDac">Measured offset DAC</param>
        public abstract void MeasuredOffsetSetup(int index, double gain, double impedance, int measuredOffsetDac);

        /// <summary> IF the probe is not the 1153A, then return 0.0 </summary>
        public abstract double GetOffsetSlope(int index);

        /// <summary>
        /// Add an unidentified probe hashkey to calFilesRF which holds the mapping of Yfactor CalFile corresponding to the probe hashkey
        /// </summary>
        /// <param name="index">Probe index</param>
        public abstract void AddUnidentifiedProbe(int index);

        /// <summary>
        /// Store ProbeID, Serial Number, Attenuation & Probe type in CalFilesRF, measresult & probecalgainlist
        /// </summary>
        /// <param name="index">Index of probe to store the basic information</param>
        public abstract void StoreBasicProbeData(int index);

        /// <summary>
        /// Interface method for storing probe cal data
        /// </summary>
        /// <param name="index">Index of probe to store the cal data</param>
        /// <param name="impedance">Probe impedance</param>
        /// <param name="gain">Probe gain</param>
        /// <param name="calResults">Cal result</param>
        /// <param name="measuredOffsetDac">Measured offset DAC</param>
        /// <param name="calibrationDate">Calibration date, used to determine whether probe data is recalibrated data</param>
        /// <param name="probeMeasOffset_1153A">Calibrated probe measured offset for 1153A</param>
        public abstract void StoreCalibrationData(int index, double impedance, double gain, StepCalResult calResults, int measuredOffsetDac, double calibrationDate, double probeMeasOffset_1153A);

        /// <summary>
        /// Clear the calibration data from the ProbeGains CalFile so the factory default probe data is used
        /// </summary>
        /// <param name="index">Probe index</param>
        public abstract void ClearCalibrationData(int index);

        /// <summary>
        /// GetCalibrationData
        /// </summary>
        /// <param name="index">index of the probe to get its cal data</param>
        /// <param name="impedance">impedance of the probe</param>
        /// <param name="gain">gain of the probe</param>
        /// <returns>An array of FFT size and probe data pair</returns>
        public abstract double[] GetCalibrationData(int index, double impedance, double gain);

        /// <summary>
        /// Cache cable cal step for use when calculating probe passthrough correction
        /// </summary>
        /// <param name="hashKey"></param>
        /// <param name="stepMagnitude"></param>
        public abstract void StoreCableCalStepMagnitude(int hashKey, double stepMagnitude);

        /// <summary>
        /// Get the probe gain compensation based on the measured cable gain and probe gain
        /// </summary>
        /// <param name="index">Probe index</param>
        /// <param name="impedance">Probe impedance</param>
        /// <param name="gain">Probe gain</param>
        /// <param name="hashKey">Hash key used to get the step magnitude</param>
        /// <returns>Probe gain compensation</returns>
        public abstract double GetProbeGainCompensation(int index, double impedance, double gain, int hashKey);

        /// <summary>
        /// Get probe correction filter delay in usec, which is an FIR implemented in DSP code
        /// </summary>
        /// <param name="index">probe index</param>
        /// <param name="impedance">probe impedance</param>
        /// <param name="gain">probe gain</param>
        /// <returns>probe correction filter delay in usec</returns>
        public abstract double GetProbeCorrectionFilterDelay(int index, double impedance, double gain);

        /// <summary>
        /// Reset ProbeMeasuredOffset_1153A
        /// </summary>
        /// <param name="index">The index of the probe</param>
        /// <param name="impedance">The impedance of the probe</param>
        /// <param name="gain">The gain of the probe</param>
        public abstract void ResetProbeMeasuredOffset_1153A(int index, double impedance, double gain);

        /// <summary>
        /// Return ProbeMeasuredOffset_1153A
        /// </summary>
        /// <param name="index">The index of the probe</param>
        /// <param name="impedance">The impedance of the probe</param>
        /// <param name="gain">The gain of the probe</param>
        /// <returns></returns>
        public abstract double GetProbeMeasuredOffset_1153A(int index, double impedance, double gain);
    }
}
