using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;

using System.ComponentModel.Design;

using System.Xml;

namespace HADS
{
    /// <summary>
    /// Base class for logical hardware
    /// </summary>
	public abstract class LogicalMeasHW : System.IComparable
	{
        /// <summary>
        /// Shared across all boards and assigned once by SetILBs. FlushIoBuffers casts each element
        /// to ILBControl, so every entry must be one or the flush throws InvalidCastException.
        /// </summary>
        protected static LogicalMeasHW[] sm_ILBs;

        /// <summary>
        /// Calibration file indices for fields common to all descendants
        /// These indices correspond to the database row id
        /// </summary>
        public enum CalFileIndices:int
        {
            DateTimeIndex       =   0
        }

        /// <summary>
        /// Indices for fault detective fields
        /// </summary>
        public enum FaultDetectiveIndices:int
        {
            
            /// <summary>
            /// Fault-detective rows follow the cal-file date row: 1 is the total score, 2 is the
            /// likely score, and 3 through 106 are single ASCII bytes. That gives the 107 rows the
            /// read and write methods require.
            /// </summary>
            TotalFailIndex      =   CalFileIndices.DateTimeIndex + 1,
            LikelyFailIndex     =   TotalFailIndex + 1,
            FirstASCIIIndex     =   LikelyFailIndex + 1,
            /// <summary>
            /// 3 + 103 = 106, which is also DUTSNUMINDEX (94 + 12). The read and write loops bound
            /// the ASCII rows by DUTSNUMINDEX, so the two values must stay equal.
            /// </summary>
            LastASCIIIndex      =   FirstASCIIIndex + 103
        }

        /// <summary>
        /// FaultDetective byte length
        /// This includes ASCIIDATA and AssyFail byte
        /// </summary>
        public const int FAULTDETBYTELEN        =   118;

        /// <summary>
        /// Index for TotalScore field
        /// </summary>
        public const int TOTALSCOREINDEX        =   10;

        /// <summary>
        /// Index for Acq Error Prob field
        /// </summary>
        public const int LIKELYSCOREINDEX       =   12;

        /// <summary>
        /// Index for ASCII 1st byte
        /// </summary>
        public const int ASCIIDATA              =   14;

        /// <summary>
        /// Index for likely assembly list
        /// </summary>
        public const int LIKELYASSYINDEX        =   14;

        /// <summary>
        /// Byte length of address for assemblies
        /// </summary>
        public const int ASSYBYTELEN            =   80;

        /// <summary>
        /// Index for DUT's model number
        /// </summary>
        public const int DUTMODELINDEX          =   94;

        /// <summary>
        /// Byte length of DUT's model number
        /// </summary>
        public const int MODELBYTELEN           =   12;

        /// <summary>
        /// Index for DUT's serial number
        /// </summary>
        public const int DUTSNUMINDEX           =   DUTMODELINDEX + MODELBYTELEN;

        /// <summary>
        /// Byte length of DUT's serial number
        /// </summary>
        public const int SNUMBYTELEN            =   12;

        /// <summary>
        /// Hardware name
        /// </summary>
		public string Name;

        /// <summary>
        /// Optional suffix used to deconflict board names in config section vs. actual id
        /// </summary>
        protected string m_HardwareSuffix;

        /// <summary>
        /// Name of hardware board upon which this board depends
        /// </summary>
		public string Requires;

        /// <summary>
        /// Hardware being simulated - set at the highest level unit in the unit hierarchy.
        /// </summary>
		public bool SimulatedHardware;

        /// <summary>
        /// Sync flags to synchronize firmware to control bit.
        /// false = cw diode tone
        /// true = comb tone
        /// </summary>
        protected bool m_sync;

        /// <summary>
        ///  Determine if data driven read-modify-write path is needed 
        /// </summary>
        protected bool m_ReadLatchValue;

        /// <summary>
        /// These are singletons filled in by the constructor, so every board shares the same
        /// settling, path, align-data, status and error-builder instances.
        /// </summary>
        protected HadsHardwareSettling m_HadsHardwareSettling;
        protected PathModelOptions m_PathModelOptions;
		protected AlignDataFactory m_AlignDataFactory;
		protected StatusReporter m_StatusReporter;
        protected Agilent.Physics.HadsErrorBuilder m_HadsErrorBuilder;

        /// <summary>
        /// Regular expression for optional suffix behavior.
        /// Captures any alpha numeric prefix and suffix separated by an underscore.
        /// </summary>
        private Regex m_BoardNameSuffixRegex    =   new Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");

        /// <summary>
        /// Construction policy from the xml configuration 
        /// </summary>
        protected string m_ConstructionPolicyAttribute;

        /// <summary>
        /// Custom constructor from the xml configuration 
        /// </summary>
        protected string m_CustomConstructorAttribute;


