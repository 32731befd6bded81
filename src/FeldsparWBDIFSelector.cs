/*
 * Pairs board indices with latch suffixes and logical hardware suffixes for custom construction.
 * The board whose ID EEPROM starts with 'P' goes first with suffix "0", and the other boards are
 * numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
	public class FeldsparWBDIFSelector : ICustomConstructionPolicy
	{
		private Regex					m_BoardNameRegex;  	//(?<prefix>\w+)_(?<suffix>\w+)".
		private string                  m_IdEepromName;
		
		public FeldsparWBDIFSelector(string idEeprom)
		{
			m_BoardNameRegex = new Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");
			m_IdEepromName  = idEeprom;
		}

		public List<CustomConstructionInfo> GetSuffixes(List<string> boards, int[] suffixList)
		{						
			List<CustomConstructionInfo>  infoList = new List<CustomConstructionInfo>();

			// info is a value type reused across iterations, so each Add or Insert stores its own
			// copy.
			CustomConstructionInfo info;
			int validsuffixcount = 1;
			// With a single board, the entry always uses index 0 and suffix "0", whatever value
			// suffixList holds.
			if (suffixList.Length == 1)
			{
				info.BoardIndex = 0;
				info.LatchSuffix = "0";
				info.LHWOSuffix = "0";
				infoList.Add(info);
			}
			else 
			{
				bool foundPrimary = false;

				foreach(int board in suffixList)
				{
					// (?<prefix>\w+)_(?<suffix>\w+)".  
					string suffix = boards[board];
					Match match = m_BoardNameRegex.Match(suffix);
					if (match.Success)
					{
						info.BoardIndex = board;
						info.LatchSuffix = match.Groups["suffix"].Value;

						// Only the first primary moves to the front; any later primary is numbered
						// like the other boards.
						if (this.IsPrimary(match.Groups["suffix"].Value) && !foundPrimary)
						{
							info.LHWOSuffix = "0";
							infoList.Insert(0, info);
							foundPrimary = true;
						}
						else
						{
							info.LHWOSuffix = validsuffixcount.ToString();
							infoList.Add(info);
							validsuffixcount++;
						}
					}
				}
				// Example: boards Dif_0 and Dif_1 with no 'P' give (0,"1") and (1,"2"). The last
				// entry moves to the front as (1,"0"), leaving (1,"0"), (0,"1").
				if (!foundPrimary) // workaround when WB directions are not correctly initialized (before HardwareOwner was created)...
				{				   // if no primary board found, yet, let's put the last in to the first one (arbitrarily chosen)
	                CustomConstructionInfo info2 = infoList[infoList.Count - 1];
	                info2.LHWOSuffix = "0";
	                infoList.RemoveAt(infoList.Count - 1);
	                infoList.Insert(0, info2);
				}
			}
				
			return infoList;
		}
      
        private bool IsPrimary(string suffix)
        {
        	EepromLatch latch = new EepromLatch(this.m_IdEepromName,
                                      		HwMgr.HardwareManager.Instance.GetEepromLatch(this.m_IdEepromName +
                                          	                                              "_" + suffix));
          	// An unbound latch counts as not primary and is not read.
          	if (latch.Bound)
          	{
            	byte[] buf = new byte[latch.NumberOfBytes];
            	latch.Get(buf.Length, buf, 0);

            	if (buf[0] == Convert.ToByte('P'))
            	{
              		return true;
            	}
         	}
        	return false;
        }
	}
}
