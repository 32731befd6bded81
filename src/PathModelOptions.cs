/*
 * Keeps the instrument's path, model, serial number and installed option codes in one shared
 * instance, and applies those options to the HWCapabilities calibration row. Setup needs three
 * calls in order. Build stores the identity and creates an empty option table, Bind fetches the
 * OptionMap hardware object, and Init fills the table from OptionMap, raises each row limit that
 * the installed options allow, and writes the row back. After Build, IsOption, LongChassis and
 * HasmmWaveOption read the stored option list and family.
 */
using System;
using System.Collections;

using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// PathModelOptions class dfines model number and option status. The 
    /// object will be built at the system start up and is accessible to 
    /// all core hardware, measurement, HMA, signal, SPAN objects.
    /// </summary>
    public class PathModelOptions
    {
        // make class singleton
        public static PathModelOptions Instance
        {
            // Checks m_Instance once without the lock and again inside it, so only one thread
            // creates the instance and later calls skip locking.
            get
            {
                if (m_Instance == null)
                {
                    System.Threading.Monitor.Enter(m_SyncRoot);
                    if (m_Instance == null)
                        m_Instance = new PathModelOptions();
                    System.Threading.Monitor.Exit(m_SyncRoot);
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the object; every
        /// field stays null until Build runs.
        /// </summary>
        private PathModelOptions()
        {
        }

        public string Path
        {
            get { return m_HadsPath; }
        }

        /// <summary>
        /// Returns the family argument given to Build; ProductFamily holds the value converted from
        /// it.
        /// </summary>
        public string ProductFamilyModel
        {
            get { return m_FamilyModel; }
        }

        public string ProductFamily
        {
            get { return m_ProductFamily; }
        }

        public string Model
        {
            get { return m_Model; }
        }

        public string[] Options
        {
            get { return m_Options; }
        }
        public string SerialNumber
        {
            get { return m_SerialNumber; }
        }


        #region Built At Startup
        // engine.cpp - void CPU2Application::SetHads(HadsConfigTbl *config) 
        // * main.cpp - main()
        public void Build(string hadsPath, string family, string model,
                string[] options, string serialnumber)
        {
            // The options array reference is stored as given.
            m_HadsPath = hadsPath;
            m_FamilyModel = family;
            m_Model = model;
            m_Options = options;
            m_SerialNumber = serialnumber;
            
            // The physics path is set only while it is still null, so an earlier value wins.
            if (Agilent.Physics.PhysicsPath.Instance.Path == null)
            {
                Agilent.Physics.PhysicsPath.Instance.Path = hadsPath;
            }
            
            // LongChassis, IsExtFreqRefOption and the Init branches all compare against this
            // derived family.
            m_ProductFamily = Agilent.Physics.PhysicsModelFamilyConverter.Instance.GetFamilyFromModel(m_FamilyModel);

            // The table starts empty and only Init fills it. If Build never ran, Init leaves the
            // row untouched, because it checks m_OptionKeys for null.
            m_OptionKeys = new Hashtable();
        }

        // optionMap is initialized in FeldsparHM() and bind to member function
        public void Bind(HardwareManager hwMgr)
        {
             // The as cast leaves m_OptionMap null when the hardware is not an OptionMap. Init
             // must not run before Bind has set this field, because FillHashTable reads every
             // value from it.
             m_OptionMap = hwMgr.GetHardware("OptionMap") as OptionMap;
        }

        // for some reason, can't be in the above Build() FUnc as it cause external core dump
        public void Init()
        {
            // Refills the option table first, so Init uses the OptionMap values as they are now.
            // Each installed option matches at most one branch of the chain below, and options
            // with no table key are skipped.
            FillHashTable();

            // populate value for HW option modify HW Capabilities parm
                // refeerence from ModelOptions.cs line from 2243
            if ((m_OptionKeys != null) && (m_Options != null))
            {
                HwCapabilitiesCalFile hwCapFile =
                    AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;

                HwCapabilitiesCalFile.HwCapabilitiesRow hwCapRow = null;
                // When the cal file or its row is missing there is no row to update, so Init stops
                // here.
                if (hwCapFile != null && hwCapFile.GetRow().RowFound)
                {
                    hwCapRow = hwCapFile.GetRow();
                }
                else
                {
                    return;
                }

                for (int i=0; i < m_Options.Length; i++)
                {
                    // Matching is exact and case-sensitive, because Hashtable string keys use the
                    // default string comparison.
                    if (m_OptionKeys.ContainsKey(m_Options[i].ToString()))
                    {
                        if (IsFrequencyBreakOption(m_Options[i].ToString()))
                        {
                            // Frequency options only raise MaxFreq. With MaxFreq at 10 and
                            // installed options whose table values are 20 and 15, MaxFreq ends at
                            // 20 whatever their order.
                            if (hwCapRow.MaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.MaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                        }
                        else if (IsIFBwOption(m_Options[i].ToString()))
                        {
                            // An IF bandwidth option raises both MaxIFBW and MaxBBIQ1ChBW to its
                            // table value.
                            if (hwCapRow.MaxIFBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.MaxIFBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            if (hwCapRow.MaxBBIQ1ChBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.MaxBBIQ1ChBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                        }
                        else if (IsBBIQBwOption(m_Options[i].ToString()))
                        {
                            // This option raises MaxBBIQ1ChBW to its own value, and raises MaxIFBW
                            // to at least the B25 table value even when B25 is not installed.
                            if (hwCapRow.MaxBBIQ1ChBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.MaxBBIQ1ChBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            if (hwCapRow.MaxIFBW < Convert.ToDouble(m_OptionKeys["B25"]))
                            {
                                hwCapRow.MaxIFBW = Convert.ToDouble(m_OptionKeys["B25"]);
                            }
                        }
                        else if (IsRFPreampOption(m_Options[i].ToString()))
                        {
                            // The flag is set unconditionally, while the frequency limit only ever
                            // moves up.
                            hwCapRow.RFPreamp = true;
                            if (hwCapRow.RFPreampMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.RFPreampMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                        }
                        else if (IsUWPreampOption(m_Options[i].ToString()))
                        {
                            // A UW preamp option turns on both RFPreamp and UWPreamp.
                            hwCapRow.RFPreamp = true;
                            hwCapRow.UWPreamp = true;

                            // to cover a case when serial number in registry requires Preamp even though
                            // user didn't have option in its serial number. In this case, RFPreampMaxFreq
                            // will be 0 or fault and break the preselector measurement that they use the 
                            // value to determine the frequency range they will use the preamps. 
                            if (hwCapRow.RFPreampMaxFreq == 0)
                            {
                                // The P03 key is always present after FillHashTable, so this
                                // lookup finds a value even when P03 is not installed.
                                hwCapRow.RFPreampMaxFreq = Convert.ToDouble(m_OptionKeys["P03"]); 
                            }

                            // On the EXA family, P07 takes the P08 table value outright, even when
                            // that lowers a larger value set by an earlier option. Other families
                            // and other options only raise UWPreampMaxFreq.
                            if (ProductFamily.CompareTo("EXA") == 0 &&
                                (m_Options[i].ToString().CompareTo("P07") == 0))
                            {
                                hwCapRow.UWPreampMaxFreq = Convert.ToDouble(m_OptionKeys["P08"]);
                            }
                            else if (hwCapRow.UWPreampMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.UWPreampMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                        }
                        else if (IsElecAttenOption(m_Options[i].ToString()))
                        {
                            // The flag is set unconditionally, and EAttenMaxFreq is only raised.
                            hwCapRow.EAtten = true;
                            if (hwCapRow.EAttenMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwCapRow.EAttenMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                        }
                        else if (IsFineStepAttenuator(m_Options[i].ToString()))
                        {
                            // The fine-step attenuator sets MechAttenStep outright: 10 for the
                            // CXA_m family and 2 for every other family.
                            if (ProductFamily.CompareTo("CXA_m") != 0)
                            {
                                hwCapRow.MechAttenStep = 2;
                            }
                            else
                            {
                                hwCapRow.MechAttenStep = 10;
                            }
                        }
                        else if (IsBbiqOption(m_Options[i].ToString()))
                        {
                            hwCapRow.BBIQHwEnabled = true;
                        }
                        else if (IsExtFreqRefOption(m_Options[i].ToString()))
                        {
                            // IsExtFreqRefOption matches R13 only on EXA, so other families leave
                            // MaxExtRefFreq alone. On EXA the table value is assigned even when it
                            // is smaller.
                            hwCapRow.MaxExtRefFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                        }
                        else if (IsLowNoisePathOption(m_Options[i].ToString()))
                        {
                            // The LNP table value is converted to bool and assigned directly, so
                            // it can also turn LowBandSwitchBypass off.
                            hwCapRow.LowBandSwitchBypass = Convert.ToBoolean(m_OptionKeys[m_Options[i].ToString()]);
                        }
                    }
                }
                // The row is written back once, after all options are applied, and only when the
                // cal file and the row were found.
                hwCapFile.SetRow(hwCapRow);
            }
        }

        #endregion

        /// <summary>	
        /// Check the input option in the loaded option table			
        /// </summary>
        /// <param name="queryOption"> Check the given keyword option in loaded option table </param>
        public bool IsOption(string queryOption)
        {
            // Stops at the first exact, case-sensitive match. A null query returns false, but a
            // null options array throws, so Build must have stored one.
            bool ret = false;

            if (queryOption != null)
            {
                for (int i = 0; i < m_Options.Length; i++)
                {
                    if (queryOption.Equals(m_Options[i]))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>	
        /// I/F that provides the long chassis or not						
        /// </summary>
        public bool LongChassis()
        {
            // True only when the family derived in Build is exactly PXA. Build must have run,
            // because m_ProductFamily is dereferenced.
            bool retVal = false;

            if (m_ProductFamily.CompareTo("PXA") == 0)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>	
        /// I/F determine if mmWave option enabled
        /// </summary>
        public bool HasmmWaveOption()
        {
            // All eight codes are also frequency-break options, so each one that is installed also
            // feeds MaxFreq in Init.
            return IsOption("5CX")
                || IsOption("590")
                || IsOption("HCX")
                || IsOption("550")
                || IsOption("544")
                || IsOption("543")
                || IsOption("540")
                || IsOption("532");
        }

        #region Local Memeber functions

        // checking helper functions
        // reference from MeasurementSetupScript.py line#2284
        private bool IsFrequencyBreakOption(string option)
        {
            // Like the other Is helpers, this returns false for null and matches exact strings
            // only. Every code listed here has a key in FillHashTable.
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("503"))
                    || (option.Equals("504"))
                    || (option.Equals("506"))
                    || (option.Equals("507"))
                    || (option.Equals("508"))
                    || (option.Equals("513"))
                    || (option.Equals("514"))
                    || (option.Equals("526"))
                    || (option.Equals("532"))
                    || (option.Equals("540"))
                    || (option.Equals("543"))
                    || (option.Equals("544"))
                    || (option.Equals("550"))
                    || (option.Equals("590"))
                    || (option.Equals("5CX"))
                    || (option.Equals("HCX")))
                    ;
            }
            return ret;
        }

        private bool IsIFBwOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("B25"))
                    || (option.Equals("B40")))
;
            }
            return ret;
        }

        private bool IsBBIQBwOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("S40")))
;
            }
            return ret;
        }

        private bool IsRFPreampOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("P03")))
;
            }
            return ret;
        }

        private bool IsUWPreampOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                // Ten codes, each with its own OptionMap value in the table.
                ret = ((option.Equals("P06"))
                    || (option.Equals("P07"))
                    || (option.Equals("P08"))
                    || (option.Equals("P13"))
                    || (option.Equals("P26"))
                    || (option.Equals("P32"))
                    || (option.Equals("P40"))
                    || (option.Equals("P43"))
                    || (option.Equals("P44"))
                    || (option.Equals("P50")))