        /// <summary>
        /// LogicalMeasHW constuctor
        /// </summary>
		public LogicalMeasHW()
		{
            // The constructor never binds hardware, so a board is unusable until Bind is called.
            m_HadsErrorBuilder      =   Agilent.Physics.HadsErrorBuilder.Instance;
            m_HadsHardwareSettling  =   HadsHardwareSettling.Instance;
            m_PathModelOptions      =   PathModelOptions.Instance;
            m_AlignDataFactory      =   AlignDataFactory.Instance;
            m_StatusReporter  =   StatusReporter.Instance;

            m_sync                  = false;
            m_ReadLatchValue        = false;

            // The flags start as "not pre-inited, not inited, no re-init pending", which makes the
            // first InitObject call Init rather than ReInit.
            m_AmInited              =   false;
            m_AmPreInited           =   false;
            // m_AmReInited true means no re-init is pending. ReBindObject clears it when ReBind
            // reports that the hardware must be re-initialised.
            m_AmReInited            =   true;

            m_HardwareSuffix        =   null;
		}

        /// <summary>
		///  To be used by HardwareManager. 
		/// </summary>
        /// <param name="hardwareManager">Reference to the HardwareManager instance.  Contains the State members.</param>
        public abstract void Bind(HardwareManager hardwareManager);

        /// <summary>
        /// Get ControlCodeVersion - Derived class version
        /// </summary>
        public virtual ushort ControlCodeVersion
        {
            // Zero means the board reports no control code version. ProgramableControlCode falls
            // back to this value unless it is overridden.
            get { return 0; }
        }

        /// <summary>
        /// Get Programmable Control Code - Derived class version
        /// </summary>
        public virtual ushort ProgramableControlCode
        {
            get { return ControlCodeVersion; }
        }

        /// <summary>
        /// Sync flags property  get/set for synchronize firmware to control bit. 
        /// false = cw diode tone
        /// true = comb tone
        /// </summary>
        public virtual bool Sync
		{
			get{ return m_sync; }
			set{ m_sync = value; }
		}

        /// <summary>
        /// Flag indicating that hardware latch values should be read before being set
        /// (to preserve the current state of nonmanaged bits)
        /// </summary>
        public virtual bool ReadLatchValue
        {
            get{ return m_ReadLatchValue; }
            set{ m_ReadLatchValue = value; }
        }


        /// <summary>
        /// Hardware name suffix property
        /// This is used to de-conflict hardware names so that indentical hardware
        /// can be instantiated multiple times.
        /// This provides for more than one instance of the same type of object
        /// For example, Csm Csm_2 Csm_3
        /// </summary>
        public string Suffix
        {
            get
            {
                string suffix;
                // The regex is anchored only at the start, and \w also matches underscores, so the
                // prefix is greedy. "Csm_2" gives suffix "2", and "A_B_C" gives prefix "A_B" and
                // suffix "C". A null Name throws ArgumentNullException.
                Match boardNameSuffixMatch = m_BoardNameSuffixRegex.Match(Name);
                if (boardNameSuffixMatch.Success)
                {
                    // Return extracted suffix
                    suffix = boardNameSuffixMatch.Result("${suffix}");
                }
                else
                {
                    // A name with no underscore gives an empty suffix, never null.
                    suffix = "";

                }
                return suffix;
            }
        }


        /// <summary>
        /// Hardware name stripped of the suffix if any
        /// Example return "Csm" for BaseName if the Name is "Csm_2"
        /// </summary>
        public string BaseName
        {
            get
            {
                string baseName;
                // The same match as Suffix, so "Csm_2" gives "Csm". A name with no underscore is
                // returned whole.
                Match boardNameSuffixMatch = m_BoardNameSuffixRegex.Match(Name);
                if (boardNameSuffixMatch.Success)
                {
                    // Return extracted prefix
                    baseName = boardNameSuffixMatch.Result("${prefix}");
                }
                else
                {
                    baseName = Name;

                }
                return baseName;
            }
        }


        /// <summary>
        /// Hardware suffix property
        /// This is used to de-conflict hardware Suffixes so that indentical hardware
        /// can be instantiated multiple times.
        /// This provides for more than one instance of the same type of object
        /// For example, Csm Csm_2 Csm_3
        /// </summary>
        public string HardwareSuffix
        {
            // Return the optional configuration suffix if set, otherwise
            // the suffix extracted from the name
            get {  return (m_HardwareSuffix == null) ? Suffix : m_HardwareSuffix; }
            // Setting null restores the suffix derived from Name, while an empty string overrides
            // it with no suffix.
            set { m_HardwareSuffix = value; }
        }


        /// <summary>
        /// Get or set the construction policy as prescribed by the IlbXmlData file
        /// </summary>
        [XmlAttribute("construction")]
        public string ConstructionPolicy
        {
            get{ return m_ConstructionPolicyAttribute; }
            set{ m_ConstructionPolicyAttribute = value; }
        }


