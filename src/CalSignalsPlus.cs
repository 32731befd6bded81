using Agilent.Physics.Timing;
using Agilent.Physics;


namespace HADS
{
    /// <summary>
    /// CalSignalsPlus extends CalSignalsPerfP3 to add code and latches that are specific to the
    /// delivery of the sequence needed by paired linearity and IQ path flatness on E44xxx hardware.
    /// It will also support the extra code needed for the 322MHz comb phase test on E44xxx hardware.
    /// 
    /// </summary>

    public class CalSignalsPlus : CalSignalsPerfP3
    {
        #region Fields

        // Alignment sequence generation
        public Latch Sequence1Latch;
        public Latch Sequence2Latch;
        public Latch Sequence3Latch;
        public Latch Sequence4Latch;
        public Latch SeqLengthLatch;
        public Latch SeqEnLatch;
        public Latch SeqTrigSyncLatch;
        public Latch SeqClkDivLatch;
        public Latch SeqLODivLatch;
        public Latch SeqLODisableLatch;
        public Latch SeqLOModeLatch;
        
        public Latch SeqTrig1Mode;
        public Latch SeqTrig1OutSelect;
        public Latch SeqTrig2Mode;
        public Latch SeqTrig2OutSelect;

        private AlignmentSequenceGenerator m_SequenceGenerator;

        #endregion

        #region Properties

        /// <summary>
        /// Set to true to turn on internal alignment sequence generator in reference board
        /// Set to false to turn it off.
        /// </summary>
        public bool EnableRefAlignmentSequenceGen
        {
            get
            {
                byte seqEn = 0;
                // Any nonzero latch value counts as enabled, not just 1.
                SeqEnLatch.Get(ref seqEn);
                if (seqEn != 0)
                    return true;
                else
                    return false;
            }
            set
            {
                SeqEnLatch.Set(value == true ? 1 : 0);
            }
        }
        #endregion

        #region Methods

        #region Abstract Methods

        /// <summary>
        /// Binds the physical hardware to the instance of this class.
        /// </summary>
        /// <param name="hwMgr">A hardware manager with physical hardware 
        /// installed into the logical hardware.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first so inherited latches are bound before this class adds
            // its own sequence latches.
            base.Bind(hwMgr);

            // binding alignment sequence generator latches
            Sequence1Latch.Bind(hwMgr);
            Sequence2Latch.Bind(hwMgr);
            Sequence3Latch.Bind(hwMgr);
            Sequence4Latch.Bind(hwMgr);
            SeqLengthLatch.Bind(hwMgr);
            SeqEnLatch.Bind(hwMgr);
            SeqTrigSyncLatch.Bind(hwMgr);
            SeqClkDivLatch.Bind(hwMgr);
            SeqLODivLatch.Bind(hwMgr);
            SeqLODisableLatch.Bind(hwMgr);
            SeqLOModeLatch.Bind(hwMgr);

            SeqTrig1Mode.Bind(hwMgr);
            SeqTrig1OutSelect.Bind(hwMgr);
            SeqTrig2Mode.Bind(hwMgr);
            SeqTrig2OutSelect.Bind(hwMgr);

            // Get hold of ASG
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
        }

        /// <summary>
        /// Copy sequence latch values from the ASG class to the ref board latches.
        /// </summary>
        protected void CopySequenceLatchValuesFromASG()
        {
            // Each latch is written from the generator's current fields, so the generator must
            // already hold the wanted sequence before this runs.
            Sequence1Latch.Set(m_SequenceGenerator.Sequence1);
            Sequence2Latch.Set(m_SequenceGenerator.Sequence2);
            Sequence3Latch.Set(m_SequenceGenerator.Sequence3);
            Sequence4Latch.Set(m_SequenceGenerator.Sequence4);
            SeqLengthLatch.Set(m_SequenceGenerator.SeqLength);
            SeqTrigSyncLatch.Set(m_SequenceGenerator.SeqTrigSync == true ? 1 : 0);
            SeqClkDivLatch.Set(m_SequenceGenerator.SeqClkDiv);
            SeqLODivLatch.Set(m_SequenceGenerator.SeqLODiv);
            SeqLODisableLatch.Set(m_SequenceGenerator.SeqLODisable == true ? 1 : 0);
            
            if (m_SequenceGenerator is AlignmentSequenceGeneratorT2)
            {
                // Only the T2 generator has an LO mode, so for a base generator the mode latch on
                // the reference board keeps whatever it last held.
                SeqLOModeLatch.Set((m_SequenceGenerator as AlignmentSequenceGeneratorT2).SeqLOMode);
            }
        }

        /// <summary>
        /// Set up reference board ASG for cal signal out
        /// </summary>
        /// <param name="state">True = Use Ref Board ASG</param>
        protected void SetupRefBoardASG(bool state)
        {
            // Make sure the Pulsed Cal Signal copy of the Alignment Sequence Generator is off.
            m_SequenceGenerator.EnableAlignmentSequence = false;

            // turn on Ref Board ASG if state is true
            if (state == true)
            {
                // Latch values are copied before the enable bit is set, so the reference board
                // never runs with a stale sequence.
                CopySequenceLatchValuesFromASG();
                EnableRefAlignmentSequenceGen = true;
            }
            else
            {
                EnableRefAlignmentSequenceGen = false;
            }
        }

        /// <summary>
        /// @@SCP: How PerfCal enables the Internal 322MHz Comb
        ///     CalSignalsT2Setup::cal322MHzcombControl()
        /// </summary>
        /// <param name="state">True if the signal is to be enabled.</param>
        protected override void cal322MHzCombControl(bool state)
        {
            // The base comb control runs before the generator setup on enable and on disable
            // alike, so the comb state changes first in both directions.
            base.cal322MHzCombControl(state);
            SetupRefBoardASG(state);
        }

        /// <summary>
        /// @@SCP: How ECal enables the Internal 322MHz Comb
        ///  void CalSignalT2g::cal322MHzCombECalControl(bool state)
        /// </summary>
        /// <param name="state">True if the signal is to be enabled.</param>
        protected override void cal322MHzCombECalControl(bool state)
        {
            // Same order as the PerfCal path: comb state first, then the reference board
            // generator.
            base.cal322MHzCombECalControl(state);
            SetupRefBoardASG(state);
        }

        /// <summary>
        /// @@SCP: How IQAlign enables the Internal 322MHz Comb
        ///  void CalSignalT2g::cal322MHzCombForAlignControl(bool state)
        /// </summary>
        /// <param name="state">True if the signal is to be enabled.</param>
        protected override void cal322MHzCombForAlignControl(bool state)
        {
            // Same order as the PerfCal path: comb state first, then the reference board
            // generator.
            base.cal322MHzCombForAlignControl(state);
            SetupRefBoardASG(state);
        }

        #endregion //Abstract Methods

        #endregion //Methods

    }
}
