/*
 * Passes ADC overload state to the shared StatusReporter only when it changes, keeping the last
 * reported state in m_AdcOverload. Bind must run before ReportAdcOverloadStatus because it
 * supplies the reporter.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;

namespace HADS.SigAcq
{
  public class FeldsparWBDIFOverloadDetector : LogicalMeasHW
  {
    #region Private members
    bool m_AdcOverload;
    #endregion

    #region Overriding LogicalMeasHW
    public override void Bind(HardwareManager hwMgr)
    {
      m_StatusReporter = StatusReporter.Instance;
    }

    public override void Init()
    {
      m_sync = false;
    }
    #endregion

    #region Constructors
    public FeldsparWBDIFOverloadDetector()
    {
      m_AdcOverload = false;
    }
    #endregion
    #region Public members
    /// <summary>
    /// Repeated equal reports do nothing. For example, the reports true, true, false set the
    /// overload once and clear it once.
    /// </summary>
    public void ReportAdcOverloadStatus(bool overload)
    {
      if (overload)
      {
        if (!m_AdcOverload)
        {
          m_StatusReporter.SetAdcOverload();
          m_AdcOverload = true;
        }
      }
      else if (m_AdcOverload)
      {
        m_StatusReporter.ClearAdcOverload();
        m_AdcOverload = false;
      }
    }
    #endregion

    #region Private Properties
    public bool AdcOverload
    {
      get { return m_AdcOverload; }
    }
    #endregion

  }
}
