/*
 * Declares three RF-to-IF compensators that subclass the wideband, auxiliary wideband phase and
 * wideband phase base classes. Each has only a parameterless constructor that passes true to its
 * base constructor. None adds members or state, so all behaviour comes from the base class as set
 * up by that flag.
 */
using System.Runtime.CompilerServices;
using System.Management;
using Agilent.CommonBaseband.HWControl;
using System.Xml.Serialization;
using Keysight.Physics.IVIDriverAdapter;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.DAQDrivers;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PeripheralServices.PowerController;
using Agilent.SAServices;
using Agilent.SAPhysics;
using Agilent.Physics.USB;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.DynamicBuffer;
using Agilent.Physics.ExternalWaveformCapture;
using Agilent.SA.BackusDsp;
using Agilent.Physics.HardwareManager;
using PhysicsRevision;
using Agilent.SAPhysics.Interfaces04;
using Agilent.SAPhysics.Interfaces05;
using Agilent.SAPhysics.Interfaces07;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces14;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces18;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.Interfaces24;
using Agilent.SAPhysics.Interfaces26;
using Agilent.Physics.AlignDataLayer;
using BlockMemoryManager;
using Agilent.Physics.AdvancedMath;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Containers;
using SAKATypes = Keysight.SAPhysics.Interfaces30.Interfaces.SAKADefinitions;
using Agilent.PhysicsDSPServices.NonCombDSPServices;
using Agilent.Physics.SourceSegmentCtrl;
using Agilent.SAPhysics.AlignData.EDCFiles;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.ModelFiles;
using Agilent.SAPhysics.AlignData.InstrFiles;
using Agilent.SAPhysics.AlignData.HCFiles;
using Agilent.SAPhysics.AlignData.IMXFiles;
using Keysight.SAPhysics.Interfaces30.Interfaces;
using Keysight.SAPhysics.Interfaces30;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.ChillerManaged;

namespace HADS
{
    public class vwWidebandRFtoIFCompensator : WidebandRFtoIFCompensator
    {
        /// <summary>
        /// Passing true is the only way this differs from constructing the base class directly.
        /// What the flag turns on is decided by the base class.
        /// </summary>
        public vwWidebandRFtoIFCompensator()
            : base(true)
        {
        }
    }

    public class vwAuxWidebandRFtoIFPhaseCompensator : AuxWidebandRFtoIFPhaseCompensator
    {
        /// <summary>
        /// Like the class above, this fixes the base constructor's flag to true and nothing else.
        /// Changes to auxiliary phase compensation behaviour have to be made in the base class.
        /// </summary>
        public vwAuxWidebandRFtoIFPhaseCompensator()
            : base(true)
        {
        }
    }

    public class vwWidebandRFtoIFPhaseCompensator : WidebandRFtoIFPhaseCompensator
    {
        /// <summary>
        /// Same pattern again, with a true flag and no overrides. The instance behaves exactly as
        /// the base phase compensator does with that flag set.
        /// </summary>
        public vwWidebandRFtoIFPhaseCompensator()
            : base(true)
        {
        }
    }
}
