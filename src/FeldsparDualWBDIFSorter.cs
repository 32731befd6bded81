/*
 * Finds which wideband receiver board is the primary by test-capturing on each, and stores 'P' or
 * 'S' in each board's ID EEPROM. If the primary does not sit at suffix 0, it renames the affected
 * logical hardware so that suffixes 0 and 1 swap, and re-registers it with the hardware manager.
 * Bind must run first to supply the manager and receivers. Detection starts when a handler
 * subscribes to NewAction, and subscribers get a Sort action if renaming happened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
	public class FeldsparDualWBDIFSorter : LogicalMeasHW, ILogicalHardwareDiscovery
	{
		public string ReceiverApiName;
		
		private bool					m_PrimaryFound;
		/// <summary>
		/// Splits a name at its last underscore; for example, "Dif_1" gives prefix "Dif" and suffix
		/// "1".
		/// </summary>
		private Regex					m_BoardNameRegex;  //(?<prefix>\w+)_(?<suffix>\w+)".  
		private List<ReceiverApiWrapper> m_ReceiverApi;
		private HardwareManager			m_HwMgr;
		private Aif255DataReceiver		m_Aif255DataReceiver;
		
		//Eeprom element name
		public string					IdEeprom;
		private enum 					DifType {primary, secondary, unknown}

		private Action<LogicalHardwareDiscoveryAction> m_ActionHandler;
		public event Action<LogicalHardwareDiscoveryAction> NewAction
		{
			add 
			{ 
				lock (this) 
				{ 
					m_ActionHandler += value; 
				} 
				
				// The handler is registered before detection runs, so the new subscriber also
				// receives any Sort action raised.
				FindPrimary();
			}
			remove 
			{ 
				lock (this) 
				{ 
					m_ActionHandler -= value; 
				} 
			}
		}
		
		public FeldsparDualWBDIFSorter()
		{
			m_PrimaryFound = false;
			m_BoardNameRegex = new Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");
		}
		
		public override void Bind(HardwareManager hwMgr)
		{
			m_HwMgr = hwMgr;
		
			m_ReceiverApi = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
			m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
  		}
  		
		public void FindPrimary()
		{
			bool bReSort = false;

			// Without an initialized data receiver this returns before m_PrimaryFound is set, so a
			// later subscription tries again.
			if (m_Aif255DataReceiver == null || !m_Aif255DataReceiver.Initialized)
			{
				return;
			}
			
			if (m_PrimaryFound)
			{
				return;
			}
			
			m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.DownsampleAndFilter);

			foreach (ReceiverApiWrapper hw in m_ReceiverApi)
			{
				// An EEPROM reading neither 'P' nor 'S' gives unknown. Unknown never equals a
				// detected type, so such boards are always rewritten.
				DifType eepromData = GetEepromValue(hw);
				DifType determinedChannel = DetectChannel(hw, 0);
				
				// A resort is needed only when the role disagrees with the position: a primary not
				// at "0", or a secondary at "0".
				if (eepromData != determinedChannel)
				{
					if ((determinedChannel == DifType.primary) && (hw.Suffix != "0"))
					{
						bReSort = true;
					}
					else if ((determinedChannel == DifType.secondary) && (hw.Suffix == "0"))
					{
						bReSort = true;
					}
					UpdateEepromValue(hw, determinedChannel);
				}
			}
			
			if (bReSort)
			{
				List<string> customNames = new List<string>();
				List<string> toBeRemovedFromHwMgr = new List<string>();
				List<LogicalMeasHW> actionList = new List<LogicalMeasHW>();
			
				PhysicsTrace.Trace(TraceEventType.Information, "Hardware cable route change rebind needed");
				
				foreach (LogicalMeasHW device in m_HwMgr.LogicalHardwareObjects)
				{
					// Only devices built by a custom policy that references this ID EEPROM are
					// renamed. Each name prefix is handled once, tracked in customNames.
					if (device.ConstructionPolicy != null && device.ConstructionPolicy == "custom"
						&& device.CustomConstructor != null
						&& device.CustomConstructor.Contains(this.IdEeprom))
					{
						string uniqueName = device.Name;
						
						Match matchName = m_BoardNameRegex.Match(device.Name);
						if (matchName.Success)
						{
							uniqueName = matchName.Result("${prefix}");
						}
						
						if (!customNames.Contains(uniqueName))
						{
							// create new set of objects
							List<LogicalMeasHW> hw = new List<LogicalMeasHW>(m_HwMgr.GetHardwareList<LogicalMeasHW>(uniqueName));
							
							//add device names to the "to be removed list"
							foreach (LogicalMeasHW lhw in hw)
							{
								toBeRemovedFromHwMgr.Add(lhw.Name);
							}
						
							List<LogicalMeasHW> newHw = new List<LogicalMeasHW>();

							foreach(LogicalMeasHW lhw in hw)
							{
								Match suffixMatch = m_BoardNameRegex.Match(lhw.Name);
								if (suffixMatch.Success)
								{
									// "Dif_0" becomes "Dif_1" and is appended; "Dif_1" becomes
									// "Dif_0" and goes to the front. Other suffixes keep their
									// names.
									if (suffixMatch.Result("${suffix}") == "0")
									{
										lhw.Name = suffixMatch.Result("${prefix}") + "_1";
										newHw.Add(lhw);
									}
									else if (suffixMatch.Result("${suffix}") == "1" )
									{
										lhw.Name = suffixMatch.Result("${prefix}") + "_0";
										newHw.Insert(0, lhw);
									}
									else
									{
										newHw.Add(lhw);
									}
								}
								else
								{
									newHw.Add(lhw);
								}
							
							}
							actionList.AddRange(newHw);
							customNames.Add(uniqueName);
						}
					}
				}
				// Old names are all removed before the renamed objects are added, so the swapped
				// names cannot clash with entries still registered.
				m_HwMgr.RemoveHardware(toBeRemovedFromHwMgr.ToArray(), new StringBuilder());
				m_HwMgr.AddHardware(actionList.ToArray(), new StringBuilder());
				
				if (m_ActionHandler != null)
				{
					m_ActionHandler(LogicalHardwareDiscoveryAction.Sort);
				}
			}
			// This is set whether or not a resort happened, so later subscriptions skip detection.
			m_PrimaryFound = true;
		}
		
		private DifType GetEepromValue(LogicalMeasHW hw)
		{
			// get "speical" eeprom channels;
			EepromLatch element = new EepromLatch(this.IdEeprom,
	                                      		  HwMgr.HardwareManager.Instance.GetEepromLatch(this.IdEeprom + "_" +
	                                                                                            hw.HardwareSuffix));
	                                                                                            
			byte[]data = new byte[element.NumberOfBytes];
		
			if (element.Get(data.Length, data, 0))
			{
				//	conv board eeprom data into P, S
				if (data[0] == Convert.ToByte('P'))
				{
					return DifType.primary;
				}
				else if (data[0] == Convert.ToByte('S'))
				{
					return DifType.secondary;
				}
			}
			return DifType.unknown;
		}
		
		private void UpdateEepromValue(LogicalMeasHW hw, DifType newValue)
		{
			EepromLatch element = new EepromLatch(this.IdEeprom,
	                                      		  HwMgr.HardwareManager.Instance.GetEepromLatch(this.IdEeprom + "_" +
	                                                                                            hw.HardwareSuffix));
	                                                                                            
			// The buffer starts zeroed, so only the first byte carries the role and the rest of
			// the latch is written as zeros.
			byte[]data = new byte[element.NumberOfBytes];
			
			if (newValue == DifType.primary)
			{
				data[0] = Convert.ToByte('P');
			}
			else if (newValue == DifType.secondary)
			{
				data[0] = Convert.ToByte('S');
			}
			
			element.Set(data.Length, data, 0);
		}
		
		// this routine determines if the object passed in is a primary or a secondary board
		private DifType DetectChannel(ReceiverApiWrapper hw, int which)
		{
			hw.ReceiverApi.Stop();
			hw.ReceiverApi.ClearEvents(ReceiverEvents.NoOverloadStatusChanged);	// workaround
			// Channel 0 is set for an untriggered 1024-sample capture in slave sync mode.
			hw.ReceiverApi.Channels[0].TriggerSource = ReceiverChannel.TriggerSources.None;
			hw.ReceiverApi.Channels[0].BlockSize = 1024;
			hw.ReceiverApi.Channels[0].AutoDataOutput = false;
			hw.ReceiverApi.SyncMode = SyncModes.Slave;
			hw.ReceiverApi.Apply();
			
			try
			{
				hw.ReceiverApi.Start();
				// Any exception while starting or waiting means the board is not the primary
				// trigger source. With which at 0, that gives secondary, and a normal return gives
				// primary.
				hw.ReceiverApi.WaitForEvent(ReceiverEvents.NoOverloadStatusChanged, 100, null);
			}
			catch
			{
				//if "DDC_Receiver_Capture_Port_x_FifoOverflow" is received, this is a trigger source 	that is not the primary; since primary is the primary trigger source
				if (which == 0)
				{
					return DifType.secondary;
				}
				else
				{
					return DifType.primary;
				}
			}
			finally
			{
				// Stop runs on every path, including the returns from the catch block.
				hw.ReceiverApi.Stop();
			}
			
			if (which == 0)
			{
				return DifType.primary;
			}
			else
			{
				return DifType.secondary;
			}
		}
	}
}
