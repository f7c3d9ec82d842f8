/*
 * Adds a wheel event to the middle button's listener. Mouse.Update raises it with the change in
 * the cumulative scroll value since its last processed frame.
 */
using System;
namespace SFD.Input
{
	public class MouseScrollListener : MouseButtonListener
	{
		private event ScrollEvent ScrollEventHandler;

		public event ScrollEvent ScrollEvent
		{
			add
			{
				ScrollEvent c = ScrollEventHandler;
				ScrollEvent o;
				do
				{
					o = c;
					ScrollEvent n = (ScrollEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<ScrollEvent>(ref ScrollEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				ScrollEvent c = ScrollEventHandler;
				ScrollEvent o;
				do
				{
					o = c;
					ScrollEvent n = (ScrollEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<ScrollEvent>(ref ScrollEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public MouseScrollListener(MouseScrollValues mouseScrollValues) : base(mouseScrollValues)
		{
		}

		/// <summary>
		/// Handlers get a 1×1 rectangle at the cursor and the signed change, for example -120 when
		/// the wheel value drops by 120.
		/// </summary>
		public void EvokeScrollEvent(int scrollValue)
		{
			if (this.ScrollEventHandler != null)
			{
				this.ScrollEventHandler(new Microsoft.Xna.Framework.Rectangle(Mouse.X, Mouse.Y, 1, 1), scrollValue);
			}
		}
	}
}
