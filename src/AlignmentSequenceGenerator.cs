using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// This class manages the alignment sequences of the ASG hardware.
	/// </summary>
	public class AlignmentSequenceGenerator : LogicalMeasHW
	{
		/// <summary>
		/// The alignment sequences.
		/// The order of this enum must match the order of the sequence parameters held by this class.
		/// </summary>
		public enum AlignmentSequenceTypes
		{
			///<summary> 22.5 MHz CW </summary>
			CW22pt5MHzSignal = 0,
			///<summary> Wide LC Alignment Sequence, used for obtaining calibration factors </summary>
			AifLCWideCombAlignmentSeq = 1,
			///<summary> Narrow LC Alignment Sequence, used for obtaining calibration factors </summary>
			AifLCNarrowCombAlignmentSeq = 2,
			///<summary> Wide 10M Xtal Alignment Sequence, used for obtaining calibration factors</summary>
			AifXtalWideCombAlignmentSeq = 3,
			///<summary> Narrow 10M Xtal Alignment Sequence, used for obtaining calibration factors</summary>
			AifXtalNarrowCombAlignmentSeq = 4,
			///<summary> Wide-Symetric 10M Xtal Alignment Sequence, used for obtaining calibration factors</summary>
			AifXtalWideSymmetryCombAlignmentSeq = 5,
			///<summary> Narrow-Symetric 10M Xtal Alignment Sequence, used for obtaining calibration factors</summary>
			AifXtalNarrowSymmetryCombAlignmentSeq = 6,
			///<summary> Default Alignment Sequence, used for obtaining all other correction data</summary>
			DefaultAlignmentSeq = 7,
			///<summary> Default-Now Alignment Sequence, used for obtaining all other correction data </summary>
			DifAlignmentSeq = 8,
			///<summary> Dense-Default-Now Alignment Sequence</summary>
			DenseDifAlignmentSeq = 9,
			///<summary> This sequence is a short caL sweep plus a short assortment of lines centered at Fc </summary>
			WideBandAlignmentSeq = 10,
		};
		
		/// <summary>
		/// Contains details of an ASG sequence
		/// </summary>
		public struct AlignmentSequenceStruct
		{
			/// <summary>
			/// Sequence 1 tweek code, bit pattern
			/// </summary>
			public UInt32 Sequence1;
			/// <summary>
			/// Sequence 2 tweek code, bit pattern
			/// </summary>
			public UInt32 Sequence2;
			/// <summary>
			/// Sequence 3 tweek code, bit pattern
			/// </summary>
			public UInt32 Sequence3;
			/// <summary>
			/// Sequence 4 tweek code, bit pattern
			/// </summary>
			public UInt32 Sequence4;
			/// <summary>
			/// Sequence length
			/// </summary>
			public int SeqLength;
			/// <summary>
			/// Sequence clock divider
			/// </summary>
			public int SeqClkDiv;
			/// <summary>
			/// Sequence LO divider
			/// </summary>
			public int SeqLODiv;
			/// <summary>
			/// Sequence trigger synchronization
			/// </summary>
			public bool SeqTrigSync;
			/// <summary>
			/// Sequence LO disable
			/// </summary>
			public bool SeqLODisable;
		};
		
		/// <summary>
		/// Latch for sequence 1
		/// </summary>
		public Latch Sequence1Latch;
		/// <summary>
		/// Latch for sequence 2
		/// </summary>
		public Latch Sequence2Latch;
		/// <summary>
		/// Latch for sequence 3
		/// </summary>
		public Latch Sequence3Latch;
		/// <summary>
		/// Latch for sequence 4
		/// </summary>
		public Latch Sequence4Latch;
		/// <summary>
		/// Latch for sequence length
		/// </summary>
		public Latch SeqLengthLatch;
		/// <summary>
		/// Latch for enabling sequence
		/// </summary>
		public Latch SeqEnLatch;
		/// <summary>
		/// Latch for sequence trigger synchronization
		/// </summary>
		public Latch SeqTrigSyncLatch;
		/// <summary>
		/// Latch for sequence clock divider
		/// </summary>
		public Latch SeqClkDivLatch;
		/// <summary>
		/// Latch for sequence LO divider
		/// </summary>
		public Latch SeqLODivLatch;
		/// <summary>
		/// Latch for sequence LO disable
		/// </summary>
		public Latch SeqLODisableLatch;
		/// <summary>
		/// Contains on-instrument alignment sequence type
		/// </summary>
		private AlignmentSequenceTypes m_AlignmentSequence;
		/// <summary>
		/// Parameters matching the order for the alignment sequence enum
		/// </summary>
		private AlignmentSequenceStruct[] m_SequenceParamsForEnum;
		/// <summary>
		/// Contains whether the current alignment sequence is enabled
		/// </summary>
		private bool m_EnableAlignmentSequence;
		/// <summary>
		/// Contains current tone spacing (Hz)
		/// </summary>
		private double m_ToneSpacingInHz;
		/// <summary>
		/// Contains current local oscillator frequency (Hz)
		/// </summary>
		private double m_LOFrequencyInHz;
		/// <summary>
		/// Comb switch settling time in millisecs
		/// </summary>
		private uint m_CombSwitchSettlingTimeInMilliSecs;
		/// <summary>
		/// Contains current Sequence1
		/// </summary>
		uint m_Sequence1;
		/// <summary>
		/// Contains current Sequence2
		/// </summary>
		uint m_Sequence2;
		/// <summary>
		/// Contains current Sequence3
		/// </summary>
		uint m_Sequence3;
		/// <summary>
		/// Contains current Sequence4
		/// </summary>
		uint m_Sequence4;
		/// <summary>
		/// Contains current sequence length
		/// </summary>
		int m_SeqLength;
		/// <summary>
		/// Contains current sequence clock divider
		/// </summary>
		int m_SeqClkDiv;
		/// <summary>
		/// Contains current sequence LO divider
		/// </summary>
		int m_SeqLODiv;
		/// <summary>
		/// Contains whether the current sequence is trigger synchronized
		/// </summary>
		bool m_SeqTrigSync;
		/// <summary>
		/// Contains whether the current sequence has the LO disabled
		/// </summary>
		bool m_SeqLODisable;
		
		/// <summary>
		/// SequenceParamsForEnum
		/// </summary>
		protected AlignmentSequenceGenerator.AlignmentSequenceStruct[] SequenceParamsForEnum
		{
			get
			{
				return m_SequenceParamsForEnum;
			}
		}

		/// <summary>
		/// Constructor that sets up default sequences
		/// </summary>
		public AlignmentSequenceGenerator()
		{
			// The array is sized from the enum count, and each block stores at the index equal to
			// its enum value. A new enum member without a matching block here gets an all-zero
			// entry.
			m_SequenceParamsForEnum = new AlignmentSequenceStruct[Enum.GetValues(typeof(AlignmentSequenceTypes)).Length];
			// Index 0 relies on CW22pt5MHzSignal having the value 0.
			int index = 0;
			
			// CW 22.5MHz.
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			// A length of 0 makes the tone spacing 0, which fits a single CW tone rather than a
			// comb.
			m_SequenceParamsForEnum[index].SeqLength = 0;
			m_SequenceParamsForEnum[index].SeqClkDiv = 0;  // divider = 1
			m_SequenceParamsForEnum[index].SeqLODiv = 2;
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Wide LC Comb.
			index = (int)AlignmentSequenceTypes.AifLCWideCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 20;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Narrow LC Comb.
			index = (int)AlignmentSequenceTypes.AifLCNarrowCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 64;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;
			
			// Wide 10M Xtal Comb.
			index = (int)AlignmentSequenceTypes.AifXtalWideCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 233;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;
			
			// Narrow 10M Xtal Comb.
			index = (int)AlignmentSequenceTypes.AifXtalNarrowCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 1866;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Wide 10M Xtal Symmetry Comb.
			index = (int)AlignmentSequenceTypes.AifXtalWideSymmetryCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 29;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Narrow 10M Xtal Comb-Symmetric.
			index = (int)AlignmentSequenceTypes.AifXtalNarrowSymmetryCombAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 202;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = false;
			m_SequenceParamsForEnum[index].SeqLODisable = false;


			// Default Align Sequence
			index = (int)AlignmentSequenceTypes.DefaultAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 0;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	// Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = true;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Default-Now Align Sequence
			index = (int)AlignmentSequenceTypes.DifAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0xF7C787FF;
			m_SequenceParamsForEnum[index].Sequence2 = 0x83C2A8F0;
			m_SequenceParamsForEnum[index].Sequence3 = 0x00000000;
			m_SequenceParamsForEnum[index].Sequence4 = 0x00000000;
			m_SequenceParamsForEnum[index].SeqLength = 64;
			m_SequenceParamsForEnum[index].SeqClkDiv = 1;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	 // Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = true;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

			// Dense Default Align Sequence
			index = (int)AlignmentSequenceTypes.DenseDifAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0x3E000F07;
			m_SequenceParamsForEnum[index].Sequence2 = 0x21E3FF0E;
			m_SequenceParamsForEnum[index].Sequence3 = 0x3FF03C3C;
			m_SequenceParamsForEnum[index].Sequence4 = 0xC0001FFC;
			m_SequenceParamsForEnum[index].SeqLength = 128;
			m_SequenceParamsForEnum[index].SeqClkDiv = 1;
			m_SequenceParamsForEnum[index].SeqLODiv = 2;	 // Same clock as in the previous sequence.
			m_SequenceParamsForEnum[index].SeqTrigSync = true;
			m_SequenceParamsForEnum[index].SeqLODisable = false;

#region WideBand Alignment Sequence
// Wide Band Alignment Sequence:
// The Sequence is made up of a short comb step sweep and an assortment of lines centered at Fc.
			index = (int)AlignmentSequenceTypes.WideBandAlignmentSeq;
			m_SequenceParamsForEnum[index].Sequence1 = 0x939264C7;
			m_SequenceParamsForEnum[index].Sequence2 = 0x36B2D243;
			m_SequenceParamsForEnum[index].Sequence3 = 0xF2D39263;
			m_SequenceParamsForEnum[index].Sequence4 = 0x0F0DB1CC;
			m_SequenceParamsForEnum[index].SeqLength = 128;
			// With divider 1 and length 128, the spacing is clock / 128. Because the LO divider is
			// 0, the computed LO is the full clock, even though the LO itself is disabled.
			m_SequenceParamsForEnum[index].SeqClkDiv = 0;  // This is the clock divisor; note value of 0 means divider = 1
			m_SequenceParamsForEnum[index].SeqLODiv = 0;  // ASG puts LO output to Fc with Divisor =0.
			m_SequenceParamsForEnum[index].SeqTrigSync = true;  //  enable Trigger SYNC
			m_SequenceParamsForEnum[index].SeqLODisable = true;	// Disable LO, which is what we want in this wideband seq.
#endregion WideBand Alignment Sequence
		}
		/// <summary>
		/// Get or set the current alignment sequence (enumeration)
		/// </summary>
		public virtual AlignmentSequenceTypes AlignmentSequence
		{
			get
			{
				return m_AlignmentSequence;
			}
			set
			{
				int index = (int)value;
				// Values past the table are silently ignored. A negative cast value passes this
				// check and makes the array access throw.
				if (index < m_SequenceParamsForEnum.Length)
				{
					// An unchanged sequence is not rewritten unless Sync forces it. Init depends
					// on this, because the default m_AlignmentSequence already equals
					// CW22pt5MHzSignal.
					if (m_AlignmentSequence != value || this.Sync)
					{
						this.GenerateAlignmentSequence(m_SequenceParamsForEnum[index].Sequence1,
													   m_SequenceParamsForEnum[index].Sequence2,
													   m_SequenceParamsForEnum[index].Sequence3,
													   m_SequenceParamsForEnum[index].Sequence4,
													   m_SequenceParamsForEnum[index].SeqLength,
													   m_SequenceParamsForEnum[index].SeqClkDiv,
													   m_SequenceParamsForEnum[index].SeqLODiv,
													   m_SequenceParamsForEnum[index].SeqTrigSync,
													   m_SequenceParamsForEnum[index].SeqLODisable);
						m_AlignmentSequence = value;
						// Settling time is queued only when the sequence was actually rewritten.
						HadsHardwareSettling.Instance.QueueSettlingTimemSec(m_CombSwitchSettlingTimeInMilliSecs);
					}
				}
			}
		}

		/// <summary>
		/// Get or set the ASG alignment sequence; associated with hardware latch
		/// </summary>
		public virtual bool EnableAlignmentSequence 
		{
			get 
			{
				// The hardware is read only when ReadLatchValue is set and the latch is bound;
				// otherwise the cached value is returned. Any nonzero latch value counts as
				// enabled.
				if (this.ReadLatchValue && this.SeqEnLatch != null && this.SeqEnLatch.Bound) 
				{
					int value = 0;
					this.SeqEnLatch.Get(ref value);
					if (value == 0)
						m_EnableAlignmentSequence = false;
					else
						m_EnableAlignmentSequence = true;
				}
				return m_EnableAlignmentSequence;
			}
			set
			{
				// If the latch is unbound, the set is dropped and the cached value is left
				// unchanged as well.
				if (this.SeqEnLatch != null && this.SeqEnLatch.Bound)
				{
					if (m_EnableAlignmentSequence != value || this.Sync)
					{
						if (value == true)
							this.SeqEnLatch.Set(1);
						else
							this.SeqEnLatch.Set(0);
						m_EnableAlignmentSequence = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set the local oscillator frequency (Hz), calculated from the alignment sequence
		/// </summary>
		public virtual double LOFrequencyInHz 
		{
			get
			{
				return m_LOFrequencyInHz;
			}
			set
			{
				m_LOFrequencyInHz = value;
			}
		}

		/// <summary>
		/// Get or set the current tone spacing (Hz), calculated from the alignment sequence
		/// </summary>
		public double ToneSpacingInHz 
		{
			get
			{
				return m_ToneSpacingInHz;
			}
			set
			{
				m_ToneSpacingInHz = value;
			}
		}

		/// <summary>
		/// Get or set the comb switch settling time
		/// </summary>
		public UInt32 CombSwitchSettlingTimeInMilliSecs 
		{
			get
			{
				return m_CombSwitchSettlingTimeInMilliSecs;
			}
			set
			{
				m_CombSwitchSettlingTimeInMilliSecs = value;
			}
		}

		// Get or set Sequence1
		public UInt32 Sequence1 
		{
			get 
			{
				if (this.ReadLatchValue && this.Sequence1Latch != null && this.Sequence1Latch.Bound) 
				{
					UInt32 value = 0;
					this.Sequence1Latch.Get(ref value);
					m_Sequence1 = value;
				}
				return m_Sequence1;
			}

			set 
			{
				if (this.Sequence1Latch != null && this.Sequence1Latch.Bound)
				{
					// The same write-through rule applies to every latch property. An unbound
					// latch ignores the set, and an equal value is skipped unless Sync is true.
					if (m_Sequence1 != value || this.Sync)
					{
						this.Sequence1Latch.Set(value);
						m_Sequence1 = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set Sequence2
		/// </summary>
		public UInt32 Sequence2 
		{
			get 
			{
				if (this.ReadLatchValue && this.Sequence2Latch != null && this.Sequence2Latch.Bound) 
				{
					UInt32 value = 0;
					this.Sequence2Latch.Get(ref value);
					m_Sequence2 = value;
				}
				return m_Sequence2;
			}

			set 
			{
				if (this.Sequence2Latch != null && this.Sequence2Latch.Bound)
				{
					if (m_Sequence2 != value || this.Sync)
					{
						this.Sequence2Latch.Set(value);
						m_Sequence2 = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set Sequence3
		/// </summary>
		public UInt32 Sequence3 
		{
			get 
			{
				if (this.ReadLatchValue && this.Sequence3Latch != null && this.Sequence3Latch.Bound) 
				{
					UInt32 value = 0;
					this.Sequence3Latch.Get(ref value);
					m_Sequence3 = value;
				}
				return m_Sequence3;
			}

			set 
			{
				if (this.Sequence3Latch != null && this.Sequence3Latch.Bound)
				{
					if (m_Sequence3 != value || this.Sync)
					{
						this.Sequence3Latch.Set(value);
						m_Sequence3 = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set Sequence4
		/// </summary>
		public UInt32 Sequence4 
		{
			get 
			{
				if (this.ReadLatchValue && this.Sequence4Latch != null && this.Sequence4Latch.Bound) 
				{
					UInt32 value = 0;
					this.Sequence4Latch.Get(ref value);
					m_Sequence4 = value;
				}
				return m_Sequence4;
			}

			set 
			{
				if (this.Sequence4Latch != null && this.Sequence4Latch.Bound)
				{
					if (m_Sequence4 != value || this.Sync)
					{
						this.Sequence4Latch.Set(value);
						m_Sequence4 = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set SeqLength
		/// </summary>
		public int SeqLength 
		{
			get 
			{
				if (this.ReadLatchValue && this.SeqLengthLatch != null && this.SeqLengthLatch.Bound) 
				{
					int value = 0;
					this.SeqLengthLatch.Get(ref value);
					m_SeqLength = value;
				}
				return m_SeqLength;
			}

			set 
			{
				if (this.SeqLengthLatch != null && this.SeqLengthLatch.Bound)
				{
					// The compare happens before clamping. A value above 128 therefore never
					// equals the cached 128, so the latch is rewritten on every set.
					if (m_SeqLength != value || this.Sync)
					{
						// The hardware length is kept within 0..128.
						if (value <= 0) {
							value = 0;
						}
						if (value > 128) {
							value = 128;
						}
						this.SeqLengthLatch.Set(value);
						m_SeqLength = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set SeqClkDiv
		/// </summary>
		public int SeqClkDiv 
		{
			get 
			{
				if (this.ReadLatchValue && this.SeqClkDivLatch != null && this.SeqClkDivLatch.Bound) 
				{
					int value = 0;
					this.SeqClkDivLatch.Get(ref value);
					m_SeqClkDiv = value;
				}
				return m_SeqClkDiv;
			}

			set 
			{
				if (this.SeqClkDivLatch != null && this.SeqClkDivLatch.Bound)
				{
					if (m_SeqClkDiv != value || this.Sync)
					{
						this.SeqClkDivLatch.Set(value);
						m_SeqClkDiv = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set the SeqLODiv
		/// </summary>
		public int SeqLODiv 
		{
			get 
			{
				if (this.ReadLatchValue && this.SeqLODivLatch != null && this.SeqLODivLatch.Bound) 
				{
					int value = 0;
					this.SeqLODivLatch.Get(ref value);
					m_SeqLODiv = value;
				}
				return m_SeqLODiv;
			}

			set 
			{
				if (this.SeqLODivLatch != null && this.SeqLODivLatch.Bound)
				{
					if (m_SeqLODiv != value || this.Sync)
					{
						this.SeqLODivLatch.Set(value);
						m_SeqLODiv = value;
					}
				}
			}
		}

		/// <summary>
		/// Get or set SeqTrigSync
		/// </summary>
		public bool SeqTrigSync 
		{
			get 
			{
				if (this.ReadLatchValue && this.SeqTrigSyncLatch != null && this.SeqTrigSyncLatch.Bound) 
				{
					int value = 0;
					this.SeqTrigSyncLatch.Get(ref value);
					// Only exactly 1 reads as true; any other nonzero value reads as false.
					// EnableAlignmentSequence differs, treating any nonzero value as true.
					m_SeqTrigSync = ((value == 1) ? true : false);
				}
				return m_SeqTrigSync;
			}

			set 
			{
				if (this.SeqTrigSyncLatch != null && this.SeqTrigSyncLatch.Bound)
				{
					if (m_SeqTrigSync != value || this.Sync)
					{
						this.SeqTrigSyncLatch.Set(value == true ? 1 : 0);
						m_SeqTrigSync = value;
					}
				}
			}
		}
		/// <summary>
		/// Get or set SeqLODisable
		/// </summary>
		public bool SeqLODisable 
		{
			get 
			{
				if (this.ReadLatchValue && this.SeqLODisableLatch != null && this.SeqLODisableLatch.Bound) 
				{
					int value = 0;
					this.SeqLODisableLatch.Get(ref value);
					m_SeqLODisable = ((value == 1) ? true : false);
				}
				return m_SeqLODisable;
			}

			set 
			{
				if (this.SeqLODisableLatch != null && this.SeqLODisableLatch.Bound)
				{
					if (m_SeqLODisable != value || this.Sync)
					{
						this.SeqLODisableLatch.Set(value == true ? 1 : 0);
						m_SeqLODisable = value;
					}
				}
			}
		}

		/// <summary>
		/// Binds this to the given HardwareManager object
		/// </summary>
		/// <param name="hardwareManager">The HardwareManager to be used by this LogicalHW object</param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Every latch field must be assigned before Bind; a null latch throws here.
			Sequence1Latch.Bind(hardwareManager);
			Sequence2Latch.Bind(hardwareManager);
			Sequence3Latch.Bind(hardwareManager);
			Sequence4Latch.Bind(hardwareManager);
			SeqLengthLatch.Bind(hardwareManager);
			SeqEnLatch.Bind(hardwareManager);
			SeqTrigSyncLatch.Bind(hardwareManager);
			SeqClkDivLatch.Bind(hardwareManager);
			SeqLODivLatch.Bind(hardwareManager);
			SeqLODisableLatch.Bind(hardwareManager);

			// Each Bind call adds another ItemChanged subscription. A missing cal file, or one
			// that is not a BasicCalFile, leaves the dividers at the constructor defaults.
			object calFileSeqSelected = AlignDataFactory.Instance.GetCalFile("AsgClockDivider");
			BasicCalFile basicCalFileSeqSelected = calFileSeqSelected as BasicCalFile;
			if (basicCalFileSeqSelected != null)
			{
				basicCalFileSeqSelected.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AsgClockDividerRowChanged);
			}
		}
		/// <summary>
		/// Initializes the alignment sequence
		/// </summary>
		public override void Init() 
		{
			// Sync forces every latch write, so the power-on state reaches the hardware even when
			// the cached values already match. Sync must be cleared afterwards, or later unchanged
			// sets will keep rewriting the hardware.
			this.Sync = true;
			AlignmentSequence = AlignmentSequenceTypes.CW22pt5MHzSignal;
			EnableAlignmentSequence = false;
			this.Sync = false;
		}

		/// <summary>
		/// Generates an alignment sequence using the given codes and lengths.
		/// Careful thought must be given before changing the alignment sequence as it may have
		/// some affect on other functions; hence, this is protected.
		/// </summary>
		/// <param name="sequence1">Sequence1</param>
		/// <param name="sequence2">Sequence2</param>
		/// <param name="sequence3">Sequence3</param>
		/// <param name="sequence4">Sequence4</param>
		/// <param name="seqLength">SeqLength</param>
		/// <param name="seqClkDiv">SeqClkDiv</param>
		/// <param name="seqLODiv">SeqLODiv</param>
		/// <param name="seqTrigSync">SeqTrigSync</param>
		/// <param name="seqLODisable">SeqLODisable</param>
		protected virtual void GenerateAlignmentSequence(UInt32 sequence1, UInt32 sequence2,
														 UInt32 sequence3, UInt32 sequence4,
														 int seqLength,
														 int seqClkDiv, int seqLODiv,
														 bool seqTrigSync, bool seqLODisable) 
		{
			// Each setter writes its latch only if that latch is bound and the value differs from
			// the cache, or if Sync is true. The derived frequencies below are computed from the
			// arguments, not from the values actually written. Those can differ, because SeqLength
			// clamps its value and unbound latches write nothing.
			Sequence1 = sequence1;
			Sequence2 = sequence2;
			Sequence3 = sequence3;
			Sequence4 = sequence4;
			SeqLength = seqLength;
			SeqClkDiv = seqClkDiv;
			SeqLODiv = seqLODiv;
			SeqTrigSync = seqTrigSync;
			SeqLODisable = seqLODisable;

			// A divider field of 0 means divide by 1, hence seqClkDiv + 1. For example, Wide LC
			// Comb (divider 20, length 64) gives spacing = clock / (21 * 64) = clock / 1344. A
			// zero length, as in the CW preset, yields 0 Hz instead of a division by zero.
			if (seqLength != 0) {
				m_ToneSpacingInHz = (SigAcq.ToronadoDigitalIf.UndecimatedSampleClockRate / ((double)((seqClkDiv + 1) * seqLength)));
			} else {
				m_ToneSpacingInHz = 0.0;
			}
			// A LO divider of 0 leaves the LO at the full sample clock. Otherwise the LO is clock
			// / (2 * div), so a divider of 2 gives clock / 4.
			m_LOFrequencyInHz = SigAcq.ToronadoDigitalIf.UndecimatedSampleClockRate;
			if (seqLODiv != 0) {
				m_LOFrequencyInHz = SigAcq.ToronadoDigitalIf.UndecimatedSampleClockRate / (double)(2 * seqLODiv);
			}
		}

		/// <summary>
		/// Event when ASG clock divider calfile changes, and thus change in tone spacing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void AsgClockDividerRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Row 0 of the AsgClockDivider cal file holds the spot-sequence divider, not a comb
			// divider. It must never overwrite the comb entries.
			if (index < 1) { // Do not process changes to SPOT SEQUENCE CLOCK DIVIDER for comb sequence use if it happens to coincide.
				return;
			}

			int asgClockDivider = (int)e.Value;
			// Only the stored table entry changes. The hardware keeps its current divider until
			// AlignmentSequence is set to a different value, or set while Sync is true.
			// ToneSpacingInHz also stays stale until then. Rows above 6 are ignored.
			switch (index)
			{
				case 1:	// Wide LC Comb.Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifLCWideCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
				case 2: // Narrow LC Comb. Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifLCNarrowCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
				case 3: // Wide Xtal Comb. Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifXtalWideCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
				case 4: // Narrow Xtal Comb. Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifXtalNarrowCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
				case 5: // Wide Symmetry Xtal Comb. Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifXtalWideSymmetryCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
				case 6: // Narrow Symmetry Xtal Comb Clock Divider
					m_SequenceParamsForEnum[(int)AlignmentSequenceTypes.AifXtalNarrowSymmetryCombAlignmentSeq].SeqClkDiv = asgClockDivider;  
					break;
			}
		}
	}
}
