/*
 * Controls a signal front end by writing codes to hardware latches for band selection, test-signal
 * or cal input routing, second-LO locking and extended input, and by setting gain blocks for the
 * electronic attenuator and two preamps. Bind must run first: it binds every latch, looks up the
 * gain blocks and cal switch by name, and subscribes to one calibration file per band pair.
 * Changes to those files are copied into a shared static 7 by 7 coefficient table. Most setters
 * compare against the last value written and skip redundant writes unless m_sync is set. The band
 * setter reads the current band back from its latch, records the old band, then reapplies preamp
 * gain for the new band.
 */
using System;

namespace HADS
{
	/// <summary>
	/// Keeps both the hardware handles and the last values written, so properties can skip
	/// redundant writes; the inherited m_sync flag overrides that skip for CalInputRoute,
	/// RFSecondLOLocked and ExtendInput.
	/// </summary>
	public class SAFrontEndLite : FrontEnd
	{
		/// <summary>
		/// Each member's number matches the word the ExtendInput setter writes: enabled writes 0,
		/// and anything else writes 1.
		/// </summary>
		public enum ExtendInputSelectEnum
		{
			ExtendInputEnabled = 0,
			ExtendInputDisabled = 1
		}

		/// <summary>
		/// Unlocked writes a single 0 to RF2LOLatch; Locked, or any other value, writes a
		/// three-word sequence instead.
		/// </summary>
		public enum FE2LOLockedSelectEnum
		{
			Unlocked = 0,
			Locked = 1
		}

		/// <summary>
		/// Only CalInput writes 1 to RFCalTGLatch; TGInput and any undefined value write 0.
		/// </summary>
		public enum FETGCalSelectEnum
		{
			TGInput = 0,
			CalInput = 1
		}

		/// <summary>
		/// Nothing in this class assigns the latch fields; each one must be non-null when Bind
		/// runs, since Bind calls Bind on all sixteen of them.
		/// </summary>
		public Latch RFControlAllLatch;

		public Latch RFInputCalSwitchLatch;

		public Latch RFATTControl20dBLatch;

		public Latch RFATTControl16dBLatch;

		public Latch RFATTControl8dBLatch;

		public Latch RFATTControl4dBLatch;

		public Latch RFATTControl2dBLatch;

		public Latch RFATTControl1dBLatch;

		public Latch RFATTControlLatch;

		public Latch RFPreampControlLatch;

		public Latch RFBandControlLatch;

		public Latch RFLOIFBandControlLatch;

		public Latch RFCalTGLatch;

		/// <summary>
		/// Receives the words written by RFSecondLOLocked; in the locked case three writes arrive
		/// here in a fixed order.
		/// </summary>
		public Latch RF2LOLatch;

		public Latch RFExtendInputSwitchLatch;

		public Latch RFSwitchAllLatch;

		/// <summary>
		/// Last selections written through CalInputRoute, RFSecondLOLocked and ExtendInput; they
		/// start at the enum zero values, so the first set to any other value always writes.
		/// </summary>
		private FETGCalSelectEnum m_TGCalRoute;

		private FE2LOLockedSelectEnum m_2LOLocked;

		private ExtendInputSelectEnum m_ExtendInput;

		/// <summary>
		/// Gain blocks looked up by name in Bind; each stays null until then, and also if the
		/// lookup finds no hardware of that type, since the lookup uses as.
		/// </summary>
		private Gain m_ElecAtten;

		private Gain m_RFPreampGain;

		private Gain m_UWPreampGain;

		/// <summary>
		/// Closed by CalInputRoute after every route write, whichever input is chosen.
		/// </summary>
		private RFCalInputSwitch m_RFCalInputSwitch;

		/// <summary>
		/// Band read back from the latch just before the last real change made through
		/// MixFreqBandRoute, exposed as SaveRfBand.
		/// </summary>
		private MixFreqBandRouteSelectEnum m_rfband;

