/*
 * Makes a Dictionary XML-serializable by writing each pair as an item element that holds a key and
 * a value element, each filled by an XmlSerializer for its type. The wrapping element is written
 * and opened by the serializer that calls these methods. ReadXml consumes that element entirely,
 * so the reader ends up just past it. A duplicate key in the data makes Add throw while reading.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Helpers
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable choice when the type supplies no
            // schema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            // An empty element has no end tag, so this returns before the loop, which would
            // otherwise read past the dictionary.
            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)(new XmlSerializer(typeof(TKey))).Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)(new XmlSerializer(typeof(TValue))).Deserialize(reader);
                reader.ReadEndElement();

                Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop condition sees the next item or the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                var keySerializer = new XmlSerializer(typeof(TKey));
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                var valueSerializer = new XmlSerializer(typeof(TValue));
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
