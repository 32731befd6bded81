/*
 * Extends the previous revision with a VCO reference latch. Its value comes from index 1 of the
 * VCOReference cal file through a change handler, and Init writes that stored value to the latch.
 * Index 0 is ignored and any other index throws.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class VCOSynthesizerRev4 : VCOSynthesizerRev3
	{
		public override void Init()
		{
			base.Init();
			VCOReference.Set(m_VCOReference);
		}
		
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("VCOReference") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCOReferenceRowChanged);
			}

			if (Name.IndexOf("PredictSettings") >= 0) return;

			// The latch is bound only for instances whose Name does not contain "PredictSettings".
			VCOReference.Bind(hwMgr);
		}

		protected void VCOReferenceRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int calFileIndex = e.Index;

			double val = e.Value;

			switch (calFileIndex)
			{
				case 0 :
					break;
				case 1 :
					// Only the field is updated here; in this class, the latch receives the value
					// the next time Init runs.
					m_VCOReference = (int)val;
					break;
				default:
					throw new Exception("invalid cal file number");
			}
		}
	}
}
