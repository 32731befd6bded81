using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.Physics;
using Agilent.Physics.Attributes;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.ExternalSourceDriver;
using HwMgr;

/// <summary>
/// Declare a namespace that contains the physics "HADS" classes
/// </summary>
namespace HADS
{
    /// <summary>
    /// Logical Hardware class that encapsulates the SourceCheck Logical Hardware element
    /// </summary>
    /// <momel>
    /// <legacy>PSA_4.0.0017</legacy>
    /// <created on="01-Jul-2009">01-Jul-2009</created>
    /// <real>
    /// <function> init </function>
    /// <function> bind </function>
    /// <function> scanCompatibleSources </function>
    /// <function> scanCompatibleInternalSources </function>
    /// <function> openSource </function>
    /// <function> closeSources </function>
    /// <real>
    /// </momel>
    public class SourceCheck : LogicalMeasHW
    {
        /// <summary>
        /// The source that we are presently talking to.
        /// </summary>
        protected CompatibleSource m_SelectedSource;

        /// <summary>
        /// Represents source's capability.
        /// </summary>
        protected SourceCapability m_SourceCapability;

        /// <summary>
        /// The source driver object.
        /// </summary>
        protected BaseSourceDriver m_SourceDriver;

        /// <summary>
        /// ArrayList that contains all of the potentially open external source drivers.
        /// </summary>
        protected ArrayList m_SourceDriverArrayList;

        /// <summary>
        /// Instance of TrackingGeneratorLite class.
        /// </summary>
        protected TrackingGeneratorLite m_TrackingGeneratorLite;

        /// <summary>
        /// Instance of CRFSSlug class.
        /// </summary>
        protected CRFSSlug m_CRFSSlug;

        /// <summary>
        /// The hardware capabilities
        /// </summary>
        protected HWCapabilitiesContainer m_HwCapabilities;

        /// <summary>
        /// Lock that serializes every walk and change of m_SourceDriverArrayList, so that
        /// CloseSources, FindSelectedSourceDriver and CreateNewSourceDriver never touch the list at
        /// the same time.
        /// </summary>
        protected object m_SyncObject;
        
        /// <summary>
        /// Hardware manager passed to Bind; it is kept here but TrackingGeneratorHeaders reads the
        /// HardwareManager singleton instead.
        /// </summary>
        private HardwareManager m_hwMgr;

        /// <summary>
        /// The lock object is created here rather than in Init, so it exists even before Init
        /// builds the driver list.
        /// </summary>
        public SourceCheck()
            : base()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SourceCheck object");
            m_SyncObject = new object();
        }

#region Public Properties

        [System.Xml.Serialization.XmlIgnore()]
        public virtual SourceCapability SourceCapability
        {
            get
            {
                return m_SourceCapability;
            }
        }

