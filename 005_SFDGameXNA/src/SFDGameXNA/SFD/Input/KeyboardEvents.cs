/*
 * Delegate signatures for keyboard handlers, each receiving the single key involved.
 */
using Microsoft.Xna.Framework.Input;

namespace SFD.Input
{
	public delegate void KeyDownEvent(Keys key);
	public delegate void KeyDownRepeatEvent(Keys key);
	public delegate void KeyUpEvent(Keys key);
}