        /// <summary>
        /// Get or set the custom constructor as prescribed by the IlbXmlData file
        /// </summary>
        [XmlAttribute("customConstructor")]
        public string CustomConstructor
        {
            get{ return m_CustomConstructorAttribute; }
            set{ m_CustomConstructorAttribute = value; }
        }

        /// <summary>
        /// Method to initialize the ILB array
        /// </summary>
        /// <param name="ILBs">ILBs array</param>
        public static void SetILBs(LogicalMeasHW[] ILBs)
        {
            // Only the first array is kept, and later calls are ignored, so the board set cannot
            // be replaced once it is established.
            if ( sm_ILBs == null )
                sm_ILBs = ILBs;
        }

        /// <summary>
        /// Returns the assembly.
        /// </summary>
        /// <returns></returns>
        public static Assembly GetAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Method to fire eventhandler
        /// Guarantee all methods will be called.
        /// </summary>
        /// <param name="eventHandler">Event handler</param>
        /// <param name="obj">Object</param>
        public static void FireEvent( EventHandler eventHandler, object obj )
        {
            // A null handler means no subscribers, and nothing is locked or thrown in that case.
            if (eventHandler != null)
            {
                // this lock prevents event handling methods from being removed while
                // we are firing the event
                Monitor.Enter(eventHandler);

                // The invocation list is a snapshot taken under the lock. Every handler runs even
                // if an earlier one throws, and all the failures come back as one exception whose
                // message lists "method: message, " for each failure.
                try
                {
                    StringBuilder sb = new StringBuilder();

                    // get the list of currently subscribed methods
                    Delegate[] delegates = eventHandler.GetInvocationList();
                    foreach (EventHandler d in delegates)
                    {
                        // invoke each subscribed method within a try-catch
                        // so that we can control the number of exceptions that reach
                        // the full stack (without this, only the first exception is
                        // reported).
                        try
                        {
                            // Each handler gets obj as the sender and null EventArgs, so handlers
                            // must not dereference the args.
                            d.Invoke(obj, null);
                        }
                        catch (Exception e)
                        {
                            sb.Append(d.Method.Name);
                            sb.Append(": ");
                            sb.Append(e.Message);
                            sb.Append(", ");
                        }
                    }

                    // check that we didn't catch any exceptions
                    if (sb.Length > 0)
                        throw new Exception("LogicalMeasHW.FireEvent() - " + sb.ToString());
                }
                finally
                {
                    // The lock is always released, including when the aggregated exception is
                    // thrown.
                    Monitor.Exit(eventHandler);
                }
            }
        }

        /// <summary>
        /// Rebinds the hardware to the HardwareManager.
        /// </summary>
        /// <param name="hardwareManager">Reference to the HardwareManager instance.  Contains the State members.</param>
        /// <returns>True if the hardware needs to be reinitialized</returns>
        public virtual bool ReBind(HardwareManager hardwareManager)
        {
            // The default is to report no re-init needed, so ReBindObject leaves the board
            // considered re-initialised.
            return false;
        }

        /// <summary>
        /// TaskRunner routine to run before Bind-Init.
        /// Hardware can do the work to assure all bound latches are ready to use.
        /// </summary>
        public virtual void PreInit()
        {

        }


        /// <summary>
        /// TaskRunner routine for Init-Dismiss-Shutdown life cycle.
        /// </summary>
        public virtual void Init()
        {
        }


        /// <summary>
        /// TaskRunner routine for Init-Dismiss-Shutdown life cycle.
        /// </summary>
        public virtual void ReInit()
        {
        }


        /// <summary>
        /// TaskRunner routine for Init-Dismiss-Shutdown life cycle.
        /// </summary>
        public virtual void Dismiss()
        {
        }


        /// <summary>
        /// TaskRunner routine for Init-Dismiss-Shutdown life cycle.
        /// </summary>
        public virtual void Shutdown()
        {
        }


        /// <summary>
        /// Generic interface to update an assembly.
        /// </summary>
        /// <param name="sourceFile"></param>
        public virtual void UpdateAssembly(string sourceFile)
        {
            // These base implementations always throw. Only boards that override them support the
            // operation.
            throw new Exception("LogicalMeasHW.UpdateAssembly() - Derived class implementation does not exist");
        }


