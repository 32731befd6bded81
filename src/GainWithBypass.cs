namespace HADS
{
    /// <summary>
    /// Gain element with a switch that bypasses the gain stage
    /// when the minimum gain is requested.
    /// </summary>
    public class GainWithBypass : Gain
    {
        public BasicSwitch BypassSwitch;

        public GainWithBypass()
        {
        }

        /// <summary>
        /// Locked when either the value latch or the bypass switch latch is locked.
        /// </summary>
        public override bool Locked
        {
            get
            {
                bool locked = false;
                // An unbound value latch does not count toward the lock.
                if (ValueLatch != null && ValueLatch.Bound)
                {
                    locked = ValueLatch.Lock;
                }
                if (BypassSwitch != null)
                {
                    // A null SwitchLatch here would throw; the bypass switch lock alone is enough
                    // to lock the gain.
                    locked = locked || BypassSwitch.SwitchLatch.Lock;
                }
                return locked;
            }
            set
            {
                base.Locked = value;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);
            // BypassSwitch must be set before Bind, because it is called on it without a null
            // check.
            BypassSwitch.Bind(hardwareManager);
        }

        public override void Init()
        {
            base.Init();
            BypassSwitch.Init();
        }

        /// <summary>
        /// Returns the minimum gain while bypassed, otherwise the gain stage value.
        /// </summary>
        public override double GetCurrentValueInDB()
        {
            double valueInDB = MinValueInDB;
            // Opened means the stage is in circuit; any other position reports the minimum gain.
            if (BypassSwitch.SwitchPosition == BasicSwitch.PositionEnum.Opened)
            {
                valueInDB = base.GetCurrentValueInDB();
            }
            return valueInDB;
        }

        /// <summary>
        /// Clamps the requested gain, bypasses the stage at the minimum gain and sets the gain.
        /// </summary>
        public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
        {
            // A locked element ignores the request entirely, clamping and switching included.
            if (Locked)
            {
                return;
            }

            if (valueInDB >= MaxValueInDB)
            {
                valueInDB = MaxValueInDB;
            }
            else if (valueInDB <= MinValueInDB)
            {
                valueInDB = MinValueInDB;
            }

            // An exact comparison works because any request at or below the minimum was just set
            // to MinValueInDB.
            if (valueInDB == MinValueInDB)
            {
                BypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            }
            else
            {
                BypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            }

            // The gain latch is still written after switching, so its value matches the reported
            // gain when the bypass opens again.
            base.SetCurrentValueInDB(valueInDB, settleNow);
        }
    }
}