		/// <summary>
		/// Raised by MixFreqBandRoute whenever the requested band differs from the latch readback;
		/// nothing in this class clears it.
		/// </summary>
		private bool m_RfbandChangestatus;

		/// <summary>
		/// Each static field keeps the delegate that Bind subscribes to one calibration file, named
		/// by source and destination band; a field stays null when its file is not found.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To5;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient0To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To5;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient1To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To5;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient2To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To5;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient3To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To5;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient4To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient5To6;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To0;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To1;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To2;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To3;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To4;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_BandTailingCoefficient6To5;

		/// <summary>
		/// Shared table of 49 slots, seven source bands by seven destination bands, indexed as
		/// source times seven plus destination; the handlers fill 42 slots and leave the seven
		/// same-band slots at their defaults. It is static and reassigned by each constructor, so a
		/// new instance replaces the table that the handlers of every instance write into.
		/// </summary>
		public static BandTailingCoefficient[] m_BandTailingCoefficientContainer;

		/// <summary>
		/// Choosing bypass forces the attenuator to its minimum and skips the write when it is
		/// already there. The stored m_ElecAttenValueInDB is left as it was, so ElecAttenValueInDB
		/// can still report the earlier setting. Other routes touch only the stored route, so for
		/// them the attenuator need not be bound yet.
		/// </summary>
		public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
		{
			get
			{
				return m_ElecAttenRoute;
			}
			set
			{
				m_ElecAttenRoute = value;
				if (value == FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass && m_ElecAtten.CurrentValueInDB != m_ElecAtten.MinValueInDB)
				{
					m_ElecAtten.CurrentValueInDB = m_ElecAtten.MinValueInDB;
				}
			}
		}

		/// <summary>
		/// Clamps the request into the attenuator's own range, then stores and applies it. For
		/// example, with a range of 0 to 60 dB, a request of 75 is stored and applied as 60, and a
		/// request of -5 as 0. Before Bind, or when no attenuator was found, the set is ignored and
		/// the stored value stays unchanged.
		/// </summary>
		public override double ElecAttenValueInDB
		{
			get
			{
				return m_ElecAttenValueInDB;
			}
			set
			{
				if (m_ElecAtten != null)
				{
					if (value > m_ElecAtten.MaxValueInDB)
					{
						value = m_ElecAtten.MaxValueInDB;
					}
					if (value < m_ElecAtten.MinValueInDB)
					{
						value = m_ElecAtten.MinValueInDB;
					}
					m_ElecAttenValueInDB = value;
					m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
				}
			}
		}