        /// <summary>
        /// Generic interface to write a cal file.
        /// </summary>
        public virtual void WriteCalFile(int calFileNumber, DataTable calFile)
        {
            throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to write a cal file.
        /// </summary>
        public virtual void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to write a cal file.
        /// </summary>
        public virtual void WriteCalFile(int calFileNumber, IntegerCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to write a cal file.
        /// </summary>
        public virtual void WriteCalFile(int calFileNumber, FlatnessCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist");
        }
        /// <summary>
        /// Generic interface to read a cal file.
        /// </summary>
        public virtual void ReadCalFile(int calFileNumber, FlatnessCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to read a cal file.
        /// </summary>
        public virtual void ReadCalFile(int calFileNumber, DataTable calFile)
        {
            throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to read a cal file.
        /// </summary>
        public virtual void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist");
        }

        /// <summary>
        /// Generic interface to read a cal file.
        /// </summary>
        public virtual void ReadCalFile(int calFileNumber, IntegerCalFile calFile)
        {
            throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist");
        }


        /// <summary>
        /// Generic interface to determine if board has eeprom(s) that can be programmed
        /// </summary>
        public virtual bool IsProgramable()
        {
            // The default is not programmable, and UpdateFormat matters only for boards that
            // return true here.
            return false;
        }

        /// <summary>
        /// Return programmer file format for update files (defaulted to xsvf)
        /// </summary>
        public virtual string UpdateFormat()
        {
            return "xsvf";
        }

        /// <summary>
        /// A wrapper for the ReBind method.
        /// on a Rebind ourInit and ourReInit (during a RE-scan) are triggered.
        /// </summary>
        /// <param name="hardwareManager">Reference to the HardwareManager instance.  Contains the State members.</param>
        public void ReBindObject(HardwareManager hardwareManager)
        {
            // When ReBind returns true, m_AmReInited is cleared so that the next InitObject call
            // runs ReInit on this board and its children.
            m_AmReInited = ( ReBind(hardwareManager) == true ) ? false : true;
        }


        /// <summary>
        /// PreInit life cycle method that can be overridden  in descendant classes
        /// </summary>
        /// <param name="sb">String to report status or exception information up the stack</param>
        public void PreInitObject(StringBuilder sb)
        {
            // Pre-init runs at most once per object. The flag is set before the children are
            // visited, so a cycle of board references stops rather than recursing.
            if (m_AmPreInited == false)
            {
                m_AmPreInited = true;

                MemberInfo[] memberInfo;
                BindingFlags bindingFlags = BindingFlags.Instance |
                                                BindingFlags.Static |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic;

                Type thisType = GetType();

                // The walk covers each type from the concrete class up to, but not including,
                // LogicalMeasHW. Private fields declared in intermediate base classes are found
                // this way. Every board-typed field is pre-inited before this board, which gives
                // dependency order. The loop assumes GetType is a strict subclass, which holds
                // because the class is abstract.
                do
                {
                    memberInfo = thisType.GetMembers(bindingFlags);
                    for (int i = 0; i < memberInfo.Length; i++)
                    {
                        if (memberInfo[i].MemberType == MemberTypes.Field)
                        {
                            FieldInfo fieldInfo = memberInfo[i] as FieldInfo;

                            // IsSubclassOf excludes a field declared exactly as LogicalMeasHW, so
                            // such a field is never visited.
                            if (fieldInfo.FieldType.IsSubclassOf(typeof(LogicalMeasHW)))
                            {
                                LogicalMeasHW logicalMeasHW = fieldInfo.GetValue(this) as LogicalMeasHW;
                                if (logicalMeasHW != null)
                                {
                                    // A child's failure is appended to sb and does not stop its
                                    // siblings or this board's own PreInit. The caller must
                                    // inspect sb.
                                    try
                                    {
                                        logicalMeasHW.PreInitObject(sb);
                                    }
                                    catch (Exception exc)
                                    {
                                        sb.Append(logicalMeasHW.Name);
                                        sb.Append(": ");
                                        sb.Append(exc.Message);
                                        sb.Append(",");
                                    }
                                }
                            }
                        }
                    }

                    thisType = thisType.BaseType;
                } while (thisType != typeof(LogicalMeasHW));

                // This board's own PreInit runs last, after all the boards it holds.
                PreInit();
            }
        }


        public void InitObject(StringBuilder sb)
        {
            // The first-time state is captured before the flags are set, because it decides later
            // whether Init or ReInit runs.
            bool firstTimeInitialized = ( m_AmInited == false );

            // The body runs on the first call or when a rebind requested re-init. Setting the
            // flags first stops shared or cyclic references from initialising the same board twice
            // in one pass.
            if (m_AmInited == false || m_AmReInited == false)
            {
                m_AmInited = true;
                m_AmReInited = true;

                MemberInfo[] memberInfo;
                BindingFlags bindingFlags = BindingFlags.Instance |
                                                 BindingFlags.Static |
                                                 BindingFlags.Public |
                                                 BindingFlags.NonPublic;

                Type thisType = GetType();
                do
                {
                    memberInfo = thisType.GetMembers( bindingFlags );
                    for (int i = 0; i < memberInfo.Length; i++)
                    {
                        if (memberInfo[i].MemberType == MemberTypes.Field)
                        {
                            FieldInfo fieldInfo = memberInfo[i] as FieldInfo;

                            if (fieldInfo.FieldType.IsSubclassOf(typeof(LogicalMeasHW)))
                            {
                                LogicalMeasHW logicalMeasHW = fieldInfo.GetValue(this) as LogicalMeasHW;
                                if (logicalMeasHW != null)
                                {
                                    try
                                    {
                                        // Children are initialised before their parent, and each
                                        // child independently picks Init or ReInit from its own
                                        // flags.
                                        logicalMeasHW.InitObject(sb);
                                    }
                                    catch (Exception exc)
                                    {
                                        sb.Append(logicalMeasHW.Name);
                                        sb.Append(": ");
                                        sb.Append(exc.Message);
                                        sb.Append(",");
                                    }
                                }
                            }
                        }
                    }

                    thisType = thisType.BaseType;
                } while (thisType != typeof(LogicalMeasHW));

                
                // Init runs only once in an object's life, and every later pass after a rebind
                // runs ReInit.
                if( firstTimeInitialized )
                   Init();
                else
                   ReInit();
            }
        }


        private bool m_AmPreInited;
		/// <summary>
		///  Indicates that this module has been initialized, for CRD dependency
		/// </summary>
		private bool m_AmInited;


        /// <summary>
        /// Indicates that this module (and its sub-modules) have
        /// been reinitialized since the last power-up.
        /// </summary>
        private bool m_AmReInited;


        /// <summary>
        /// Reports errors up the food chain
        /// </summary>
        /// <param name="reportType">Enumerated Report type</param>
        /// <param name="reportString">String message describing exception or error</param>
        public void insertError( ReportEnumType reportType, string reportString )
        {
            insertReport(reportType, reportString);
        }


        /// <summary>
        /// Reports warnings up the food chain
        /// </summary>
        /// <param name="reportType">Enumerated Report type</param>
        /// <param name="reportString">String message describing exception or error</param>
        public void insertWarning( ReportEnumType reportType, string reportString )
        {
            insertReport(reportType, reportString);
        }

        /// <summary>
        /// Reports errors or warnings up the food chain
        /// </summary>
        /// <param name="reportType">Enumerated Report type</param>
        /// <param name="reportString">String message describing exception or error</param>
        public void insertReport( Agilent.Physics.ReportEnumType reportType, string reportString )
        {
            m_HadsErrorBuilder.insertReport(reportType, reportString);
            // Every report is also traced as Critical, warnings included, because insertError and
            // insertWarning both route here.
            PhysicsTrace.Trace(TraceEventType.Critical, string.Format("LogicalMeasHW.insertReport() - Orphaned error report in logical hardware object: {0} - {1}",
                                                                    reportType.ToString(), reportString));
        }


        /// <summary>
        /// Fault Detective data uses the BasicCalFile because it can accommodate the database.
        /// </summary>
        /// <param name="file">Basic calibration file used as a container</param>
        /// <param name="eepromLatch">Eeprom latch to write basic cal file to.</param>
        public void WriteFaultDetectiveData(BasicCalFile file, EepromLatch eepromLatch)
        {
            // Exactly 107 rows are required: the date, the two scores, and the ASCII rows 3
            // through 106.
            if (file.Indices == null || (file.Indices.Count != 107))
                throw new Exception(String.Format("LogicalMeasHW.WriteFaultDetectiveData() - {0}; Database table count error",
                                        file.FileName));

            FaultDetectiveData faultDetectiveData = new FaultDetectiveData(eepromLatch, FAULTDETBYTELEN);

            foreach (int index in file.Indices)
            {
                double val = file.GetValue(index);
                switch(index)
                {
                    case (int)CalFileIndices.DateTimeIndex:
                        DoubleToInt64 date;
                        // The two fields overlay the same 8 bytes, so this reinterprets the
                        // double's bit pattern as an integer rather than converting its value.
                        date.Int64Field = 0; 
                        // Unnecessary
                        // Initilization quieting the compiler
                        date.DoubleField = 0.0;
                        Int64ToUInt64 macdate;
                        macdate.UInt64Field = 0;

                        date.DoubleField = val;
                        // The double's bits are stored big-endian in the EEPROM.
                        // ReadFaultDetectiveData reverses this through NetworkToHostOrder.
                        macdate.Int64Field = IPAddress.HostToNetworkOrder(date.Int64Field);
                        faultDetectiveData.DateTime = macdate.UInt64Field;
                        break;
                    case (int)FaultDetectiveIndices.TotalFailIndex:
                        // The score is stored as hundredths rounded half up and big-endian, so
                        // 12.345 becomes 1235. The cast to short wraps any value above 327.67.
                        faultDetectiveData.FailTotal = IPAddress.HostToNetworkOrder((short)(val * 100 + .5));
                        break;
                    case (int)FaultDetectiveIndices.LikelyFailIndex:
                        faultDetectiveData.FailLikely = IPAddress.HostToNetworkOrder((short)(val * 100 + .5));
                        break;
                    default:
                        // Rows 3 through 106 map to AsciiData[0..103], and each value is truncated
                        // to a byte, so 65.9 becomes 65. Any other row throws before the write.
                        if ((index >= (int)FaultDetectiveIndices.FirstASCIIIndex) && (index <= DUTSNUMINDEX ))
                        {
                            faultDetectiveData.AsciiData[index - (int)FaultDetectiveIndices.FirstASCIIIndex] = (byte)val;
                        }
                        else
                            throw new Exception(String.Format("LogicalMeasHW.WriteFaultDetectiveData() - {0}; Database table overflow",
                                                    file.FileName));
                        break;
                }
            }

            // The checksum is computed over the populated fields before Write and is stored
            // big-endian. ReadFaultDetectiveData rejects the data on a mismatch.
            faultDetectiveData.CheckSum = IPAddress.HostToNetworkOrder(faultDetectiveData.ComputeCheckSum());

            faultDetectiveData.Write();
        }



        /// <summary>
        /// Read Fault Detective data and populate "file"
        /// </summary>
        /// <param name="file">File structure to hold the data</param>
        /// <param name="eepromLatch">Eeprom to read from</param>
        public void ReadFaultDetectiveData(BasicCalFile file, EepromLatch eepromLatch)
        {
            if (file.Indices == null || (file.Indices.Count != 107))
                throw new Exception(String.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Database table count error",
                                        file.FileName));

            // This uses the same 118-byte layout as the write. The checksum is verified before any
            // value reaches file, so a corrupt image leaves file untouched.
            FaultDetectiveData faultDetectiveData = new FaultDetectiveData(eepromLatch, FAULTDETBYTELEN);

            // Read data into eepromCalData buffer
            faultDetectiveData.Read();

            Int16 checkSum = IPAddress.NetworkToHostOrder(faultDetectiveData.CheckSum);
            Int16 computedCheckSum = faultDetectiveData.ComputeCheckSum();
            if (checkSum != computedCheckSum)
                throw new Exception(String.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Checksum failure", eepromLatch.Name));

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case (int)CalFileIndices.DateTimeIndex:

                        DoubleToInt64 val;
                        val.Int64Field = 0;
                        // Unnecessary
                        // Initilization quieting the compiler
                        val.DoubleField = 0.0;
                        Int64ToUInt64 date;
                        date.Int64Field = 0;

                        date.UInt64Field = faultDetectiveData.DateTime;
                        // This undoes the write: the big-endian integer bits are swapped back and
                        // reinterpreted as the original double.
                        val.Int64Field = IPAddress.NetworkToHostOrder(date.Int64Field);
                        file.SetValue(index, val.DoubleField, false);
                        break;
                    case (int)FaultDetectiveIndices.TotalFailIndex:
                        // Hundredths are turned back into the score, so 1235 reads as 12.35.
                        double totalFail = IPAddress.NetworkToHostOrder(faultDetectiveData.FailTotal) / 100.0;
                        file.SetValue(index, totalFail, false);
                        break;
                    case (int)FaultDetectiveIndices.LikelyFailIndex:
                        double likelyFail = IPAddress.NetworkToHostOrder(faultDetectiveData.FailLikely) / 100.0;
                        file.SetValue(index, likelyFail, false);
                        break;
                    default:
                        if ((index >= (int)FaultDetectiveIndices.FirstASCIIIndex) && (index <= DUTSNUMINDEX))
                        {
                            double val1 = faultDetectiveData.AsciiData[index - (int)FaultDetectiveIndices.FirstASCIIIndex];
                            file.SetValue(index, val1, false);
                        }
                        else
                            throw new Exception(String.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Database table overflow",
                                                    file.FileName));
                        break;
                }
            }
        }


