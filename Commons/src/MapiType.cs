/*
 * Backend kinds, where Internal takes the implicit value 1 after Outlook's 0.
 */
namespace Commons{
    public enum MapiType {
        Outlook = 0,
        Internal
    }
}
