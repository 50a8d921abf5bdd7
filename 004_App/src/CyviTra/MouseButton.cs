/*
 * Names three mouse buttons with fixed unsigned values starting at zero.
 */
namespace CyviTra
{
    public enum MouseButton : uint
    {
        LEFT = 0,
        RIGHT = 1,
        MIDDLE = 2
    }
}
