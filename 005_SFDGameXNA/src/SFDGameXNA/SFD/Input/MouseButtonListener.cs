/*
 * Holds the subscriber lists for one mouse button and raises them when Mouse.Update calls its
 * Evoke methods. It keeps the button's MouseButtonValues record, the same object Mouse writes, so
 * State, IsPressed and the drag checks see the last Update. Click, double-click, down and up
 * handlers receive a 1×1 rectangle at the cursor. The three drag handlers receive the area from
 * GetSelectedArea.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
namespace SFD.Input
{
	public class MouseButtonListener
	{
		/// <summary>
		/// Shared with Mouse; this class only reads it.
		/// </summary>
		private MouseButtonValues mouseButtonValues;

		private event ClickEvent ClickEventHandler;

		private event DoubleClickEvent DoubleClickEventHandler;

		private event ButtonDownEvent ButtonDownEventHandler;

		private event ButtonUpEvent ButtonUpEventHandler;

		private event DragBeginEvent DragBeginEventHandler;

		private event DragEvent DragEventHandler;

		private event DragEndEvent DragEndEventHandler;

		/// <summary>
		/// Lock-free subscribe: the new list is stored only if the field still holds the delegate
		/// that was read, otherwise the loop retries with the newer one. This keeps concurrent adds
		/// and removes from being lost, and all seven events use the pattern.
		/// </summary>
		public event ClickEvent ClickEvent
		{
			add
			{
				ClickEvent c = ClickEventHandler;
				ClickEvent o;
				do
				{
					o = c;
					ClickEvent n = (ClickEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<ClickEvent>(ref ClickEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			// Same retry loop; removing a handler that was never added leaves the list as it was.
			remove
			{
				ClickEvent c = ClickEventHandler;
				ClickEvent o;
				do
				{
					o = c;
					ClickEvent n = (ClickEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<ClickEvent>(ref ClickEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event DoubleClickEvent DoubleClickEvent
		{
			add
			{
				DoubleClickEvent c = DoubleClickEventHandler;
				DoubleClickEvent o;
				do
				{
					o = c;
					DoubleClickEvent n = (DoubleClickEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<DoubleClickEvent>(ref DoubleClickEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				DoubleClickEvent c = DoubleClickEventHandler;
				DoubleClickEvent o;
				do
				{
					o = c;
					DoubleClickEvent n = (DoubleClickEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<DoubleClickEvent>(ref DoubleClickEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event ButtonDownEvent DownEvent
		{
			add
			{
				ButtonDownEvent c = ButtonDownEventHandler;
				ButtonDownEvent o;
				do
				{
					o = c;
					ButtonDownEvent n = (ButtonDownEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<ButtonDownEvent>(ref ButtonDownEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				ButtonDownEvent c = ButtonDownEventHandler;
				ButtonDownEvent o;
				do
				{
					o = c;
					ButtonDownEvent n = (ButtonDownEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<ButtonDownEvent>(ref ButtonDownEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event ButtonUpEvent UpEvent
		{
			add
			{
				ButtonUpEvent c = ButtonUpEventHandler;
				ButtonUpEvent o;
				do
				{
					o = c;
					ButtonUpEvent n = (ButtonUpEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<ButtonUpEvent>(ref ButtonUpEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				ButtonUpEvent c = ButtonUpEventHandler;
				ButtonUpEvent o;
				do
				{
					o = c;
					ButtonUpEvent n = (ButtonUpEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<ButtonUpEvent>(ref ButtonUpEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event DragBeginEvent DragBeginEvent
		{
			add
			{
				DragBeginEvent c = DragBeginEventHandler;
				DragBeginEvent o;
				do
				{
					o = c;
					DragBeginEvent n = (DragBeginEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragBeginEvent>(ref DragBeginEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				DragBeginEvent c = DragBeginEventHandler;
				DragBeginEvent o;
				do
				{
					o = c;
					DragBeginEvent n = (DragBeginEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragBeginEvent>(ref DragBeginEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event DragEvent DragEvent
		{
			add
			{
				DragEvent c = DragEventHandler;
				DragEvent o;
				do
				{
					o = c;
					DragEvent n = (DragEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragEvent>(ref DragEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				DragEvent c = DragEventHandler;
				DragEvent o;
				do
				{
					o = c;
					DragEvent n = (DragEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragEvent>(ref DragEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		public event DragEndEvent DragEndEvent
		{
			add
			{
				DragEndEvent c = DragEndEventHandler;
				DragEndEvent o;
				do
				{
					o = c;
					DragEndEvent n = (DragEndEvent)(object)Delegate.Combine(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragEndEvent>(ref DragEndEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
			remove
			{
				DragEndEvent c = DragEndEventHandler;
				DragEndEvent o;
				do
				{
					o = c;
					DragEndEvent n = (DragEndEvent)(object)Delegate.Remove(o, value);
					c = System.Threading.Interlocked.CompareExchange<DragEndEvent>(ref DragEndEventHandler, n, o);
				}
				while ((object)c != (object)o);
			}
		}

		/// <summary>
		/// The state stored by the last Mouse.Update, not a fresh poll.
		/// </summary>
		public ButtonState State
		{
			get
			{
				return this.mouseButtonValues.CurrState;
			}
		}

		public bool IsPressed
		{
			get
			{
				return State == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// The record must be the one Mouse.Update writes for this button, or State and the drag
		/// checks never change.
		/// </summary>
		public MouseButtonListener(MouseButtonValues mouseButtonValues)
		{
			this.mouseButtonValues = mouseButtonValues;
		}

		/// <summary>
		/// The position is polled at call time through Mouse.X and Mouse.Y. Mouse.Update calls this
		/// on release after the up event, unless DisableClick is set.
		/// </summary>
		public void EvokeClickEvent()
		{
			if (this.ClickEventHandler != null)
			{
				this.ClickEventHandler(new Rectangle(Mouse.X, Mouse.Y, 1, 1));
			}
		}

		/// <summary>
		/// Called in place of the down event on the second press of a double-click.
		/// </summary>
		public void EvokeDoubleClickEvent()
		{
			if (this.DoubleClickEventHandler != null)
			{
				this.DoubleClickEventHandler(new Rectangle(Mouse.X, Mouse.Y, 1, 1));
			}
		}

		/// <summary>
		/// Raised on a press that does not complete a double-click.
		/// </summary>
		public void EvokeDownEvent()
		{
			if (this.ButtonDownEventHandler != null)
			{
				this.ButtonDownEventHandler(new Rectangle(Mouse.X, Mouse.Y, 1, 1));
			}
		}

		/// <summary>
		/// Raised on release unless the press was a double-click.
		/// </summary>
		public void EvokeUpEvent()
		{
			if (this.ButtonUpEventHandler != null)
			{
				this.ButtonUpEventHandler(new Rectangle(Mouse.X, Mouse.Y, 1, 1));
			}
		}

		/// <summary>
		/// Fires only when the record's Dragging flag is already true, so Mouse.Update sets the
		/// flag first. A direct call while no drag is in progress does nothing.
		/// </summary>
		public void EvokeDragBeginEvent()
		{
			if (this.DragBeginEventHandler != null && this.mouseButtonValues.Dragging)
			{
				this.DragBeginEventHandler(this.mouseButtonValues.GetSelectedArea());
			}
		}

		public void EvokeDragEvent()
		{
			if (this.DragEventHandler != null && this.mouseButtonValues.Dragging)
			{
				this.DragEventHandler(this.mouseButtonValues.GetSelectedArea());
			}
		}

		/// <summary>
		/// Also requires Dragging, so it must run before the flag is cleared. A release without a
		/// drag raises nothing here.
		/// </summary>
		public void EvokeDragEndEvent()
		{
			if (this.DragEndEventHandler != null && this.mouseButtonValues.Dragging)
			{
				this.DragEndEventHandler(this.mouseButtonValues.GetSelectedArea());
			}
		}
	}
}
