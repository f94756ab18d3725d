// Stand-in for the PBX and its SOAP API, which cannot be had here. A small HTTP server on
// 127.0.0.1 that keeps its own state: the accounts and product versions of pbx-data.xml, the
// active calls and the SMS messages of each line.
//
//   mono PbxStandIn.exe PORT [DATA_FILE]
//
// SOAP: every POST to any other path is an API call, chosen by the body's operation element
// (get_last_version, do_login, get_phone_destintations, do_send_call, do_hangup_call,
// do_pickup_call, get_active_calls_panel, get_sms_lines, do_send_sms_message, delete_sms_message,
// get_sms_messages). The answer is SOAP-ENV:Envelope/SOAP-ENV:Body holding the operation's result
// element with a `return` element (fields, or one `item` per row); errors are SOAP-ENV:Fault with a
// faultstring: "_bad_username_or_password_", "_invalid_sms_line_", "no such call at ...".
//
// Field formats: stype is "in", "out", "internal" or "api" (placed through do_send_call: our
// phone rings first, then the number); answered is "1" or "0"; duration is "H:MM:SS" since the
// call began; an SMS direction is "in" or "out"; time is seconds since 1970-01-01 UTC. The
// get_sms_messages start is such a time: only newer messages are returned.
//
// Control interface, the PBX's own side (GET or POST, query parameters; answers plain text):
//   /control/sms?line=L&from=N&text=T         an SMS from N arrives on line L; answers its id
//   /control/call?line=L&from=N[&name=C]      N calls the phone line named L; answers the call id
//   /control/outcall?line=L&to=N              the phone of line L dials N itself; answers the id
//   /control/answer?callid=I                  the call is answered
//   /control/hangup?callid=I                  the call ends
//   /control/version?product=P&version=V      P's latest version becomes V
//   /control/calls                            the active calls, a line each
// Web control panel: GET /messages/index/LINE/NUMBER lists that conversation's messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;

namespace PbxStandIn
{
    class Account
    {
        public string User, Password, ApiKey;
        public List<Dictionary<string, string>> PhoneLines = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> SmsLines = new List<Dictionary<string, string>>();
    }

    class Call
    {
        public Account Account;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public DateTime Began = DateTime.UtcNow;
        public string Id { get { return Fields["callid"]; } }
    }

    class Sms
    {
        public int Id;
        public string Line, Direction, Sender, Receiver, Text;
        public long Time;
    }

    class Program
    {
        static readonly object s_Lock = new object();
        static List<Account> s_Accounts = new List<Account>();
        static Dictionary<string, Dictionary<string, string>> s_Products = new Dictionary<string, Dictionary<string, string>>();
        static List<Call> s_Calls = new List<Call>();
        static List<Sms> s_Messages = new List<Sms>();
        static int s_NextCallId = 1000, s_NextSmsId = 1;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pbx-data.xml");
            load(dataFile);
            // A plain socket server, a thread a connection: Mono's HttpListener at times left a
            // request that had fully arrived unanswered.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("PBX stand-in listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new System.Threading.Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        static void load(string dataFile)
        {
            var doc = new XmlDocument();
            doc.Load(dataFile);
            foreach (XmlElement a in doc.DocumentElement.GetElementsByTagName("account"))
            {
                var account = new Account { User = a.GetAttribute("user"), Password = a.GetAttribute("password"), ApiKey = a.GetAttribute("api_key") };
                foreach (XmlElement e in a.GetElementsByTagName("phone_line"))
                    account.PhoneLines.Add(attributes(e));
                foreach (XmlElement e in a.GetElementsByTagName("sms_line"))
                    account.SmsLines.Add(attributes(e));
                s_Accounts.Add(account);
            }
            foreach (XmlElement p in doc.DocumentElement.GetElementsByTagName("product"))
                s_Products[p.GetAttribute("name")] = attributes(p);
        }

        static Dictionary<string, string> attributes(XmlElement e)
        {
            return e.Attributes.Cast<XmlAttribute>().ToDictionary(at => at.Name, at => at.Value);
        }

