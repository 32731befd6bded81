/*
 * Holds a cloneable start/stop/priority record and a latch that remembers the last value it passed
 * on. SclLatch compares each unsigned write with one shared 64-bit shadow and calls the base Set
 * only when the value changed, returning true for a skipped repeat.
 */
using System;


namespace HADS
{
     public class AttenuatorBreakInfo : ICloneable
   {

        public double Start;
        public double Stop;
        public int Priority;

        public enum ABInfoData
        {
            StartField,
            StopField,
            PriorityField,

            /// <summary>
            /// Its value is 3, since it follows the three field entries.
            /// </summary>
            ElementCount// Number of elements in the structure
        }


        public object Clone ()
        {
            // A shallow copy is complete here because every field is a value type.
            return MemberwiseClone();
        }
        
   }

    public class SclLatch : Latch 
    {
        private UInt64 m_shadow;

        public SclLatch() : base()
        {
            // This starts above any Byte, UInt16 or UInt32 value, so the first such write always
            // reaches the base, while a first UInt64 write of MaxValue is skipped.
            m_shadow = UInt64.MaxValue;
        }
        
        public override bool Set(Byte value) 
        {
            bool returnValue = true;

            if(value != m_shadow)
            {
                m_shadow = value;
                returnValue = base.Set(value);
            }
            return returnValue;

        }

        public override bool Set(UInt16 value) 
        {
            bool returnValue = true;

            if(value != m_shadow)
            {
                m_shadow = value;
                returnValue = base.Set(value);
            }
            return returnValue;

        }

        public override bool Set(UInt32 value) 
        {
            bool returnValue = true;

            if(value != m_shadow)
            {
                m_shadow = value;
                returnValue = base.Set(value);
            }
            return returnValue;

        }
        public override bool Set(Int32 value) 
        {
            bool returnValue = true;
            if(value<0)
            {
                // Negative input throws before the shadow is touched.
                throw new Exception(Name + " SclLatch can not take negative number");
            }
            m_shadow = (UInt64)value;
            returnValue = base.Set(value);
            return returnValue;
        }

        public override bool Set(UInt64 value)
        {
            bool returnValue = true;

            if (value != m_shadow)
            {
                m_shadow = value;
                returnValue = base.Set(value);
            }
            return returnValue;
        }
    }
}
