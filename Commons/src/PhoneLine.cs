namespace Commons {
    /// <summary>
    /// A phone destination of the account: the line's name and the caller ids it calls with.
    /// </summary>
    public class PhoneLine {
        public string Name { get; set; }
        public string CallerId { get; set; }
        public string CallerInternalId { get; set; }
        public string Description { get; set; }

        public PhoneLine(string name, string callerId, string callerIdInt, string description = null) {
            Name = name;
            CallerId = callerId;
            CallerInternalId = callerIdInt;
            Description = description;
        }

        public override string ToString() {
            return string.IsNullOrWhiteSpace(Description) ? Name : Name + " - " + Description;
        }
    }

    /// <summary>
    /// An SMS line of the account: its display name and its number.
    /// </summary>
    public class SmsLine {
        public string Name { get; set; }
        public string Line { get; set; }

        public SmsLine(string name, string line) {
            Name = name;
            Line = line;
        }

        public override string ToString() {
            return Name + " (" + StringUtils.FormatPhone(Line) + ")";
        }
    }
}
