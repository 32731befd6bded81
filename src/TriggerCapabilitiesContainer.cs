/*
 * Abstract base for trigger capability containers. Subclasses fill m_supportedTriggers and
 * m_HashTable through three abstract build steps, and callers read the results through the virtual
 * getters.
 */
using System.Collections;
using Agilent.Physics;
using PhysicsLib = Agilent.Physics.NativeWrapper;

namespace HADS
{
	/// <summary> 
	/// Base logical trigger capabilities container class.  
	/// </summary>
    public abstract class TriggerCapabilitiesContainer : LogicalMeasHW
    {
        #region virtual methods

        /// <summary>
        /// These three steps run in order (sources, tables, then mapping), each depending on the
        /// one before.
        /// </summary>
        protected abstract void CreateSupportedTriggerSources();
        protected abstract void CreateTriggerCapabilitiesTables();
        protected abstract void CreateSupportedTriggerHashTable();

        #endregion

        #region virtual public methods

        public TriggerCapabilitiesContainer()
        {
            // The table is created in the constructor so that derived constructors can add entries
            // before Bind or Init run.
            m_HashTable = new Hashtable();
        }

        public override void  Bind(HardwareManager hwMgr)
        {}

        public virtual string GetTriggerName()
        { 
            // This returns null until a subclass adds the "Name" key, for example before Init.
            return m_HashTable["Name"] as string; 
        }

        public virtual TriggerSource[] GetSupportedTriggerSources()
        { 
            // The stored array itself is returned, not a copy, and it is null until
            // CreateSupportedTriggerSources has run.
            return m_supportedTriggers; 
        }

        public virtual Hashtable GetTriggerCapabilitiesHashTable()
        { 
            // The live table is returned, so callers can change the container's capabilities
            // through it.
            return m_HashTable; 
        }
        #endregion

        #region protected members
        
        protected Hashtable m_HashTable;
        protected TriggerSource[] m_supportedTriggers;

        #endregion
    }
}
