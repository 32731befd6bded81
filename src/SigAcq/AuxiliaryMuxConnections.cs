namespace HADS.SigAcq
{
	/// <summary>
	/// Possible Auxiliary Mux Connections
	/// </summary>
	public enum AuxiliaryMuxConnections
	{
		/// <summary>
		/// None (0) is the default, so an unset field means no auxiliary connection.
		/// </summary>
		None = 0,
		FromFeldA_ToExt0 = 1,
		FromFeldB_ToExt1 = 2,
	}
}
