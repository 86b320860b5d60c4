using System.Collections;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using UnityEngine;

/// <summary>
/// Maps field names to values. In XML it is written as &lt;fields&gt;, holding one &lt;field&gt;
/// with &lt;key&gt; and &lt;value&gt; per entry.
/// </summary>
public class Fields : Hashtable, IXmlSerializable
{

    public Fields() { }

    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// When you use the XmlSerializer class to serialize a type that implements the IXmlSerializable interface, 
    /// the WriteXml method is called to serialize the public properties and public fields of the object to XML.
    /// </summary>
    /// <param name="writer"></param>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("fields");

        foreach (object keyString in this.Keys)
        {
            var value = this[keyString];

            writer.WriteStartElement("field");

            writer.WriteElementString("key", keyString.ToString());
            // Values are written through ToString, so after a round trip every value is a string.
            // A null value throws.
            writer.WriteElementString("value", value.ToString());

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    ///  When you use the XmlSerializer class to deserialize a type that implements the IXmlSerializable interface, 
    ///  the ReadXml method is called to deserialize the XML into the public properties and public fields of the returned object. 
    /// </summary>
    /// <param name="reader"></param>
    public void ReadXml(XmlReader reader)
    {
        // Steps past the element the reader is positioned on, so the next element must be
        // <fields>.
        reader.Read();
        reader.ReadStartElement("fields");
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            // Each field must hold key then value, in that order.
            reader.ReadStartElement("field");
            string key = reader.ReadElementString("key");
            string value = reader.ReadElementString("value");

            reader.ReadEndElement();
            // Skips whitespace so the loop test sees the closing </fields>.
            reader.MoveToContent();
            // A duplicate key throws ArgumentException.
            Add(key, value);
        }

        reader.ReadEndElement();
        reader.ReadEndElement();
    }



    /// <summary>
    /// Returns null when the field is absent.
    /// </summary>
    public object getField(string field)
    {
        return this[field];
    }
    public void iterateTrough()
    {

        foreach (DictionaryEntry de in this)
        {
            Debug.Log(de.Key + " => " + de.Value);
        }
    }

}