		/// <summary>
		/// Boards order by Name using the culture-sensitive string.CompareTo. A non-board or null
		/// argument throws NullReferenceException.
		/// </summary>
		public int CompareTo(object obj)
		{
			LogicalMeasHW logicalHardware = obj as LogicalMeasHW;
			return this.Name.CompareTo( logicalHardware.Name );
		}

        /// <summary>
        /// Flushes the IO buffers of all ILBs
        /// </summary>
        protected void FlushIoBuffers()
        {
            // With no board set registered, this does nothing.
            if (sm_ILBs != null)
            {
                foreach (ILBControl ilbControl in sm_ILBs)
                {
                    ilbControl.FlushIo();
                }    
            }
        }

        /// <summary>
        /// Computes the SPD Data Checksum on a given array of bytes. 
        /// </summary>
        /// <param name="data">byte array</param>
        /// <param name="byteLen">byte array length</param>
        /// <returns>checksum computed</returns>
        protected byte ComputeSpdChecksum(byte[] data, int byteLen)
        {
            // This is the byte sum modulo 256, because byte addition wraps: 200 + 100 gives 44.
            // Only the first byteLen bytes are summed.
            byte checksum = 0;

            for (int i = 0; i < byteLen; i++)
            {
                checksum += data[i];
            }
            return checksum;
        }

