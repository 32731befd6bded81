/*
 * Holds AD9510 clock output levels, divider values and control byte, plus the S6Locked and
 * V6Locked flags.
 */
using System;


namespace HADS
{
    public class ClockStatus
    {
        #region Public Members

        public byte[] AD9510ClockOutputLevels;
        public byte[] AD9510ClockDividerValues;
        public byte AD9510ClockControl;
        public Boolean S6Locked;
        public Boolean V6Locked;
        #endregion
    }
}
