using System;
using Microsoft.Xna.Framework;
namespace SFD
{
	public class Area
	{
		public float Top
		{
			get;
			set;
		}
		public float Bottom
		{
			get;
			set;
		}
		public float Left
		{
			get;
			set;
		}
		public float Right
		{
			get;
			set;
		}
		public Vector2 TopLeft
		{
			get
			{
				return new Vector2(this.Left, this.Top);
			}
		}
		public Vector2 TopRight
		{
			get
			{
				return new Vector2(this.Right, this.Top);
			}
		}
		public Vector2 BottomLeft
		{
			get
			{
				return new Vector2(this.Left, this.Bottom);
			}
		}
		public Vector2 BottomRight
		{
			get
			{
				return new Vector2(this.Right, this.Bottom);
			}
		}
		public Vector2 Center
		{
			get
			{
				return new Vector2(this.Left + (this.Right - this.Left) * 0.5f, this.Bottom + (this.Top - this.Bottom) * 0.5f);
			}
		}
		public float Width
		{
			get
			{
				return this.Right - this.Left;
			}
		}
		public float Height
		{
			get
			{
				return this.Top - this.Bottom;
			}
		}
		public float Widest
		{
			get
			{
				float width = this.Width;
				float height = this.Height;
				if (!(height > width))
				{
					return width;
				}
				return height;
			}
		}
		public float GetDistanceFromEdge(Vector2 position)
		{
			float num = 0f;
			float num2 = 0f;
			if (position.X > this.Right)
			{
				num = position.X - this.Right;
			}
			else
			{
				if (position.X < this.Left)
				{
					num = position.X - this.Left;
				}
			}
			if (position.Y > this.Top)
			{
				num2 = position.Y - this.Top;
			}
			else
			{
				if (position.Y < this.Bottom)
				{
					num2 = position.Y - this.Bottom;
				}
			}
			return (float)Math.Sqrt((double)(num * num + num2 * num2));
		}
		public float GetDistanceToEdge(Vector2 position, Vector2 direction)
		{
			float num = -1f;
			if (direction.X != 0f)
			{
				if (position.X < this.Right)
				{
					float num2 = (this.Right - position.X) / direction.X;
					if (num2 > 0f && (num == -1f || num2 < num))
					{
						num = num2;
					}
				}
				if (position.X > this.Left)
				{
					float num3 = (this.Left - position.X) / direction.X;
					if (num3 > 0f && (num == -1f || num3 < num))
					{
						num = num3;
					}
				}
			}
			if (direction.Y != 0f)
			{
				if (position.Y < this.Top)
				{
					float num4 = (this.Top - position.Y) / direction.Y;
					if (num4 > 0f && (num == -1f || num4 < num))
					{
						num = num4;
					}
				}
				if (position.Y > this.Bottom)
				{
					float num5 = (this.Bottom - position.Y) / direction.Y;
					if (num5 > 0f && (num == -1f || num5 < num))
					{
						num = num5;
					}
				}
			}
			return num;
		}
		public Area()
		{
			this.Top = 0f;
			this.Bottom = 0f;
			this.Left = 0f;
			this.Right = 0f;
		}
		public Area(float t, float l, float b, float r)
		{
			this.Top = t;
			this.Left = l;
			this.Bottom = b;
			this.Right = r;
		}
		public Area(Vector2 pos, float extent)
		{
			this.Top = pos.Y + extent;
			this.Bottom = pos.Y - extent;
			this.Left = pos.X - extent;
			this.Right = pos.X + extent;
		}
		public void Grow(float extent)
		{
			this.Top += extent;
			this.Bottom -= extent;
			this.Left -= extent;
			this.Right += extent;
		}
		public Area GetMinimumArea(Area otherArea)
		{
			return Area.GetMinimumArea(this, otherArea);
		}
		public static Area GetMinimumArea(Area areaA, Area areaB)
		{
			return new Area(Math.Min(areaA.Top, areaB.Top), Math.Max(areaA.Left, areaB.Left), Math.Max(areaA.Bottom, areaB.Bottom), Math.Min(areaA.Right, areaB.Right));
		}
	}
}
