using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.Physics;
using HwMgr;
using Agilent.Test.Physics;
using System.Diagnostics;
using Agilent.Physics.NativeWrapper;
using HADS.Altera;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Handles storing of the logical objects.
    /// Also provides the logical objects collection to any users
    /// who need it.
    /// </summary>
    /// 
    public sealed class HardwareManager
    {
        #region Class Members
        /// <summary>
        /// Latches are rebuilt from the hardware model by UpdateHardware, so entries added here by
        /// hand are lost on the next build.
        /// </summary>
        private HardwareElementList<Latch> m_Latches;
        private HardwareElementList<LogicalMeasHW> m_LogicalHardwareObjects;
        private RegistryAccess m_RegistryAccess;
        private bool m_HardwareVerified;
        private bool m_SimulatedHardware;
        private static bool m_DeferShutdown;
        private string m_DefaultSuffix;
        /// <summary>
        /// Splits a board name at its first underscore into prefix and suffix, e.g. "Foo_1A03"
        /// gives prefix "Foo" and suffix "1A03"; the suffix part stops at the next non-word
        /// character.
        /// </summary>
        private Regex m_BoardNameSuffixRegex = new Regex("^(?<prefix>\\w+)_(?<suffix>\\w+)");

        /// <summary> Reference to the Hardware Manager.  </summary>
        private HwMgr.HardwareManager m_HwManager;

        /// <summary>
        /// Shift amounts used to pack bus, slot and subchannel into one sortable bus address value.
        /// </summary>
        private enum BusAddressConstants
        {
            // A suffix is a 12 bit quantity -- sets on to where the maximum index is
            MaxSuffixValue = 0xFFF,
            /// <summary>
            /// The bus number sits above bit 8, so a bus change always outranks any slot and
            /// subchannel combination that fits below it.
            /// </summary>
            BusUpshift = 8,
            /// <summary>
            /// The subchannel takes the low three bits, so subchannel values above 7 overlap the
            /// slot bits.
            /// </summary>
            SlotUpshift = 3
        };

        #endregion

        /// <summary>  Constructor builds the lists to contain the logical hardware
        /// elements.
        /// </summary>
        public HardwareManager()
        {
            // The registry is read later in BuildHardware to choose between simulated and real
            // device files.
            m_RegistryAccess = RegistryAccess.Instance;

            // Initialize variables
            m_SimulatedHardware = false;
            m_HardwareVerified = false;

            // Create the lists
            m_Latches = new HardwareElementList<Latch>();
            m_LogicalHardwareObjects = new HardwareElementList<LogicalMeasHW>();
        }

        /// <summary>  Gets or sets a flag for deferring shutdown of hardware.</summary>
        /// <value>  <c>true</c> if [defer shutdown]; otherwise, <c>false</c>.  </value>
        public static bool DeferShutdown
        {
            get
            {
                return m_DeferShutdown;
            }
            set
            {
                m_DeferShutdown = value;
            }
        }

        #region Properties

        /// <summary>  Gets the latches.  </summary>
        [XmlIgnore]
        public HardwareElementList<Latch> Latches
        {
            get
            {
                return m_Latches;
            }
        }
        /// <summary>  Gets the logical hardware objects.  </summary>
        [XmlIgnore]
        public HardwareElementList<LogicalMeasHW> LogicalHardwareObjects
        {
            get
            {
                return m_LogicalHardwareObjects;
            }
        }
        
        /// <summary>  Gets or sets a value indicating whether [hardware verified].  </summary>
        /// <value>  <c>true</c> if [hardware verified]; otherwise, <c>false</c>.  </value>
        public bool HardwareVerified
        {
            get
            {
                return m_HardwareVerified;
            }
            set
            {
                m_HardwareVerified = value;
            }
        }
        /// <summary>  Gets a value indicating whether [simulated hardware].  </summary>
        /// <value>  <c>true</c> if [simulated hardware]; otherwise, <c>false</c>.  </value>
        public bool SimulatedHardware
        {
            get
            {
                return m_SimulatedHardware;
            }
        }

        #endregion

        #region Hardware build routines

        /// <summary>
        /// Builds the hardware model from a device file chosen by the SimulatedHardware registry
        /// flag, then refreshes the latch list. The path must already end with its separator,
        /// because the file name is appended directly, e.g. "C:\\hw\\" and model "X" give
        /// "C:\\hw\\devices.X.xml".
        /// </summary>
        public void BuildHardware(string path, string model, string[] options, HardwareDiscoveryRequirementsFactory requirementsFactory, int debugLevel)
        {
            m_SimulatedHardware = m_RegistryAccess.GetBoolSAPhysicsRegistryValue("SimulatedHardware");

            if (m_SimulatedHardware)
            {
                path = path + "simulatedDevices." + model + ".xml";
            }
            else
            {
                path = path + "devices." + model + ".xml";
            }

            // The shared model instance is kept, because UpdateHardware and ShutdownHardware use
            // it afterwards.
            m_HwManager = HwMgr.HardwareManager.Instance;
            m_HwManager.Build(path, options, m_SimulatedHardware, requirementsFactory, debugLevel);

            // Build errors are only traced, not thrown, so the build carries on and the latch list
            // is refreshed anyway.
            foreach (string s in m_HwManager.ErrorList)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, s);
            }

            UpdateHardware();
        }

        /// <summary>  Binds all the Logical Hardware Objects.  </summary>
        /// <exception cref="System.Exception">HardwareManager.BindHardware() - Exception occurred while binding hardware</exception>
        public void BindHardware()
        {
            // Bind errors from every object are gathered and thrown together at the end, so one
            // bad object does not stop the others from binding.
            StringBuilder errorList = new StringBuilder();

            // Retrieve illegitimate LHWO
            LogicalMeasHW.SetILBs(GetHardwareArray("ILBControl"));

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    /* Set the default suffix for the hardware so Get will work in the Bind function.*/
                    m_DefaultSuffix = lhwo.Suffix;
                    // The simulated flag must be set before Bind, which may depend on it.
                    lhwo.SimulatedHardware = m_SimulatedHardware;
                    // Bind may call GetHardware(name) without a suffix, and that lookup resolves
                    // against m_DefaultSuffix, which is set to this object's suffix just above.
                    lhwo.Bind(this);
                }
                catch (Exception e)
                {
                    errorList.Append(lhwo.Name);
                    errorList.Append(": ");
                    errorList.Append(e.Message);
                    errorList.Append(",");
                }
            }

            if (errorList.Length > 0)
            {
                throw new Exception(errorList.ToString());
            }
        }

        /// <summary>
        /// Repeats the binding pass through ReBindObject and gathers errors the same way. It does
        /// not refresh the simulated flag or the ILB controllers.
        /// </summary>
        public void ReBindHardware()
        {
            StringBuilder errorList = new StringBuilder();
            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    /* Set the default suffix for the hardware so Get will work in the Bind function.*/
                    m_DefaultSuffix = lhwo.Suffix;
                    lhwo.ReBindObject(this);
                }
                catch (Exception e)
                {
                    errorList.Append(lhwo.Name);
                    errorList.Append(": ");
                    errorList.Append(e.Message);
                    errorList.Append(",");
                }
            }

            if (errorList.Length > 0)
            {
                throw new Exception(errorList.ToString());
            }
        }

        /// <summary>
        /// Each object receives the shared error builder, so it can report soft errors without
        /// throwing; any text in the builder makes the whole pass throw at the end.
        /// </summary>
        public void PreInitHardware()
        {
            StringBuilder errorList = new StringBuilder();

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    lhwo.PreInitObject(errorList);
                }
                catch (Exception ex)
                {
                    errorList.Append(lhwo.Name);
                    errorList.Append(": ");
                    errorList.Append(ex.Message);
                    errorList.Append(",");
                }
            }

            if (errorList.Length > 0)
            {
                throw new Exception(errorList.ToString());
            }
        }

        /// <summary>
        /// Runs after binding; errors are gathered as in PreInitHardware, and the list order is the
        /// init order.
        /// </summary>
        public void InitHardware()
        {
            StringBuilder errorList = new StringBuilder();

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    lhwo.InitObject(errorList);
                }
                catch (Exception ex)
                {
                    errorList.Append(lhwo.Name);
                    errorList.Append(": ");
                    errorList.Append(ex.Message);
                    errorList.Append(",");
                }
            }
            // Objects that discover hardware changes (which board is primary) are listened to once
            // the hardware is initialised; a change they report (objects renamed, added or removed)
            // needs the objects bound again. A listener may change the object list, so it is copied.
            foreach (LogicalMeasHW lhwo in new List<LogicalMeasHW>(m_LogicalHardwareObjects))
            {
                ILogicalHardwareDiscovery discovery = lhwo as ILogicalHardwareDiscovery;
                if (discovery != null)
                {
                    try
                    {
                        discovery.NewAction -= OnLogicalHardwareDiscoveryAction;
                        discovery.NewAction += OnLogicalHardwareDiscoveryAction;
                    }
                    catch (Exception ex)
                    {
                        errorList.Append(lhwo.Name);
                        errorList.Append(": ");
                        errorList.Append(ex.Message);
                        errorList.Append(",");
                    }
                }
            }
            if (errorList.Length > 0)
            {
                throw new Exception(errorList.ToString());
            }
        }

        /// <summary>Binds the objects again after a discovery changed them.</summary>
        private void OnLogicalHardwareDiscoveryAction(LogicalHardwareDiscoveryAction action)
        {
            ReBindHardware();
        }

        /// <summary>
        /// Pending I/O is aborted first, and any failure is ignored so that every object still gets
        /// its Shutdown call.
        /// </summary>
        public void ShutdownHardware()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                m_HwManager.AbortIO();
            }
            catch (Exception)
            {
            }

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    lhwo.Shutdown();
                }
                catch (Exception ex)
                {
                    sb.Append(lhwo.Name);
                    sb.Append(": ");
                    sb.Append(ex.Message);
                    sb.Append(",");
                }
            }

            if (sb.Length > 0)
            {
                throw new Exception(sb.ToString());
            }
        }

        #endregion

        #region Hardware management routines

        public void AddHardware(LogicalMeasHW[] items, StringBuilder errorList)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // Duplicate names are accepted in simulation, so the Add below may still throw
                // there; that failure is reported in errorList instead of being thrown.
                if (m_LogicalHardwareObjects.Contains(items[i].Name) && !SimulatedHardware)
                {
                    errorList.AppendLine("HardwareManager.AddHardware() - Duplicate logical hardware object found: " + items[i].Name);
                    continue;
                }

                try
                {
                    m_LogicalHardwareObjects.Add(items[i].Name, items[i]);
                }
                catch (Exception ex)
                {
                    errorList.AppendLine("HardwareManager.AddHardware() - Exception occurred while adding logical hardware object: " + items[i].Name);
                    errorList.AppendLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Names that are not found are reported in errorList, and the loop moves on to the next
        /// name.
        /// </summary>
        public void RemoveHardware(string[] names, StringBuilder errorList)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (!m_LogicalHardwareObjects.Contains(names[i]))
                {
                    errorList.AppendLine("HardwareManager.RemoveHardware() - Could not find and remove logical hardware object: " + names[i]);
                    continue;
                }

                try
                {
                    m_LogicalHardwareObjects.Remove(names[i]);
                }
                catch (Exception ex)
                {
                    errorList.AppendLine("HardwareManager.RemoveHardware() - Exception occurred while removing logical hardware object: " + names[i]);
                    errorList.AppendLine(ex.ToString());
                }
            }
        }
        /// <summary>  Updates the hardware.  </summary>
        public void UpdateHardware()
        {
            // Method used as part of hardware build process (Create, Bind)
            // after instantiating the Hardware Manager

            // Build list of logical latches
            m_Latches.Clear();
            // Each hardware latch is wrapped under its own name, so a duplicate name in the model
            // would make Add fail.
            foreach (HwMgr.Latches.Latch hwLatch in m_HwManager.Latches)
            {
                // Add dictionary entry for this latch
                string latchName = hwLatch.Name;
                m_Latches.Add(latchName, new Latch(latchName, hwLatch));
            }


        }

        /// <summary>  Gets the hardware.  </summary>
        /// <param name="name">The name.</param>
        public LogicalMeasHW GetHardware(string name)
        {
            // Resolves with the suffix of the object being bound or rebound, so outside a bind
            // pass it uses whichever suffix was set last.
            return m_LogicalHardwareObjects.Get(name, m_DefaultSuffix);
        }

        /// <summary>  Gets the hardware.  </summary>
        /// <param name="name">The name.</param>
        /// <param name="suffix">The suffix.</param>
        public LogicalMeasHW GetHardware(string name, string suffix)
        {
            return m_LogicalHardwareObjects.Get(name, suffix);
        }

        /// <summary>  Gets the hardware list.  </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public List<T> GetHardwareList<T>(string name) where T : LogicalMeasHW
        {
            // Returns null, not an empty list, when no entry matches the name; entries of other
            // types are left out.
            List<LogicalMeasHW> logicalHWObjects = m_LogicalHardwareObjects.GetList(name);

            if (logicalHWObjects != null)
            {
                List<T> typedThings = new List<T>();
                foreach (var obj in logicalHWObjects)
                {
                    if (obj is T)
                        typedThings.Add(obj as T);
                }

                return typedThings;
            }
            else
                return null;
        }

        /// <summary>  Gets the hardware array.  </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public LogicalMeasHW[] GetHardwareArray(string name)
        {
            // Returns objects whose name equals the given name or whose prefix matches it, ordered
            // by bus address. Returns null when nothing matches.
            LogicalMeasHW[] retArray = null;
            List<LogicalMeasHW> rList = new List<LogicalMeasHW>();
            List<uint> intList = new List<uint>();

            uint busAddressValue = 0;
            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                busAddressValue = 0;
                //*****************************************************************/
                // First check if object has exact name. This will prevent injection
                // of illigitimate ILBControl object.
                if (String.Compare(lhwo.Name, name) == 0)
                {
                    rList.Insert((int)busAddressValue, lhwo);
                    break;
                }
                else if (m_BoardNameSuffixRegex.IsMatch(lhwo.Name) && String.Compare(m_BoardNameSuffixRegex.Match(lhwo.Name).Result("${prefix}"), name) == 0)
                {
                    busAddressValue = GetBusAddressValue(lhwo, m_BoardNameSuffixRegex);

                    // Insertion sort on the bus address; equal values keep their discovery order
                    // because the loop only stops on a strictly smaller key.
                    int j = 0;
                    //For loop to see where to insert a list
                    for (j = 0; j < intList.Count; j++)
                        if (busAddressValue < intList[j]) { break; }

                    intList.Insert(j, busAddressValue);
                    rList.Insert(j, lhwo);
                }
            }

            if (rList.Count > 0)
                retArray = rList.ToArray();

            return retArray;
        }

        /// <summary>
        /// Returns the ILBControl whose suffix equals the bus digit of a 4-character board suffix,
        /// e.g. "1A03" picks controller "1". Returns null for a null suffix, any other length, or
        /// no match.
        /// </summary>
        public LogicalMeasHW GetIlbController(string suffix)
        {
            ILBControl lhwo = null;
            if (suffix != null && m_LogicalHardwareObjects != null && suffix.Length == 4)
            {
                Regex regex = new Regex("^(?<bus>\\d)(?<card>\\w\\w)(?<subaddr>\\w)");
                // When the suffix does not match the pattern, e.g. a non-digit first character,
                // busNum is null, which no controller suffix equals, so the search finds no
                // controller.
                Match match = regex.Match(suffix);
                string busNum = match.Success ? match.Result("${bus}") : null;
                foreach ( LogicalMeasHW LHWO in m_LogicalHardwareObjects)
                {
                    lhwo = LHWO as ILBControl;
                    if( lhwo != null )
                    {
                      // A non-matching controller is cleared, so the loop ends with null unless it
                      // broke on a match.
                      if ( 0 == String.Compare(lhwo.Suffix, busNum))  break;
                      else lhwo = null;
                    }
                }
            }
            
            return lhwo;

        }


        /// <summary>  Gets the latch.  </summary>
        /// <param name="latchName">Name of the latch.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public Latch GetLatch(string latchName)
        {
            // Never include the suffix because this function doesn't
            // know which board the caller is interested in; HardwareHelper does.
            Latch retLatch = m_Latches.Get(CheckLatchName(latchName), null);
            if (retLatch != null)
            {
                return retLatch;
            }
            else
            {
                // An unknown name is reported as an exception, unlike CheckLatchName, which
                // returns an empty string.
                throw new Exception("HardwareManager.GetLatch() - Invalid latch name \" " + latchName + " \"");
            }
        }

        /// <summary> Check the latch name for existence in the hardware model.  
        /// This method can be called externally, to see if a latch is supported.
        /// </summary>
        /// <param name="latchName"> Unambiguous latch name, with no suffix (no bus/card/subchannel).</param>
        /// <returns> The latch name, if it is valid.  </returns>
        public string CheckLatchName(string latchName)
        {
            // Never include the suffix because this function doesn't
            // know which board the caller is interested in; HardwareHelper does.
            string retLatch = "";
            // Looked up with a null suffix, so names must be given without a bus, card or
            // subchannel part.
            Latch fLatch = m_Latches.Get(latchName, null);
            
            if (fLatch != null)
            {
                retLatch = fLatch.Name;
            }

            return retLatch;
        }
        #endregion

        /// <summary>  Gets the name of the hardware.  </summary>
        /// <returns></returns>
        public string[] GetHardwareNames()
        {
            int count = 0;
            string[] names = new string[LogicalHardwareObjects.Count];

            foreach (LogicalMeasHW lhwo in LogicalHardwareObjects)
            {
                names[count++] = lhwo.Name;
            }

            return names;
        }

        /// <summary>  Gets the hardware types as strings.  </summary>
        /// <returns></returns>
        public string[] GetHardwareTypesAsStrings()
        {
            int count = 0;
            string[] types = new string[LogicalHardwareObjects.Count];

            foreach (LogicalMeasHW lhwo in LogicalHardwareObjects)
            {
                types[count++] = lhwo.GetType().FullName;
            }

            return types;
        }

        /// <summary>  Prints the latches.  </summary>
        /// <param name="outFile">The out file.</param>
        public void PrintLatches(string outFile)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Latch l in Latches)
            {
                // Single-element latches print Value directly; multi-element ones are read into a
                // ulong buffer first.
                if (l.NumberOfElements <= 1)
                {
                    sb.AppendLine(String.Format("{0},{1}", l.Name, l.Value));
                }
                else
                {
                    if (l.ContinuousDataStream)
                    {
                        // Continuous streams are sized in 64-bit words, rounded up, e.g. 12 bytes
                        // need 2 words.
                        ulong[] vals = new ulong[(l.NumberOfBytes + 7) / 8];
                        l.Get(vals);

                        if (vals.Length == 1)
                        {
                            sb.AppendLine(String.Format("{0},{1}", l.Name, vals[0]));
                        }
                        else
                        {
                            sb.Append(l.Name);
                            foreach (ulong v in vals)
                            {
                                sb.Append("," + v);
                            }
                            sb.AppendLine();
                        }
                    }
                    else
                    {
                        ulong[] vals = new ulong[l.NumberOfElements];
                        l.Get(vals);

                        if (vals.Length == 1)
                        {
                            sb.AppendLine(String.Format("{0},{1}", l.Name, vals[0]));
                        }
                        else
                        {
                            sb.Append(l.Name);
                            foreach (ulong v in vals)
                            {
                                sb.Append("," + v);
                            }
                            sb.AppendLine();
                        }
                    }
                }
            }
            // Write failures are swallowed, so a bad path leaves no file and raises no error.
            try
            {
                using (StreamWriter sw = new StreamWriter(outFile))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception) { }
        }

        private uint GetBusAddressValue(LogicalMeasHW lhwo, Regex regex)
        {
            uint retVal;
            // The caller has already matched the name against this regex, so the suffix group
            // exists here.
            string suffix = regex.Match(lhwo.Name).Result("${suffix}");

            if (suffix.Length == 4)
            {
                // SBCard Suffix,  "ILB", "ILBSlot", "ILBSubchannel"
                regex = new Regex("^(?<prefix>\\w+)_(?<bus>\\d)(?<slot>\\w\\w)(?<subchnl>\\w)");
                string busNumber = regex.Match(lhwo.Name).Result("${bus}");
                // The slot is hex. Example "X_1023": bus 1, slot 02, subchannel 3 gives
                // (1<<8)|(2<<3)|3 = 275.
                string slotInHex = regex.Match(lhwo.Name).Result("${slot}");
                string subchannel = regex.Match(lhwo.Name).Result("${subchnl}");
                retVal = (uint.Parse(busNumber) << (int)BusAddressConstants.BusUpshift) | 
                    (uint.Parse(slotInHex, System.Globalization.NumberStyles.HexNumber) << (int)BusAddressConstants.SlotUpshift) |
                    uint.Parse(subchannel);
            }
            else if (suffix.Length == 1)
            {
                // ILB Controller,  "ILBControl"
                retVal = uint.Parse(suffix) << (int)BusAddressConstants.BusUpshift;
            }
            else
            {
                // Ain't suppos'e to happen
                throw new Exception("HardwareManager.GetBusAddressValue() - Invalid suffix length for LHWO");
            }
            return retVal;
        }
    }
}