        static void serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                string request, url;
                try
                {
                    url = readRequest(stream, out request);
                }
                catch (Exception)
                {
                    return;
                }
                respond(stream, url, request);
            }
        }

        static void respond(Stream stream, string url, string request)
        {
            int status = 200;
            string body, type = "text/xml; charset=utf-8";
            try
            {
                string path = Uri.UnescapeDataString(url.Split('?')[0]);
                if (path.StartsWith("/control/"))
                {
                    type = "text/plain; charset=utf-8";
                    body = control(path.Substring(9), query(url, request));
                }
                else if (path.StartsWith("/messages/index/"))
                {
                    type = "text/html; charset=utf-8";
                    var parts = path.Substring(16).Split('/');
                    body = conversationPage(parts[0], parts.Length > 1 ? parts[1] : "");
                }
                else
                {
                    try
                    {
                        body = soap(request);
                    }
                    catch (FaultException ex)
                    {
                        status = 500;
                        body = envelope("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></SOAP-ENV:Fault>");
                    }
                }
            }
            catch (Exception ex)
            {
                status = 400;
                type = "text/plain";
                body = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // One request a connection: the client never reuses one that this server has let go.
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : status == 500 ? " Internal Server Error" : " Bad Request") +
                "\r\nContent-Type: " + type + "\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        static Dictionary<string, string> query(string url, string body)
        {
            var values = new Dictionary<string, string>();
            foreach (string part in new[] { url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "", body })
            {
                var form = System.Web.HttpUtility.ParseQueryString(part);
                foreach (string key in form.AllKeys)
                    values[key] = form[key];
            }
            return values;
        }

        /// <summary>The request line's target and the body (its Content-Length) of one HTTP request.</summary>
        static string readRequest(Stream stream, out string body)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (lines.Any(l => l.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)))
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
            var bytes = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(bytes, read, length - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            body = Encoding.UTF8.GetString(bytes);
            return lines[0].Split(' ')[1];
        }

        class FaultException : Exception
        {
            public FaultException(string message) : base(message) { }
        }

        static string envelope(string content)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"urn:pbx\"><SOAP-ENV:Body>" + content + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        static string fields(IEnumerable<KeyValuePair<string, string>> values)
        {
            return string.Concat(values.Select(kv => "<" + kv.Key + ">" + SecurityElement.Escape(kv.Value ?? "") + "</" + kv.Key + ">"));
        }

        static string items(IEnumerable<IEnumerable<KeyValuePair<string, string>>> rows)
        {
            return string.Concat(rows.Select(r => "<item>" + fields(r) + "</item>"));
        }

        static long now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static string soap(string request)
        {
            var doc = new XmlDocument();
            doc.LoadXml(request);
            XmlElement bodyElem = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
            XmlElement op = bodyElem.ChildNodes.OfType<XmlElement>().First();
            var arg = op.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);
            string ret;
            lock (s_Lock)
            {
                ret = operation(op.LocalName, arg);
            }
            return envelope("<ns1:" + op.LocalName + "Response><return>" + ret + "</return></ns1:" + op.LocalName + "Response>");
        }

        static Account authenticate(Dictionary<string, string> arg)
        {
            string user, password;
            arg.TryGetValue("username", out user);
            arg.TryGetValue("password", out password);
            var account = s_Accounts.Find(a => a.User == user && a.Password == password);
            if (account == null)
                throw new FaultException("_bad_username_or_password_");
            return account;
        }

        static string smsLine(Account account, string line)
        {
            if (!account.SmsLines.Exists(l => l["line"] == line))
                throw new FaultException("_invalid_sms_line_");
            return line;
        }

        static Call findCall(Account account, string callId)
        {
            var call = s_Calls.Find(c => c.Id == callId && (account == null || c.Account == account));
            if (call == null)
                throw new FaultException("no such call at the pbx: " + callId);
            return call;
        }

        static string operation(string name, Dictionary<string, string> arg)
        {
            switch (name)
            {
                case "get_last_version":
                {
                    Dictionary<string, string> p;
                    if (!s_Products.TryGetValue(arg["software"], out p))
                        throw new FaultException("unknown software at " + arg["software"]);
                    return fields(new Dictionary<string, string> {
                        { "version", p["version"] }, { "file_name", p["file_name"] }, { "file_hash", p["file_hash"] },
                        { "name", p["installer"] }, { "file_size", p["file_size"] }, { "release_date", p["release_date"] }, { "release_info", p["release_info"] } });
                }
                case "do_login":
                    return fields(new Dictionary<string, string> { { "api_key", authenticate(arg).ApiKey } });
                case "get_phone_destintations":
                    return items(authenticate(arg).PhoneLines);
                case "get_sms_lines":
                    return items(authenticate(arg).SmsLines.Select(l => new Dictionary<string, string> { { "sms_linename", l["name"] }, { "sms_line", l["line"] } }));
                case "do_send_call":
                {
                    var account = authenticate(arg);
                    var line = account.PhoneLines.Find(l => l["callerIDint"] == arg["snumber"]);
                    if (line == null)
                        throw new FaultException("unknown phone line at " + arg["snumber"]);
                    var call = newCall(account, "api", line["callerID"], line["callerIDint"], "", arg["dnumber"], arg["dnumber"]);
                    return fields(new Dictionary<string, string> { { "callid", call.Id }, { "uniqueid", call.Fields["uniqueid"] } });
                }
                case "do_hangup_call":
                    s_Calls.Remove(findCall(authenticate(arg), arg["callid"]));
                    return "1";
                case "do_pickup_call":
                    findCall(authenticate(arg), arg["callid"]).Fields["answered"] = "1";
                    return "1";
                case "get_active_calls_panel":
                {
                    var account = authenticate(arg);
                    return items(s_Calls.Where(c => c.Account == account).Select(c =>
                    {
                        var f = new Dictionary<string, string>(c.Fields);
                        f["duration"] = (DateTime.UtcNow - c.Began).ToString(@"h\:mm\:ss");
                        return f;
                    }));
                }
                case "do_send_sms_message":
                {
                    var account = authenticate(arg);
                    s_Messages.Add(new Sms { Id = s_NextSmsId++, Line = smsLine(account, arg["sms_line"]), Direction = "out", Sender = arg["sms_line"], Receiver = arg["receiver"], Text = arg["msgdata"], Time = now() });
                    return "1";
                }
                case "delete_sms_message":
                {
                    var account = authenticate(arg);
                    string line = smsLine(account, arg["sms_line"]);
                    if (s_Messages.RemoveAll(m => m.Line == line && m.Id.ToString() == arg["id"]) == 0)
                        throw new FaultException("no such message at line " + line);
                    return "1";
                }
                case "get_sms_messages":
                {
                    var account = authenticate(arg);
                    string line = smsLine(account, arg["sms_line"]);
                    double start;
                    double.TryParse(arg["start"], NumberStyles.Float, CultureInfo.InvariantCulture, out start);
                    return items(s_Messages.Where(m => m.Line == line && m.Time > start).Select(m => new Dictionary<string, string> {
                        { "id", m.Id.ToString() }, { "direction", m.Direction }, { "sender", m.Sender }, { "receiver", m.Receiver },
                        { "time", m.Time.ToString() }, { "msgdata", m.Text } }));
                }
                default:
                    throw new FaultException("unknown operation at " + name);
            }
        }

        static Call newCall(Account account, string stype, string callerIdExternal, string callerIdInternal, string callerName, string calledNumber, string dnumber)
        {
            var call = new Call { Account = account };
            int id = s_NextCallId++;
            call.Fields["stype"] = stype;
            call.Fields["callerid_external"] = callerIdExternal;
            call.Fields["callerid_internal"] = callerIdInternal;
            call.Fields["callername"] = callerName;
            call.Fields["callednumber"] = calledNumber;
            call.Fields["dnumber"] = dnumber;
            call.Fields["callid"] = id.ToString();
            call.Fields["uniqueid"] = now() + "." + id;
            call.Fields["answered"] = "0";
            s_Calls.Add(call);
            return call;
        }

        static string control(string command, Dictionary<string, string> arg)
        {
            lock (s_Lock)
            {
                switch (command)
                {
                    case "sms":
                    {
                        var line = arg["line"];
                        if (!s_Accounts.Exists(a => a.SmsLines.Exists(l => l["line"] == line)))
                            throw new ArgumentException("unknown SMS line " + line);
                        var sms = new Sms { Id = s_NextSmsId++, Line = line, Direction = "in", Sender = arg["from"], Receiver = line, Text = arg["text"], Time = now() };
                        s_Messages.Add(sms);
                        return sms.Id.ToString();
                    }
                    case "call":
                    case "outcall":
                    {
                        var account = s_Accounts.Find(a => a.PhoneLines.Exists(l => l["name"] == arg["line"]));
                        if (account == null)
                            throw new ArgumentException("unknown phone line " + arg["line"]);
                        var line = account.PhoneLines.Find(l => l["name"] == arg["line"]);
                        string name;
                        arg.TryGetValue("name", out name);
                        var call = (command == "call")
                            ? newCall(account, "in", arg["from"], line["callerIDint"], name ?? "", line["callerID"], line["name"])
                            : newCall(account, "out", line["callerID"], line["callerIDint"], "", arg["to"], arg["to"]);
                        return call.Id;
                    }
                    case "answer":
                        findCall(null, arg["callid"]).Fields["answered"] = "1";
                        return "ok";
                    case "hangup":
                        s_Calls.Remove(findCall(null, arg["callid"]));
                        return "ok";
                    case "version":
                        s_Products[arg["product"]]["version"] = arg["version"];
                        return "ok";
                    case "calls":
                        return string.Concat(s_Calls.Select(c => string.Join(" ", c.Fields.Select(kv => kv.Key + "=" + kv.Value)) + "\n"));
                    default:
                        throw new ArgumentException("unknown command " + command);
                }
            }
        }

        static string conversationPage(string line, string number)
        {
            var sb = new StringBuilder("<html><head><title>Messages</title></head><body><h1>Messages of " + SecurityElement.Escape(line) + " with " + SecurityElement.Escape(number) + "</h1><table>");
            lock (s_Lock)
            {
                foreach (var m in s_Messages.Where(m => m.Line == line && (m.Sender == number || m.Receiver == number)).OrderBy(m => m.Time))
                    sb.Append("<tr><td>" + m.Direction + "</td><td>" + new DateTime(1970, 1, 1).AddSeconds(m.Time).ToString("u") + "</td><td>" + SecurityElement.Escape(m.Text) + "</td></tr>");
            }
            return sb.Append("</table></body></html>").ToString();
        }
    }
}
