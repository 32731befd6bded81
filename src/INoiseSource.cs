using System.Collections;
using Agilent.SAPhysics.NoiseSource;

namespace HADS
{
    /// <summary>
    /// Declared internal, so it can only be used within this assembly.
    /// </summary>
    internal interface INoiseSource
    {
        /// <summary>
        /// Set to indicate the noise source mode (Off,On,1744PulsedMode)
        /// </summary>
        NoiseSourceType NoiseSourceMode { get; set; }

        /// <summary>
        /// Set to indicate power on (True) or power off (False)
        /// </summary>
        bool PowerOn { get; set; }

        /// <summary>
        /// Indicates if the noise source hardware is valid to the physics manager
        /// If the noise source hardware isn't used in the design, then the noise source physics shall return False to never apply corrections
        /// </summary>
        bool ValidHardware { get; }

        /// <summary>
        /// Returns the temperature of the noise source
        /// </summary>
        /// <remarks>
        /// This might not be valid if the firmware doesn't support it, or if there isn't hardware support to sense it, or the manager doesn't support getting data from the device
        /// </remarks>
        double SnsTemperature { get; }

        /// <summary>
        /// Gets the noise source cal data such as ENRID
        /// </summary>
        /// <returns>A Hashtable of key/value pairs</returns>
        Hashtable GetSnsCalData(EepromFormatType format);

        /// <summary>
        /// Sets the noise source cal data starting at offset 0 of the provided arrays
        /// </summary>
        void SetSnsCalData(byte[] indexBlock, byte[] dataBlock);
        
        /// <summary>
        /// May change the frequency at which the noise source is settled to gain more ENR stability
        /// </summary>
        void SettleAdditionalBasedOnFreq(double lowFreq);
    }
}
