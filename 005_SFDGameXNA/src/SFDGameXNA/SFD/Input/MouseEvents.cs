/*
 * Delegate signatures for mouse handlers. Most take the selection rectangle, the move delegate
 * takes current and previous points, and the scroll delegate adds an int value. MouseButtons lists
 * five buttons.
 */
using Microsoft.Xna.Framework;

namespace SFD.Input
{
	public delegate void ButtonDownEvent(Rectangle mouseSelection);
	public delegate void ButtonUpEvent(Rectangle mouseSelection);
	public delegate void ClickEvent(Rectangle mouseSelection);
	public delegate void DoubleClickEvent(Rectangle mouseSelection);
	public delegate void DragBeginEvent(Rectangle mouseSelection);
	public delegate void DragEndEvent(Rectangle mouseSelection);
	public delegate void DragEvent(Rectangle mouseSelection);
	public delegate void MoveEvent(Point currentLocation, Point previouslyLocation);
	public delegate void ScrollEvent(Rectangle mouseSelection, int scrollValue);

	public enum MouseButtons
	{
		Left,
		Middle,
		Right,
		X1,
		X2
	}
}
