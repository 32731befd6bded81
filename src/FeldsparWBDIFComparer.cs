/*
 * Orders logical hardware so that boards reporting themselves as primary come first. Each
 * comparison queries both boards over their command channels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FeldsparWBDIFComparer : IComparer<LogicalMeasHW>
    {
        public int Compare(LogicalMeasHW feldspar1, LogicalMeasHW feldspar2)
        {
            bool[] primaryFlags = new bool[2] { IsPrimary(feldspar1), IsPrimary(feldspar2) };

            // Two primaries, or two non-primaries, compare equal, so sorting only separates the
            // two groups.
            if (primaryFlags[0] == primaryFlags[1])
            {
                return 0;
            }
            else if (primaryFlags[0])
            {
                return -1;
            }

            return 1;
        }

        private bool IsPrimary(LogicalMeasHW device)
        {
            string readoutPath = HwMgr.HardwareManager.Instance.GetDevicePathName(DeviceName(device), device.Suffix);

            if (readoutPath != null)
            {
                using (FeldsparWBDIFCommand ifCommand = new FeldsparWBDIFCommand(readoutPath))
                {
                    // Only an exact reply of "1" counts as primary. A missing path, a failed
                    // channel or any other reply gives false.
                    string result = ifCommand.Execute("/opt/feldspar/bin/boardInfo -c");

                    if (result != null && result.Equals("1"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private string DeviceName(LogicalMeasHW lhw)
        {
            // Reads a public field named DeviceName by reflection; types without that field yield
            // null.
            FieldInfo deviceField = lhw.GetType().GetField("DeviceName");

            if (deviceField != null)
            {
                return (string)deviceField.GetValue(lhw);
            }

            return null;
        }
    }
}