		/// <summary>
		/// Applies the route to the preamp of the band held in m_MixFreqBandRoute, which is the
		/// value last read or set, not a fresh latch readback. In a band whose enum value is
		/// nonzero, only the UW preamp changes. It goes to maximum for Preamp and minimum
		/// otherwise. In the zero band, only the RF preamp changes.
		/// </summary>
		public override FESignalRoute.PreampRouteSelectEnum PreampRoute
		{
			get
			{
				return m_PreampRoute;
			}
			set
			{
				m_PreampRoute = value;
				if (m_MixFreqBandRoute != 0)
				{
					switch (m_PreampRoute)
					{
					case FESignalRoute.PreampRouteSelectEnum.Preamp:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MaxValueInDB;
						break;
					case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
						break;
					case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
						break;
					}
					return;
				}
				// In the zero band, RFPreampOnly also turns the RF preamp fully on, so here it
				// acts just as Preamp does.
				switch (m_PreampRoute)
				{
				case FESignalRoute.PreampRouteSelectEnum.Preamp:
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
					break;
				case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
					break;
				case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
					// Bypass in the zero band also clears PreAmpLowFlag; the test only avoids
					// writing the flag when it is already false.
					if (PreAmpLowFlag)
					{
						PreAmpLowFlag = false;
					}
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MinValueInDB;
					break;
				}
			}
		}

		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				// Reads the band code back from RFBandControlLatch on every get, so the result
				// reflects the hardware word rather than the last set. Any code outside the seven
				// known ones yields InvalidBand. The cached m_MixFreqBandRoute is updated as a
				// side effect, and later PreampRoute sets rely on it.
				uint value = 0u;
				RFBandControlLatch.Get(ref value);
				// These seven codes must stay in step with the ones the setter writes; for
				// example, setting UWBand3 puts 437 in the latch, and reading 437 maps back to
				// UWBand3.
				if (value == 999)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
				}
				else if (value == 963)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
				}
				else if (value == 437)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
				}
				else if (value == 947)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
				}
				else if (value == 217)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
				}
				else if (value == 92)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
				}
				else if (value == 703)
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
				}
				else
				{
					m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
				}
				return m_MixFreqBandRoute;
			}
			set
			{
				// The previous band comes from the latch readback rather than the cache, so a
				// latch holding an unknown code reads as InvalidBand, and any real band then
				// counts as a change and is written.
				MixFreqBandRouteSelectEnum rfBand = MixFreqBandRouteSelectEnum.RFBand0;
				rfBand = MixFreqBandRoute;
				m_MixFreqBandRoute = value;
				// Latches are written only when the band actually changes, and the previous band
				// is saved first. The change flag is raised even for a value with no case below,
				// which writes no latch.
				if (rfBand != value)
				{
					SaveRfBand = rfBand;
					switch (m_MixFreqBandRoute)
					{
					// Each band writes its band code first, then an RFLOIFBandControlLatch word: 1
					// for the RF band and 6 for every UW band.
					case MixFreqBandRouteSelectEnum.RFBand0:
						RFBandControlLatch.Set(703);
						RFLOIFBandControlLatch.Set(1);
						break;
					case MixFreqBandRouteSelectEnum.UWBand1:
						RFBandControlLatch.Set(999);
						RFLOIFBandControlLatch.Set(6);
						break;
					case MixFreqBandRouteSelectEnum.UWBand2:
						RFBandControlLatch.Set(963);
						RFLOIFBandControlLatch.Set(6);
						break;
					case MixFreqBandRouteSelectEnum.UWBand3:
						RFBandControlLatch.Set(437);
						RFLOIFBandControlLatch.Set(6);
						break;
					case MixFreqBandRouteSelectEnum.UWBand4:
						RFBandControlLatch.Set(947);
						RFLOIFBandControlLatch.Set(6);
						break;
					case MixFreqBandRouteSelectEnum.UWBand5:
						RFBandControlLatch.Set(217);
						RFLOIFBandControlLatch.Set(6);
						break;
					case MixFreqBandRouteSelectEnum.UWBand6:
						RFBandControlLatch.Set(92);
						RFLOIFBandControlLatch.Set(6);
						break;
					}
					RfBandChangedStatus = true;
				}
				// Preamp gains are reapplied on every set, even when the band did not change, by
				// the same rules as PreampRoute, except that PreAmpLowFlag is not cleared here.
				if (m_MixFreqBandRoute != 0)
				{
					switch (m_PreampRoute)
					{
					case FESignalRoute.PreampRouteSelectEnum.Preamp:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MaxValueInDB;
						break;
					case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
						break;
					case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
						m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
						break;
					}
					return;
				}
				switch (m_PreampRoute)
				{
				case FESignalRoute.PreampRouteSelectEnum.Preamp:
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
					break;
				case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
					break;
				case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
					m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MinValueInDB;
					break;
				}
			}
		}

		public FETGCalSelectEnum CalInputRoute
		{
			get
			{
				return m_TGCalRoute;
			}
			set
			{
				// Writes only when the selection changes or m_sync forces a full rewrite. The
				// cached route and the closed switch follow the latch write, so this path needs
				// Bind to have found the RF cal input switch.
				if (value != m_TGCalRoute || m_sync)
				{
					switch (value)
					{
					default:
						RFCalTGLatch.Set(0);
						break;
					case FETGCalSelectEnum.CalInput:
						RFCalTGLatch.Set(1);
						break;
					}
					m_TGCalRoute = value;
					m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
				}
			}
		}

		public FE2LOLockedSelectEnum RFSecondLOLocked
		{
			get
			{
				return m_2LOLocked;
			}
			set
			{
				if (value != m_2LOLocked || m_sync)
				{
					// Locked, and any value other than Unlocked, sends three words to RF2LOLatch
					// in this order; Unlocked sends a single 0. The cached state is updated only
					// after the writes.
					switch (value)
					{
					default:
						RF2LOLatch.Set(147);
						RF2LOLatch.Set(2097457);
						RF2LOLatch.Set(16);
						break;
					case FE2LOLockedSelectEnum.Unlocked:
						RF2LOLatch.Set(0);
						break;
					}
					m_2LOLocked = value;
				}
			}
		}

		public ExtendInputSelectEnum ExtendInput
		{
			get
			{
				return m_ExtendInput;
			}
			set
			{
				// Same skip rule as the other routes: the latch is written only on a change or
				// when m_sync is set, and the cache is updated afterwards.
				if (value != m_ExtendInput || m_sync)
				{
					switch (value)
					{
					default:
						RFExtendInputSwitchLatch.Set(1);
						break;
					case ExtendInputSelectEnum.ExtendInputEnabled:
						RFExtendInputSwitchLatch.Set(0);
						break;
					}
					m_ExtendInput = value;
				}
			}
		}

		/// <summary>
		/// Written by the MixFreqBandRoute setter with the band read back before a change; because
		/// it is virtual, an override also receives those calls.
		/// </summary>
		public virtual MixFreqBandRouteSelectEnum SaveRfBand
		{
			get
			{
				return m_rfband;
			}
			set
			{
				m_rfband = value;
			}
		}

		/// <summary>
		/// Set to true on each band change; callers must reset it themselves to detect the next
		/// change.
		/// </summary>
		public virtual bool RfBandChangedStatus
		{
			get
			{
				return m_RfbandChangestatus;
			}
			set
			{
				m_RfbandChangestatus = value;
			}
		}

		static SAFrontEndLite()
		{
		}

		/// <summary>
		/// Reallocates the shared coefficient table and puts a fresh object in every slot, so no
		/// slot is null when a calibration handler writes to it. It then rebuilds the shared preamp
		/// band list.
		/// </summary>
		public SAFrontEndLite()
		{
			m_BandTailingCoefficientContainer = new BandTailingCoefficient[49];
			for (int i = 0; i < m_BandTailingCoefficientContainer.Length; i++)
			{
				m_BandTailingCoefficientContainer[i] = new BandTailingCoefficient();
			}
			SetPreampEnabledBandList();
		}

		/// <summary>
		/// Must run before any member that touches hardware: it binds all latches, then looks up
		/// the gain blocks and the cal switch by name. Each calibration file that exists is
		/// subscribed to its handler. A missing file is skipped without error and leaves its table
		/// slot at defaults. Calling Bind again adds another subscription to each file.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			RFControlAllLatch.Bind(hwMgr);
			RFInputCalSwitchLatch.Bind(hwMgr);
			RFCalTGLatch.Bind(hwMgr);
			RFATTControl20dBLatch.Bind(hwMgr);
			RFATTControl16dBLatch.Bind(hwMgr);
			RFATTControl8dBLatch.Bind(hwMgr);
			RFATTControl4dBLatch.Bind(hwMgr);
			RFATTControl2dBLatch.Bind(hwMgr);
			RFATTControl1dBLatch.Bind(hwMgr);
			RFATTControlLatch.Bind(hwMgr);
			RFPreampControlLatch.Bind(hwMgr);
			RFBandControlLatch.Bind(hwMgr);
			RFLOIFBandControlLatch.Bind(hwMgr);
			RF2LOLatch.Bind(hwMgr);
			RFExtendInputSwitchLatch.Bind(hwMgr);
			RFSwitchAllLatch.Bind(hwMgr);
			// as yields null when the named hardware is missing or has another type, rather than
			// throwing.
			m_ElecAtten = hwMgr.GetHardware("ElecAttenuator") as Gain;
			m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
			m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
			m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
			// The assignment inside each += stores the handler in its static field and subscribes
			// that same delegate to the file's ItemChanged event.
			Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile basicCalFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To1 = RFBand0ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To2 = RFBand0ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To3 = RFBand0ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To4 = RFBand0ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To5 = RFBand0ToUWBand5RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFBand0ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient0To6 = RFBand0ToUWBand6RowChanged);
			}
			// Files whose source is a UW band follow the same pattern, each band paired with the
			// other six.
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To0 = UWBand1ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To2 = UWBand1ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To3 = UWBand1ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To4 = UWBand1ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To5 = UWBand1ToUWBand5RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand1ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient1To6 = UWBand1ToUWBand6RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To0 = UWBand2ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To1 = UWBand2ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To3 = UWBand2ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To4 = UWBand2ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To5 = UWBand2ToUWBand5RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand2ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient2To6 = UWBand2ToUWBand6RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To0 = UWBand3ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To1 = UWBand3ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To2 = UWBand3ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To4 = UWBand3ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To5 = UWBand3ToUWBand5RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand3ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient3To6 = UWBand3ToUWBand6RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To0 = UWBand4ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To1 = UWBand4ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To2 = UWBand4ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To3 = UWBand4ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To5 = UWBand4ToUWBand5RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand4ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient4To6 = UWBand4ToUWBand6RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To0 = UWBand5ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To1 = UWBand5ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To2 = UWBand5ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To3 = UWBand5ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To4 = UWBand5ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand5ToUWBand6") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient5To6 = UWBand5ToUWBand6RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToRFBand0") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To0 = UWBand6ToRFBand0RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToUWBand1") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To1 = UWBand6ToUWBand1RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToUWBand2") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To2 = UWBand6ToUWBand2RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToUWBand3") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To3 = UWBand6ToUWBand3RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToUWBand4") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To4 = UWBand6ToUWBand4RowChanged);
			}
			basicCalFile = (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("UWBand6ToUWBand5") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile);
			if (basicCalFile != null)
			{
				basicCalFile.ItemChanged += (sm_BandTailingCoefficient6To5 = UWBand6ToUWBand5RowChanged);
			}
		}

		/// <summary>
		/// Must follow Bind, since each setter writes latches. On a new instance the cached states
		/// are Unlocked, ExtendInputEnabled and TGInput, so all three targets differ and all three
		/// writes happen even without m_sync. A second call writes nothing unless m_sync is set or
		/// the states have changed since.
		/// </summary>
		public override void Init()
		{
			RFSecondLOLocked = FE2LOLockedSelectEnum.Locked;
			ExtendInput = ExtendInputSelectEnum.ExtendInputDisabled;
			CalInputRoute = FETGCalSelectEnum.CalInput;
		}

		public override void ResetSweep()
		{
		}

		public override void ReadCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
		{
		}

		public override void WriteCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
		{
		}

		/// <summary>
		/// Rebuilds the list shared through FrontEnd and reuses the existing list object, so
		/// holders of a reference see the new contents. With option P07 present, the six UW bands
		/// are listed from 6 down to 1; otherwise the list ends up empty. The RF band is never
		/// added.
		/// </summary>
		public override void SetPreampEnabledBandList()
		{
			if (FrontEnd.m_PreampEnabledBandList == null)
			{
				FrontEnd.m_PreampEnabledBandList = new System.Collections.ArrayList();
			}
			else
			{
				FrontEnd.m_PreampEnabledBandList.Clear();
			}
			if (PathModelOptions.Instance.IsOption("P07"))
			{
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand6);
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
				FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
			}
		}

		/// <summary>
		/// Copies one changed calibration item into the coefficient object: indexes 0 through 5 go
		/// to Amp1, Amp2, t1, t2, K1 and K2 in that order, and any other index is ignored. For
		/// example, an event with Index 3 and Value 0.25 sets only t2 to 0.25. The object is
		/// changed in place, so readers of the shared table see the change at once.
		/// </summary>
		private void GetBandCoefficientRowChanged(BandTailingCoefficient CoefficientData, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;
			if (index == 0)
			{
				CoefficientData.Amp1 = value;
			}
			if (index == 1)
			{
				CoefficientData.Amp2 = value;
			}
			if (index == 2)
			{
				CoefficientData.t1 = value;
			}
			if (index == 3)
			{
				CoefficientData.t2 = value;
			}
			if (index == 4)
			{
				CoefficientData.K1 = value;
			}
			if (index == 5)
			{
				CoefficientData.K2 = value;
			}
		}

		/// <summary>
		/// The handlers differ only in table slot, which is source times seven plus destination;
		/// this one is 0 times 7 plus 1, giving 1.
		/// </summary>
		private void RFBand0ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[1], e);
		}

		private void RFBand0ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[2], e);
		}

		private void RFBand0ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[3], e);
		}

		private void RFBand0ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[4], e);
		}

		private void RFBand0ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[5], e);
		}

		private void RFBand0ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[6], e);
		}

		/// <summary>
		/// From UWBand1 the slots start at 7; slot 8, UWBand1 to itself, has no handler.
		/// </summary>
		private void UWBand1ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[7], e);
		}

		private void UWBand1ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[9], e);
		}

		private void UWBand1ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[10], e);
		}

		private void UWBand1ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[11], e);
		}

		private void UWBand1ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[12], e);
		}

		private void UWBand1ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[13], e);
		}

		private void UWBand2ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[14], e);
		}

		private void UWBand2ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[15], e);
		}

		/// <summary>
		/// UWBand2 to UWBand3 is 2 times 7 plus 3, giving 17, just after the unused same-band slot
		/// 16.
		/// </summary>
		private void UWBand2ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[17], e);
		}

		private void UWBand2ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[18], e);
		}

		private void UWBand2ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[19], e);
		}

		private void UWBand2ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[20], e);
		}

		private void UWBand3ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[21], e);
		}

		private void UWBand3ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[22], e);
		}

		private void UWBand3ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[23], e);
		}

		private void UWBand3ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[25], e);
		}

		private void UWBand3ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[26], e);
		}

		private void UWBand3ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[27], e);
		}

		/// <summary>
		/// UWBand4 to RFBand0 is 4 times 7, giving 28.
		/// </summary>
		private void UWBand4ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[28], e);
		}

		private void UWBand4ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[29], e);
		}

		private void UWBand4ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[30], e);
		}

		private void UWBand4ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[31], e);
		}

		private void UWBand4ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[33], e);
		}

		private void UWBand4ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[34], e);
		}

		private void UWBand5ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[35], e);
		}

		private void UWBand5ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[36], e);
		}

		private void UWBand5ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[37], e);
		}

		private void UWBand5ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[38], e);
		}

		private void UWBand5ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[39], e);
		}

		private void UWBand5ToUWBand6RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[41], e);
		}

		/// <summary>
		/// The UWBand6 handlers fill slots 42 to 47; slot 48, UWBand6 to itself, stays unused.
		/// </summary>
		private void UWBand6ToRFBand0RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[42], e);
		}

		private void UWBand6ToUWBand1RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[43], e);
		}

		private void UWBand6ToUWBand2RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[44], e);
		}

		private void UWBand6ToUWBand3RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[45], e);
		}

		private void UWBand6ToUWBand4RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[46], e);
		}

		private void UWBand6ToUWBand5RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			GetBandCoefficientRowChanged(m_BandTailingCoefficientContainer[47], e);
		}

	}
}
