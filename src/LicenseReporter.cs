/*
 * Checks whether a licence-dependent hardware object is present and warns if it is not. Bind looks
 * up a hardware object whose name is built from the configured LicenseDependentLHWO name and this
 * object's Suffix. Init then files a construction warning naming BoardName when that lookup
 * returned null. ReBind and ReInit repeat the same two steps, so the check runs again after a
 * rebind. Both properties must be set before Bind, since the name is composed there.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Reports a construction warning when the license dependent
    /// logical hardware object is not present.
    /// </summary>
    public class LicenseReporter : LogicalMeasHW
    {
        #region Constructors
        public LicenseReporter()
        { 
                m_LicenseDependentLHWOName = null;
                m_BoardName = null;
        }
        #endregion

        // =====================================================================
        // Overrides:
        // =====================================================================

        #region Overrides

        public override void Bind(HardwareManager hwMgr)
        {
            // For a name of "Preselector" and a Suffix of "1", this looks up "Preselector_1". A
            // null name formats as empty, giving "_1".
            m_LicenseDependentLHWO = hwMgr.GetHardware(String.Format("{0}_{1}", m_LicenseDependentLHWOName, Suffix));
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            Bind(hwMgr);
            // Always reports success, even when the lookup found nothing; the absence is reported
            // only by Init.
            return true;
        }

        public override void Init()
        {
            if (m_LicenseDependentLHWO == null)
            {
                Agilent.Physics.ReportEnumType reportType = Agilent.Physics.ReportEnumType.REPORT_MEAS_CFGR_WARNING_LICENSE_REPORTER;

                // The report carries m_BoardName, which stays null unless BoardName was set.
                Agilent.Physics.HadsErrorBuilder.Instance.insertConstructionReport(reportType, this.m_BoardName);
            }
        }

        public override void ReInit()
        {
            Init();
        }

        #endregion

        // =====================================================================
        // Public Properties:
        // =====================================================================

        #region Public Properties

        public string LicenseDependentLHWO
        {
            get
            {
                return m_LicenseDependentLHWOName;
            }
            set
            {
                m_LicenseDependentLHWOName = value;
            }
        }
        public string BoardName
        {
            get
            {
                return m_BoardName;
            }
            set
            {
                m_BoardName = value;
            }
        }

        #endregion

        // =====================================================================
        // Private Data:
        // =====================================================================

        #region Private Data
        private string m_LicenseDependentLHWOName;
        /// <summary>
        /// Only compared with null in Init; the found object is not otherwise used here.
        /// </summary>
        private object m_LicenseDependentLHWO;
        private string m_BoardName;
        #endregion
    }
}
