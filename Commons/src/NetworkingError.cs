/*
 * An Error subclass that passes null and an optional exception to its base constructor.
 */
using System;

namespace Commons {
    public class NetworkingError : Error {
        public NetworkingError(Exception ex = null) : base(null, ex) {}
    }
}