        /// <summary>
        /// Calibration file keys for Fault Detective section of cal file
        /// </summary>
        private class FaultDetectiveData:EepromCalData
        {

            /// <summary>
            /// EEPROM layout: DateTime at bytes 2–9, TotalScore at 10–11, LikelyScore at 12–13, and
            /// ASCII at 14–117. The assembly, model and serial ranges lie inside the ASCII range.
            /// </summary>
            private UInt64 m_DateTime;
            private Int16 m_FailTotal;
            private Int16 m_FailLikely;
            private byte[] m_AsciiData;
            private byte[] m_FailAssy;
            private byte[] m_DutModel;
            private byte[] m_DutSnum;

            /// <summary>
            /// FaultDetectiveData calfile constructor
            /// </summary>
            /// <param name="eepromLatch">EepromLatch used in configuration</param>
            /// <param name="byteCount">FaultDetectiveData bytecount constant</param>
            public FaultDetectiveData(EepromLatch eepromLatch, int byteCount): base(eepromLatch, byteCount)
            {
                // 104 bytes covers ASCII rows 3 through 106, and 14 + 104 = 118 = FAULTDETBYTELEN.
                m_AsciiData = new byte[104]; 
                m_FailAssy  = new byte[ASSYBYTELEN];    //  Assemblies
                m_DutModel  = new byte[MODELBYTELEN];   //  Model number - maximum byte length
                m_DutSnum   = new byte[SNUMBYTELEN];    //  Serial number - max byte length
            }

