using Agilent.Physics;


namespace HADS
{
    /// <summary>
    /// The T2 ASG class extends the base ASG to add application of the Low LO Mode latch and the
    /// related frequency math.
    /// </summary>
    public class AlignmentSequenceGeneratorT2 : AlignmentSequenceGenerator
    {
        #region Constants

        //Consts used in the tone spacing and LO frequency math
        const double T2_40MHz_UNDECIMATED_SAMPLE_CLOCK_RATE = 100e6;
        const double LOW_MODE_LO_FREQUENCY = 22.5e6;

        #endregion //Constants

        #region Fields

        // Low LO Mode. Delivers a 22.5MHz LO to the mixer.
        public Latch SeqLOModeLatch;

        int m_SeqLOMode;

        #endregion //Fields

        #region AlignmentSequenceGeneratorT2

        public AlignmentSequenceGeneratorT2()
            : base()
        {
            // New magnitude sequences
            int ndx = (int)CalSequenceEnum.MAG_SEQ0;        SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ1;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ2;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ3;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ4;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ5;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ6;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            ndx = (int)CalSequenceEnum.MAG_SEQ7;            SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            // ndx still points at MAG_SEQ7 here, so only that magnitude sequence has its trigger
            // sync cleared.
            SequenceParamsForEnum[ndx].SeqTrigSync   = false;

            // New alignment sequences
            ndx = (int)CalSequenceEnum.WIDE_ALIGN;   SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            SequenceParamsForEnum[ndx].SeqTrigSync   = false;
            ndx = (int)CalSequenceEnum.LOW_MODE_ALIGN; SequenceParamsForEnum[ndx].SeqLODiv        = 0; 
            SequenceParamsForEnum[ndx].SeqTrigSync   = false;

            // Added for 322MHz LO Phase test
            ndx = (int)CalSequenceEnum.EXT_322MHZ_INT_LO_SEQ;     SequenceParamsForEnum[ndx].SeqTrigSync   = false;
        }

        /// <summary>
        /// Property to select the alignment sequence type
        /// </summary>
        public override AlignmentSequenceTypes AlignmentSequence 
        {
            get
            {
                return base.AlignmentSequence;
            }
            set
            {
                // The base setter runs first, so the LO mode is set after the new sequence type is
                // stored.
                base.AlignmentSequence = value;

                //LO mode - wide mode for wide band align, low mode for anything else
                if (value == AlignmentSequenceTypes.WideBandAlignmentSeq)
                {
                    // Mode 0 is the wide LO mode; every other sequence type gets mode 1, the low
                    // LO mode.
                    SeqLOMode = 0;
                }
                else
                {
                    SeqLOMode = 1;
                }
            }
        }

        /// <summary>
        /// Enables the sequence generator.  For this class, disabling the sequence switches mode to Wide Band mode.
        /// </summary>
        public override bool EnableAlignmentSequence
        { 
            get
            {
                return base.EnableAlignmentSequence;
            }
            set
            {
                // Disabling forces the wide mode, so a later enable with a low-mode sequence must
                // set the mode again through AlignmentSequence or GenerateAlignmentSequence.
                base.EnableAlignmentSequence = value;

                //If the sequence is disabled the LO Mode must be also disabled.
                if(value == false)
                {
                    SeqLOMode = 0;
                }
            }
        }

        /// <summary>
        /// Property to switch between modes: Wide Alignment or Low Mode Alignment
        /// </summary>
        public int SeqLOMode
        {
            get
            {
                // With ReadLatchValue off, or with no bound latch, this returns the cached value,
                // which may differ from the hardware.
                if( ReadLatchValue && SeqLOModeLatch != null && SeqLOModeLatch.Bound)
                {
                    int value = 0;
                    SeqLOModeLatch.Get(ref value);
                    m_SeqLOMode = value;
                }
                return m_SeqLOMode;
            }
            set
            {
                // When the latch is unbound the cached value is left unchanged as well, so the
                // getter keeps returning the old mode.
                if (SeqLOModeLatch != null && SeqLOModeLatch.Bound)
                {
                    // The write is skipped when the value is unchanged, unless Sync is set; Init
                    // sets Sync so every latch is written once.
                    if ((m_SeqLOMode != value) || Sync)
                    {
                        SeqLOModeLatch.Set(value);
                        m_SeqLOMode = value;
                    }
                }                
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Bind action for ASG.
        /// </summary>
        /// <param name="hardwareManager">The hardware needed</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);

            SeqLOModeLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Synchronize the ASG module with the hardware state.
        /// </summary>
        public override void Init()
        {
            // Sync is raised around the base Init so the change filters in the setters do not skip
            // any writes.
            Sync = true;
            base.Init();

            // The LO mode latch is written directly, so both the hardware and the cached value
            // start in wide mode.
            SeqLOModeLatch.Set(0);
            m_SeqLOMode = 0;

            Sync = false;
        }

        /// <summary>
        /// Sets the hardware to properly implement the Basic Alignment sequence and updates the expected results 
        /// </summary>
        /// <remarks>
        /// The behavior of GenerateAlignmentSequence will change depending on the current mode (AlignmentSequence and BasicAlignmentSequence), which is set by the time this function is called. The return values will also change depending on state.
        /// </remarks>
        protected override void GenerateAlignmentSequence(uint sequence1, uint sequence2, uint sequence3, 
                                                  uint sequence4, int seqLength, int seqClkDiv, 
                                                  int seqLODiv, bool seqTrigSync, bool seqLODisable)
        {
            base.GenerateAlignmentSequence(sequence1, sequence2, sequence3, sequence4, seqLength, 
                        seqClkDiv, seqLODiv, seqTrigSync, seqLODisable);

            // SeqLOMode handling
            if (AlignmentSequence == AlignmentSequenceTypes.WideBandAlignmentSeq)
            {
                SeqLOMode = 0;
                // The LO frequency is set here, before the divider step, because the divider below
                // scales whichever base frequency is chosen.
                LOFrequencyInHz = T2_40MHz_UNDECIMATED_SAMPLE_CLOCK_RATE;
            }
            else
            {
                SeqLOMode = 1;
                LOFrequencyInHz = LOW_MODE_LO_FREQUENCY;
            }


            // Example: seqClkDiv 4 and seqLength 10 give 100e6 / (5 * 10) = 2 MHz spacing. A
            // length of 0 reports a spacing of 0 instead of dividing by zero.
            if (seqLength != 0)
                ToneSpacingInHz = T2_40MHz_UNDECIMATED_SAMPLE_CLOCK_RATE / ((seqClkDiv + 1) * seqLength);
            else
                ToneSpacingInHz = 0; //Out-of-range handling.

            // Divides the LO chosen above. Example: low mode with seqLODiv 3 gives 22.5e6 / 6 =
            // 3.75 MHz, and wide mode with seqLODiv 1 gives 100e6 / 2 = 50 MHz. A divider of 0
            // leaves the LO undivided.
            if (seqLODiv != 0)
                LOFrequencyInHz = LOFrequencyInHz / (2 * seqLODiv);

        }

        #endregion //Methods
    }
}