;
            }
            return ret;
        }

        private bool IsElecAttenOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("EA3")))
;
            }
            return ret;
        }

        private bool IsFineStepAttenuator(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("FSA")))
;
            }
            return ret;
        }

        private bool IsBbiqOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("BBA")))
;
            }

            return ret;
        }

        private bool IsExtFreqRefOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                // Unlike the other helpers, this one also depends on ProductFamily, so Build must
                // have run.
                ret = ((option.Equals("R13")) && (ProductFamily.Equals("EXA")))
;
            }

            return ret;
        }

        private bool IsLowNoisePathOption(string option)
        {
            bool ret = false;

            if (option != null)
            {
                ret = ((option.Equals("LNP")))
;
            }

            return ret;
        }
        // Actually Calibration class should handle the data file 
        // we will be using object that reference from Calibration objet. 
        // For now we are building poral of the Registry in Core for early testing
        private void FillHashTable()
        {
            if (m_OptionKeys != null)
            {
                // just to be safe
                m_OptionKeys.Clear();

                // Keys B25, P03 and P08 must stay in this table, because Init reads them directly
                // by name, not only through installed options.
                m_OptionKeys.Add("503", m_OptionMap.Max503);
                m_OptionKeys.Add("504", m_OptionMap.Max504);
                m_OptionKeys.Add("506", m_OptionMap.Max506);
                m_OptionKeys.Add("507", m_OptionMap.Max507);
                m_OptionKeys.Add("508", m_OptionMap.Max508);
                m_OptionKeys.Add("513", m_OptionMap.Max513);
                m_OptionKeys.Add("514", m_OptionMap.Max513);
                m_OptionKeys.Add("526", m_OptionMap.Max526);
                m_OptionKeys.Add("532", m_OptionMap.Max532);
                m_OptionKeys.Add("540", m_OptionMap.Max540);
                m_OptionKeys.Add("543", m_OptionMap.Max543);
                m_OptionKeys.Add("544", m_OptionMap.Max544);
                m_OptionKeys.Add("550", m_OptionMap.Max550);
                m_OptionKeys.Add("590", m_OptionMap.Max590);
                m_OptionKeys.Add("5CX", m_OptionMap.Max5CX);
                m_OptionKeys.Add("HCX", m_OptionMap.MaxHCX);
                m_OptionKeys.Add("B25", m_OptionMap.MaxB25);
                m_OptionKeys.Add("B40", m_OptionMap.MaxB40);
                m_OptionKeys.Add("S40", m_OptionMap.MaxS40);


                m_OptionKeys.Add("P03", m_OptionMap.MaxP03);
                m_OptionKeys.Add("P06", m_OptionMap.MaxP06);
                m_OptionKeys.Add("P07", m_OptionMap.MaxP07);
                m_OptionKeys.Add("P08", m_OptionMap.MaxP08);
                m_OptionKeys.Add("P13", m_OptionMap.MaxP13);
                m_OptionKeys.Add("P26", m_OptionMap.MaxP26);
                m_OptionKeys.Add("P32", m_OptionMap.MaxP32);
                m_OptionKeys.Add("P40", m_OptionMap.MaxP40);
                m_OptionKeys.Add("P43", m_OptionMap.MaxP43);
                m_OptionKeys.Add("P44", m_OptionMap.MaxP44);
                m_OptionKeys.Add("P50", m_OptionMap.MaxP50);


                m_OptionKeys.Add("EA3", m_OptionMap.MaxEA3);
                m_OptionKeys.Add("FSA", m_OptionMap.FSA);
                m_OptionKeys.Add("BBA", m_OptionMap.BBA);


                m_OptionKeys.Add("R13", m_OptionMap.MaxR13);
                m_OptionKeys.Add("LNP", m_OptionMap.LNP);
            }
        }

        #endregion

        #region Memeber variables



        // Singleton for now but let's decide will this class in end up singleton or not later
        static PathModelOptions m_Instance;
        /// <summary>
        /// Lock object that guards creation of m_Instance.
        /// </summary>
        static object m_SyncRoot = new Object();

        // Initialize by hardware manger 
        private string m_HadsPath;
        private string m_ProductFamily;
        private string m_FamilyModel;
        private string m_Model;
        /// <summary>
        /// The array given to Build; IsOption, HasmmWaveOption and Init all read it.
        /// </summary>
        private string[] m_Options;
        /// <summary>
        /// Maps each option code to its OptionMap value; every Init rebuilds it.
        /// </summary>
        private Hashtable m_OptionKeys;
        private OptionMap m_OptionMap;
        private string m_SerialNumber;

        #endregion
    }
}
