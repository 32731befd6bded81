/*
 * Registers acquisition request strings with the digital IF capability containers kept in the
 * hardware capabilities registry. Bind must run first to fetch that registry from the hardware
 * manager. AddSupportedRequest then appends the request to every registered container of the given
 * IF type. When none exist, it hands the request to the subclass's CreateDifCapabilitiesContainer
 * instead.
 */
using Agilent.Physics;
using Agilent.PhysicsServices;
using System.Data.SqlClient;


namespace HADS
{
    public abstract class DifCapabilitiesManager : LogicalMeasHW
    {
        public enum BandwidthOptions
        {
            B10, B25, B40, B140, B160, B255, B1G, EDC
        }

        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

        protected abstract void CreateDifCapabilitiesContainer(string name, IFTypes iftype,
            BandwidthOptions bwOption, string request);


        public override void Bind(HardwareManager hwMgr)
        {
            // The "as" cast leaves the field null when the entry is absent or of another type, and
            // AddSupportedRequest uses this field without a check.
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        public virtual void AddSupportedRequest(string name, IFTypes iftype,
            BandwidthOptions bwOption, string request)
        {
            DifCapabilitiesContainer[] containers = m_HWCapabilitiesContainer.GetAllDifsByType(iftype);

            if (containers != null && containers.Length > 0)
            {
                for (int i = 0; i < containers.Length; i++)
                {
                    // Arrays cannot grow, so a copy one slot longer is built with the old entries
                    // in order and the new request last. For example, 2 existing requests give a
                    // 3-slot array with the request at index 2. The same request added twice is
                    // stored twice.
                    int numRequests = containers[i].SupportedAcquisitionRequests.Length + 1;
                    string[] requests = new string[numRequests];

                    for (int k = 0; k < containers[i].SupportedAcquisitionRequests.Length; k++)
                    {
                        requests[k] = containers[i].SupportedAcquisitionRequests[k];
                    }

                    requests[numRequests - 1] = request;

                    containers[i].SupportedAcquisitionRequests = requests;
                }
            }
            else
            {
                CreateDifCapabilitiesContainer(name, iftype, bwOption, request);
            }
        }
    }
}
