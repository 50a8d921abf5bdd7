/*
 * Holds a mouse position in which each axis is either an absolute pixel value or an offset from
 * the current pointer position. MakeAbsolute turns the relative axes into absolute values.
 */
using System.Reflection;

namespace CyviTra;

/// <summary>
/// Represents coordinates with respect to the mouse.
/// </summary>
/// <param name="x">The coordinate, expressed as a number of pixels, with respect to the top left corner of the visible mouse within the window it resides.</param>
/// <param name="y">The coordinate, expressed as a number of pixels, with respect to the top left corner of the visible mouse within the window it resides.</param>
/// <param name="absX">Determines whether the <c>X</c> coordinate is absolute or relative to the mouse.</param>
/// <param name="absY">Determines whether the <c>Y</c> coordinate is absolute or relative to the mouse.</param>
[Obfuscation(Exclude = true)]
public struct MouseCoordinates(int x, int y, bool absX = false, bool absY = false)
{
    /// <summary>
    /// The coordinate, expressed as a number of pixels, with respect to the top left corner of the visible mouse within the window it resides.
    /// </summary>
    public int X = x;
    /// <summary>
    /// Determines whether <c>X</c> is absolute or relative to the mouse.
    /// </summary>
    public bool AbsoluteX = absX;

    /// <summary>
    /// The coordinate, expressed as a number of pixels, with respect to the top left corner of the visible mouse within the window it resides.
    /// </summary>
    public int Y = y;
    /// <summary>
    /// Determines whether <c>Y</c> is absolute or relative to the mouse.
    /// </summary>
    public bool AbsoluteY = absY;

    /// <summary>
    /// Relative axes add the current position and absolute axes are kept as they are. The result is
    /// flagged absolute on both axes, so calling it again returns the same values. Example: X=5
    /// relative, Y=100 absolute, with the pointer at (200, 300), gives (205, 100).
    /// </summary>
    public MouseCoordinates MakeAbsolute(MouseCoordinates currentMousePos) => new(X + (AbsoluteX ? 0 : currentMousePos.X), Y + (AbsoluteY ? 0 : currentMousePos.Y), true, true);
}