        /// <summary>
        /// Built fresh on every read: keeps each EEPROM header string that contains one of the two
        /// tracking generator part numbers. The result can be empty, but it is never null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public virtual ArrayList TrackingGeneratorHeaders
        {
            get
            {
                ArrayList trackingGeneratorHeader = new ArrayList();
                List<HwMgr.Devices.ManagedEepromHeader> eepromHeaderList = HwMgr.HardwareManager.Instance.GetEepromHeaders();
                for (int i = 0; i < eepromHeaderList.Count; i++)
                {
                    string supportedNPI = eepromHeaderList[i].HeaderString;
                    // The non-short-circuit | evaluates both Contains calls. Since neither has
                    // side effects, the result is the same as with ||.
                    if (supportedNPI.Contains("N900066402") | supportedNPI.Contains("M929063007"))
                    {
                        trackingGeneratorHeader.Add(supportedNPI);
                    }
                }
                return trackingGeneratorHeader;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Perform the binding of all LogicalHardware objects that are used in this class. 
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_hwMgr = hwMgr;
            // The "as" casts leave these fields null when the hardware is missing or has another
            // type. ScanInternalSources uses those nulls to decide which internal sources exist.
            m_TrackingGeneratorLite = hwMgr.GetHardware("TrackingGenerator") as TrackingGeneratorLite;
            m_CRFSSlug = hwMgr.GetHardware("CRFSSlug") as CRFSSlug;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        /// <summary>
        /// Hardware that is capable of opening and locking a connection with external devices.
        /// </summary>
        public override void Init()
        {
            // Init must run before OpenSource or CloseSources, because both dereference this list.
            m_SourceDriverArrayList = new ArrayList();
        }

        /// <summary>
        /// Get the collection of SA Compatible Source parameters that
        /// we have internal software knowledge about.
        /// </summary>
        /// <returns>Returns the collection of SA Compatible Source parameters that
        /// we have internal software knowledge about.</returns>
        public virtual CompatibleSource[] GetCompatibleSources()
        {
            return SourceInfoUtility.AllCompatibleSources;
        }

        /// <summary>
        /// This is a convenient function that calls ScanCompatibleSources(false).
        /// </summary>
        /// <returns>Returns a collection of compatible sources that are supported by RF driver library</returns>
        public virtual CompatibleSource[] ScanCompatibleSources()
        {
            return ScanCompatibleSources(false);
        } 

        /// <summary>
        /// Performs a discovery of compatible sources on the system and returns a list of
        /// their descriptions.
        /// </summary>
        /// <param name="internalOnly">When internalOnly is set to false we discover all types of
        /// compatible sources with the SA.  When intenalOnly is set to true, we look for ONLY
        /// internal compatible sources.</param>
        /// <returns>Returns a list of compatible sources.</returns>
        public virtual CompatibleSource[] ScanCompatibleSources(bool internalOnly)
        {
            ArrayList scanSourcesArrayList = new System.Collections.ArrayList();

            // Collect possible internal ILB source info.
            ArrayList internalScanSources = ScanInternalSources();
            if (internalScanSources != null)
            {
                for (int i = 0; i < internalScanSources.Count; i++)
                {
                    CompatibleSource internalCompatibleSource = (CompatibleSource)internalScanSources[i];
                    scanSourcesArrayList.Add(internalCompatibleSource);
                }
            }
            if (internalOnly )
            {
                return (CompatibleSource[])scanSourcesArrayList.ToArray(typeof(CompatibleSource));
            }
            
            // Collect possible external source info from sources that are compatible per RF driver library.
            CompatibleSource[] externalScanSources = SourceInfoUtility.ScanSources;
            if (externalScanSources != null)
            {
                for (int i = 0; i < externalScanSources.Length; i++)
                {
                    scanSourcesArrayList.Add(externalScanSources[i]);
                }
            }

            return (CompatibleSource[])scanSourcesArrayList.ToArray(typeof(CompatibleSource));
        }

        /// <summary>
        /// This function will check if a SCPI address is associated
        /// with a compatible source.
        /// </summary>
        /// <param name="visaAddress">Holds the input VisaAddress to check.</param>
        /// <returns>Returns the specific CompatibleSource.</returns>
        public virtual CompatibleSource CheckCompatibleSource(string visaAddress)
        {
            if (visaAddress.StartsWith("ILB"))
            {
                ArrayList compatibleSources = ScanInternalSources();
                for (int i = 0; i < compatibleSources.Count; i++)
                {
                    CompatibleSource compatibleSource = (CompatibleSource)compatibleSources[i];

                    if ((compatibleSource != null) && (compatibleSource.VisaAddress.Equals(visaAddress)))
                    {
                        return compatibleSource;
                    }
                }
            }
            else
            {
                return SourceInfoUtility.CheckCompatibleSource(visaAddress);
            }
            return null;
        }

        /// <summary>
        /// Performs a discovery of compatible sources on the system and returns only the compatible
        /// internal sources in a compatiblesource array. This is semantically equivalent to
        /// the method calls  "m_SourceCheck.ScanCompatibleSources(true);"
        /// </summary>
        /// <returns>Returns the set of compatible internal sources.</returns>
        public virtual CompatibleSource[] ScanCompatibleInternalSources()
        {
            return (CompatibleSource[])ScanInternalSources().ToArray(typeof(CompatibleSource));
        }

        /// <summary>
        /// Performs a discovery of USB sources and returns a list of
        /// their descriptions.
        /// </summary>
        /// <returns>Returns a list of compatible sources.</returns>
        public virtual CompatibleSource[] ScanCompatibleUSBSources()
        {
            return SourceInfoUtility.ScanUSBSources();
        }

        /// <summary>
        /// Performs a discovery of Gpib sources and returns a list of
        /// their descriptions.
        /// </summary>
        /// <returns>Returns a list of compatible sources.</returns>
        public virtual CompatibleSource[] ScanCompatibleGpibSources()
        {
            return SourceInfoUtility.ScanGpibSources();
        }

        /// <summary>
        /// Performs a discovery of Lan sources and returns a list of
        /// their descriptions.
        /// </summary>
        /// <returns>Returns a list of compatible sources.</returns>
        public virtual CompatibleSource[] ScanCompatibleLanSources()
        {
            return SourceInfoUtility.ScanLanSources();
        }

        /// <summary>
        /// Open the selected source. Internal sources and sources that need no driver only
        /// have their capability looked up; otherwise an existing driver is reused or a new
        /// one is created.
        /// </summary>
        /// <param name="selectedSource">The source to open.</param>
        /// <returns>The driver controlling the source, or null when the source has no driver.</returns>
        public virtual BaseSourceDriver OpenSource(CompatibleSource selectedSource)
        {
            if (selectedSource == null)
            {
                throw new System.Exception("'selectedSource' parameter cannot be null");
            }

            if (selectedSource.Model.StartsWith("N900066402"))
            {
                m_SourceDriver = null;
                m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
            }
            else if (selectedSource.Model.StartsWith("W131260081") | selectedSource.Model.StartsWith("W131263081") | selectedSource.Model.StartsWith("W131263150"))
            {
                m_SourceDriver = null;
                m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
            }
            else
            {
                // m_SourceDriver keeps the previous selection when the list is empty. If that
                // field is still set, no new driver is created for this source.
                if (m_SourceDriverArrayList.Count != 0)
                {
                    m_SourceDriver = FindSelectedSourceDriver(selectedSource);
                }

                if (m_SourceDriver == null)
                {
                    try
                    {
                        if (selectedSource.VisaAddress.StartsWith("TCPIP0::999.999"))
                        {
                            m_SourceDriver = null;
                            m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
                        }
                        else
                        {
                            m_SourceDriver = CreateNewSourceDriver(selectedSource);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (m_HwCapabilities.SimulatedHardware)
                        {
                            m_SourceDriver = null;
                            m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
                        }
                        else
                        {
                            // Only the message survives in the rethrow. The original exception
                            // type and stack trace are lost.
                            throw new System.Exception(ex.Message);
                        }
                    }
                }

                // A driver's own capability takes precedence over the table lookup.
                if (m_SourceDriver != null)
                {
                    m_SourceCapability = m_SourceDriver.SourceCapability;
                }
            }

            m_SelectedSource = selectedSource;
            return m_SourceDriver;
        }

        /// <summary>
        /// Close all the drivers controlling the stimulus sources and, optionally, recalls settings
        /// that were stored before opening the source.  When not restoring
        /// the source then the source is released from lock in remote mode and is left
        /// in its present state.  When restoring the source then the source will be released
        /// from lock in remote mode and the driver restores the settings of the source to
        /// what they were when the driver established the remote connection.
        /// </summary>
        /// <param name="recallSavedState">If true, then release the source and restore
        /// saved settings as they were when the analyzer first connected to the source.
        /// If false, then don't recall state-- just release the
        /// source from being locked in remote mode.</param>
        public virtual void CloseSources(bool recallSavedState)
        {
            BaseSourceDriver tempSourceDriver = null;
            // Monitor.Enter is outside the try block, so the matching Exit in finally runs only
            // once the lock is held.
            System.Threading.Monitor.Enter(m_SyncObject);
            try
            {
                // Iterate through all of the source driver instances in our arraylist
                IEnumerator myEnumerator = m_SourceDriverArrayList.GetEnumerator(); 
                while (myEnumerator.MoveNext())
                {
                    try
                    {
                        tempSourceDriver = myEnumerator.Current as BaseSourceDriver;
                        if (tempSourceDriver != null)
                        {
                            tempSourceDriver.Release(true, recallSavedState);
                            tempSourceDriver = null;
                        }
                        // This is retained if we need to ignore exceptions
                    }
                    catch (System.Exception )
                    {
                        
                    }
                }
            }
            catch (System.Exception e)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, String.Format("** ERROR SourceCheck::CloseSource() exception: {0}", e.Message));
            }
            finally
            {
                if (m_SourceDriverArrayList != null && m_SourceDriverArrayList.Count != 0)
                {
                    m_SourceDriverArrayList.Clear();
                }
                System.Threading.Monitor.Exit(m_SyncObject);
                // These fields are cleared after the lock is released, so they are not protected
                // by it.
                m_SourceDriver = null;
                m_SelectedSource = null;
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Get a "microcosm" of the hardware manager information that is specifically
        /// relevant to source detection.
        /// </summary>
        /// <returns>
        /// An ArrayList of CompatibleSource as found in HardwareManager.
        /// </returns>
        protected virtual ArrayList ScanInternalSources()
        {
            ArrayList hwScanSources = new ArrayList();

            bool is2010Hardware = false;
            bool isTrackingGenerator = false;

            if (m_TrackingGeneratorLite != null)
            {
                is2010Hardware = true;
            }

            if (m_CRFSSlug != null)
            {
                isTrackingGenerator = true;
            }

            if (is2010Hardware)
            {
                ArrayList supportedTrackingGenArrayList = TrackingGeneratorHeaders;
                if (supportedTrackingGenArrayList != null)
                {
                    for (int j = 0; j < supportedTrackingGenArrayList.Count; j++)
                    {
                        string supportedNPI = (string)supportedTrackingGenArrayList[j];

                        // Take the string head apart to fill in our source information table.
                        int index;
                        index = supportedNPI.IndexOf(",");

                        string headerFromSecondField = supportedNPI.Substring(index + 1);
                        index = headerFromSecondField.IndexOf(",");

                        string headerFromModel = headerFromSecondField.Substring(index + 1);
                        index = headerFromModel.IndexOf(",");
                        string model = headerFromModel.Substring(0, index);

                        string headerFromSerial = headerFromModel.Substring(index + 1);
                        index = headerFromSerial.IndexOf(",");
                        // The serial field must be followed by another comma. A header that ends
                        // right after the serial makes Substring(0, -1) throw.
                        string serialNumber = headerFromSerial.Substring(0, index);

                        CompatibleSource[] allSources = GetCompatibleSources();
                        for (int i = 0; i < allSources.Length; i++)
                        {
                            // One source is added for each table entry with this model, so a model
                            // listed twice gives duplicate sources.
                            if (0 == model.CompareTo(allSources[i].Model))
                            {
                                VisaInterfaceType[] visaInterfaceString = { VisaInterfaceType.ILB };                                
                                string visaAddress = visaInterfaceString[0].ToString() + "::" + serialNumber;

                                hwScanSources.Add(new CompatibleSource("Keysight", model, "TrackingGenerator", visaInterfaceString, visaAddress, serialNumber));
                            }
                        }                        
                    }
                }
            }

            if (isTrackingGenerator)
            {
                HwMgr.Devices.ManagedEepromHeader eepromHeader = m_CRFSSlug.SourceHeaderInfo;

                if (!string.IsNullOrEmpty(eepromHeader.HeaderString))
                {
                    char[] splitChar = { ',' };
                    string[] header = eepromHeader.HeaderString.Split(splitChar);

                    // Split gives fewer than four fields when the header has fewer than three
                    // commas, and indexing then throws. Validity is checked against AssemblyName
                    // rather than the parsed model.
                    string model = header[2];
                    string serialNumber = header[3];
                    string assemblyName = eepromHeader.AssemblyName;
                    
                    CompatibleSource[] allSources = GetCompatibleSources();
                    bool validSource = false;

                    for (int i = 0; i < allSources.Length; i++)
                    {
                        if (0 == assemblyName.CompareTo(allSources[i].Model))
                        {
                            validSource = true;
                            break;
                        }
                    }

                    if (validSource == true)
                    {
                        VisaInterfaceType[] visaInterfaceString = { VisaInterfaceType.ILB };
                        string visaAddress = visaInterfaceString[0].ToString() + "::" + serialNumber;
                        hwScanSources.Add(new CompatibleSource("Agilent", model, "CRFSource", visaInterfaceString, visaAddress, serialNumber));
                    }
                }               
            }
            return hwScanSources;
        }

        /// <summary>
        /// Find the selected source driver object in the arraylist.
        /// </summary>
        /// <param name="selectedSource">Inputs that source whose driver object needs to be found.</param>
        /// <returns>The driver object that matches the source passed in. Returns null if no driver object is found.</returns>
        protected BaseSourceDriver FindSelectedSourceDriver(CompatibleSource selectedSource)
        {
            BaseSourceDriver tempSelectedDriver = null;
            System.Threading.Monitor.Enter(m_SyncObject);
            try
            {
                IEnumerator myEnumerator = m_SourceDriverArrayList.GetEnumerator();
                while ( myEnumerator.MoveNext())
                {
                    BaseSourceDriver tempSourceDriver = myEnumerator.Current as BaseSourceDriver;

                    if (selectedSource.Equals(tempSourceDriver.SourceInfo))
                    {
                        tempSelectedDriver = tempSourceDriver;
                        break;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SyncObject);
            }
            return tempSelectedDriver;
        }

        /// <summary>
        /// Create a new driver instance based from the source chosen.
        /// This function ASSUMES that a driver instance with the selected source does not exist.
        /// All cases of verifying existing driver are handled by the calling method.
        /// </summary>
        /// <param name="selectedSource">The source that was selected.</param>
        /// <returns>The new driver instance that was created.</returns>
        protected BaseSourceDriver CreateNewSourceDriver(CompatibleSource selectedSource)
        {
            if (string.Compare(selectedSource.Manufacturer, "Rohde&Schwarz") == 0)
            {
                m_SourceDriver = new RSSMRDriver(selectedSource);
            }
            // Calibration signal source is being used as stimulus source
            else if (string.Compare(selectedSource.Model,"M929063007")==0)
            {
                m_SourceDriver = new CalSourceDriver(selectedSource);
            }
            else
            {
                m_SourceDriver = new EsgPsgMxgSourceDriver(selectedSource);
            }

            System.Threading.Monitor.Enter(m_SyncObject);
            try
            {
                m_SourceDriverArrayList.Add(m_SourceDriver);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SyncObject);
            }
            return m_SourceDriver;
        }
        #endregion

    }
}
