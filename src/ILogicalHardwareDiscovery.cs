/*
 * Raises NewAction so subscribers add, remove or sort logical hardware.
 */
using System;

namespace HADS
{
    public enum LogicalHardwareDiscoveryAction
    {
        Add,
        Remove,
        Sort,
    }

    public interface ILogicalHardwareDiscovery
    {
        event Action<LogicalHardwareDiscoveryAction> NewAction;
    }
}
