/*
 * Configuration error types built with two null base arguments, with account, phone-line and
 * SMS-line subtypes, plus ServerAuthError.
 */
namespace Commons {
    public class ConfigurationError : Error {
        public ConfigurationError() : base(null, null) {}
    }

    public class AccountConfigurationError : ConfigurationError {
        public AccountConfigurationError() {}
    }
    public class PhoneLineConfigurationError : ConfigurationError {
        public PhoneLineConfigurationError() {}
    }
    public class SmsLineConfigurationError : ConfigurationError {
        public SmsLineConfigurationError() {}
    }

    /// <summary>
    /// Derives from ServerApiError rather than ConfigurationError, so a type check for
    /// ConfigurationError does not match it.
    /// </summary>
    public class ServerAuthError : ServerApiError {
        public ServerAuthError() : base(null) { }
    }
}
