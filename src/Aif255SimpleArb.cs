/*
 * Drives the simple arb's ROM-select, enable and reset latches. SetupSimpleArbRom combines them in
 * a fixed order: disable, reset pulse, waveform select, then enable. Every latch access goes
 * through ReadLatch or WriteLatch, which turn a failed Get or Set into an
 * Aif255SimpleArbException.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Monitoring;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Thrown by ReadLatch and WriteLatch when a latch call returns false; the message names the
    /// latch.
    /// </summary>
    public class Aif255SimpleArbException : Exception {
        public Aif255SimpleArbException(string message) : base(message) {}
    }

    public class Aif255SimpleArb : LogicalMeasHW {
        public Latch ml_SimpleArbRomControl;
        public Latch ml_SimpleArbRomEnable;
        public Latch ml_SimpleArbReset;

        public override void Bind(HardwareManager hardwareManager) {
            ml_SimpleArbRomControl.Bind(hardwareManager);
            ml_SimpleArbRomEnable.Bind(hardwareManager);
            ml_SimpleArbReset.Bind(hardwareManager);
        }
        /// <summary>
        /// ValidHardware is set only when all three latches exist and are bound; Init never clears
        /// it.
        /// </summary>
        public override void Init() {
            if ((ml_SimpleArbRomControl != null) && ml_SimpleArbRomControl.Bound &&
                (ml_SimpleArbRomEnable != null) && ml_SimpleArbRomEnable.Bound &&
                (ml_SimpleArbReset != null) && ml_SimpleArbReset.Bound) {
                    ValidHardware = true;
            }
        }

        public bool ValidHardware {
            get;
            set;
        }
  
        public SimpleArbRomType RomControl{
            get
            {
                return (SimpleArbRomType)ReadLatch(ml_SimpleArbRomControl);
            }
            set
            {
                WriteLatch(ml_SimpleArbRomControl, (int)value);
            }
        }

        public bool RomEnable{
            get
            {
                // Any latch value other than 1, such as 0 or 3, reads as disabled.
                return(ReadLatch(ml_SimpleArbRomEnable) == 1);
            }
            set
            {
                int romEnable = value ? 1 : 0;
                WriteLatch(ml_SimpleArbRomEnable, romEnable);
            }
        }

        /// <summary>
        /// Writing 1 and then 0 leaves the reset latch deasserted after the pulse.
        /// </summary>
        public void Reset() {
            WriteLatch(ml_SimpleArbReset, 1);
            WriteLatch(ml_SimpleArbReset, 0);
        }

        /// <summary>
        /// The enable bit is set last, so it is raised only after the reset and the new ROM
        /// selection.
        /// </summary>
        public void SetupSimpleArbRom(SimpleArbRomType waveform) {
            Disable();
            Reset();
            RomControl = waveform;
            RomEnable = true;
        }

        public void Disable() {
            RomEnable = false;
        }

        private int ReadLatch(Latch latch) {
            int latchData = 0;
            if (!latch.Get(ref latchData)) {
                throw new Aif255SimpleArbException(String.Format("Error reading latch {0}.", latch.Name));
            }
            return latchData;
        }

        private void WriteLatch(Latch latch, int value) {
            if (!latch.Set(value)) {
                throw new Aif255SimpleArbException(String.Format("Error write latch {0}.", latch.Name));
            }
        }
    }
}
