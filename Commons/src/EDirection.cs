/*
 * Three direction values, numbered explicitly from 0 through 2.
 */
namespace Commons {
    public enum EDirection {
        Incoming = 0,
        Outgoing = 1,
        Internal = 2
    }
}
