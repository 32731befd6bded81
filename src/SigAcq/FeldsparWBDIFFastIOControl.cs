/*
 * Drives three latches that select the fast I/O data mode and the sources of two marker outputs.
 * Each latch is exposed as an enum property that converts to and from the latch's integer value.
 * Bind connects the latches to the hardware manager, and Init, which must follow Bind, resets all
 * three to Off through the same properties.
 */
using Agilent.Physics.NativeWrapper;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFFastIOControl : LogicalMeasHW
    {
        #region Public member variables
        public Latch ml_FastIOMode;
        public Latch ml_FastIOMark1Mux;
        public Latch ml_FastIOMark2Mux;
	#endregion

        #region Enumerations
        public enum DataMode
        {
            Off,
            AlignmentPattern,
            RampPattern,		// for performance evaluation
            PrbsPattern,
            IQData				// For real data.
        }
        public enum MarkSource
        {
            Off,
            AIF,
            Mag,
            FMT,
            Immediate
        }
        #endregion

        #region Public properties
        public DataMode FastIOData
        {
            get
            {
                int modeVal = 0;
                // The integer read is cast straight to the enum. A latch value outside the
                // declared members therefore comes back as an unnamed enum value rather than an
                // error.
                ml_FastIOMode.Get(ref modeVal);
                return ((DataMode)modeVal);
            }
            set
            {
                // The enum's ordinal is what gets written, so the member order of DataMode and
                // MarkSource sets the hardware codes; for example, RampPattern writes 2.
                ml_FastIOMode.Set((int)value);
            }
        }

        public MarkSource FastIOMark1
        {
            get
            {
                int source = 0;
                ml_FastIOMark1Mux.Get(ref source);
                return ((MarkSource)source);
            }
            set
            {
                ml_FastIOMark1Mux.Set((int)value);
            }
        }

        public MarkSource FastIOMark2
        {
            get
            {
                int source = 0;
                ml_FastIOMark2Mux.Get(ref source);
                return ((MarkSource)source);
            }
            set
            {
                ml_FastIOMark2Mux.Set((int)value);
            }
        }
        #endregion

        #region IHardware implementation
        public override void Bind(HardwareManager hwMgr)
        {
            ml_FastIOMode.Bind(hwMgr);
            ml_FastIOMark1Mux.Bind(hwMgr);
            ml_FastIOMark2Mux.Bind(hwMgr);
        }
        public override void Init()
        {
            Reset();
        }
        #endregion

        public void Reset()
        {
            FastIOData = DataMode.Off;
            FastIOMark1 = MarkSource.Off;
            FastIOMark2 = MarkSource.Off;
        }
    }
}
