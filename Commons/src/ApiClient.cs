/*
 * Sends SOAP requests to one fixed HTTP endpoint and turns the XML replies into application
 * objects or exceptions. Each public method hands an anonymous delegate to wrapApiMethod, which
 * reruns it on WebException. The delegate builds a request with createRequest, fills a
 * hand-written envelope with XML-escaped arguments and writes the body. It then reads the reply
 * through getResponseXml and checkSoapResponse before picking values out of the returned element.
 * Calls share only the endpoint URL and the logger; MakeCall returns the callid and uniqueid pair
 * that AbortCall takes as arguments.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Commons {
	public class ApiClient {
		/// <summary>
		/// Endpoint every request is posted to; set once by the constructor and read by
		/// createRequest on each attempt.
		/// </summary>
		string m_ApiUrl = null;

		log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ApiClient));

		/// <summary>
		/// No check is made here. A null or malformed URL fails only when createRequest calls
		/// WebRequest.Create. That exception is not a WebException, so wrapApiMethod wraps it in
		/// NetworkingError without retrying.
		/// </summary>
		public ApiClient(string apiUrl) {
			m_Logger.Info("ApiUrl="+apiUrl);
			m_ApiUrl = apiUrl;
		}

		/// <summary>
		/// Parameterless body of one API call. wrapApiMethod may invoke it several times, so the
		/// body must build everything it needs, including the HttpWebRequest, inside itself.
		/// </summary>
		delegate T ApiMethod<T>(); 

		/// <summary>
		/// Asks the server for the latest version record of a product and maps the children of its
		/// return element into SoftwareUpdateInfo, using empty strings or 0 for any field that is
		/// absent.
		/// </summary>
		public SoftwareUpdateInfo GetSoftwareUpdateInfo(string software, string version) {
			return wrapApiMethod<SoftwareUpdateInfo>(delegate() {
				HttpWebRequest request = createRequest("#get_last_version");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:get_last_version soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><software xsi:type=""xsd:string"">{0}</software><version xsi:type=""xsd:string"">{1}</version></api:get_last_version></soapenv:Body></soapenv:Envelope>", encode(software), encode(version)));
				// The body must be fully written and the stream closed before getResponseXml asks
				// for the response.
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				// Null credentials are passed, so a bad-credentials fault here surfaces as
				// AccountConfigurationError rather than ServerAuthError.
				XmlElement returnElem = checkSoapResponse(null, null, getResponseXml(request));
				XmlElement updateInfoElem = XmlUtils.GetFirstElement(returnElem, "return");
				if(updateInfoElem == null) {
					throw new InternalServerError("GetSoftwareUpdateInfo failed. No return node in response.");
				}
				// file_size is parsed as int and release_date as a double handed to
				// DateTimeUtils.FromUnixTime, so a missing release_date converts the default 0.
				return new SoftwareUpdateInfo() {
					Product = software,
					Version = XmlUtils.GetElementValue(updateInfoElem, "version", ""),
					DownloadUrl = XmlUtils.GetElementValue(updateInfoElem, "file_name", ""),
					InstallerFileHash = XmlUtils.GetElementValue(updateInfoElem, "file_hash", ""),
					InstallerFileName = XmlUtils.GetElementValue(updateInfoElem, "name", ""),
					InstallerFileSize = XmlUtils.GetElementValue<int>(updateInfoElem, "file_size", 0),
					ReleaseDate = DateTimeUtils.FromUnixTime(XmlUtils.GetElementValue<double>(updateInfoElem, "release_date", 0)),
					ReleaseInfo = XmlUtils.GetElementValue(updateInfoElem, "release_info", "")
				};
			});
		}

		/// <summary>
		/// Exchanges credentials for an API key. The key is read from the api_key child of the
		/// operation's result element itself, not from a return node as in the other calls.
		/// </summary>
		public string Login(string username, string password) {
			return wrapApiMethod(delegate() {
				HttpWebRequest request = createRequest("#do_login");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:do_login soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password></api:do_login></soapenv:Body></soapenv:Envelope>", encode(username), encode(password)));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				string apiKey = null;
				// Any ServerApiError raised inside this block is reported as ServerAuthError, so a
				// server fault with an unrecognised message still reads as a failed login.
				try {
					XmlElement doLoginResultElem = checkSoapResponse(username, password, getResponseXml(request));
					apiKey = XmlUtils.GetElementValue(doLoginResultElem, "api_key", "");
					if(string.IsNullOrWhiteSpace(apiKey)) {
						throw new InternalServerError("Login() failed. No api_key in response.");
					}
				} catch(ServerApiError) {
					throw new ServerAuthError();
				}
				return apiKey;
			});
		}

		/// <summary>
		/// The allDestinations flag travels as xsd:int, 1 for true and 0 for false.
		/// </summary>
		public List<PhoneLine> GetPhoneDestinations(string username, string password, bool allDestinations) {
			return wrapApiMethod<List<PhoneLine>>(delegate() {
				HttpWebRequest request = createRequest("#get_phone_destintations");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:get_phone_destintations soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><all_destinations xsi:type=""xsd:int"">{2}</all_destinations></api:get_phone_destintations></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), allDestinations ? 1 : 0));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				XmlElement getPhoneDestinationsResultElem = checkSoapResponse(username, password, getResponseXml(request));
				XmlElement phoneDestinationsElem = XmlUtils.GetFirstElement(getPhoneDestinationsResultElem, "return");
				if(phoneDestinationsElem == null) {
					throw new InternalServerError("GetPhoneDestinations failed. No return node in response.");
				}
				List<PhoneLine> ret = new List<PhoneLine>();
				// GetElementsByTagName matches item elements at any depth below the return node,
				// not only direct children. Each match becomes a PhoneLine built from its name,
				// callerID, callerIDint and description children, with empty strings for missing
				// ones.
				XmlNodeList nodes = phoneDestinationsElem.GetElementsByTagName("item");
				foreach(XmlElement itemElem in nodes) {
					ret.Add(new PhoneLine(
						XmlUtils.GetElementValue(itemElem, "name", ""),
						XmlUtils.GetElementValue(itemElem, "callerID", ""),
						XmlUtils.GetElementValue(itemElem, "callerIDint", ""),
						XmlUtils.GetElementValue(itemElem, "description", "")
					));
				}
				return ret;
			});
		}

		/// <summary>
		/// Starts a call between two numbers and returns the server's callid and uniqueid as Item1
		/// and Item2. Only sNumber and dNumber go through StringUtils.TrimPhone; the caller ids are
		/// sent as given, and the answer flags are sent as the strings "1" or "0".
		/// </summary>
		public Tuple<string, string> MakeCall(string username, string password, string sNumber, string callerIdS, string dNumber, string callerIdD, bool answer1, bool answer2) {
			return wrapApiMethod<Tuple<string, string>>(delegate() {
				HttpWebRequest request = createRequest("#do_send_call");

				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:do_send_call soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><snumber xsi:type=""xsd:string"">{2}</snumber><callerids xsi:type=""xsd:string"">{3}</callerids><dnumber xsi:type=""xsd:string"">{4}</dnumber><calleridd xsi:type=""xsd:string"">{5}</calleridd><answer1 xsi:type=""xsd:string"">{6}</answer1><answer2 xsi:type=""xsd:string"">{7}</answer2></api:do_send_call></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), encode(StringUtils.TrimPhone(sNumber)), encode(callerIdS), encode(StringUtils.TrimPhone(dNumber)), encode(callerIdD), answer1 ? "1" : "0", answer2 ? "1" : "0"));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				m_Logger.Info("#do_send_call sent");
				// checkSoapResponse runs before the return lookup and throws on any SOAP fault. A
				// null return element here therefore means a reply without a fault but with an
				// unexpected shape.
				XmlElement doSendCallResultElem = XmlUtils.GetFirstElement(checkSoapResponse(username, password, getResponseXml(request)), "return");
				m_Logger.Info("#do_send_call answer received");
				if(doSendCallResultElem == null) {
					m_Logger.Error("MakeCall() failed. No return node in response.");
					throw new InternalServerError("MakeCall() failed. No return node in response.");
				}
				// Both ids are required. A blank or whitespace-only value is treated like a
				// missing one and aborts with InternalServerError.
				string callId = XmlUtils.GetElementValue(doSendCallResultElem, "callid", "");
				if(string.IsNullOrWhiteSpace(callId)) { 
					m_Logger.Error("MakeCall failed. No callId in response.");
					throw new InternalServerError("MakeCall() failed. No callId in response."); 
				}
				string uniqueId = XmlUtils.GetElementValue(doSendCallResultElem, "uniqueid", "");
				if(string.IsNullOrWhiteSpace(uniqueId)) { 
					m_Logger.Error("MakeCall failed. No uniqueId in response.");
					throw new InternalServerError("MakeCall() failed. No uniqueId in response."); 
				}
				return new Tuple<string, string>(callId, uniqueId);
			});
		}

		/// <summary>
		/// Ends a call identified by the callid and uniqueid pair from MakeCall, logging both the
		/// request and the raw response.
		/// </summary>
		public void AbortCall(string username, string password, string callId, string uniqueid) {
			wrapApiMethod<bool>(delegate() {
				HttpWebRequest request = createRequest("#do_hangup_call");

				string body = string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:do_hangup_call soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><callid xsi:type=""xsd:string"">{2}</callid><uniqueid xsi:type=""xsd:string"">{3}</uniqueid></api:do_hangup_call></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), encode(callId), encode(uniqueid));
				byte[] buffer = Encoding.UTF8.GetBytes(body);

				// The body contains the password in escaped form, so the escaped form is what gets
				// masked. The empty check is needed because string.Replace throws for a null or
				// empty search string, and encode passes null through.
				m_Logger.Info("AbortCall request: " + (string.IsNullOrEmpty(password) ? body : body.Replace(encode(password), "***")));

				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}

				// The document is kept in a variable so it can be logged before checkSoapResponse
				// has a chance to throw on a fault.
				XmlDocument xml = getResponseXml(request);

				m_Logger.Info("Response: " + xml.OuterXml);

				// The result element is ignored: success means only that no fault was found, and
				// true merely satisfies wrapApiMethod's generic return type.
				checkSoapResponse(username, password, xml);

				return true;
			});
		}

		/// <summary>
		/// Follows the same build, mask, send and log sequence as AbortCall, sending the callid
		/// with the destination number; dnumber is not passed through TrimPhone here.
		/// </summary>
		public void PickUpCall(string username, string password, string callId, string dnumber) {
			wrapApiMethod<bool>(delegate() {
				HttpWebRequest request = createRequest("#do_pickup_call");

				string body = string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:do_pickup_call soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><callid xsi:type=""xsd:string"">{2}</callid><dnumber xsi:type=""xsd:string"">{3}</dnumber></api:do_pickup_call></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), encode(callId), encode(dnumber));
				byte[] buffer = Encoding.UTF8.GetBytes(body);

				m_Logger.Info("PickUpCall request: " + (string.IsNullOrEmpty(password) ? body : body.Replace(encode(password), "***")));

				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}

				XmlDocument xml = getResponseXml(request);

				m_Logger.Info("Response: " + xml.OuterXml);

				checkSoapResponse(username, password, xml);

				return true;
			});
		}

		/// <summary>
		/// Lists current calls, turning every item element below the return node into a PhoneCall
		/// through deserializeActiveCall.
		/// </summary>
		public List<PhoneCall> GetActiveCallsList(string username, string password) {
			return wrapApiMethod<List<PhoneCall>>(delegate() {
				HttpWebRequest request = createRequest("#get_active_calls_panel");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:get_active_calls_panel soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password></api:get_active_calls_panel></soapenv:Body></soapenv:Envelope>", encode(username), encode(password)));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				XmlElement getActiveCallsListResultElem = XmlUtils.GetFirstElement(checkSoapResponse(username, password, getResponseXml(request)), "return");
				if(getActiveCallsListResultElem == null) {
					throw new InternalServerError("GetActiveCallsList failed. No return node in response.");
				}
				List<PhoneCall> ret = new List<PhoneCall>();
				XmlNodeList calls = getActiveCallsListResultElem.GetElementsByTagName("item");
				foreach(XmlElement callElem in calls) {
					ret.Add(deserializeActiveCall(callElem));
				}
				return ret;
			});
		}

		/// <summary>
		/// Each item below the return node becomes an SmsLine from its sms_linename and sms_line
		/// children, in document order.
		/// </summary>
		public List<SmsLine> GetSmsLines(string username, string password) {
			return wrapApiMethod<List<SmsLine>>(delegate() {
				HttpWebRequest request = createRequest("#get_sms_lines");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:get_sms_lines soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password></api:get_sms_lines></soapenv:Body></soapenv:Envelope>", encode(username), encode(password)));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				XmlElement getSmsLinesResultElem = checkSoapResponse(username, password, getResponseXml(request));
				XmlElement getSmsLinesElem = XmlUtils.GetFirstElement(getSmsLinesResultElem, "return");
				if(getSmsLinesElem == null) {
					throw new InternalServerError("GetSMSLines failed. No return node in response.");
				}
				List<SmsLine> ret = new List<SmsLine>();
				XmlNodeList nodes = getSmsLinesElem.GetElementsByTagName("item");
				foreach(XmlElement itemElem in nodes) {
					ret.Add(new SmsLine(
						XmlUtils.GetElementValue(itemElem, "sms_linename", ""),
						XmlUtils.GetElementValue(itemElem, "sms_line", "")
					));
				}
				return ret;
			});
		}

		/// <summary>
		/// Sends a text message from line to receiver, both passed through TrimPhone first. data is
		/// escaped with XmlTextEncoder.Encode directly rather than encode, so it does not get
		/// encode's null pass-through.
		/// </summary>
		public void SendSms(string username, string password, string line, string receiver, string data) {
			wrapApiMethod<bool>(delegate() {
				HttpWebRequest request = createRequest("#do_send_sms_message");

				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(
					@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:do_send_sms_message soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><sms_line xsi:type=""xsd:string"">{2}</sms_line><receiver xsi:type=""xsd:string"">{3}</receiver><msgdata xsi:type=""xsd:string"">{4}</msgdata></api:do_send_sms_message></soapenv:Body></soapenv:Envelope>",
						encode(username),
						encode(password),
						encode(StringUtils.TrimPhone(line)),
						encode(StringUtils.TrimPhone(receiver)),
						XmlTextEncoder.Encode(data)
					));

				// Logged before the body is sent, so the text appears in the log even when the
				// request later fails.
				m_Logger.Info("SMS data: " + data);

				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}

				checkSoapResponse(username, password, getResponseXml(request));
				return true;
			});
		}

		/// <summary>
		/// line and id are escaped but otherwise sent as given. The envelope declares id as
		/// xsd:int, but nothing here checks that the string is numeric.
		/// </summary>
		public void DeleteSms(string username, string password, string line, string id) {
			wrapApiMethod<bool>(delegate() {
				HttpWebRequest request = createRequest("#delete_sms_message");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:delete_sms_message soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><sms_line xsi:type=""xsd:string"">{2}</sms_line><id xsi:type=""xsd:int"">{3}</id></api:delete_sms_message></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), encode(line), encode(id)));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				checkSoapResponse(username, password, getResponseXml(request));
				return true;
			});
		}

		/// <summary>
		/// fromTime is sent as the start element, and dir is always sent empty. Each returned item
		/// is mapped by deserializeSMSMessage.
		/// </summary>
		public List<SmsMessage> GetSmsList(string username, string password, string line, string fromTime) {
			return wrapApiMethod<List<SmsMessage>>(delegate() {
				HttpWebRequest request = createRequest("#get_sms_messages");
				byte[] buffer = Encoding.UTF8.GetBytes(string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:api=""http://127.0.0.1/xxxxxx/xxxxx/API""><soapenv:Header/><soapenv:Body><api:get_sms_messages soapenv:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/""><username xsi:type=""xsd:string"">{0}</username><password xsi:type=""xsd:string"">{1}</password><sms_line xsi:type=""xsd:string"">{2}</sms_line><start xsi:type=""xsd:string"">{3}</start><dir xsi:type=""xsd:string""></dir></api:get_sms_messages></soapenv:Body></soapenv:Envelope>", encode(username), encode(password), encode(line), encode(fromTime)));
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
				XmlElement getSmsMessagesResultElem = XmlUtils.GetFirstElement(checkSoapResponse(username, password, getResponseXml(request)), "return");
				if(getSmsMessagesResultElem == null) {
					throw new InternalServerError("GetSMSList failed. No return node in response.");
				}
				List<SmsMessage> ret = new List<SmsMessage>();
				XmlNodeList nodes = getSmsMessagesResultElem.GetElementsByTagName("item");
				foreach(XmlElement itemElem in nodes) {
					ret.Add(deserializeSMSMessage(itemElem));
				}
				return ret;
			});
		}

		/// <summary>
		/// Escapes text for use inside an element. Null stays null, which string.Format then writes
		/// as an empty element body.
		/// </summary>
		static string encode(string value) {
			return value == null ? null : XmlTextEncoder.Encode(value);
		}

		/// <summary>
		/// Runs apiMethod and retries only on WebException, sleeping 500 ms between attempts. With
		/// tries starting at 50, the first 50 failures each decrement and wait, and the 51st
		/// becomes NetworkingError: 51 attempts and about 25 seconds of sleep against a dead
		/// endpoint. Exceptions of type Error are logged and rethrown unchanged; any other
		/// exception is logged and wrapped in NetworkingError.
		/// </summary>
		T wrapApiMethod<T>(ApiMethod<T> apiMethod) {
			int tries = 50;
			while(true) {
				try {
					// Each retry calls the delegate afresh, so a new request is created and its
					// body is written again.
					return apiMethod();
				} catch(WebException e) {
					if(tries > 0) {
						tries--;
						Thread.Sleep(500);
					} else {
						throw new NetworkingError(e);
					}
				} catch(Error e) {
					m_Logger.Error(e);
					throw;
				} catch(Exception e) {
					m_Logger.Error(e);
					throw new NetworkingError(e);
				}
			}
		}

		/// <summary>
		/// Maps one SMS item. A direction equal to "in" gives Incoming, and every other value,
		/// including a missing element, gives Outgoing. Timestamp stays a raw double, 0 when time
		/// is absent.
		/// </summary>
		SmsMessage deserializeSMSMessage(XmlElement elem) {
			return new SmsMessage() {
				Id = XmlUtils.GetElementValue(elem, "id", ""),
				Direction = XmlUtils.GetElementValue(elem, "direction", "") == "in" ? EDirection.Incoming : EDirection.Outgoing,
				SenderPhone = XmlUtils.GetElementValue(elem, "sender", ""),
				ReceiverPhone = XmlUtils.GetElementValue(elem, "receiver", ""),
				Timestamp = XmlUtils.GetElementValue<double>(elem, "time", 0),
				Text = XmlUtils.GetElementValue(elem, "msgdata", "")
			};
		}

		/// <summary>
		/// Copies each child of one active-call item as a string without conversion. Absent
		/// children become empty strings, so values such as duration and answered reach the caller
		/// unparsed.
		/// </summary>
		PhoneCall deserializeActiveCall(XmlElement elem) {
			return new PhoneCall() {
				SType = XmlUtils.GetElementValue(elem, "stype", ""),
				CallerIdExternal = XmlUtils.GetElementValue(elem, "callerid_external", ""),
				CallerIdInternal = XmlUtils.GetElementValue(elem, "callerid_internal", ""),
				CallerName = XmlUtils.GetElementValue(elem, "callername", ""),
				CalledNumber = XmlUtils.GetElementValue(elem, "callednumber", ""),
				DNumber = XmlUtils.GetElementValue(elem, "dnumber", ""),
				CallId = XmlUtils.GetElementValue(elem, "callid", ""),
				UniqueId = XmlUtils.GetElementValue(elem, "uniqueid", ""),
				Duration = XmlUtils.GetElementValue(elem, "duration", ""),
				Answered = XmlUtils.GetElementValue(elem, "answered", "")
			};
		}

		/// <summary>
		/// Builds a fresh POST for every attempt, since an HttpWebRequest serves a single response.
		/// The SOAPAction header carries the operation name passed by the caller, such as
		/// "#do_login", and the body is sent as UTF-8 XML.
		/// </summary>
		HttpWebRequest createRequest(string action) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_ApiUrl);
			request.Headers.Add("SOAPAction: " + action);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=\"utf-8\"";
			return request;
		}

		/// <summary>
		/// HTTP error statuses raise WebException, but a SOAP fault normally arrives with such a
		/// status and a body. The attached response is therefore returned for parsing, and only
		/// failures with no response at all are rethrown and retried by wrapApiMethod.
		/// </summary>
		HttpWebResponse getResponse(HttpWebRequest request) {
			try {
				return (HttpWebResponse)request.GetResponse();
			} catch(WebException we) {
				if(we.Response != null) {
					return (HttpWebResponse)we.Response;
				}
				throw;
			}
		}

		/// <exception cref="WebException">Networking problem occured.</exception>
		/// <exception cref="InternalServerError">Response is not valid XML string.</exception>
		/// <exception cref="InternalApplicationError">Unexpected error occured.</exception>
		XmlDocument getResponseXml(HttpWebRequest request) {
			string apiResponseString = null;
			try {
				using(HttpWebResponse response = getResponse(request)) {
					XmlDocument xml = new XmlDocument();
					using(StreamReader stream = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
						apiResponseString = stream.ReadToEnd();
					}
					// Removes characters that XML 1.0 forbids, such as control codes below 0x20
					// other than tab, line feed and carriage return, which would otherwise make
					// LoadXml throw. For example "a\x01b" becomes "ab". Surrogate code units are
					// kept, so characters outside the basic plane survive.
					string pattern = @"[^\x09\x0A\x0D\x20-\uD7FF\uD800-\uDFFF\uE000-\uFFFD]";
					apiResponseString = Regex.Replace(apiResponseString, pattern, "");
					xml.LoadXml(apiResponseString);
					return xml;
				}
			} catch(WebException e) {
				m_Logger.Error("Web error", e);
				throw;
			} catch(XmlException e) {
				m_Logger.Error("Xml error", e);
				m_Logger.Info(apiResponseString);
				throw new InternalServerError("Invalid Sever XML answer");
			} catch(Exception e) {
				m_Logger.Error("Error", e);
				throw new InternalApplicationError(e);
			}
		}

		/// <summary>
		/// Validates the envelope and returns the first child of Body, which is the operation's
		/// result element that callers search for return or api_key. Body and Fault are requested
		/// under the SOAP-ENV prefix.
		/// </summary>
		XmlElement checkSoapResponse(string username, string password, XmlDocument response) {
			XmlElement body = XmlUtils.GetFirstElement(response.DocumentElement, "SOAP-ENV:Body");
			if(body == null) {
				throw new InternalServerError("checkSoapResponse() failed. Invalid response xml. Can't find SOAP-ENV:Body.");
			}
			XmlElement soapFaultElem = XmlUtils.GetFirstElement(body, "SOAP-ENV:Fault");
			if(soapFaultElem != null) {
				// Matching runs on the lowercased faultstring, so the marker checks ignore case. A
				// credential fault with a blank username or password is raised as
				// AccountConfigurationError, and one with both filled in as ServerAuthError.
				string errorString = XmlUtils.GetElementValue(soapFaultElem, "faultstring", "").ToLower();
				if(errorString.IndexOf("_bad_username_or_password_") != -1 || errorString.IndexOf("invalid username") != -1) {
					if(string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)) {
						throw new AccountConfigurationError();
					} else {
						throw new ServerAuthError();
					}
				}
				if(errorString.IndexOf("_invalid_sms_line_") != -1) {
					throw new SmsLineConfigurationError();
				}
				int pos = errorString.IndexOf(" at ");
				if(pos != -1) {
					errorString = errorString.Substring(0, pos);
				}
				throw new ServerApiError(errorString);
			}
			// The cast assumes the first child of Body is an element. Callers raise
			// InternalServerError when the return node they expect inside it is missing.
			return (XmlElement)body.FirstChild;
		}
	}
}
