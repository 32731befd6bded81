using System;

namespace HADS
{
	// The following example represents how to obtain H/W Swithc
	// break information
	// This class is used for defining the structure
	// of break information data

	public class BreakInfo : ICloneable
	{
	    /// <summary>
	    /// Break info indexer
	    /// </summary>
	    public enum ABInfoData
	    {
	        /// <summary>
	        /// Start of relevant range
	        /// </summary>
	        StartField,
	        /// <summary>
	        /// Stop of relevant range
	        /// </summary>
	        StopField,
	        /// <summary>
	        /// Priority of the break
	        /// </summary>
	        PriorityField,
	        /// <summary>
	        /// Number of fields in this object
	        /// </summary>
	        ElementCount
	    }

	    /// <summary>
	    /// Start of relevant range
	    /// </summary>
	    public double Start;

	    /// <summary>
	    /// Stop of relevant range
	    /// </summary>
	    public double Stop;

	    /// <summary>
	    /// Priority (higher values have higher priority)
	    /// </summary>
	    public int Priority;

	    #region ICloneable Members

	    /// <summary>
	    /// This class is cloneable.  Returns a shallow copy of the object.
	    /// </summary>
	    /// <returns>A shallow copy of this</returns>
	    public Object Clone()
	    {
	        // All fields are value types (two doubles and an int), so this member-wise copy is
	        // fully independent of the source; changing Start, Stop or Priority on the clone never
	        // affects the original. A reference-type field added later would be shared between
	        // copies.
	        return MemberwiseClone();
	    }

	    #endregion
	}
}
