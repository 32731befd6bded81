using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.Physics.Hardware;
using Agilent.Physics.Logging;
using System;
using Agilent.Physics.Calibration;
using Agilent.Physics.Hardware.Attributes;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

///<summary>
/// HADS hardware parts sub-namespace
///</summary>
namespace HADS
{
    /// <summary>
    /// Compensates for the ADC scale factors for the Wide band IF
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.TransformCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class AuxWBDIFAdcScaleCompensator : Compensator
    {
        double m_Scale;
        public AuxWBDIFAdcScaleCompensator()
        {
            // Default used until the cal file reports a value for row 1.
            m_Scale = 0.1;
        }

        /// <summary>
        /// Scale factor for 12.8 bit wideband ADC amplitude calibration.
        /// </summary>
        public double Scale
        {
            get
            {
                return m_Scale;
            }
            set
            {
                m_Scale = value;
            }
        }

        /// <summary>
        /// Part of the IReBind interface.  Each compensator is expected to implement this method.
        /// </summary>
        /// <param name="hwMgr">Hardware manafger object</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Scale is not read here. It is updated only when the cal file raises ItemChanged, so
            // a missing cal file keeps the default.
            var scaleCalfile = AlignDataFactory.Instance.GetCalFile("AuxWBDIFAdcScaleFactor") as BasicCalFile;
            if (scaleCalfile != null)
            {
                scaleCalfile.ItemChanged += AdcScaleFactorRowChanged;
            }
        }

        private void AdcScaleFactorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only row 1 of the cal file carries the scale factor; changes to other rows are
            // ignored.
            if (e.Index == 1)
            {
                Scale = e.Value;
            }
        }
    }
}
