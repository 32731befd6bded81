/*
 * Manages the arbitrary-waveform memory of the first source channel and keeps a catalogue of named
 * waveforms and sequences stored in it. Bind fetches the source API wrapper and Init takes the Arb
 * from channel 0; every memory method uses that Arb, so both calls must come before any other
 * member is used. Space queries pack memory when the free space is fragmented, and the
 * segment-creation methods build on those queries. LoadCwData generates a one-period I/Q table for
 * a modulation type and writes it into freshly cleared block RAM. Waveform and sequence IDs share
 * one namespace across two dictionaries, and DRAM segments are released as waveform entries are
 * replaced or deleted.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.Manager.HardwareManager;
using Agilent.Physics.Logging;

using Agilent.SAPhysics;

using Agilent.CommonBaseband.HWControl;
using Agilent.Common.MemoryManager;


namespace HADS.SigGen
{
    /// <summary>
    /// Works as a logical hardware item that the hardware manager binds and initialises;
    /// ValidHardware reports whether Init found the source wrapper.
    /// </summary>
    public class SigGenFeldsparArbManager : LogicalMeasHW
    {
        /// <summary>
        /// Set only by Init: false when Bind found no source wrapper, true otherwise.
        /// </summary>
        private bool m_ValidHardware = false;
        private SourceApiWrapper m_SourceApi;
        /// <summary>
        /// Assigned only when Init succeeds, so the memory members expect a successful Init before
        /// they are called.
        /// </summary>
        private Arb m_Arb;

        /// <summary>
        /// Number of I/Q sample pairs in each generated table; the QAM table holds one constant
        /// pair, while AM, FM and PM each cover one cosine period.
        /// </summary>
        private const UInt32 sm_QamModulationSamples = 0x1;
        private const UInt32 sm_AmModulationSamples = 1000;
        private const UInt32 sm_FmModulationSamples = 1000;
        private const UInt32 sm_PmModulationSamples = 1000;

        /// <summary>
        /// Keyed by ID. Register keeps an ID out of both dictionaries at once, so together they act
        /// as a single name space.
        /// </summary>
        Dictionary<string, SigGenArbWaveform> m_ArbWaveformManager;
        Dictionary<string, SigGenSequence> m_SequenceManager;
     
        public SigGenFeldsparArbManager()
            : base()
        {
            m_ArbWaveformManager = new Dictionary<string, SigGenArbWaveform>();
            m_SequenceManager = new Dictionary<string, SigGenSequence>();
        }

        public virtual bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

        /// <summary>
        /// Multiplies the DRAM segment list's free space by 8 to report it in bytes.
        /// </summary>
        public UInt64 FreeBytesInDram
        {
            get
            {
                return (UInt64)m_Arb.DramSegmentList.FreeSpace * 8;  
            }
        }

        /// <summary>
        /// Uses the same free space times 8 conversion as FreeBytesInDram, applied to block RAM.
        /// </summary>
        public UInt64 FreeBytesInBlockRam
        {
            get
            {
                return (UInt64)m_Arb.BlockRamSegmentList.FreeSpace * 8;  
            }
        }

        public UInt32 QamModulationSamples
        {
            get
            {
                return sm_QamModulationSamples;
            }
        }

        public UInt32 AmModulationSamples
        {
            get
            {
                return sm_AmModulationSamples;
            }
        }

        public UInt32 FmModulationSamples
        {
            get
            {
                return sm_FmModulationSamples;
            }
        }

        public UInt32 PmModulationSamples
        {
            get
            {
                return sm_PmModulationSamples;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
        }

        /// <summary>
        /// Uses only channel 0 of the source API; without a wrapper from Bind, the hardware is
        /// marked invalid and m_Arb stays unset.
        /// </summary>
        public override void Init()
        {
            if (m_SourceApi == null)
            {
                m_ValidHardware = false;
                return;
            }

            m_ValidHardware = true;
            m_Arb = m_SourceApi.SourceApi.Channels[0].Arb;
        }

        /// <summary>
        /// Returns whether a contiguous block of numberOfSamples fits in block RAM; the check may
        /// pack block RAM as a side effect. Both sides are compared as 32-bit values.
        /// </summary>
        public bool QueryFreeBlockRamSpace(UInt64 numberOfSamples)
        {
            bool isSpaceAvailable = true;

            // A total free space smaller than the request cannot be fixed by packing, so the
            // method fails at once.
            if ((UInt32)numberOfSamples > (UInt32)m_Arb.BlockRamSegmentList.FreeSpace)
            {
                isSpaceAvailable = false;
            }
            else
            {
                // There is enough free space in total but no single free block is large enough, so
                // the memory is packed to merge the gaps and the largest block is checked again.
                // For example, 100 free samples split into blocks of 60 and 40 cannot hold 80
                // samples until packing joins them into one block.
                if ((UInt32)numberOfSamples > (UInt32)m_Arb.BlockRamSegmentList.MaxFreeBlock)
                {
                    m_Arb.PackBlockRam();

                    if ((UInt32)numberOfSamples > (UInt32)m_Arb.BlockRamSegmentList.MaxFreeBlock)
                    {
                        isSpaceAvailable = false;
                    }
                }
            }

            return isSpaceAvailable;
        }

        /// <summary>
        /// Works the same way as QueryFreeBlockRamSpace but on DRAM, packing DRAM when the largest
        /// free block is too small.
        /// </summary>
        public bool QueryFreeDramSpace(UInt64 numberOfSamples)
        {
            bool isSpaceAvailable = true;

            if ((UInt32)numberOfSamples > (UInt32)m_Arb.DramSegmentList.FreeSpace)
            {
                isSpaceAvailable = false;
            }
            else
            {
                if ((UInt32)numberOfSamples > (UInt32)m_Arb.DramSegmentList.MaxFreeBlock)
                {
                    m_Arb.PackDram();

                    if ((UInt32)numberOfSamples > (UInt32)m_Arb.DramSegmentList.MaxFreeBlock)
                    {
                        isSpaceAvailable = false;
                    }
                }
            }

            return isSpaceAvailable;
        }

        /// <summary>
        /// Leaves memorySegment untouched and returns false when the space query fails; otherwise
        /// it replaces memorySegment with a new segment added to the block RAM list.
        /// </summary>
        public bool CreateBlockRamMemorySegment(ref MemorySegment memorySegment, UInt64 numberOfSamples, ArbDataFormat dataFormat, bool raw)
        {
            bool isSegmentCreated = true;

            if (!QueryFreeBlockRamSpace(numberOfSamples))
            {
                isSegmentCreated = false;
            }
            else
            {
                memorySegment = new MemorySegment((UInt32)numberOfSamples, dataFormat, raw);
                m_Arb.BlockRamSegmentList.Add(memorySegment);
            }

            return isSegmentCreated;
        }

        /// <summary>
        /// Works the same way as the block RAM version, adding the new segment to the DRAM list.
        /// </summary>
        public bool CreateDramMemorySegment(ref MemorySegment memorySegment, UInt64 numberOfSamples, ArbDataFormat dataFormat, bool raw)
        {
            bool isSegmentCreated = true;

            if (!QueryFreeDramSpace(numberOfSamples))
            {
                isSegmentCreated = false;
            }
            else
            {
                memorySegment = new MemorySegment((UInt32)numberOfSamples, dataFormat, raw);
                m_Arb.DramSegmentList.Add(memorySegment);
            }

            return isSegmentCreated;
        }

        /// <summary>
        /// Writes arbData into the segment starting at sampleOffset, which is narrowed to int.
        /// </summary>
        public void SetArbMemory(MemorySegment memorySegment, UInt64 sampleOffset, ArraySegment<int> arbData)
        {        
            m_Arb.SetMemory(memorySegment, (int)sampleOffset, arbData);
        }

        public void ClearBlockRam()
        {
            m_Arb.BlockRamSegmentList.Clear();
        }

        public void ClearDram()
        {
            m_Arb.DramSegmentList.Clear();
        }

        /// <summary>
        /// Clears all block RAM, then creates a raw LRAWMARK segment sized for the generated table
        /// and fills it from offset 0. The table holds two ints per sample, so the sample count is
        /// Count / 2; for AM that is 2000 ints and 1000 samples.
        /// </summary>
        public void LoadCwData(CRFSModulationType modulationType, double modulationDepth, ref MemorySegment memorySegment)
        {
            ArraySegmentEx<int> waveformData = GenerateWaveformData(modulationType, modulationDepth);

            ClearBlockRam();
            CreateBlockRamMemorySegment(ref memorySegment, (UInt64)waveformData.Count / 2, ArbDataFormat.LRAWMARK, true);
            // Wraps the pooled table's inner array with its lower bound and count, so the Arb
            // reads only the table's own range.
            SetArbMemory(memorySegment, 0, new ArraySegment<int>(waveformData.InnerArray(), waveformData.InnerLowerBound, waveformData.Count));
        }

        public ArraySegmentEx<int> GenerateWaveformData(CRFSModulationType modulationType, double modulationDepth)
        {
            ArraySegmentEx<int> waveform = null;

            switch (modulationType)
            {
                case CRFSModulationType.CRFSModulationType_QAM:
                    waveform = MemoryManager.GetSegmentInt((int)sm_QamModulationSamples * 2);
                    for (int i = 0; i < sm_QamModulationSamples; i++)
                    {
                        // For QAM there is one pair, I = full scale and Q = 0, which gives a
                        // constant carrier.
                        waveform[i * 2] = ConvertToMoonstoneSample(1);
                        waveform[i * 2 + 1] = ConvertToMoonstoneSample(0);
                    }
                    break;
                case CRFSModulationType.CRFSModulationType_AM:
                    waveform = MemoryManager.GetSegmentInt((int)sm_AmModulationSamples * 2);
                    double A = modulationDepth / 100;
                    double vmin = (1 - A) / (1 + A);
                    double vmid = (1 + vmin) / 2;
                    double vamp = (1 - vmin) / 2;
                    for (int i = 0; i < sm_AmModulationSamples; i++)
                    {
                        waveform[i * 2] = ConvertToMoonstoneSample(Math.Cos(i * 2 * Math.PI / sm_AmModulationSamples) * vamp + vmid);
                        waveform[i * 2 + 1] = ConvertToMoonstoneSample(0);
                    }
                    break;
                case CRFSModulationType.CRFSModulationType_FM:
                    waveform = MemoryManager.GetSegmentInt((int)sm_FmModulationSamples * 2);
                    for (int i = 0; i < sm_FmModulationSamples; i++)
                    {
                        waveform[i * 2] = ConvertToMoonstoneSample(1);
                        waveform[i * 2 + 1] = ConvertToMoonstoneSample(Math.Cos(i * 2 * Math.PI / sm_FmModulationSamples));
                    }
                    break;
                case CRFSModulationType.CRFSModulationType_PM:
                    waveform = MemoryManager.GetSegmentInt((int)sm_PmModulationSamples * 2);
                    for (int i = 0; i < sm_PmModulationSamples; i++)
                    {
                        waveform[i * 2] = ConvertToMoonstoneSample(1);
                        waveform[i * 2 + 1] = ConvertToMoonstoneSample(Math.Cos(i * 2 * Math.PI / sm_PmModulationSamples));
                    }
                    break;
            }

            return waveform;
        }
        /// <summary>
        /// Turns a value in [-1, 1] into a 24-bit signed sample placed in the upper 24 bits of an
        /// int. It scales by 2^23, clamps to [-8388608, 8388607], rounds and shifts left by 8. For
        /// example, 0.5 gives 4194304 &lt;&lt; 8 = 1073741824, and 1.0 clamps to 8388607, giving
        /// 2147483392.
        /// </summary>
        public int ConvertToMoonstoneSample(double sample)
        {
            return (int)Math.Round(Math.Min(8388607.0, Math.Max(-8388608.0, sample * 8388608.0))) << 8;
        }

        
        /// <summary>
        /// Replaces any existing entry with the same ID. An old waveform's segment is removed from
        /// the DRAM list, and an old sequence with that ID is dropped, so the ID is never held by
        /// both dictionaries.
        /// </summary>
        public void RegisterArbWaveform(string id, UInt64 numberOfSamples, CRFSArbMemoryConfigure.DataType dataType, ArbDataFormat dataFormat, MemorySegment memorySegment)
        {
            if (m_ArbWaveformManager.ContainsKey(id))
            {
                m_Arb.DramSegmentList.Remove(m_ArbWaveformManager[id].MemorySegment);
                m_ArbWaveformManager.Remove(id);
            }

            if (m_SequenceManager.ContainsKey(id))
            {
                m_SequenceManager.Remove(id);
            }

            m_ArbWaveformManager.Add(id, new SigGenArbWaveform(id, numberOfSamples, dataType, dataFormat, memorySegment));
        }

        /// <summary>
        /// Uses the same replacement rule as RegisterArbWaveform. Registering a sequence over a
        /// waveform ID frees that waveform's DRAM segment; the sequence itself owns no segment.
        /// </summary>
        public void RegisterSequence(string id, List<CRFSArbMemoryConfigure.SequenceRecord> sequenceRecords)
        {
            if (m_ArbWaveformManager.ContainsKey(id))
            {
                m_Arb.DramSegmentList.Remove(m_ArbWaveformManager[id].MemorySegment);
                m_ArbWaveformManager.Remove(id);
            }

            if (m_SequenceManager.ContainsKey(id))
            {
                m_SequenceManager.Remove(id);
            }

            m_SequenceManager.Add(id, new SigGenSequence(id, sequenceRecords));
        }

        /// <summary>
        /// Returns null for an unknown ID. The same pattern is used by FindSequence.
        /// </summary>
        public SigGenArbWaveform FindArbWaveform(string id)
        {
            SigGenArbWaveform retVal = null;

            if (m_ArbWaveformManager.ContainsKey(id))
            {
                retVal = m_ArbWaveformManager[id];
            }

            return retVal;
        }

        public SigGenSequence FindSequence(string id)
        {
            SigGenSequence retVal = null;

            if (m_SequenceManager.ContainsKey(id))
            {
                retVal = m_SequenceManager[id];
            }

            return retVal;
        }

        /// <summary>
        /// Returns the ID when a waveform was deleted and its DRAM segment removed, or null when no
        /// waveform had that ID. DeleteAllArbWaveformsAndSequences relies on this null to fall back
        /// to deleting a sequence.
        /// </summary>
        public string DeleteArbWaveform(string id)
        {
            string retVal = null;

            if (m_ArbWaveformManager.ContainsKey(id))
            {
                m_Arb.DramSegmentList.Remove(m_ArbWaveformManager[id].MemorySegment);
                m_ArbWaveformManager.Remove(id);
                retVal = id;
            }

            return retVal;
        }

        public string DeleteSequence(string id)
        {
            string retVal = null;

            if (m_SequenceManager.ContainsKey(id))
            {
                m_SequenceManager.Remove(id);
                retVal = id;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when nothing is registered. Otherwise it returns every ID that was deleted,
        /// waveform IDs first and then sequence IDs.
        /// </summary>
        public string[] DeleteAllArbWaveformsAndSequences()
        {
            string[] ids = null;

            if (m_ArbWaveformManager.Count == 0 && m_SequenceManager.Count == 0)
            {
                ids = null;
            }
            else
            {
                // The IDs are copied into an array before anything is deleted, because removing
                // entries from a dictionary while enumerating it would throw.
                ids = new string[m_ArbWaveformManager.Count + m_SequenceManager.Count]; 

                int index = 0;

                foreach (KeyValuePair<string, SigGenArbWaveform> kvp in m_ArbWaveformManager)
                {
                    ids[index++] = kvp.Key;
                }

                foreach (KeyValuePair<string, SigGenSequence> kvp in m_SequenceManager)
                {
                    ids[index++] = kvp.Key;
                }

                for (int i = 0; i < ids.Length; i++)
                {
                    // IDs are unique across both dictionaries, so an ID that is not a waveform
                    // must be a sequence.
                    if (String.IsNullOrEmpty(DeleteArbWaveform(ids[i])))
                    {
                        DeleteSequence(ids[i]);
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Maps each ID to its size in bytes and returns null when nothing is registered. Sequences
        /// own no memory segment and report 0; the Add calls cannot collide because Register keeps
        /// IDs unique across both dictionaries.
        /// </summary>
        public Dictionary<string, UInt64> ViewCurrentMemoryContent()
        {
            Dictionary<string, UInt64> viewContent;

            if (m_ArbWaveformManager.Count == 0 && m_SequenceManager.Count == 0)
            {
                viewContent = null;
            }
            else
            {
                viewContent = new Dictionary<string, ulong>();

                foreach (KeyValuePair<string, SigGenArbWaveform> kvp in m_ArbWaveformManager)
                {
                    viewContent.Add(kvp.Key, kvp.Value.SizeInBytes);
                }
                foreach (KeyValuePair<string, SigGenSequence> kvp in m_SequenceManager)
                {
                    viewContent.Add(kvp.Key, (UInt64)0);
                }
            }

            return viewContent;
        }

        /// <summary>
        /// Packs the four marker-enable flags into bits: marker 1 is bit 0 and marker 4 is bit 3.
        /// For example, markers 1 and 3 enabled give 1 + 4 = 5.
        /// </summary>
        public int GetDataMarkMask(CRFSArbMemoryConfigure.SequenceRecord rec)
        {
            int trigMask = 0;
            if (rec.Marker4Enabled)
                trigMask += 8;
            if (rec.Marker3Enabled)
                trigMask += 4;
            if (rec.Marker2Enabled)
                trigMask += 2;
            if (rec.Marker1Enabled)
                trigMask += 1;

            return trigMask;
        }
    }

}