            /// <summary>
            /// Date and time of cal run
            /// </summary>
            public UInt64 DateTime
            {
                get { return m_DateTime; }
                set { m_DateTime = value; }
            }

            /// <summary>
            /// Total failure of cal run
            /// </summary>
            public Int16 FailTotal
            {
                get { return m_FailTotal; }
                set { m_FailTotal = value; }
            }

            /// <summary>
            /// Like assemblies faliure percent of cal run
            /// </summary>
            public Int16 FailLikely
            {
                get { return m_FailLikely; }
                set { m_FailLikely = value; }
            }

            /// <summary>
            /// ASCII Data from faulting testnumbers
            /// </summary>
            public byte[] AsciiData
            {
                get { return m_AsciiData; }
                set { m_AsciiData = value; }
            }

            /// <summary>
            /// Failing assemblies
            /// </summary>
            public byte[] FailAssy
            {
                get { return m_FailAssy; }
                set { m_FailAssy = value; }
            }

            /// <summary>
            /// Dut Model No
            /// </summary>
            public byte[] DutModel
            {
                get { return m_DutModel; }
                set { m_DutModel = value; }
            }

            /// <summary>
            /// Dut Serial No
            /// </summary>
            public byte[] DutSnum
            {
                get { return m_DutSnum; }
                set { m_DutSnum = value; }
            }

