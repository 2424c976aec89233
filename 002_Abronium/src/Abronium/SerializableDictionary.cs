/*
 * A dictionary that reads and writes its own XML through IXmlSerializable, so XmlSerializer can
 * handle it even though it does not serialize a Dictionary on its own. Each entry becomes an item
 * element holding a key element and a value element, and each of those holds the output of an
 * XmlSerializer built for TKey or TValue. ReadXml adds entries to whatever the dictionary already
 * holds, and WriteXml writes every entry inside one wrapper element.
 */
using System;
using System.Collections.Generic;
using FloodedRenderEngine;
using AbroniumData;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using System.Xml;
using GameTypes;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics;
using System.Xml.Serialization;

namespace Abronium
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        #region IXmlSerializable Members
        /// <summary>
        /// Returns null, which is the usual return value of this IXmlSerializable member.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// New serializers are built for each call. Entries are added with Add, so a key that
        /// appears twice, or one that is already in the dictionary, throws ArgumentException
        /// partway through the read.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            reader.MoveToContent();
            // This must be read before ReadStartElement. A self-closing element such as
            // <dictionary/> is consumed whole by that call and has no end tag left to read.
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (wasEmpty)
                return;
                
            // Reads item elements until the closing tag of the outer element. Each item must hold
            // key and then value, in that order, or ReadStartElement throws.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items, so the loop test sees either the next item or
                // the outer end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Entries are written inside this extra element, which is placed within the element
            // the caller has already opened.
            writer.WriteStartElement("d");

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
