using System;
using System.Collections.Generic;
using System.Xml;

namespace Commons {
    /// <summary>
    /// An address book entry with its phones. Serialized as attributes and phone children only,
    /// so a contact element appended to a message item leaves the item's text unchanged.
    /// </summary>
    [Serializable]
    public class Contact : IXmlSerializable {
        [Serializable]
        public class Phone {
            /// <summary>
            /// BUSINESS2 and HOME2 are the mail client's second business (business fax) and second
            /// home (home fax) numbers.
            /// </summary>
            public enum PhoneType {
                BUSINESS = 0,
                BUSINESS2,
                HOME,
                HOME2,
                FAX,
                MOBILE,
                CELLULAR,
                CELLULAR2,
                OTHER,
                COMPANY,
                CALLBACK,
                PRIMARY
            }

            /// <summary>
            /// Indexed by the PhoneType value, so the order and count must follow the enum.
            /// </summary>
            private static readonly string[] cTypeNames = {
                "business", "business 2", "home", "home 2", "fax", "mobile", "cellular", "cellular 2", "other", "company", "callback", "primary"
            };

            public string Number { get; set; }
            public PhoneType Type { get; set; }

            /// <summary>
            /// The word shown for the type; an unknown word reads as other.
            /// </summary>
            public string TypeName {
                // A Type outside the enum's range throws here.
                get { return cTypeNames[(int)Type]; }
                set {
                    // Matching ignores case and surrounding spaces, and null reads as empty and so
                    // as OTHER. Example: " Home 2" sets HOME2.
                    int idx = Array.IndexOf(cTypeNames, (value ?? "").Trim().ToLower());
                    Type = (idx >= 0) ? (PhoneType)idx : PhoneType.OTHER;
                }
            }

            public Phone() {}

            public Phone(string number, PhoneType type) {
                Number = number;
                Type = type;
            }

            public Phone Clone() {
                return new Phone(Number, Type);
            }

            public override string ToString() {
                return StringUtils.FormatPhone(Number) + " (" + TypeName + ")";
            }
        }

        public string EntryId { get; set; }
        public string Id { get { return EntryId; } }
        public string Name { get; set; }
        public List<Phone> Phones { get; set; }

        public Contact() {
            Phones = new List<Phone>();
        }

        /// <summary>
        /// The first phone whose trimmed number equals the trimmed number given, or null.
        /// </summary>
        public Phone FindPhone(string number) {
            if (Phones == null || number == null) {
                return null;
            }
            string trimmed = StringUtils.TrimPhone(number);
            // Phones with a null number never match.
            return Phones.Find(p => p.Number != null && StringUtils.TrimPhone(p.Number) == trimmed);
        }

        public Contact Clone() {
            return new Contact() {
                EntryId = EntryId,
                Name = Name,
                Phones = (Phones == null) ? null : Phones.ConvertAll(p => p.Clone())
            };
        }

        public void Serialize(XmlElement elem) {
            if (EntryId != null)
                elem.SetAttribute("entry_id", EntryId);
            if (Name != null)
                elem.SetAttribute("name", Name);
            if (Phones != null) {
                foreach (var phone in Phones) {
                    XmlElement phoneElem = elem.OwnerDocument.CreateElement("phone");
                    // A null number is written as empty and reads back as "", not null.
                    phoneElem.SetAttribute("number", phone.Number ?? "");
                    // The enum name ("HOME2") is written, not TypeName ("home 2"), and Deserialize
                    // parses that name.
                    phoneElem.SetAttribute("type", phone.Type.ToString());
                    elem.AppendChild(phoneElem);
                }
            }
        }

        public void Deserialize(XmlElement elem) {
            // Absent attributes leave the current values, but Phones is always replaced.
            if (elem.HasAttribute("entry_id"))
                EntryId = elem.GetAttribute("entry_id");
            if (elem.HasAttribute("name"))
                Name = elem.GetAttribute("name");
            Phones = new List<Phone>();
            foreach (XmlNode node in elem.ChildNodes) {
                XmlElement phoneElem = node as XmlElement;
                // Text nodes and other child elements are skipped.
                if (phoneElem != null && phoneElem.Name == "phone") {
                    Phone.PhoneType type;
                    // A missing or unknown type reads as OTHER.
                    if (!Enum.TryParse(phoneElem.GetAttribute("type"), out type))
                        type = Phone.PhoneType.OTHER;
                    Phones.Add(new Phone(phoneElem.GetAttribute("number"), type));
                }
            }
        }
    }
}
