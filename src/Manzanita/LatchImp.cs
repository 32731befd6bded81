/*
 * Three ILatch adapters give one Get/Set interface over different storage: a whole Latch, a
 * ManzanitaSplitField, or a start/width range of a ManzanitaRegister. Each call forwards directly
 * and returns the target's bool result unchanged. The methods are virtual so subclasses can
 * override them.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class LatchImp : ILatch
    {
        Latch m_latch;
        public LatchImp(Latch latch)
        {
            m_latch = latch;
        }

        public virtual bool Get(ref uint value)
        {
            return m_latch.Get(ref value);
        }

        public virtual bool Get(ref ulong value)
        {
            return m_latch.Get(ref value);
        }

        public virtual bool Set(uint value)
        {
            return m_latch.Set(value);
        }
    }

    public class SplitFieldImp : ILatch
    {
        ManzanitaSplitField m_splitLatch;
        public SplitFieldImp(ManzanitaSplitField latch)
        {
            m_splitLatch = latch;
        }

        public virtual bool Get(ref uint value)
        {
            return m_splitLatch.Get(ref value);
        }

        public virtual bool Get(ref ulong value)
        {
            return m_splitLatch.Get(ref value);
        }

        public virtual bool Set(uint value)
        {
            return m_splitLatch.Set(value);
        }
    }


    public class BufferImp : ILatch
    {
        ManzanitaRegister m_register;
        /// <summary>
        /// Start and width are fixed at construction and passed on every call, so one BufferImp
        /// always addresses the same range of its register.
        /// </summary>
        ushort m_start;
        ushort m_width;

        public BufferImp(ManzanitaRegister mreg, ushort start, ushort width)
        {
            m_register = mreg;
            m_start = start;
            m_width = width;
        }

        public virtual bool Get(ref uint value)
        {
            return m_register.Get(ref value, m_start, m_width);
        }

        public virtual bool Get(ref ulong value)
        {
            return m_register.Get(ref value, m_start, m_width);
        }

        /// <summary>
        /// Set accepts only a uint, while Get can also read into a ulong.
        /// </summary>
        public virtual bool Set(uint value)
        {
            return m_register.Set(value, m_start, m_width);
        }
    }

}
