/*
 * The buttons a message box can offer; the one the user pressed is handed back to the caller.
 */
namespace CyviTra.UI.Generic
{
    public enum MessageBoxResult
    {
        Ok,
        Yes,
        No,
        Cancel,
        Close
    }
}
