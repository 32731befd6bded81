/*
 * A generic Dictionary that writes and reads itself as XML through IXmlSerializable. Each entry
 * becomes a valuepair element holding a key element and a value element, and their contents are
 * handled by an XmlSerializer built for TKey or TValue. WriteXml emits the pairs in the
 * dictionary's enumeration order, and ReadXml adds them back one by one.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace HADS
{
    /// <summary>
    /// When this type is the root of a serialized document, its element is named "valuemap".
    /// </summary>
    [XmlRoot("valuemap")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Both serializers are built again on every call, once for each type.
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // A self-closed element such as <valuemap/> has no pairs, so the reader steps past it
            // and the dictionary is left unchanged.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Steps past the wrapper's start tag. The loop then consumes whole valuepair elements
            // until it meets the wrapper's end tag.
            reader.Read();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("valuepair");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws on a key that is already present, so a repeated key stops the read
                // with the earlier pairs already added.
                this.Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace so the loop test sees either the next valuepair or the
                // wrapper's end tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader just after the dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The wrapper element is written by the caller, so only the pairs are written here.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("valuepair");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
