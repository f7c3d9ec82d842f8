/*
 * Button tracking values with an added field for the last scroll value.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace SFD.Input
{
	public class MouseScrollValues : MouseButtonValues
	{
		public int LastScrollValue;

		public MouseScrollValues() : base()
		{
		}
	}
}
