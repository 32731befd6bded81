/*
 * Exposes the receiver's settings as a text-keyed state table and writes edits back to them by
 * reflection. LoadProperties builds, once, a map from context keys (class name plus property name)
 * to the value-typed public properties of Receiver, ReceiverChannel, Filter and Accumulation.
 * SetCurrentState reads those properties for channels 0 and 1 into the control's current-state
 * table. ApplyNewState parses each new-state key, snapshots the receiver's settings before its
 * first edit, writes the value to the matching object and applies if asked. RestoreState copies
 * the snapshot back and marks changed filters for refresh. Property keys in ApplyNewState are
 * looked up in the map that SetCurrentState loads, so SetCurrentState has to run first.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.IQPairs;

namespace HADS
{
    /// <summary>
    /// Used to manage hardbop feature
    /// </summary>
    public partial class HardbopControl : LogicalMeasHW
    {
        /// <summary>
        /// Null until LoadProperties runs; maps each settable context to the reflected property
        /// that reads or writes it.
        /// </summary>
        private Dictionary<Agilent.SAPhysics.IQPairs.FeldsparHardbopContext, System.Reflection.PropertyInfo> m_propertyDictionary = null;
        /// <summary>
        /// Receiver settings saved before the first new-state edit; non-null means a restore is
        /// pending, and RestoreState clears it.
        /// </summary>
        private Agilent.CommonBaseband.HWControl.ReceiverSettings m_PhysicsSettings;
        /// <summary>
        /// Set by ApplyNewState whenever an input filter is written; RestoreState uses it to mark
        /// the correction filter stale and then resets it.
        /// </summary>
        private bool m_InputFilterChanged;
        /// <summary>
        /// Set by ApplyNewState whenever a channel filter is written; RestoreState uses it to
        /// invalidate both channel filters.
        /// </summary>
        private bool m_ChannelFilterChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public HardbopControl() 
        {
            m_InputFilterChanged = false;
            m_ChannelFilterChanged = false;
        }

        /// <summary>
        /// Bind the logical instrument to the DSP or other HW
        /// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			//this logical HW does not bind to DSP or instrument-specific framework
		}

        /// <summary>
        /// Stores the current settable state specified in the control
        /// </summary>
        /// <param name="control"></param>
        /// <param name="receiver"></param>
        public void SetCurrentState(Agilent.SAPhysics.IQPairs.FeldsparHardbopControl control, Agilent.CommonBaseband.HWControl.Receiver receiver)
        {
            LoadProperties();
            control.ClearCurrentState();
            control.ClearNewState();
            // Fills the table for channels 0 and 1, so the receiver is indexed as having at least
            // two channels.
            for (int i = 0; i < 2; i++)
            {
                Dictionary<Agilent.SAPhysics.IQPairs.FeldsparHardbopContext, System.Reflection.PropertyInfo>.Enumerator enumerator = m_propertyDictionary.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Agilent.SAPhysics.IQPairs.FeldsparHardbopContext, System.Reflection.PropertyInfo> pair = enumerator.Current;
                    // The same key objects are reused for every channel and instance, so Channel
                    // and InstanceName are overwritten just before ToString builds each table key.
                    pair.Key.Channel = i;
                    // ClassName holds the type name set in LoadTypeProperties, so these four
                    // branches match the four loaded types.
                    if (string.Equals(pair.Key.ClassName, "Receiver"))
                    {
                        pair.Key.InstanceName = "";
                        control.CurrentStateTable.Add(pair.Key.ToString(), 
                            SafeTypeConverter(pair.Value.GetValue(receiver, null)));
                    }
                    else if (string.Equals(pair.Key.ClassName, "ReceiverChannel"))
                    {
                        pair.Key.InstanceName = "";
                        control.CurrentStateTable.Add(pair.Key.ToString(), 
                            SafeTypeConverter(pair.Value.GetValue(receiver.Channels[i], null)));
                    }
                    else if (string.Equals(pair.Key.ClassName, "Filter"))
                    {
                        // Filter properties are read twice, once from each filter instance, and
                        // only InstanceName tells the two keys apart.
                        pair.Key.InstanceName = "InputFilter";
                        control.CurrentStateTable.Add(pair.Key.ToString(),
                            SafeTypeConverter(pair.Value.GetValue(receiver.Channels[i].InputFilter, null)));
                        pair.Key.InstanceName = "ChannelFilter";
                        control.CurrentStateTable.Add(pair.Key.ToString(),
                            SafeTypeConverter(pair.Value.GetValue(receiver.Channels[i].ChannelFilter, null)));
                    }
                    else if (string.Equals(pair.Key.ClassName, "Accumulation"))
                    {
                        pair.Key.InstanceName = "";
                        control.CurrentStateTable.Add(pair.Key.ToString(),
                            SafeTypeConverter(pair.Value.GetValue(receiver.Channels[i].Accumulation, null)));
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies the parameters in the control's new control state
        /// </summary>
        /// <param name="control"></param>
        /// <param name="receiver"></param>
        public void ApplyNewState(Agilent.SAPhysics.IQPairs.FeldsparHardbopControl control, Agilent.CommonBaseband.HWControl.Receiver receiver)
        {
            // The snapshot below is taken while handling the first entry, before any property has
            // been written.
            IDictionaryEnumerator enumerator = control.NewStateTable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Agilent.SAPhysics.IQPairs.FeldsparHardbopContext context = new Agilent.SAPhysics.IQPairs.FeldsparHardbopContext(enumerator.Key as string);
                // A snapshot is taken only when none is pending, so repeated applies without a
                // RestoreState keep the earliest settings.
                if (m_PhysicsSettings == null)
                {
                    // Settings are sized from channel 0's input sample rate and then filled from
                    // the live receiver.
                    m_PhysicsSettings = new Agilent.CommonBaseband.HWControl.ReceiverSettings(receiver.Channels[0].InputSampleRate);
                    Agilent.CommonBaseband.HWControl.ReceiverSettings.Copy(receiver, m_PhysicsSettings);
                }
                // Keys flagged as properties are set by reflection; otherwise only the
                // SetCustomFilterTaps call is recognised and other names are ignored.
                if (context.IsProperty)
                {
                    PropertyInfo property;
                    // Keys with no matching entry in the map are skipped silently.
                    if (m_propertyDictionary.TryGetValue(context, out property))
                    {
                        if (string.Equals(context.ClassName, "Receiver"))
                        {
                            property.SetValue(receiver, enumerator.Value, null);
                        }
                        else if (string.Equals(context.ClassName, "ReceiverChannel"))
                        {
                            // The channel number carried in the key picks which channel receives
                            // the value.
                            property.SetValue(receiver.Channels[context.Channel], enumerator.Value, null);
                        }
                        else if (string.Equals(context.ClassName, "Filter"))
                        {
                            if (string.Equals(context.InstanceName, "InputFilter"))
                            {
                                // The flag is set before the write, so if the write throws,
                                // RestoreState still marks the correction filter stale.
                                m_InputFilterChanged = true;
                                property.SetValue(receiver.Channels[context.Channel].InputFilter, enumerator.Value, null);
                            }
                            else if (string.Equals(context.InstanceName, "ChannelFilter"))
                            {
                                m_ChannelFilterChanged = true;
                                property.SetValue(receiver.Channels[context.Channel].ChannelFilter, enumerator.Value, null);
                            }
                        }
                        else if (string.Equals(context.ClassName, "Accumulation"))
                        {
                            property.SetValue(receiver.Channels[context.Channel].Accumulation, enumerator.Value, null);
                        }
                    }
                }
                else if (string.Equals(context.PropertyName, "SetCustomFilterTaps"))
                {
                    // Exception handling with receiver wrapper handled applying/restoring state
                    try
                    {
                        if (string.Equals(context.InstanceName, "InputFilter"))
                        {
                            m_InputFilterChanged = true;
                            // The value must be a double array; a failed cast or a throwing call
                            // lands in the empty catch below, with the changed flag already set.
                            receiver.Channels[context.Channel].InputFilter.SetCustomFilterTaps((double[])enumerator.Value);
                        }
                        else if (string.Equals(context.InstanceName, "ChannelFilter"))
                        {
                            m_ChannelFilterChanged = true;
                            receiver.Channels[context.Channel].ChannelFilter.SetCustomFilterTaps((double[])enumerator.Value);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // DoApply lets a caller stage edits on the receiver without applying them yet.
            if (control.DoApply)
            {
                receiver.Apply();
            }
        }

        /// <summary>
        /// Restores the most recent saved state
        /// </summary>
        /// <param name="receiverWrapper"></param>
        public void RestoreState(ReceiverApiWrapper receiverWrapper)
        {
            // With no snapshot there is nothing to copy back, and the filter checks below still
            // run.
            if (m_PhysicsSettings != null)
            {
                ReceiverSettings.Copy(m_PhysicsSettings, receiverWrapper.ReceiverApi);
                receiverWrapper.ReceiverApi.Apply(true);
                // Clearing the snapshot lets the next ApplyNewState capture fresh settings.
                m_PhysicsSettings = null;
            }

            // Setting CorrectionFilterStale tells DDC hardware that uses a correction filter to
            // refresh its cached copy.
            if (m_InputFilterChanged)
            {
                // Need to notify any DDCHardware that use a correction filter that they need to
                // update their cached value.
                receiverWrapper.CorrectionFilterStale = true;

                // Reset for next apply
                m_InputFilterChanged = false;
            }
            if (m_ChannelFilterChanged)
            {
                // Need to invalidate filters for next apply
                receiverWrapper.ChannelFilters(0).Invalidate();
                // Both channel filters are invalidated, matching the two channels handled in
                // SetCurrentState.
                receiverWrapper.ChannelFilters(1).Invalidate();
            }
        }

        /// <summary>
        /// Gives a property value in a form the state table can carry to the client: numbers,
        /// booleans and enums as they are (so a new state can set them back), other value types
        /// by their text.
        /// </summary>
        private static object SafeTypeConverter(object value)
        {
            // Example: an int 5, a bool or an enum value is returned unchanged; decimal is checked
            // separately because it is not a primitive type; null is passed through as is.
            if (value == null || value.GetType().IsPrimitive || value.GetType().IsEnum || value is decimal)
            {
                return value;
            }
            // Any other value type, such as a struct, is carried as its ToString text, so it
            // cannot be set back directly from the table.
            return value.ToString();
        }

        /// <summary>
        /// Builds the map on first use only; later calls reuse it.
        /// </summary>
        private void LoadProperties()
        {
            if (m_propertyDictionary == null)
            {
                m_propertyDictionary = new Dictionary<Agilent.SAPhysics.IQPairs.FeldsparHardbopContext, PropertyInfo>();
                LoadTypeProperties(typeof(Agilent.CommonBaseband.HWControl.Receiver));
                LoadTypeProperties(typeof(Agilent.CommonBaseband.HWControl.ReceiverChannel));
                LoadTypeProperties(typeof(Agilent.CommonBaseband.HWControl.Filter));
                LoadTypeProperties(typeof(Agilent.CommonBaseband.HWControl.Accumulation));
            }
        }
        private void LoadTypeProperties(Type typePointer)
        {
            if (typePointer != null)
            {
                System.Reflection.PropertyInfo[] properties = typePointer.GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    // Only value-typed properties (numbers, enums, structs) are mapped;
                    // reference-typed ones such as strings or arrays are traced and skipped.
                    if (properties[i].PropertyType.IsValueType)
                    {
                        // Add the context as a key, and the property as a value
                        FeldsparHardbopContext context = new FeldsparHardbopContext();
                        // Channel and InstanceName are left at their defaults here and are filled
                        // in when each key is used.
                        context.State = FeldsparHardbopContext.StateType.SETTABLE;
                        context.ClassName = typePointer.Name;
                        context.PropertyName = properties[i].Name;
                        // Dictionary.Add throws if an equal context is already present.
                        m_propertyDictionary.Add(context, properties[i]);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Skipping property {0}", properties[i].Name));
                    }
                }
            }
        }

        /// <summary>
        /// Read-only pairing of a context key with its reflected property.
        /// </summary>
        private class PropertyTableEntry
        {
            private FeldsparHardbopContext m_context;
            private System.Reflection.PropertyInfo m_property;

            #region Public Instance Constructor

            public PropertyTableEntry(FeldsparHardbopContext contextIn, System.Reflection.PropertyInfo propIn)
            {
                m_context = contextIn;
                m_property = propIn;
            }

            #endregion //Public Instance Constructor

            #region Public Instance Properties

            /// <summary>
            /// Gets the context.
            /// </summary>
            /// <value>The context.</value>
            public FeldsparHardbopContext Context
            {
                get
                {
                    return m_context;
                }
            }

            /// <summary>
            /// Gets the property.
            /// </summary>
            /// <value>The property.</value>
            public System.Reflection.PropertyInfo Property
            {
                get
                {
                    return m_property;
                }
            }

            #endregion Public Instance Properties
        }
    }
}
