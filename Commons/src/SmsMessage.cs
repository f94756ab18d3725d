/*
 * Holds one SMS with its phones, text, Unix timestamp and direction, and converts it to and from
 * the attributes and text of an XML element. Direction decides which phone is the own line and
 * which belongs to the peer. Each instance takes a serial number from a static counter when it is
 * constructed. Setting Contact raises ContactChanged only when the linked contact actually
 * changes.
 */
using System;
using System.Xml;

namespace Commons
{
  [Serializable]
  public class SmsMessage : IXmlSerializable
  {
    /// <summary>
    /// Next serial to hand out; the m_Serial initializer increments it on each construction.
    /// </summary>
    private static int _serial = 0;

    public event EventHandler ContactChanged = (object c, EventArgs e) => { };
    public string Id { get; set; }
    public string SenderPhone { get; set; }
    public string ReceiverPhone { get; set; }
    public string Text { get; set; }
    public double Timestamp { get; set; }
    public EDirection Direction { get; set; }
    public Contact Contact
    {
      get { return m_Contact; }
      set
      {
        var oldContact = m_Contact;
        m_Contact = value;
        // Fires for null to contact, contact to null, or a different EntryId; null to null or the
        // same EntryId raises nothing.
        if ((m_Contact != null || oldContact != null)
          && (m_Contact == null || oldContact == null || m_Contact.EntryId != oldContact.EntryId))
          ContactChanged(this, null);
      }
    }
    public int Serial { get { return m_Serial; } }
    public DateTime Date { get { return DateTimeUtils.FromUnixTime(Timestamp); } }
    public string Line { get { return (Direction == EDirection.Incoming) ? ReceiverPhone : SenderPhone; } }
    /// <summary>
    /// The other party's number; when Contact.FindPhone returns a phone, that phone's Number
    /// replaces the raw one.
    /// </summary>
    public string PeerPhone
    {
      get
      {
        var phone = (Direction == EDirection.Incoming) ? SenderPhone : ReceiverPhone;
        if (Contact != null)
        {
          var contactPhone = Contact.FindPhone(phone);
          if (contactPhone != null)
            phone = contactPhone.Number;
        }
        return phone;
      }
    }

    private Contact m_Contact = null;
    private int m_Serial = _serial++;

    public SmsMessage()
    {
      Direction = EDirection.Incoming;
      Timestamp = 0;
      Text = "";
      SenderPhone = "";
      ReceiverPhone = "";
      m_Contact = null;
    }

    /// <summary>
    /// Blank id, phones and text are left out; contact_phone repeats the peer side's number, and
    /// time is written as a whole number.
    /// </summary>
    public void Serialize(XmlElement elem)
    {
      if (!string.IsNullOrWhiteSpace(Id))
        elem.SetAttribute("id", Id);
      if (!string.IsNullOrWhiteSpace(SenderPhone))
        elem.SetAttribute("sender", SenderPhone);
      if (!string.IsNullOrWhiteSpace(ReceiverPhone))
        elem.SetAttribute("receiver", ReceiverPhone);
      if (Direction == EDirection.Incoming)
      {
        elem.SetAttribute("dir", "in");
        elem.SetAttribute("contact_phone", SenderPhone);
      }
      else
      {
        elem.SetAttribute("dir", "out");
        elem.SetAttribute("contact_phone", ReceiverPhone);
      }
      elem.SetAttribute("time", Timestamp.ToString("F0"));
      if (!string.IsNullOrWhiteSpace(Text))
        elem.AppendChild(elem.OwnerDocument.CreateTextNode(Text));
    }
    public void Deserialize(XmlElement elem)
    {
      // Missing attributes keep their current values; any dir other than "in" means outgoing.
      if (elem.HasAttribute("id"))
        Id = elem.GetAttribute("id");
      if (elem.HasAttribute("sender"))
        SenderPhone = elem.GetAttribute("sender");
      if (elem.HasAttribute("receiver"))
        ReceiverPhone = elem.GetAttribute("receiver");
      if (elem.HasAttribute("dir"))
      {
        var dir = elem.GetAttribute("dir");
        Direction = (dir == "in") ? EDirection.Incoming : EDirection.Outgoing;
      }
      if (elem.HasAttribute("time"))
        Timestamp = double.Parse(elem.GetAttribute("time"));
      Text = elem.InnerText;
      // The first contact element at any depth below this element is used.
      XmlNodeList lst = elem.GetElementsByTagName("contact");
      if (lst != null && lst.Count > 0)
      {
        // The contact is read in full before it is assigned, so ContactChanged sees it and fires
        // only for another EntryId.
        var contact = new Contact();
        contact.Deserialize((XmlElement)lst[0]);
        Contact = contact;
      }
    }
  }
}
