/*
 * Axis-aligned rectangle stored as four edges in a y-up layout, where Top lies above Bottom and
 * Height is Top minus Bottom. Corners, centre and sizes are derived from the edges on each read,
 * and methods measure point distances and grow or intersect rectangles. Nothing checks that Left
 * is at most Right or Bottom at most Top.
 */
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
		/// <summary>
		/// Larger of Width and Height; a tie returns Width.
		/// </summary>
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
		/// <summary>
		/// Zero for a point inside or on an edge, otherwise the straight-line distance to the
		/// nearest point; with edges 0..10 on both axes, point (13,14) gives offsets 3 and 4, so 5.
		/// </summary>
		public float GetDistanceFromEdge(Vector2 position)
		{
			float offsetX = 0f;
			float offsetY = 0f;
			if (position.X > this.Right)
			{
				offsetX = position.X - this.Right;
			}
			else
			{
				if (position.X < this.Left)
				{
					offsetX = position.X - this.Left;
				}
			}
			if (position.Y > this.Top)
			{
				offsetY = position.Y - this.Top;
			}
			else
			{
				if (position.Y < this.Bottom)
				{
					offsetY = position.Y - this.Bottom;
				}
			}
			return (float)Math.Sqrt((double)(offsetX * offsetX + offsetY * offsetY));
		}
		/// <summary>
		/// Returns the smallest positive multiple of direction that reaches an edge line, or -1 if
		/// none does, so the result is in units of direction's length. With edges 0..10, position
		/// (5,5) and direction (1,0), right gives 5 and left -5, so 5; direction (2,0) gives 2.5.
		/// </summary>
		public float GetDistanceToEdge(Vector2 position, Vector2 direction)
		{
			float closestDistance = -1f;
			if (direction.X != 0f)
			{
				if (position.X < this.Right)
				{
					float distanceToRight = (this.Right - position.X) / direction.X;
					if (distanceToRight > 0f && (closestDistance == -1f || distanceToRight < closestDistance))
					{
						closestDistance = distanceToRight;
					}
				}
				if (position.X > this.Left)
				{
					float distanceToLeft = (this.Left - position.X) / direction.X;
					if (distanceToLeft > 0f && (closestDistance == -1f || distanceToLeft < closestDistance))
					{
						closestDistance = distanceToLeft;
					}
				}
			}
			if (direction.Y != 0f)
			{
				if (position.Y < this.Top)
				{
					float distanceToTop = (this.Top - position.Y) / direction.Y;
					if (distanceToTop > 0f && (closestDistance == -1f || distanceToTop < closestDistance))
					{
						closestDistance = distanceToTop;
					}
				}
				if (position.Y > this.Bottom)
				{
					float distanceToBottom = (this.Bottom - position.Y) / direction.Y;
					if (distanceToBottom > 0f && (closestDistance == -1f || distanceToBottom < closestDistance))
					{
						closestDistance = distanceToBottom;
					}
				}
			}
			return closestDistance;
		}
		public Area()
		{
			this.Top = 0f;
			this.Bottom = 0f;
			this.Left = 0f;
			this.Right = 0f;
		}
		/// <summary>
		/// Argument order is top, left, bottom, right.
		/// </summary>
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
		/// <summary>
		/// A negative extent shrinks the area; past its centre, Width and Height turn negative.
		/// </summary>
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
		/// <summary>
		/// Intersection: lower top, higher bottom, inner left and right. (t10,l0,b0,r10) with
		/// (t15,l5,b5,r20) gives (t10,l5,b5,r10); disjoint inputs give a negative Width or Height.
		/// </summary>
		public static Area GetMinimumArea(Area areaA, Area areaB)
		{
			return new Area(Math.Min(areaA.Top, areaB.Top), Math.Max(areaA.Left, areaB.Left), Math.Max(areaA.Bottom, areaB.Bottom), Math.Min(areaA.Right, areaB.Right));
		}
	}
}
