using System;
using System.Globalization;
using System.Xml;
using log4net;

namespace Commons {
    /// <summary>
    /// A call as the PBX's active calls panel lists it. The PBX's field formats: stype is "in",
    /// "out", "internal" or "api" (a call the PBX placed for an API request: it rings our own phone
    /// first, then the number asked for); answered is "1" once the call is answered, else "0";
    /// duration is the time since the call began, as "H:MM:SS".
    /// </summary>
    [Serializable]
    public class PhoneCall : IXmlSerializable {
        /// <summary>
        /// The ended states come first: default(EState) is never the first state of a new call, so
        /// its pop-up lays out its buttons for that state (PhoneCallNotificationControl).
        /// </summary>
        public enum EState {
            /// <summary>
            /// Ended after it was answered.
            /// </summary>
            Aborted,
            /// <summary>
            /// Ended without being answered.
            /// </summary>
            Missed,
            Ringing,
            InProgress
        }

        // Handlers stay in their process: a call handed to the listener travels without them.
        [field: NonSerialized]
        public event EventHandler ContactChanged;
        [field: NonSerialized]
        public event EventHandler StateChanged;

        private string m_SType = "";
        private string m_Answered = "";
        private Contact m_Contact = null;

        public string SType {
            get { return m_SType; }
            set {
                m_SType = value ?? "";
                Direction = (m_SType == "in") ? EDirection.Incoming : (m_SType == "internal") ? EDirection.Internal : EDirection.Outgoing;
            }
        }
        public string CallerIdExternal { get; set; }
        public string CallerIdInternal { get; set; }
        public string CallerName { get; set; }
        public string CalledNumber { get; set; }
        public string DNumber { get; set; }
        public string CallId { get; set; }
        public string UniqueId { get; set; }
        public string Duration { get; set; }
        public string Answered {
            get { return m_Answered; }
            set {
                m_Answered = value ?? "";
                if (State == EState.Ringing || State == EState.InProgress)
                    State = (m_Answered == "1") ? EState.InProgress : EState.Ringing;
            }
        }
        public string Id { get { return CallId; } }
        public EDirection Direction { get; set; }
        public EState State { get; private set; }
        public bool IsOutlookCall { get; set; }
        public string JournalEntryId { get; set; }
        public DateTime Date { get; set; }

