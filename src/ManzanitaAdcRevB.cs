/*
 * Extends ManzanitaAdc with four more register blocks: LC/SHF control, chop filter per slice, chop
 * filter shared, and timing filter. These are found by name in Bind. Init runs the base
 * initialization only when all four were found. Bind also subscribes to a calibration file whose
 * index-1 item sets BypassAdcAlignments. SynchronizeRegisters and SaveState run the base work
 * first and then handle three of the added blocks.
 */
using System;
using System.IO;
using Agilent.Physics;
using HADS.Manzanita;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;

namespace HADS
{
	public class ManzanitaAdcRevB : ManzanitaAdc
	{
		private LCAndSHFControlRegisterRev2Arr m_LCAndSHFControlRegisterRev2Arr;
		private ChopFilterControlRegisterArr m_ChopFilterControlRegisterArr;
		private ChopFilterUnsharedControlRegister m_ChopFilterUnsharedControlRegister;
		private TimingFilterRegister m_TimingFilterRegister;
		private bool m_BypassAdcAlignments;

		public ManzanitaAdcRevB()
			: base()
		{
			m_BypassAdcAlignments = false;
		}

		public override bool BypassAdcAlignments
		{
			get
			{
				return m_BypassAdcAlignments;
			}
		}

		public LCAndSHFControlRegisterRev2Arr LCAndSHFControlRegisterRev2Arr
		{
			get { return m_LCAndSHFControlRegisterRev2Arr; }
		}

		public ChopFilterControlRegisterArr ChopFilterControlRegisterArr
		{
			get { return m_ChopFilterControlRegisterArr; }
		}

		public ChopFilterUnsharedControlRegister ChopFilterUnsharedControlRegister
		{
			get { return m_ChopFilterUnsharedControlRegister; }
		}

		public TimingFilterRegister TimingFilterRegister
		{
			get { return m_TimingFilterRegister; }
		}

		public override void Bind(HardwareManager hardwareManager)
		{
			base.Bind(hardwareManager);

			// Each block is cast with "as", so a missing block is null. Init's check then skips
			// the base initialization entirely.
			m_LCAndSHFControlRegisterRev2Arr = hardwareManager.GetHardware(
				"ManzanitaLCAndSHFControlRegisterArr") as LCAndSHFControlRegisterRev2Arr;
			m_ChopFilterControlRegisterArr = hardwareManager.GetHardware(
				"ManzanitaChopFilterControlRegisterArr") as ChopFilterControlRegisterArr;
			m_ChopFilterUnsharedControlRegister = hardwareManager.GetHardware(
				"ManzanitaChopFilterUnsharedControlRegister") as ChopFilterUnsharedControlRegister;
			m_TimingFilterRegister = hardwareManager.GetHardware(
				"ManzanitaTimingFilterRegister") as TimingFilterRegister;

			// Bind to the cal file item change events
			BasicCalFile Aif255ADCBypassAlignmentsCalFile = (BasicCalFile)m_AlignDataFactory.GetCalFile(
				"Aif255ADCBypassAlignments");
			if (Aif255ADCBypassAlignmentsCalFile != null)
			{
				Aif255ADCBypassAlignmentsCalFile.ItemChanged += 
					new BasicCalFile.ItemChangedEventHandler(Aif255ADCBypassAlignmentsItemChanged);
			}
		}

		public override void Init()
		{
			if ((m_LCAndSHFControlRegisterRev2Arr != null)
				&& (m_ChopFilterControlRegisterArr != null)
				&& (m_ChopFilterUnsharedControlRegister != null)
				&& (m_TimingFilterRegister != null))
			{
				base.Init();
			}
		}
		
		private void Aif255ADCBypassAlignmentsItemChanged(object sender, CalFileChangedEventArgs e)
		{
			// Only item 1 is used. Its value is truncated to an int, and any nonzero result turns
			// bypass on; for example, 0.5 truncates to 0 and leaves bypass off.
			if (e.Index == 1)
			{
				int intValue = (int)e.Value;
				m_BypassAdcAlignments = (intValue != 0) ? true : false;
			}
		}

		public override void SynchronizeRegisters(bool force)
		{
			base.SynchronizeRegisters(force);

			// These calls are made without null checks, so this method relies on all blocks having
			// been found in Bind.
			m_ChopFilterControlRegisterArr.Synchronize(force);
			m_ChopFilterUnsharedControlRegister.Synchronize(force);
			m_TimingFilterRegister.Synchronize(force);
		}

		/// <summary>
		/// This property sets or gets the bypass status of all the channels in all slices
		/// </summary>
		public bool ChopFilterBypass
		{
			get
			{
				bool status = true;				
				// The result is the AND of the shared full-rate bypass and both bypass bits of
				// every slice. The loop stops at the first bit that is off.
				status = status && (m_ChopFilterUnsharedControlRegister.FullRateBypass.Assert == Enable.On);

				for (int sliceIndex = 0;status && sliceIndex < m_ChopFilterControlRegisterArr.Items.Length; sliceIndex++)
				{
					status =  status && (m_ChopFilterControlRegisterArr.Items[sliceIndex].SliceRateBypass.Assert == Enable.On);
					status = status && (m_ChopFilterControlRegisterArr.Items[sliceIndex].FullRateBypass.Assert == Enable.On);
				}

				return status;
			}
			set
			{
				// One value is written to all bits: the shared full-rate bit and each slice's
				// slice-rate and full-rate bits.
				Enable status = value ? Enable.On : Enable.Off;
				m_ChopFilterUnsharedControlRegister.FullRateBypass.Assert = status;


				for (int sliceIndex = 0; sliceIndex < m_ChopFilterControlRegisterArr.Items.Length; sliceIndex++)
				{
					m_ChopFilterControlRegisterArr.Items[sliceIndex].SliceRateBypass.Assert = status;
					m_ChopFilterControlRegisterArr.Items[sliceIndex].FullRateBypass.Assert = status;
				}

				// Only the per-slice array is synchronized here, with force false. The shared
				// register is synchronized by SynchronizeRegisters.
				m_ChopFilterControlRegisterArr.Synchronize(false);
			}
		}

		protected override void SaveState(StreamWriter sw)
		{
			base.SaveState(sw);

			// The base state is written first, and the blocks follow in the same order that
			// SynchronizeRegisters uses.
			m_ChopFilterControlRegisterArr.SaveState(sw);
			m_ChopFilterUnsharedControlRegister.SaveState(sw);
			m_TimingFilterRegister.SaveState(sw);
		}
	}
}
