/*
 * Narrows the Toronado trigger list to seven sources by leaving out External2, and reuses the
 * inherited capability tables and source-to-table mapping unchanged.
 */
using System;
using Agilent.Physics;
using PhysicsLib = Agilent.Physics.NativeWrapper;

namespace HADS
{
	/// <summary>
	/// Toronado Lite logical triggering container.
	/// </summary>
	public class ToronadoLiteTriggerCapabilitiesContainer : ToronadoTriggerCapabilitiesContainer
	{
		#region implementation
		protected override void CreateSupportedTriggerSources()
		{
			// The array size must match the seven assignments below, because the inherited mapping
			// step registers every element and an unfilled slot would be added as the enum's
			// default value.
			m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource),7);
			m_supportedTriggers[0] = TriggerSource.Free;
			m_supportedTriggers[1] = TriggerSource.External1;
			m_supportedTriggers[2] = TriggerSource.Frame;
			m_supportedTriggers[3] = TriggerSource.Video;
			m_supportedTriggers[4] = TriggerSource.TimeQualifiedLine;
			m_supportedTriggers[5] = TriggerSource.ExternalPlus7V;
			m_supportedTriggers[6] = TriggerSource.Line;
		}
		#endregion
	}
}
