/*
 * Serves as the base for application contexts: it raises call and account events, creates one
 * ErrorProcessor on demand, and keeps every setting in the 32-bit registry view. Settings sit at
 * three levels: a global key, a product subkey beneath it, and an application subkey beneath that.
 * The typed readers look in CurrentUser first, then fall back to LocalMachine, and return the
 * caller's default when neither hive has the value. All writes go to CurrentUser as strings, and
 * writing null deletes the user value so any LocalMachine value shows through again. Recent
 * numbers are kept as a most-recent-first list in numbered values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using log4net;
using Microsoft.Win32;

namespace Commons
{
  /// <summary>
  /// Subclasses supply the mail helper, the forms UI and the way errors are shown or cleared; the
  /// settings storage is shared by all of them.
  /// </summary>
  public abstract class AppContext
  {
    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event EventHandler<NewPlacedCallEventArgs> NewCallPlaced = (object c, NewPlacedCallEventArgs e) => { };
    public event EventHandler<EventArgs> AccountChanged = (object c, EventArgs e) => { };
    public abstract IMapiHelper GetMapiHelper();
    public abstract IFormsUIProvider GetFormsUIProvider();
    public abstract void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons);
    public abstract void ClearError(string message);

    private const string cCompany = "Dorvilor";
    private const string cMainKeyName = "SOFTWARE\\Dorvilor";
    /// <summary>
    /// Upper bound on remembered numbers; slots LastCNumber0 to LastCNumber9 are the only ones read
    /// or written.
    /// </summary>
    private const int cMaxStoredNumbers = 10;

    private string m_AppName = null;
    private string m_Product = null;
    private string m_ProductKeyName = null;
    private ErrorProcessor m_ErrorProcessor = null;
    private ILog m_Logger = LogManager.GetLogger(typeof(AppContext));

    public class NewPlacedCallEventArgs : EventArgs
    {
      public PhoneCall Call { get; set; }
    }

    public AppContext(string appName, string product = null)
    {
      m_AppName = appName;
      // A null or blank product name falls back to a fixed default, so the product subkey path
      // always has a name segment.
      m_Product = string.IsNullOrWhiteSpace(product) ? "OutlookPlugin" : product;
      m_ProductKeyName = cMainKeyName + @"\" + m_Product;
    }

    public virtual void NotifyAboutNewPlacedCall(PhoneCall call)
    {
      NewCallPlaced(this, new NewPlacedCallEventArgs() { Call = call });
    }
    public void NotifyAboutAccountChanged()
    {
      // Passes null as the event data, so handlers must not read from that argument.
      AccountChanged(this, null);
    }

    #region Error processor
    /// <summary>
    /// Creates the processor on the first call and returns the same instance afterwards.
    /// </summary>
    public ErrorProcessor GetErrorProcessor()
    {
      if (m_ErrorProcessor == null)
        m_ErrorProcessor = new ErrorProcessor(this);
      return m_ErrorProcessor;
    }
    #endregion
    #region Accessors
    public string GetCompany() { return cCompany; }
    public string GetProduct() { return m_Product; }
    public string GetAppName() { return m_AppName; }

    /// <summary>
    /// Url to PBX API host
    /// </summary>
    /// <returns>Url string</returns>
    public string GetApiUrl() { return readGlobalValue<string>("ApiUrl"); }
    /// <summary>
    /// Url to PBX Web Control Panel host
    /// </summary>
    /// <returns>Url string</returns>
    public string GetCompanyUrl() { return readGlobalValue<string>("CompanyUrl"); }

    /// <summary>
    /// Deletes the whole product subtree under CurrentUser, including application subkeys; the
    /// false flag makes a missing key a no-op. Global values such as User and Password sit above
    /// the product key and survive, and LocalMachine values become visible again through the read
    /// fallback.
    /// </summary>
    public void Reset()
    {
      using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
      {
        root.DeleteSubKeyTree(m_ProductKeyName, false);
      }
    }

    /// <summary>
    /// Reads the slots in order and stops at the first blank one, so only the leading run of filled
    /// slots is returned; setLastNumbers keeps the slots packed so no gap hides later entries.
    /// </summary>
    public List<string> GetLastNumbers()
    {
      var list = new List<string>();
      for (var i = 0; i < cMaxStoredNumbers; ++i)
      {
        var number = readCommonValue<string>("LastCNumber" + i);
        if (string.IsNullOrWhiteSpace(number))
          break;
        list.Add(number);
      }
      return list;
    }

    /// <summary>
    /// Moves the trimmed number to the front, most recent first. Example: [A, B, C] with B gives
    /// [B, A, C]; with a full list of ten and a new X, the tenth entry is dropped before X is
    /// inserted, so the count stays at ten.
    /// </summary>
    public void SetLastNumber(string number)
    {
      var list = GetLastNumbers();
      // Trimming comes before the lookup so the incoming number is compared in the same form in
      // which earlier calls stored it.
      number = StringUtils.TrimPhone(number);
      if (list.Contains(number))
      {
        list.Remove(number);
        list.Insert(0, number);
      }
      else
      {
        if (list.Count >= cMaxStoredNumbers)
          list.RemoveAt(cMaxStoredNumbers - 1);
        list.Insert(0, number);
      }
      setLastNumbers(list);
    }

    /// <summary>
    /// Rewrites the slots only when the number was present; removal shifts every later entry up by
    /// one slot.
    /// </summary>
    public void RemoveLastNumber(string number)
    {
      var list = GetLastNumbers();
      number = StringUtils.TrimPhone(number);
      if (list.Contains(number))
      {
        list.Remove(number);
        setLastNumbers(list);
      }
    }

    #region Folders/files
    public virtual string GetProductVersion() { return readCommonValue<string>("AppVersion"); }
    public virtual string GetAppFolder() { return readCommonValue<string>("InstallDir"); }
    public virtual string GetLogFolder() { return readCommonValue<string>("LogDir"); }
    public virtual string GetTempFolder() { return readCommonValue<string>("TmpDir"); }
    public virtual string GetDataFolder() { return readCommonValue<string>("DataDir"); }
    /// <summary>
    /// Joins the temp folder, a backslash, a fresh GUID and the extension, e.g. ext "wav" gives
    /// TmpDir\&lt;guid&gt;.wav; only the name is built, no file is created.
    /// </summary>
    public string CreateTempFileName(string ext = "tmp") { return GetTempFolder() + '\\' + Guid.NewGuid().ToString() + "." + ext; }
    #endregion
    #region Common settings
    public string GetUserName() { return readGlobalValue<string>("User"); }
    public void SetUserName(string value) { writeGlobalValue("User", value); }
    public string GetPassword() { return readGlobalValue<string>("Password"); }
    public void SetPassword(string value) { writeGlobalValue("Password", value); }
    public string GetSmsLine() { return readCommonValue<string>("SmsLine"); }
    public void SetSmsLine(string value) { writeCommonValue("SmsLine", value); }
    #endregion
    #region Phone settings
    /// <summary>
    /// Returns null when no line name is stored; the two caller ids are read separately and may
    /// each be null.
    /// </summary>
    public PhoneLine GetPhoneLine()
    {
      var line_name = readCommonValue<string>("PhoneLineName");
      if (!string.IsNullOrWhiteSpace(line_name))
        return new PhoneLine(line_name, readCommonValue<string>("PhoneLineCallerId"), readCommonValue<string>("PhoneLineCallerIdInt"));
      return null;
    }
    /// <summary>
    /// Null deletes all three values, after which GetPhoneLine returns null unless LocalMachine
    /// still holds a line name.
    /// </summary>
    public void SetPhoneLine(PhoneLine value)
    {
      if (value != null)
      {
        writeCommonValue("PhoneLineName", value.Name);
        writeCommonValue("PhoneLineCallerId", value.CallerId);
        writeCommonValue("PhoneLineCallerIdInt", value.CallerInternalId);
      }
      else
      {
        writeCommonValue("PhoneLineName", null);
        writeCommonValue("PhoneLineCallerId", null);
        writeCommonValue("PhoneLineCallerIdInt", null);
      }
    }
    /// <summary>
    /// Flags are stored as the strings "1" or "0" and read back as int; a missing value reads as 0,
    /// which means false.
    /// </summary>
    public bool GetPhoneAutoAnswer() { return readCommonValue<int>("PhoneAutoAnswer") != 0; }
    public void SetPhoneAutoAnswer(bool value) { writeCommonValue("PhoneAutoAnswer", value ? 1 : 0); }
    public bool GetPhoneCallMeSecond() { return false; }
    public void SetPhoneCallMeSecond(bool value) { writeCommonValue("PhoneCallMeSecond", value ? 1 : 0); }
    #endregion
    #region Contact settings
    public double GetLastSMSTimestamp() { return readCommonValue<double>("LastCheckSmsTimestamp"); }
    /// <summary>
    /// F0 rounds to a whole number before storing, e.g. 12.6 becomes "13"; the reader converts that
    /// string back to double.
    /// </summary>
    public void SetLastSmsTimestamp(double value) { writeCommonValue("LastCheckSmsTimestamp", value.ToString("F0")); }
    #endregion
    #region Notify settings
    public bool GetNotifyOnIncomingCalls() { return readCommonValue<int>("NotifyOnIncomingCalls") != 0; }
    public void SetNotifyOnIncomingCalls(bool value) { writeCommonValue("NotifyOnIncomingCalls", value ? 1 : 0); }
    public bool GetNotifyOnOutlookOutgoingCalls() { return readCommonValue<int>("NotifyOnOutlookOutgoingCalls") != 0; }
    public void SetNotifyOnOutlookOutgoingCalls(bool value) { writeCommonValue("NotifyOnOutlookOutgoingCalls", value ? 1 : 0); }
    public bool GetNotifyOnPhoneOutgoingCalls() { return readCommonValue<int>("NotifyOnPhoneOutgoingCalls") != 0; }
    public void SetNotifyOnPhoneOutgoingCalls(bool value) { writeCommonValue("NotifyOnPhoneOutgoingCalls", value ? 1 : 0); }
    public bool GetNotifyOnSmsMessages() { return readCommonValue<int>("NotifyOnSmsMessages") != 0; }
    public void SetNotifyOnSmsMessages(bool value) { writeCommonValue("NotifyOnSmsMessages", value ? 1 : 0); }
    public bool GetNotifyOnSoftwareUpdates() { return readCommonValue<int>("NotifyOnSoftwareUpdates") != 0; }
    public void SetNotifyOnSoftwareUpdates(bool value) { writeCommonValue("NotifyOnSoftwareUpdates", value ? 1 : 0); }
    public bool GetNotifyOnErrors() { return readCommonValue<int>("NotifyOnErrors") != 0; }
    public void SetNotifyOnErrors(bool value) { writeCommonValue("NotifyOnErrors", value ? 1 : 0); }
    /// <summary>
    /// A missing value reads as 0 seconds.
    /// </summary>
    public int GetCheckNewCallsPeriodSecs() { return readCommonValue<int>("CheckNewCallsPeriodSecs"); }
    public void SetCheckNewCallsPeriodSecs(int value) { writeCommonValue("CheckNewCallsPeriodSecs", value); }
    public int GetCheckNewSmsPeriodSecs() { return readCommonValue<int>("CheckNewSmsPeriodSecs"); }
    public void SetCheckNewSmsPeriodSecs(int value) { writeCommonValue("CheckNewSmsPeriodSecs", value); }
    public string GetNewCallSoundFilePath() { return readCommonValue<string>("NewCallSoundFilePath"); }
    public void SetNewCallSoundFilePath(string value) { writeCommonValue("NewCallSoundFilePath", value); }
    public string GetNewSmsSoundFilePath() { return readCommonValue<string>("NewSmsSoundFilePath"); }
    public void SetNewSmsSoundFilePath(string value) { writeCommonValue("NewSmsSoundFilePath", value); }
    #endregion
    #region Updater
    public int GetCheckSoftwareUpdatesPeriodSecs() { return readCommonValue<int>("CheckSoftwareUpdatesPeriodSecs"); }
    public void SetCheckSoftwareUpdatesPeriodSecs(int value) { writeCommonValue("CheckSoftwareUpdatesPeriodSecs", value); }
    #endregion
    #region Reports
    public string GetReportSmtpServer() { return readCommonValue<string>("ReportSmtpServer"); }
    public int GetReportSmtpPort() { return readCommonValue<int>("ReportSmtpPort"); }
    public string GetReportSmtpUser() { return readCommonValue<string>("ReportUser"); }
    public string GetReportSmtpPassword() { return readCommonValue<string>("ReportPassword"); }
    public string GetReportSmtpFrom() { return readCommonValue<string>("ReportFrom"); }
    public string GetReportSmtpTo() { return readCommonValue<string>("ReportTo"); }
    #endregion
    #endregion
    #region Protected methods
    #region Main application registry owner
    /// <summary>
    /// Looks in the global key under CurrentUser, then LocalMachine; defaultValue is returned only
    /// when both lack the value, while a stored value that fails to convert yields default(T)
    /// instead.
    /// </summary>
    protected T readGlobalValue<T>(string name, T defaultValue = default(T))
    {
      var val = readRegValue(RegistryHive.CurrentUser, cMainKeyName, name);
      if (val == null)
      {
        val = readRegValue(RegistryHive.LocalMachine, cMainKeyName, name);
        if (val == null)
          return defaultValue;
      }
      return castValue<T>(val);
    }
    protected void writeGlobalValue(string name, object value)
    {
      writeRegValue(cMainKeyName, name, value);
    }
    #endregion
    #region Common product registry owner
    /// <summary>
    /// Same two-hive lookup as readGlobalValue, against the product subkey.
    /// </summary>
    protected T readCommonValue<T>(string name, T defaultValue = default(T))
    {
      var val = readRegValue(RegistryHive.CurrentUser, m_ProductKeyName, name);
      if (val == null)
      {
        val = readRegValue(RegistryHive.LocalMachine, m_ProductKeyName, name);
        if (val == null)
          return defaultValue;
      }
      return castValue<T>(val);
    }
    protected void writeCommonValue(string name, object value)
    {
      writeRegValue(m_ProductKeyName, name, value);
    }
    #endregion
    #region Application-specific registry owner
    /// <summary>
    /// Same two-hive lookup, against the application subkey under the product key.
    /// </summary>
    protected T readAppValue<T>(string name, T defaultValue = default(T))
    {
      var val = readRegValue(RegistryHive.CurrentUser, m_ProductKeyName + "\\" + m_AppName, name);
      if (val == null)
      {
        val = readRegValue(RegistryHive.LocalMachine, m_ProductKeyName + "\\" + m_AppName, name);
        if (val == null)
          return defaultValue;
      }
      return castValue<T>(val);
    }

    protected void writeAppValue(string name, object value)
    {
      writeRegValue(m_ProductKeyName + "\\" + m_AppName, name, value);
    }
    #endregion
    #endregion
    #region Private methods
    private void setLastNumbers(List<string> list)
    {
      // Writes the first min(10, Count) entries into slots from 0 upward and deletes every
      // remaining slot, so a shorter list leaves no stale tail. Example: three entries fill slots
      // 0 to 2 and clear 3 to 9.
      int i, count = Math.Min(cMaxStoredNumbers, list.Count);
      for (i = 0; i < count; ++i)
        writeCommonValue("LastCNumber" + i, list[i]);
      for (; i < cMaxStoredNumbers; ++i)
        writeCommonValue("LastCNumber" + i, null);
    }
    /// <summary>
    /// Converts through Convert.ChangeType, so a stored string "1" becomes int 1; an invalid cast
    /// or unparsable text gives default(T) instead of throwing.
    /// </summary>
    private T castValue<T>(object value)
    {
      try
      {
        return (T)Convert.ChangeType(value, typeof(T));
      }
      catch (InvalidCastException)
      {
        return default(T);
      }
      catch (FormatException)
      {
        return default(T);
      }
    }

    /// <summary>
    /// Synchronized locks on the instance, so reads and writes through one context do not
    /// interleave. Returns null when the key or the value is missing, which the callers treat as a
    /// cue to try the next hive.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private object readRegValue(RegistryHive hive, string keyName, string name)
    {
      using (RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
      {
        using (RegistryKey key = root.OpenSubKey(keyName))
        {
          if (key != null)
            return key.GetValue(name);
        }
      }
      return null;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void writeRegValue(string keyName, string name, object value)
    {
      // Writes always target CurrentUser; CreateSubKey creates any missing keys along the path,
      // and every value is stored as its ToString text.
      using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
      {
        if (value != null)
        {
          using (var key = root.CreateSubKey(keyName))
            key.SetValue(name, value.ToString());
        }
        else
        {
          // Deletion opens the key writable and silently skips a missing key or value.
          using (var key = root.OpenSubKey(keyName, true))
          {
            if (key != null)
              key.DeleteValue(name, false);
          }
        }
      }
    }

    #endregion
  }
}
