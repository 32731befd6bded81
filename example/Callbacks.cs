// The host's callbacks, named by method in a step or an argument (a delegate-typed member or
// argument, e.g. DataAvailableMethod="DataAvailable"). Each call is printed and kept in Calls.
using System;
using System.Collections.Generic;
using HADS.SigAcq;

namespace HadsExample
{
    public static class Callbacks
    {
        /// <summary>The calls made so far, as printed ("Name(arguments)").</summary>
        public static readonly List<string> Calls = new List<string>();

        private static void Keep(string call)
        {
            lock (Calls)
                Calls.Add(call);
            Console.WriteLine("callback " + call);
        }

        /// <summary>
        /// A list sequence's data of acquisition completedAcq are available (the hardware is at
        /// step currentAcq): the host takes them and gives back how many acquisitions it has taken.
        /// </summary>
        public static int DataAvailable(int currentAcq, int completedAcq, SacqListSeqResult result)
        {
            Keep("DataAvailable(" + currentAcq + "," + completedAcq + ")");
            return completedAcq + 1;
        }

        /// <summary>A list sequence's acquisition currentAcq is complete.</summary>
        public static void AcquisitionComplete(int currentAcq, SacqListSeqResult result)
        {
            Keep("AcquisitionComplete(" + currentAcq + ")");
        }

        /// <summary>A PCIe hot-plug event of the monitored card (its action and identity).</summary>
        public static void HotPlug(HADS.PcieHotPlugMonitor who)
        {
            Keep("HotPlug(" + string.Join(",", who.Action, who.SubsystemVendor, who.SubsystemDevice, who.Class, who.Vendor, who.Device, who.Enumerator) + ")");
        }

        /// <summary>A list sequence is prepared (its control stream started, its trigger not yet armed).</summary>
        public static void SequencePrepared(object sender, EventArgs args)
        {
            Keep("SequencePrepared");
        }
    }
}
