/*
 * Base capability container whose members report no hardware support. Every limit property returns
 * 0, deep capture returns false, and both trigger queries return null, while Bind does nothing.
 * The capture-sample setters discard their value. A hardware-specific subclass is expected to
 * override these virtual members, and callers reading the base class get only these empty values.
 */
using System.Linq;
using Keysight.Physics.Generator;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;


namespace HADS.SigAcq
{
   /// <summary>
   /// class provides basic BBIQ capabilities
   /// </summary>
   public class SacqBBIQCapabilitiesContainer : LogicalMeasHW
   {

      /// <summary>
      /// default constructor
      /// </summary>
      public SacqBBIQCapabilitiesContainer() : base()
      {
      }


      #region 2a)get_limits_or_other_capabilities_of_Hardware_Manager from external sources
      #region 2a_0 capabilities and Limits
      /// <summary>
      /// Zero here means no limit is reported, not a real block size, rate, frequency or level,
      /// unless a derived class overrides it.
      /// </summary>
      public virtual int MaxBlockSize { get { return 0; } }
      public virtual int MinBlockSize { get { return 0; } }
      public virtual double MaxSampleRate { get { return 0; } }
      public virtual double MinSampleRate { get { return 0; } }
      public virtual double MaxCenterFrequency { get { return 0; } }
      public virtual double MinCenterFrequency { get { return 0; } }
      public virtual double MaxInputLevelVoltsPeak { get { return 0; } }
      /// <summary>
      /// Deep capture is reported as unsupported unless a derived class overrides this.
      /// </summary>
      public virtual bool IsDeepCaptureSupported
      { get { return false; } }
      /// <summary>
      /// The setter ignores its value, so a later read on this base class still returns 0.
      /// </summary>
      public virtual uint MaxCaptureSamples { get { return 0; } set{} }
      public virtual uint MinCaptureSamples { get { return 0; } set{} }

      #endregion 2a_0 capabilities and Limits
      #endregion 2a)get_limits_or_other_capabilities_of_Hardware_Manager from external sources

      #region  _2b_Required_or_Other_Generic_Reusable_(BBIQHW) interface _elements
      #region 2b_0 public virtual methods

      #region required or other_Generic_Reusable_SigAcq_(BBIQHW)_interface_elements

      #region 2b_8 Expose_non_BBIQHW-Interface_methods(e.g. for main interface to use)
      #region  normal full version  of  'capabilities' strictly for bbiq related use(incomplete)
      /// <inheritdoc cref="LogicalMeasHW.Bind" />
      public override void Bind(HardwareManager hwMgr)
      {
      }

      /// <inheritdoc cref="getSupportedTriggerSources" />
      public virtual TriggerSource[] getSupportedTriggerSources() { return null; }

      /// <inheritdoc cref="getTriggerCapabilitiesHashTable" />
      public virtual System.Collections.Hashtable getTriggerCapabilitiesHashTable()
      { return null; }
      #endregion  normal full version of 'capabilities' strictly for bbiq related use (incomplete)

      #endregion 2b_8 Expose_non_BBIQHW-Interface_methods(e.g. for main interface to use)
      #endregion required_or_other_Generic_Reusable_SigAcq(BBIQHW)_interface_elements
      #endregion 2b_0 public virtual methods
      #endregion  _2b_Required_or_Other_Generic_Reusable_(BBIQHW) interface _elements

   }
}
