/*
 * Implements a linear feedback shift register held in the low Length bits of an int. Next shifts
 * left, XORs in Mask and sets bit 0 when the top bit was set, so bit 0 records whether feedback
 * ran and Previous can undo the step. Synchronize drives the state from a bit pattern, rewinds it,
 * and checks the pattern through IsSyncrhonized.
 */
using System;
using System.Collections;

namespace HADS
{
    public class Lfsr
    {
        int m_seed;
        int m_length;
        int m_seedMask;

        public int Current
        {
            get { return m_seed; }
            set { m_seed = value; }
        }

        public bool CurrentBit
        {
            get { return (this.GetBit(0)); }
        }

        public int Length
        {
            get { return m_length; }
            set
            {
                m_length = value;
                // At 32 or more bits the mask is all ones, because C# uses only the low five bits
                // of a shift count, so 1 << 32 would give 1. Example: Length 4 gives 0xF.
                m_seedMask = Length >= 32 ? -1 : (1 << Length) - 1;
            }
        }

        public int Mask
        {
            get;
            set;
        }

        public int Next()
        {
            // If the bit at pos 'length-1' is 1, toggle the bits in the mask and push into current
            if (this.GetBit(Length - 1))
            {
                // Example with Length 4, Mask 0x3 and state 0x9: the top bit is set, 0x9 ^ 0x3 =
                // 0xA, shifting and ORing gives 0x15, and masking leaves 0x5.
                m_seed = (m_seed ^ this.Mask) << 1 | 0x1;
            }
            else
            {
                m_seed <<= 1;
            }
            m_seed &= m_seedMask;

            return m_seed;
        }

        public int Next(int N)
        {
            if (N < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (N == 0)
            {
                return this.Current;
            }

            // Process N-1 bit toggles first
            for (int i = 1; i < N; ++i)
            {
                this.Next();
            }

            // Perform final bit toggle and return
            return this.Next();
        }

        public bool NextBit()
        {
            this.Next();
            return this.GetBit(0);
        }

        public int Previous()
        {
            // Push the bit at pos 0 into the MSB and unmask
            if (this.GetBit(0))
            {
                // Shift, XOR and OR bind in that order, so this is ((state >> 1) ^ Mask) | top
                // bit; from 0x5 with the values above it gives back 0x9.
                m_seed = m_seed >> 1 ^ this.Mask | 0x1 << this.Length - 1;
            }
            else
            {
                m_seed >>= 1;
            }

            return m_seed;
        }

        public int Previous(int N)
        {
            if (N < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (N == 0)
            {
                return this.Current;
            }

            // Process N-1 bit toggles first
            for (int i = 1; i < N; ++i)
            {
                this.Previous();
            }

            // Perform final bit toggle and return
            return this.Previous();
        }

        public bool PreviousBit()
        {
            this.Previous();
            return this.GetBit(this.Length - 1);
        }

        public bool Synchronize(BitArray ba)
        {
            if (ba.Length < this.Length)
            {
                throw new ArgumentException(string.Format("Bit array must be greater than {0} in Length.", this.Length));
            }

            // Push current seed past the desired pattern
            for (int i = 0; i < this.Length; ++i)
            {
                if (ba[i])
                {
                    m_seed = (m_seed ^ this.Mask) << 1 | 0x1;
                }
                else
                {
                    m_seed <<= 1;
                }
                m_seed &= m_seedMask;
            }

            // Walks back over the Length steps just taken, leaving the state from which NextBit
            // reproduces the first Length bits of the pattern.
            this.Previous(this.Length);

            int restore = this.Current;
            bool ret = this.IsSyncrhonized(ba);
            // IsSyncrhonized advances the state, so the rewound start is put back; array bits
            // beyond Length are only checked, not used to set the state.
            this.Current = restore;

            return (ret);
        }

        public bool IsSyncrhonized(BitArray ba)
        {
            bool ret = false;

            foreach (bool bit in ba)
            {
                ret = (bit == this.NextBit());
                if (!ret)
                {
                    break;
                }
            }

            return (ret);
        }

        private bool GetBit(int pos)
        {
            int val = this.m_seed;
            if (pos > 0)
            {
                val >>= pos;
            }

            return (val & 0x1) == 1;
        }
    }
}
