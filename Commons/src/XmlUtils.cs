using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Commons {
    public static class XmlUtils {
        /// <summary>
        /// The first child element with the given qualified name, or null.
        /// </summary>
        public static XmlElement GetFirstElement(XmlElement parent, string name) {
            if (parent == null) {
                return null;
            }
            foreach (XmlNode node in parent.ChildNodes) {
                if (node is XmlElement && node.Name == name) {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of the first element with the given name at any depth below parent, or
        /// defaultValue when there is none.
        /// </summary>
        public static string GetElementValue(XmlElement parent, string name, string defaultValue) {
            if (parent == null) {
                return defaultValue;
            }
            XmlNodeList nodes = parent.GetElementsByTagName(name);
            return (nodes.Count > 0) ? nodes[0].InnerText : defaultValue;
        }

        /// <summary>
        /// As GetElementValue, converted to T; a value that does not convert gives defaultValue.
        /// </summary>
        public static T GetElementValue<T>(XmlElement parent, string name, T defaultValue) {
            string value = GetElementValue(parent, name, null);
            if (string.IsNullOrWhiteSpace(value)) {
                return defaultValue;
            }
            try {
                return (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
            } catch (Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the list to a file: a root element of the given name with an item child per
        /// object.
        /// </summary>
        public static void SerializeList<T>(List<T> list, string rootName, string fileName) where T : IXmlSerializable {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement root = doc.CreateElement(rootName);
            doc.AppendChild(root);
            foreach (T obj in list) {
                XmlElement item = doc.CreateElement("item");
                root.AppendChild(item);
                obj.Serialize(item);
            }
            doc.Save(fileName);
        }

        /// <summary>
        /// Reads back what SerializeList wrote: an object per item child of the root.
        /// </summary>
        public static List<T> DeserializeList<T>(string fileName) where T : IXmlSerializable, new() {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);
            List<T> list = new List<T>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                if (node is XmlElement && node.Name == "item") {
                    T obj = new T();
                    obj.Deserialize((XmlElement)node);
                    list.Add(obj);
                }
            }
            return list;
        }
    }

    public static class XmlTextEncoder {
        /// <summary>
        /// Escapes text for an XML element or attribute value.
        /// </summary>
        public static string Encode(string text) {
            if (text == null) {
                return null;
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char ch in text) {
                switch (ch) {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
    }
}
