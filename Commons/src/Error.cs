using System;

namespace Commons {
    /// <summary>
    /// Base of the errors the product reports through ErrorProcessor.
    /// </summary>
    public class Error : Exception {
        public Error(string message, Exception inner) : base(message, inner) {}
    }

    /// <summary>
    /// A fault returned by the PBX API, with the fault text as message.
    /// </summary>
    public class ServerApiError : Error {
        public ServerApiError(string message) : base(message, null) {}
    }

    /// <summary>
    /// The PBX answered with something the client cannot use.
    /// </summary>
    public class InternalServerError : ServerApiError {
        public InternalServerError(string message) : base(message) {}
    }

    public class InternalApplicationError : Error {
        public InternalApplicationError(Exception ex) : base(ex.Message, ex) {}
        public InternalApplicationError(string message) : base(message, null) {}
    }
}
