/*
 * Carries the outcome of a signal-generator request: bytes written to arb memory, bytes still free
 * there, the IDs deleted, a map of current memory contents, and an error flag. Every field starts
 * at zero, null or false, and CopyFrom overwrites all five from another result.
 */
using System;
using System.Collections.Generic;

using Agilent.Physics.InstrObj;
using Agilent.Physics;

namespace HADS.SigGen
{
    public class SigGenBaseResult
    {

        private UInt64 m_BytesWrittenToArbMemory;
        private UInt64 m_FreeBytesInArbMemory;
        private string[] m_DeletedIDs;
        private Dictionary<string, UInt64> m_CurrentMemoryContent;
        private bool m_Error;

        public SigGenBaseResult()
        {
            m_BytesWrittenToArbMemory = 0;
            m_FreeBytesInArbMemory = 0;
            m_DeletedIDs = null;

            // Should be advertised as an output from ReadStatus
            m_CurrentMemoryContent = null;
            m_Error = false;
        }

        public UInt64 BytesWrittenToArbMemory
        {
            get { return m_BytesWrittenToArbMemory; }
            set { m_BytesWrittenToArbMemory = value; }
        }

        public UInt64 FreeBytesInArbMemory
        {
            get { return m_FreeBytesInArbMemory; }
            set { m_FreeBytesInArbMemory = value; }
        }

        public string[] DeletedIDs
        {
            get { return m_DeletedIDs; }
            set { m_DeletedIDs = value; }
        }

        public Dictionary<string, UInt64> CurrentMemoryContent
        {
            get { return m_CurrentMemoryContent; }
            set { m_CurrentMemoryContent = value; }
        }

        public bool Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        /// <summary>
        /// Copies references for DeletedIDs and CurrentMemoryContent, so both results then share
        /// one array and one dictionary, and a change to their contents shows in both. A null
        /// source throws NullReferenceException.
        /// </summary>
        public virtual void CopyFrom(SigGenBaseResult source)
        {
            m_BytesWrittenToArbMemory = source.BytesWrittenToArbMemory;
            m_FreeBytesInArbMemory = source.FreeBytesInArbMemory;
            m_DeletedIDs = source.DeletedIDs;
            m_CurrentMemoryContent = source.CurrentMemoryContent;
            m_Error = source.Error;
        }

    }
}
