/*
 * Software compensator that holds an ADC scale value and keeps it in step with the calibration
 * file's row changes. The value is 0.1 until the file reports a change. Bind subscribes to the
 * file's ItemChanged event, and afterwards only a change at index 1 updates Scale.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.TransformCompensator,
                  CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class FeldsparWBDIFAdcScaleCompensator : Compensator
    {
        private double m_Scale;

        public FeldsparWBDIFAdcScaleCompensator()
        {
            m_Scale = 0.1;
        }

        public double Scale
        {
            get { return m_Scale; }
            set
            {
                m_Scale = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // If the lookup returns nothing or another file type, no handler is attached and Scale
            // keeps its current value.
            BasicCalFile _calFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("WBDIFAdcScaleFactor") as BasicCalFile;
			if (_calFile != null)
			{
				_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBDIFAdcScaleFactorRowChanged);
			}
        }

        private void WBDIFAdcScaleFactorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                Scale = e.Value;
            }
        }
    }
}
