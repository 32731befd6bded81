using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;

namespace HADS.SigAcq
{
    /// <summary>
    /// Moves the extension board clock phase one step at a time and scans all phases for the window
    /// where no errors occur.
    /// </summary>
    public class FeldsparWBDIFExtensionClockManager : LogicalMeasHW
    {
        private int m_Phase = 0;

        private int? m_Lower = null;
        private int? m_Upper = null;
        private List<bool> m_Eye = null;

        public Latch ml_IncDec;
        public Latch ml_DoPhaseShift;
        public Latch ml_ResetClockManager;
        public Latch ml_ClearUnlock;
        public Latch ml_ClearError;
        public Latch ml_IsError;
        public Latch ml_IsUnlocked;

        [XmlElement]
        public double DwellTime { get; set; }

        [XmlElement]
        public double MaxWaitForLock { get; set; }

        [XmlElement]
        public double WaitForLockIncrement { get; set; }

        [XmlElement]
        public int NumPhases { get; set; }

        [XmlIgnore]
        public int LowerBound
        {
            // Reading either bound may run a full phase scan on the hardware the first time.
            get { if (m_Lower == null) { CalculateEyeParameters(); } return (int)m_Lower; }
        }

        [XmlIgnore]
        public int UpperBound
        {
            get { if (m_Upper == null) { CalculateEyeParameters(); } return (int)m_Upper; }
        }

        [XmlIgnore]
        public int Phase
        {
            get { return m_Phase; }
            set { SetPhase(value); }
        }

        [XmlIgnore]
        public List<bool> EyeValid
        {
            get { return m_Eye; }
            set { m_Eye = value; }
        }

        /// <summary>
        /// Binds the latches to the hardware manager
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            ml_IncDec.Bind(hardwareManager);
            ml_DoPhaseShift.Bind(hardwareManager);
            ml_ResetClockManager.Bind(hardwareManager);
            ml_ClearUnlock.Bind(hardwareManager);
            ml_ClearError.Bind(hardwareManager);
            ml_IsError.Bind(hardwareManager);
            ml_IsUnlocked.Bind(hardwareManager);
        }

        /// <summary>
        /// Resets the clock and moves to the phase position provided
        /// </summary>
        /// <param name="phase">The phase position, positive or negative from 0 (0 being reset position)</param>
        public void SetPhase(int phase)
        {
            // Phase is absolute: the manager resets to 0 and then steps |phase| times, so
            // SetPhase(-3) gives three decrement pulses.
            ResetClockManager();

            int numSteps;
            if (phase >= 0)
            {
                ml_IncDec.Set(1);
                numSteps = phase;
            }
            else
            {
                ml_IncDec.Set(0);
                numSteps = -phase;
            }

            for (int i = 0; i < numSteps; i++)
            {
                // Each 1 then 0 pulse on the latch moves the clock one phase step.
                ml_DoPhaseShift.Set(1);
                ml_DoPhaseShift.Set(0);
            }

            m_Phase = phase;
        }

        /// <summary>
        /// Performs a board-level eye height test for clocking, and populates the Eye array with data. Does not run CalculateEyeParameters.
        /// </summary>
        public void PerformTest()
        {
            int initialPhase = m_Phase;
            ResetClockManager();

            // The scan only increments, so index i of the eye is phase i from reset.
            ml_IncDec.Set(1);
            m_Eye = new List<bool>();
            m_Lower = null;
            m_Upper = null;

            for (int i = 0; i < NumPhases; i++)
            {
                m_Eye.Add(IsPassing(DwellTime));
                ml_DoPhaseShift.Set(1);
                ml_DoPhaseShift.Set(0);
            }

            // Puts the clock back to the phase it had before the scan, which costs a second reset
            // and restep.
            SetPhase(initialPhase);
        }

        /// <summary>
        /// Parses the Eye array to determine what the min/max phase extents are. 
        /// Runs Eye test first automatically if the array has not been populated yet.
        /// Sets LowerBound and UpperBound properties.
        /// </summary>
        public void CalculateEyeParameters()
        {
            if (m_Eye == null) { PerformTest(); }

            var passingPhaseCount = m_Eye.Count(x => x);

            // Does the eye pattern wraps around, meaning we will start one phase after the last passing and end on the last passing one?
            var wrapAround = 0;

            var wrappedEye = new List<bool>(m_Eye);
            // Rotates the eye left until both ends fail so no valid run is split across the end.
            // The rotation stops after one full turn if no such position exists.
            while (wrapAround < NumPhases && (wrappedEye[0] || wrappedEye[NumPhases - 1]))
            {
                wrappedEye.Add(wrappedEye[0]);
                wrappedEye.RemoveAt(0);
                wrapAround++;
            }

            // Every phase passes, so the whole range is valid.
            if (passingPhaseCount == m_Eye.Count)
            {
                m_Lower = 0;
                m_Upper = NumPhases - 1;
                return;
            }

            // loop across the bool valid eye and find the biggest run of valid - need to do it manually because readily
            // available max algorithms only return largest value, not the length of the run.

            int bestEnd = 1;         // running best index end
            int bestStart = 1;     // running best index start

            int i = 1;          // run first index
            int e = i;          // run end

            // Only runs with a failing neighbour on both sides are seen; after the rotation above,
            // ends 0 and NumPhases-1 are always failing.
            for (int c = 1; c < NumPhases - 1; c++)
            {
                bool b = wrappedEye[c - 1], a = wrappedEye[c], n = wrappedEye[c + 1];
                if ((!b) && (a))
                    i = c;
                if ((a) && (!n))
                {
                    e = c;

                    // A strictly longer run is needed to replace the best, so among runs of equal
                    // length the first found wins.
                    if ((e - i) > (bestEnd - bestStart))
                    {
                        bestEnd = e;
                        bestStart = i;
                    }
                }
            }

            // Rotation is undone modulo NumPhases. For example, with 8 phases, a rotation of 2 and
            // best run 5..6, the bounds are 7 and 0, so the upper bound can be below the lower.
            m_Upper = (bestEnd + wrapAround) % NumPhases;
            m_Lower = (bestStart + wrapAround) % NumPhases;
        }

        private bool IsPassing(double dwellTime)
        {
            ml_ClearError.Set(1);
            ml_ClearError.Set(0);

            // Errors are cleared first, so the error latch reflects only this dwell at the current
            // phase.
            SystemTimer.Tarry(dwellTime);

            int error = 0;
            ml_IsError.Get(ref error);

            return (error == 0);
        }

        private void ResetClockManager()
        {
            ml_ResetClockManager.Set(1);
            ml_ResetClockManager.Set(0);
            m_Phase = 0;
            int isUnlocked = 1;
            var lockTimeout = new Stopwatch();
            lockTimeout.Start();
            do
            {
                // The timeout is checked before each attempt, so at least one attempt always runs
                // and the total wait can pass MaxWaitForLock by up to one increment.
                if (lockTimeout.Elapsed.TotalSeconds > MaxWaitForLock)
                {
                    throw new TimeoutException(string.Format("WBDIFExtension: MCMM-A failed to lock after {0} seconds.", MaxWaitForLock));
                }
                // The sticky unlock flag is cleared each attempt so a read of 0 means lock held
                // through the whole wait.
                ml_ClearUnlock.Set(1);
                ml_ClearUnlock.Set(0);
                SystemTimer.Tarry(WaitForLockIncrement);
                ml_IsUnlocked.Get(ref isUnlocked);
            }
            while (isUnlocked != 0);
        }
    }
}