            /// <summary>
            /// EepromCalData data array copies to and from class local properties
            /// </summary>
            /// <param name="direction">Enumerated value direction to copy (To or from class properties)</param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                //  Populate fields
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter uses host byte order, so the big-endian swap is done by the
                    // callers, not here.
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    m_FailTotal = BitConverter.ToInt16(m_EepromData, TOTALSCOREINDEX);
                    m_FailLikely = BitConverter.ToInt16(m_EepromData, LIKELYSCOREINDEX);
                    Buffer.BlockCopy(m_EepromData, ASCIIDATA, m_AsciiData, 0, m_AsciiData.Length);
                    Buffer.BlockCopy(m_EepromData, LIKELYASSYINDEX, m_FailAssy, 0, m_FailAssy.Length);
                    Buffer.BlockCopy(m_EepromData, DUTMODELINDEX, m_DutModel, 0, m_DutModel.Length);
                    Buffer.BlockCopy(m_EepromData, DUTSNUMINDEX, m_DutSnum, 0, m_DutSnum.Length);
                }
                //  Populate data array
                else
                {
                    // The assembly, model and serial fields are views of the ASCII bytes. The
                    // ASCII copy goes last, so the rows that WriteFaultDetectiveData fills reach
                    // the EEPROM.
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_FailTotal), 0, m_EepromData, TOTALSCOREINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_FailLikely), 0, m_EepromData, LIKELYSCOREINDEX, 2);
                    Buffer.BlockCopy(m_FailAssy, 0, m_EepromData, LIKELYASSYINDEX, m_FailAssy.Length);
                    Buffer.BlockCopy(m_DutModel, 0, m_EepromData, DUTMODELINDEX, m_DutModel.Length);
                    Buffer.BlockCopy(m_DutSnum, 0, m_EepromData, DUTSNUMINDEX, m_DutSnum.Length);
                    Buffer.BlockCopy(m_AsciiData, 0, m_EepromData, ASCIIDATA, m_AsciiData.Length);
                }
            }
        }

        /// <summary>
        /// Structure for storing a doubleing point value as an integer
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DoubleToInt64
        {
            /// <summary>
            /// Double field
            /// </summary>
            [FieldOffset(0)]
            public double DoubleField;

            /// <summary>
            /// Integer field
            /// </summary>
            [FieldOffset(0)]
            public Int64 Int64Field;
        }

        /// <summary>
        /// Structure for converting a doubleing point value to an unsigned integer
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DoubleToUInt64
        {
            /// <summary>
            /// Double field
            /// </summary>
            [FieldOffset(0)]
            public double DoubleField;

            /// <summary>
            /// Unsigned integer field
            /// </summary>
            [FieldOffset(0)]
            public UInt64 UInt64Field;
        }

        /// <summary>
        /// Structure for converting a float to unsigned integer.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FloatToUInt32
        {
            /// <summary>
            /// Float field.
            /// </summary>
            [FieldOffset(0)]
            public float FloatField;

            /// <summary>
            /// UInt32 field.
            /// </summary>
            [FieldOffset(0)]
            public UInt32 UInt32Field;
        }

        /// <summary>
        /// Structure for converting a float to integer.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FloatToInt32
        {
            /// <summary>
            /// Float field.
            /// </summary>
            [FieldOffset(0)]
            public float FloatField;

            /// <summary>
            /// Integer field.
            /// </summary>
            [FieldOffset(0)]
            public Int32 Int32Field;
        }

        /// <summary>
        /// Class for converting two 8 bit bytes to a 16 bit signed integer
        /// </summary>
        public class TwoBytesToShort
        {
            /// <summary>
            /// Byte order follows BitConverter, meaning host order and little-endian on usual .NET
            /// platforms.
            /// </summary>
            private byte[] m_Bytes = new byte[2];

            /// <summary>
            /// Returns the internal byte buffer.
            /// </summary>
            public byte[] Bytes
            {
                get { return m_Bytes; }
            }

            /// <summary>
            /// Two bytes to 16 bit short value conversion
            /// </summary>
            public Int16 Value
            {
                get { return BitConverter.ToInt16(m_Bytes, 0); }
                set { Buffer.BlockCopy(BitConverter.GetBytes(value), 0, m_Bytes, 0, 2); }
            }
        }

        /// <summary>
        /// Class for converting four 8 bit bytes to a 32 bit signed integer
        /// </summary>
        public class FourBytesToInt
        {
            /// <summary>
            /// Byte order follows BitConverter, like TwoBytesToShort.
            /// </summary>
            private byte[] m_Bytes = new byte[4];

            /// <summary>
            /// Returns the internal byte buffer.
            /// </summary>
            public byte[] Bytes
            {
                get { return m_Bytes; }
            }

            /// <summary>
            /// Four bytes to 32 bit int value conversion
            /// </summary>
            public Int32 Value
            {
                get { return BitConverter.ToInt32(m_Bytes, 0); }
                set { Buffer.BlockCopy(BitConverter.GetBytes(value), 0, m_Bytes, 0, 4); }
            }
        }

        /// <summary>
        /// Structure for converting a 32bit signed integer to an unsigned integer
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int32ToUInt32
        {
            /// <summary>
            /// Int32 field
            /// </summary>
            [FieldOffset(0)]
            public Int32 Int32Field;
            
            /// <summary>
            /// Unisgned integer 32 field
            /// </summary>
            [FieldOffset(0)]
            public UInt32 UInt32Field;
        }

        /// <summary>
        /// Structure for converting a Int16 to UInt16 and back
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int16ToUInt16
        {
            /// <summary>
            /// Int16 field
            /// </summary>
            [FieldOffset(0)]
            public Int16 Int16Field;
            
            /// <summary>
            /// Unisgned integer 16 field
            /// </summary>
            [FieldOffset(0)]
            public UInt16 UInt16Field;
        }

        /// <summary>
        /// Structure for converting a 64bit integer to an unsigned integer
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int64ToUInt64
        {
            /// <summary>
            /// Integer field
            /// </summary>
            [FieldOffset(0)]
            public Int64 Int64Field;
            
            /// <summary>
            /// Unsigned integer field
            /// </summary>
            [FieldOffset(0)]
            public UInt64 UInt64Field;
        }

        /// <summary>
        /// Common consts utilized by subclasses of LogicalMeasHW
        /// The naming convention is BandLockState.member
        /// for example, BandLockState.NotBandLocked
        /// </summary>
        public static class BandLockState
        {
            /// <summary>
            /// The value -1 marks a board that is not band-locked.
            /// </summary>
            public const int NotBandLocked = -1;
        }
	}
}
