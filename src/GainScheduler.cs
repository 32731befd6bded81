/*
 * Exposes a gain schedule loaded from XML as logical hardware. Bind must run before Init and
 * before any gain call. It loads the schedule file, binds every item, and looks up the
 * capabilities container that Init then fills with the gain range. Schedule, ProgramHopRam and
 * GetSettings pass one gain value to all items, and GetBandPathIndex reads the band path table.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.Interfaces;
using System.Xml;
using System.Xml.Serialization;

namespace HADS
{
    public class GainScheduler : LogicalMeasHW
    {
        /// <summary>
        /// Appended directly to the model path with no separator added, so the path setting or this
        /// name must supply it.
        /// </summary>
        public string ScheduleFilename;
        protected GainSchedule m_GainSchedule;
        protected FECapabilitiesContainer m_FECapabilitiesContainer;
        protected double m_RefValueInDB;

        public GainScheduler()
        {
        }

        public double MaxValueInDB
        {
            get
            {
                return m_GainSchedule.MaxValueInDB;
            }
        }

        public double MinValueInDB
        {
            get
            {
                return m_GainSchedule.MinValueInDB;
            }
        }

        public double StepValueInDB
        {
            get
            {
                return m_GainSchedule.StepValueInDB;
            }
        }

        public double RefValueInDB
        {
            get
            {
                return m_RefValueInDB;
            }
            set
            {
                m_RefValueInDB = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            InitializeGainSchedule();
            m_GainSchedule.BindToHardware(hwMgr);

            // A direct cast, so hardware of another type throws InvalidCastException here instead
            // of yielding null.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
        }

        public override void Init()
        {
            // Advertises automatic front-end gain and its range; this needs both the container and
            // the schedule that Bind sets up.
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainPresent, true);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainStepInDB, StepValueInDB);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainMax, MaxValueInDB);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainMin, MinValueInDB);
        }

        /// <summary>
        /// Each item applies its own part of the setting for this gain, in list order.
        /// </summary>
        public void Schedule(double gain)
        {
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                m_GainSchedule.Items[i].SetGain(gain);
            }
        }

        public void ProgramHopRam(double gain)
        {
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                m_GainSchedule.Items[i].ProgramHopRam(gain);
            }
        }

        public Dictionary<string, Object> GetSettings(double gain)
        {
            return m_GainSchedule.GetSettings(gain);
        }

        public int GetBandPathIndex(double gain)
        {
            // Returns 0 when the schedule has no BandPathScheduleItem; if there are several, the
            // last one in the list wins.
            int path = 0;
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                // An exact type comparison, so a subclass of BandPathScheduleItem would not be
                // matched.
                if (m_GainSchedule.Items[i].GetType() == typeof(BandPathScheduleItem))
                {
                    path = (m_GainSchedule.Items[i] as BandPathScheduleItem).BandPaths[gain];
                }
            }

            return path;
        }

        protected void InitializeGainSchedule()
        {
            string filepath = PathModelOptions.Instance.Path;

            filepath += ScheduleFilename;

            // Nothing is loaded when the file does not exist, and m_GainSchedule keeps its
            // previous value.
            if (System.IO.File.Exists(filepath))
            {
                // Items is typed as the base ScheduleItem, so each concrete item class is mapped
                // to an element name; each item in the XML must use one of these four element
                // names.
                XmlAttributes attributes = new XmlAttributes();

                attributes.XmlElements.Add(new
                XmlElementAttribute("SwitchScheduleItem",typeof(SwitchScheduleItem)));
                attributes.XmlElements.Add(new
                XmlElementAttribute("GainScheduleItem", typeof(GainScheduleItem)));
                attributes.XmlElements.Add(new
                XmlElementAttribute("FrontEndScheduleItem", typeof(FrontEndScheduleItem)));
                attributes.XmlElements.Add(new
                XmlElementAttribute("BandPathScheduleItem", typeof(BandPathScheduleItem)));

                XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
                attrOverrides.Add(typeof(GainSchedule), "Items", attributes);

                XmlSerializer serializer = new XmlSerializer(typeof(GainSchedule), attrOverrides);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the reader does not fetch external
                // entities.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                System.IO.TextReader reader = new System.IO.StreamReader(filepath);
                XmlReader xmlReader = XmlReader.Create(reader, readerSettings);
                m_GainSchedule = serializer.Deserialize(xmlReader) as GainSchedule;
                reader.Close();
            }
        }
    }
}