        public Contact Contact {
            get { return m_Contact; }
            set {
                var oldContact = m_Contact;
                m_Contact = value;
                // Raised only when the contact really changes, as SmsMessage does.
                if ((m_Contact != null || oldContact != null)
                    && (m_Contact == null || oldContact == null || m_Contact.EntryId != oldContact.EntryId))
                    ContactChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The other party's number: the caller for incoming calls, the called number otherwise.
        /// A matching phone of the contact gives that phone's own form of the number.
        /// </summary>
        public string PeerPhone {
            get {
                var phone = (Direction == EDirection.Incoming) ? CallerIdExternal : CalledNumber;
                if (string.IsNullOrWhiteSpace(phone))
                    phone = (Direction == EDirection.Incoming) ? CallerIdInternal : DNumber;
                if (Contact != null) {
                    var contactPhone = Contact.FindPhone(phone);
                    if (contactPhone != null)
                        phone = contactPhone.Number;
                }
                return phone;
            }
        }

        /// <summary>
        /// Who the call was with, for a journal subject: the name and the formatted number.
        /// </summary>
        public string PeerInfo {
            get {
                string name = (Contact != null) ? Contact.Name : CallerName;
                string number = StringUtils.FormatPhone(PeerPhone);
                return string.IsNullOrWhiteSpace(name) ? number : name + " " + number;
            }
        }

        /// <summary>
        /// The duration in minutes, to one decimal: "0:02:54" gives 2.9.
        /// </summary>
        public double DurationMinutes {
            get {
                TimeSpan ts;
                if (TimeSpan.TryParse(Duration ?? "", CultureInfo.InvariantCulture, out ts))
                    return Math.Round(ts.TotalMinutes, 1);
                return 0;
            }
        }

        public PhoneCall() {
            Direction = EDirection.Outgoing;
            State = EState.Ringing;
            Date = DateTime.Now;
            Duration = "";
        }

        public void Dump(ILog logger) {
            logger.Info(string.Format("Call {0} ({1}): stype={2} dir={3} state={4} callerid={5}/{6} name={7} called={8} dnumber={9} duration={10} answered={11}",
                CallId, UniqueId, SType, Direction, State, CallerIdExternal, CallerIdInternal, CallerName, CalledNumber, DNumber, Duration, Answered));
        }

        /// <summary>
        /// A call the PBX placed for an API request on our own line, that is not yet known as one
        /// placed by this program: the request's answer may not have arrived yet.
        /// </summary>
        public bool IsSuspectedToBeOur(PhoneLine line) {
            return line != null && SType == "api" && !IsOutlookCall
                && StringUtils.TrimPhone(CallerIdInternal ?? "") == StringUtils.TrimPhone(line.CallerInternalId ?? "");
        }

        /// <summary>
        /// Takes the changing fields of a newer poll of the same call. StateChanged is raised when
        /// the state or the duration changed.
        /// </summary>
        public void Update(PhoneCall call) {
            var oldState = State;
            var oldDuration = Duration;
            Duration = call.Duration;
            Answered = call.Answered;
            if (!string.IsNullOrWhiteSpace(call.CallerName))
                CallerName = call.CallerName;
            if (oldState != State || oldDuration != Duration)
                StateChanged?.Invoke(this, null);
        }

        /// <summary>
        /// The call is gone from the PBX: answered calls end as Aborted, the others as Missed.
        /// </summary>
        public void Complete() {
            State = (State == EState.InProgress) ? EState.Aborted : EState.Missed;
            StateChanged?.Invoke(this, null);
        }

        public void Serialize(XmlElement elem) {
            Action<string, string> set = (name, value) => { if (!string.IsNullOrEmpty(value)) elem.SetAttribute(name, value); };
            set("id", CallId);
            set("uniqueid", UniqueId);
            set("stype", SType);
            elem.SetAttribute("dir", ((int)Direction).ToString());
            elem.SetAttribute("state", ((int)State).ToString());
            set("callerid_external", CallerIdExternal);
            set("callerid_internal", CallerIdInternal);
            set("callername", CallerName);
            set("callednumber", CalledNumber);
            set("dnumber", DNumber);
            set("duration", Duration);
            set("answered", Answered);
            elem.SetAttribute("date", DateTimeUtils.ToUnixTime(Date).ToString("F0", CultureInfo.InvariantCulture));
            if (IsOutlookCall)
                elem.SetAttribute("outlook", "1");
            set("journal_entry_id", JournalEntryId);
            set("contact_phone", PeerPhone);
        }

        public void Deserialize(XmlElement elem) {
            Func<string, string, string> get = (name, value) => elem.HasAttribute(name) ? elem.GetAttribute(name) : value;
            CallId = get("id", CallId);
            UniqueId = get("uniqueid", UniqueId);
            SType = get("stype", SType);
            if (elem.HasAttribute("dir"))
                Direction = (EDirection)int.Parse(elem.GetAttribute("dir"));
            CallerIdExternal = get("callerid_external", CallerIdExternal);
            CallerIdInternal = get("callerid_internal", CallerIdInternal);
            CallerName = get("callername", CallerName);
            CalledNumber = get("callednumber", CalledNumber);
            DNumber = get("dnumber", DNumber);
            Duration = get("duration", Duration);
            Answered = get("answered", Answered);
            if (elem.HasAttribute("state"))
                State = (EState)int.Parse(elem.GetAttribute("state"));
            if (elem.HasAttribute("date"))
                Date = DateTimeUtils.FromUnixTime(double.Parse(elem.GetAttribute("date"), CultureInfo.InvariantCulture));
            IsOutlookCall = elem.GetAttribute("outlook") == "1";
            JournalEntryId = get("journal_entry_id", JournalEntryId);
            XmlNodeList lst = elem.GetElementsByTagName("contact");
            if (lst.Count > 0) {
                // Read in full before it is assigned, as SmsMessage does, so ContactChanged sees
                // the contact and fires only for another EntryId.
                var contact = new Contact();
                contact.Deserialize((XmlElement)lst[0]);
                Contact = contact;
            }
        }
    }
}
