/*
 * Holds the tracking state for one mouse button: previous and current button state, drag points
 * and flag, last click point and time, and a click-disable flag, all starting released or at zero.
 * GetSelectedArea turns the drag start and end points into a rectangle whose corner is the smaller
 * coordinate on each axis.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace SFD.Input
{
	public class MouseButtonValues
	{
		public ButtonState PrevState;
		public ButtonState CurrState;
		
		public Point StartDragPoint;
		public Point EndDragPoint;
		public Point LastDragPoint;
		public bool Dragging;

		public Point LastClickPoint;
		public int LastClickTime;
		public bool DisableClick;

		public MouseButtonValues()
		{
			PrevState = ButtonState.Released;
			CurrState = ButtonState.Released;
			StartDragPoint = new Point(0,0);
			EndDragPoint = new Point(0,0);
			LastDragPoint = new Point(0,0);
			Dragging = false;

			LastClickPoint = new Point(0,0);
			LastClickTime = 0;
			DisableClick = false;
		}

		public Rectangle GetSelectedArea()
		{
			int x = StartDragPoint.X;
			int y = StartDragPoint.Y;

			//Flipped X axis
			if(EndDragPoint.X < StartDragPoint.X)
			{
				x = EndDragPoint.X;
			}

			//Flipped Y axis
			if(EndDragPoint.Y < StartDragPoint.Y)
			{
				y = EndDragPoint.Y;
			}

			int w = Math.Abs(StartDragPoint.X - EndDragPoint.X);
			int h = Math.Abs(StartDragPoint.Y - EndDragPoint.Y);
			// A zero size is raised to 1 so the rectangle is never empty; for example, start (5,5)
			// and end (5,9) give (5,5,1,4).
			if(w == 0){w = 1;} if(h == 0){h = 1;}
			return new Rectangle(x, y, w, h);
		}
	}
}
