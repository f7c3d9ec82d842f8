/*
 * Turns per-frame polls of the XNA mouse into higher-level events for five buttons. The button
 * events are down, up, click, double-click, drag begin, drag and drag end, and there are also move
 * and scroll events. Each button has a MouseButtonValues record holding its previous state,
 * double-click timer and drag points. Update writes those records and calls the matching
 * MouseButtonListener, which owns the subscriptions and reads the same record. The middle button
 * uses the scroll variants, so index 1 also tracks the wheel. Update must run once a frame, and
 * Enabled and MouseArea can skip a whole frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
namespace SFD.Input
{
	public static class Mouse
	{
		/// <summary>
		/// Update writes the literal values 250, 12.0 and 5.0 where these three constants would
		/// apply.
		/// </summary>
		private const int DOUBLE_CLICK_INTERVAL = 250;

		private const double DOUBLE_CLICK_DISTANCE = 12.0;

		private const double DRAG_TOLERANCE = 5.0;

		private const int BUTTON_LEFT = 0;

		private const int BUTTON_MIDDLE = 1;

		private const int BUTTON_RIGHT = 2;

		private const int BUTTON_X1 = 3;

		private const int BUTTON_X2 = 4;

		/// <summary>
		/// The field initializer runs before the static constructor that wraps each entry in a
		/// listener. Index 1 is a MouseScrollValues so the middle button can carry the wheel value.
		/// </summary>
		private static readonly MouseButtonValues[] mouseButtonValues = new MouseButtonValues[]
		{
			new MouseButtonValues(),
			new MouseScrollValues(),
			new MouseButtonValues(),
			new MouseButtonValues(),
			new MouseButtonValues()
		};

		private static MouseButtonListener[] mouseButtons;

		private static Point lastMouseLocation;

		private static bool evokeEventsOutsideMouseArea;

		private static Rectangle mouseArea;

		private static bool enabled;

		/// <summary>
		/// Polls XNA afresh on each call. An index outside 0–4 returns default(ButtonState).
		/// </summary>
		private static ButtonState GetButtonState(int button)
		{
			switch (button)
			{
			case 0:
				return Microsoft.Xna.Framework.Input.Mouse.GetState().LeftButton;
			case 1:
				return Microsoft.Xna.Framework.Input.Mouse.GetState().MiddleButton;
			case 2:
				return Microsoft.Xna.Framework.Input.Mouse.GetState().RightButton;
			case 3:
				return Microsoft.Xna.Framework.Input.Mouse.GetState().XButton1;
			case 4:
				return Microsoft.Xna.Framework.Input.Mouse.GetState().XButton2;
			default:
				return default(ButtonState);
			}
		}

		public static MouseButtonListener LeftButton
		{
			get
			{
				return Mouse.mouseButtons[0];
			}
		}

		public static MouseScrollListener MiddleButton
		{
			get
			{
				return (MouseScrollListener)Mouse.mouseButtons[1];
			}
		}

		public static MouseButtonListener RightButton
		{
			get
			{
				return Mouse.mouseButtons[2];
			}
		}

		public static MouseButtonListener X1Button
		{
			get
			{
				return Mouse.mouseButtons[3];
			}
		}

		public static MouseButtonListener X2Button
		{
			get
			{
				return Mouse.mouseButtons[4];
			}
		}

		public static MouseButtonListener[] Buttons
		{
			get
			{
				return Mouse.mouseButtons;
			}
		}

		private static event MoveEvent MoveEventHandler;

		public static event MoveEvent MoveEvent
		{
			add
			{
				MoveEvent currentHandler = MoveEventHandler;
				MoveEvent previousHandler;
				do
				{
					previousHandler = currentHandler;
					MoveEvent newHandler = (MoveEvent)(object)Delegate.Combine(previousHandler, value);
					currentHandler = System.Threading.Interlocked.CompareExchange<MoveEvent>(ref MoveEventHandler, newHandler, previousHandler);
				}
				while ((object)currentHandler != (object)previousHandler);
			}
			remove
			{
				MoveEvent currentHandler = MoveEventHandler;
				MoveEvent previousHandler;
				do
				{
					previousHandler = currentHandler;
					MoveEvent newHandler = (MoveEvent)(object)Delegate.Remove(previousHandler, value);
					currentHandler = System.Threading.Interlocked.CompareExchange<MoveEvent>(ref MoveEventHandler, newHandler, previousHandler);
				}
				while ((object)currentHandler != (object)previousHandler);
			}
		}

		/// <summary>
		/// Each read polls XNA again, so the many reads of X and Y inside Update come from separate
		/// polls.
		/// </summary>
		public static int X
		{
			get
			{
				return Microsoft.Xna.Framework.Input.Mouse.GetState().X;
			}
		}

		public static int Y
		{
			get
			{
				return Microsoft.Xna.Framework.Input.Mouse.GetState().Y;
			}
		}

		public static int ScrollValue
		{
			get
			{
				return Microsoft.Xna.Framework.Input.Mouse.GetState().ScrollWheelValue;
			}
		}

		public static void SetPosition(int x, int y)
		{
			Microsoft.Xna.Framework.Input.Mouse.SetPosition(x, y);
		}

		public static bool EvokeEventsOutsideMouseArea
		{
			get
			{
				return Mouse.evokeEventsOutsideMouseArea;
			}
			set
			{
				Mouse.evokeEventsOutsideMouseArea = value;
			}
		}

		public static Rectangle MouseArea
		{
			get
			{
				return Mouse.mouseArea;
			}
			set
			{
				Mouse.mouseArea = value;
			}
		}

		public static bool Enabled
		{
			get
			{
				return Mouse.enabled;
			}
			set
			{
				Mouse.enabled = value;
			}
		}

		/// <summary>
		/// Zeroing every timer makes the next press of any button a plain down instead of the
		/// second half of a double-click.
		/// </summary>
		public static void DisableNextDoubleClick()
		{
			for (int i = 0; i < Mouse.mouseButtons.Length; i++)
			{
				Mouse.mouseButtonValues[i].LastClickTime = 0;
			}
		}

		/// <summary>
		/// Returns early when disabled, or when the cursor is outside MouseArea with
		/// EvokeEventsOutsideMouseArea off. All stored state is then left untouched, so the next
		/// processed frame compares against older previous states.
		/// </summary>
		public static void Update(GameTime gameTime)
		{
			if (!Mouse.enabled)
			{
				return;
			}
			// Right is X + Width and Bottom is Y + Height, and the test uses >, so a cursor
			// exactly on them counts as inside. Example: with area (0,0,800,600), X = 800 is
			// processed and X = 801 skips the frame.
			if (!Mouse.EvokeEventsOutsideMouseArea && (Mouse.X > Mouse.mouseArea.Right || Mouse.Y > Mouse.mouseArea.Bottom || Mouse.X < Mouse.mouseArea.Left || Mouse.Y < Mouse.mouseArea.Top))
			{
				return;
			}
			// Handlers get the new position first, then the one stored at the end of the last full
			// Update.
			if (Mouse.MoveEventHandler != null && (Mouse.lastMouseLocation.X != Mouse.X || Mouse.lastMouseLocation.Y != Mouse.Y))
			{
				Mouse.MoveEventHandler(new Point(Mouse.X, Mouse.Y), new Point(Mouse.lastMouseLocation.X, Mouse.lastMouseLocation.Y));
			}
			for (int i = 0; i < Mouse.mouseButtons.Length; i++)
			{
				Mouse.mouseButtonValues[i].CurrState = Mouse.GetButtonState(i);
				// A positive LastClickTime is the time left in the double-click window. When it
				// runs out it becomes -1 for the rest of this frame and is reset to 0 at the end
				// of the loop.
				if (Mouse.mouseButtonValues[i].LastClickTime > 0)
				{
					MouseButtonValues mouseButtonValues = Mouse.mouseButtonValues[i];
					mouseButtonValues.LastClickTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
					if (Mouse.mouseButtonValues[i].LastClickTime <= 0)
					{
						Mouse.mouseButtonValues[i].LastClickTime = -1;
					}
				}
				if (Mouse.mouseButtonValues[i].CurrState == ButtonState.Pressed)
				{
					if (Mouse.mouseButtonValues[i].PrevState == ButtonState.Released)
					{
						// A press counts as a double-click when LastClickTime is not 0 and the
						// cursor is within 12 px of the last click. That includes the -1 of a
						// window that expired this frame. Distances are compared squared. Example:
						// a click at (100,100), then a press at (107,108), gives 49 + 64 = 113 ≤
						// 144, a double-click; at (108,109) it gives 145, a new down.
						if (Mouse.mouseButtonValues[i].LastClickTime == 0 || Math.Pow((double)(Mouse.X - Mouse.mouseButtonValues[i].LastClickPoint.X), 2.0) + Math.Pow((double)(Mouse.Y - Mouse.mouseButtonValues[i].LastClickPoint.Y), 2.0) > Math.Pow(12.0, 2.0))
						{
							Mouse.mouseButtons[i].EvokeDownEvent();
							Mouse.mouseButtonValues[i].LastClickTime = 250;
							Mouse.mouseButtonValues[i].LastClickPoint.X = Mouse.X;
							Mouse.mouseButtonValues[i].LastClickPoint.Y = Mouse.Y;
						}
						else
						{
							Mouse.mouseButtons[i].EvokeDoubleClickEvent();
							// The double-click replaces the down event, and DisableClick
							// suppresses up and click on release. Setting -1 here lets the end of
							// the frame reset the timer to 0, so a third press starts a new
							// sequence.
							Mouse.mouseButtonValues[i].DisableClick = true;
							Mouse.mouseButtonValues[i].LastClickTime = -1;
						}
						Mouse.mouseButtonValues[i].StartDragPoint.X = Mouse.X;
						Mouse.mouseButtonValues[i].StartDragPoint.Y = Mouse.Y;
					}
					Mouse.mouseButtonValues[i].EndDragPoint.X = Mouse.X;
					Mouse.mouseButtonValues[i].EndDragPoint.Y = Mouse.Y;
					if (!Mouse.mouseButtonValues[i].Dragging)
					{
						// A drag begins once the cursor is more than 5 px from where the press
						// began. Example: from (10,10), (13,14) gives 25, not yet; (14,14) gives
						// 32. Dragging is set before the event because the listener fires drag
						// events only while it is true.
						if (Math.Pow((double)(Mouse.mouseButtonValues[i].EndDragPoint.X - Mouse.mouseButtonValues[i].StartDragPoint.X), 2.0) + Math.Pow((double)(Mouse.mouseButtonValues[i].EndDragPoint.Y - Mouse.mouseButtonValues[i].StartDragPoint.Y), 2.0) > Math.Pow(5.0, 2.0))
						{
							Mouse.mouseButtonValues[i].Dragging = true;
							Mouse.mouseButtons[i].EvokeDragBeginEvent();
							Mouse.mouseButtonValues[i].LastDragPoint.X = Mouse.X;
							Mouse.mouseButtonValues[i].LastDragPoint.Y = Mouse.Y;
						}
					}
					else if (Mouse.mouseButtonValues[i].EndDragPoint.X != Mouse.mouseButtonValues[i].LastDragPoint.X || Mouse.mouseButtonValues[i].EndDragPoint.Y != Mouse.mouseButtonValues[i].LastDragPoint.Y)
					{
						Mouse.mouseButtons[i].EvokeDragEvent();
						Mouse.mouseButtonValues[i].LastDragPoint.X = Mouse.X;
						Mouse.mouseButtonValues[i].LastDragPoint.Y = Mouse.Y;
					}
				}
				else if (Mouse.mouseButtonValues[i].PrevState == ButtonState.Pressed)
				{
					if (!Mouse.mouseButtonValues[i].DisableClick)
					{
						Mouse.mouseButtons[i].EvokeUpEvent();
						Mouse.mouseButtons[i].EvokeClickEvent();
					}
					Mouse.mouseButtonValues[i].DisableClick = false;
				}
				// On release, up and click come first, then drag end. The listener fires drag end
				// only while Dragging is still true, which is why the flag is cleared after the
				// call. A finished drag still raises up and click unless DisableClick is set.
				if (Mouse.mouseButtonValues[i].CurrState == ButtonState.Released && Mouse.mouseButtonValues[i].PrevState == ButtonState.Pressed)
				{
					Mouse.mouseButtons[i].EvokeDragEndEvent();
					Mouse.mouseButtonValues[i].Dragging = false;
				}
				if (Mouse.mouseButtonValues[i].LastClickTime == -1)
				{
					Mouse.mouseButtonValues[i].LastClickTime = 0;
				}
				// Stored from a fresh poll as the edge baseline for the next frame.
				Mouse.mouseButtonValues[i].PrevState = Mouse.GetButtonState(i);
			}
			MouseScrollValues mouseScrollValues = (MouseScrollValues)Mouse.mouseButtonValues[1];
			// The XNA wheel value is cumulative, so handlers receive the change since the last
			// processed frame. Example: 240 after 120 sends +120.
			if (mouseScrollValues.LastScrollValue != Mouse.ScrollValue)
			{
				MouseScrollListener mouseScrollListener = (MouseScrollListener)Mouse.mouseButtons[1];
				mouseScrollListener.EvokeScrollEvent(Mouse.ScrollValue - mouseScrollValues.LastScrollValue);
				mouseScrollValues.LastScrollValue = Mouse.ScrollValue;
			}
			Mouse.lastMouseLocation.X = Mouse.X;
			Mouse.lastMouseLocation.Y = Mouse.Y;
		}

		/// <summary>
		/// Each listener shares its record with mouseButtonValues, so what Update writes is what
		/// the listener reads. Defaults are enabled, events everywhere, and an empty MouseArea.
		/// </summary>
		static Mouse()
		{
			MouseButtonListener[] buttonListeners = new MouseButtonListener[5];
			buttonListeners[0] = new MouseButtonListener(Mouse.mouseButtonValues[0]);
			buttonListeners[1] = new MouseScrollListener((MouseScrollValues)Mouse.mouseButtonValues[1]);
			buttonListeners[2] = new MouseButtonListener(Mouse.mouseButtonValues[2]);
			buttonListeners[3] = new MouseButtonListener(Mouse.mouseButtonValues[3]);
			buttonListeners[4] = new MouseButtonListener(Mouse.mouseButtonValues[4]);
			Mouse.mouseButtons = buttonListeners;
			Mouse.lastMouseLocation = new Point(Mouse.X, Mouse.Y);
			Mouse.evokeEventsOutsideMouseArea = true;
			Mouse.mouseArea = default(Rectangle);
			Mouse.enabled = true;
		}
	}
}
