/*
 * Serves as an XML root whose items each serialize as an unqualified HardwareBuilder element.
 */
using System.Xml;
using System.Xml.Serialization;

using Agilent.SAPhysics.HMT;

namespace HADS
{
	public sealed class HardwareBuilder
	{
		[XmlElement("HardwareBuilder", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public LogicalMeasHW[] Items;
		public HardwareBuilder() {}
	}
}
