/*
 * Builds filter coefficients from a step-calibration result table: interpolate, or create
 * coefficients at sample rate Fs, check test states, then read back states and model error.
 */
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public interface IFilterInterpolator
    {
        List<int> GetOutputStates();
        List<int> GetCoeffGenStates();
        double GetModelError();
        int GetWorstErrorState();
        void SetZoneSize(int zoneSize);
        void Interpolate(StepCalComplexResult[] stepCalFilterTable);
        double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, double Fs);
        double CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs);
    }
}
