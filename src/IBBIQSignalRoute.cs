/*
 * Contract for routing baseband IQ inputs. A route is set either from per-input modes or from one
 * route value, in both cases with per-input configuration and impedance arrays, and success is
 * reported as a bool.
 */
namespace HADS
{
    public interface IBBIQSignalRoute
    {
        BBIQSignalRouteEnums.BBIQInputRouteEnum InputMode { get; }
        Agilent.SAPhysics.BBIQ.InputConfigEnum[] InputConfiguration { get; }
        Agilent.SAPhysics.BBIQ.InputImpedanceEnum[] InputImpedance { get; }
        Agilent.SAPhysics.BBIQ.CalOutputEnum CalibratorOut { get; set; }
        int NumberOfInputs { get; }
        int NumberOfInputPorts { get; }
        bool SetupInputSignalRoute(Agilent.SAPhysics.BBIQ.InputModeEnum[] inputMode, Agilent.SAPhysics.BBIQ.InputConfigEnum[] inputConfiguration, Agilent.SAPhysics.BBIQ.InputImpedanceEnum[] inputImpedance);
        bool SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute, Agilent.SAPhysics.BBIQ.InputConfigEnum[] inputConfiguration, Agilent.SAPhysics.BBIQ.InputImpedanceEnum[] inputImpedance);
        /// <summary>
        /// Folds an input, its impedance and a gain into one int key.
        /// </summary>
        int GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum input, Agilent.SAPhysics.BBIQ.InputImpedanceEnum impedance, double gain);
    }
}
