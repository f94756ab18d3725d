using System.Xml;

namespace Commons{
    public interface IXmlSerializable {
        /// <summary>
        /// Each serializable object exposes a string identifier.
        /// </summary>
        string Id { get; }
        // Writes only object's properties (without the root element)
        void Serialize(XmlElement elem);
        // Reads only object's properties (not the element you've passed)
        void Deserialize(XmlElement elem);
    }
}
