// Small working replacement of the helper library types DoublePoint, DoubleSize and DoubleRectangle:
// double-precision geometry used by the timeline graphs, so document coordinates far beyond the
// int and float ranges stay exact. Only the members the profiler code calls.
using System;
using System.Drawing;

namespace NationalInstruments.TestStand.TSUtils
{
	public struct DoublePoint
	{
		public double X { get; set; }
		public double Y { get; set; }

		public DoublePoint(double x, double y) { X = x; Y = y; }
		public DoublePoint(Point p) : this(p.X, p.Y) { }

		public void Offset(DoublePoint by) { X += by.X; Y += by.Y; }

		public static bool operator ==(DoublePoint a, DoublePoint b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(DoublePoint a, DoublePoint b) { return !(a == b); }
		public override bool Equals(object o) { return o is DoublePoint && this == (DoublePoint)o; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31); }
		public override string ToString() { return "{X=" + X + ",Y=" + Y + "}"; }
	}

	public struct DoubleSize
	{
		public double Width { get; set; }
		public double Height { get; set; }

		public DoubleSize(double width, double height) { Width = width; Height = height; }
	}

	/// <summary>
	/// Like RectangleF, with doubles. ActualWidth is a second, unclamped width that callers set
	/// when Width is widened for display (e.g. to at least one pixel); the Width setter leaves it
	/// alone, the constructors, Inflate, Intersect and Union keep it in step.
	/// </summary>
	public struct DoubleRectangle
	{
		public static readonly DoubleRectangle Empty = new DoubleRectangle();

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double ActualWidth { get; set; }

		public DoubleRectangle(double x, double y, double width, double height) : this()
		{
			X = x; Y = y; Width = width; Height = height; ActualWidth = width;
		}

		public DoubleRectangle(DoublePoint location, DoubleSize size) : this(location.X, location.Y, size.Width, size.Height) { }

		/// <summary>The rectangle spanned by two corners given in any order.</summary>
		public DoubleRectangle(DoublePoint a, DoublePoint b)
			: this(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)) { }

		public double Left { get { return X; } }
		public double Top { get { return Y; } }
		public double Right { get { return X + Width; } }
		public double Bottom { get { return Y + Height; } }

		public DoublePoint Location
		{
			get { return new DoublePoint(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

		public static DoubleRectangle Union(DoubleRectangle a, DoubleRectangle b)
		{
			double x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
			DoubleRectangle r = new DoubleRectangle(x, y, Math.Max(a.Right, b.Right) - x, Math.Max(a.Bottom, b.Bottom) - y);
			r.ActualWidth = Math.Max(a.X + a.ActualWidth, b.X + b.ActualWidth) - x;
			return r;
		}

		public void Inflate(double dx, double dy)
		{
			X -= dx; Y -= dy; Width += 2 * dx; Height += 2 * dy; ActualWidth += 2 * dx;
		}

		public void Offset(double dx, double dy) { X += dx; Y += dy; }

		/// <summary>Becomes the intersection with r, or Empty when they do not meet.</summary>
		public void Intersect(DoubleRectangle r)
		{
			double x1 = Math.Max(X, r.X), x2 = Math.Min(Right, r.Right);
			double y1 = Math.Max(Y, r.Y), y2 = Math.Min(Bottom, r.Bottom);
			if (x2 < x1 || y2 < y1)
			{
				this = Empty;
				return;
			}
			double actualRight = Math.Min(X + ActualWidth, r.Right);
			X = x1; Y = y1; Width = x2 - x1; Height = y2 - y1;
			ActualWidth = Math.Max(0, actualRight - x1);
		}

		public bool IntersectsWith(DoubleRectangle r)
		{
			return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
		}

		public bool Contains(DoublePoint p)
		{
			return X <= p.X && p.X < Right && Y <= p.Y && p.Y < Bottom;
		}

		public bool Contains(DoubleRectangle r)
		{
			return X <= r.X && r.Right <= Right && Y <= r.Y && r.Bottom <= Bottom;
		}

		public bool Same(DoubleRectangle r)
		{
			return X == r.X && Y == r.Y && Width == r.Width && Height == r.Height;
		}

		/// <summary>Rounded to whole pixels, clamped to the int range.</summary>
		public Rectangle ToRectangle()
		{
			int l = ToInt(X), t = ToInt(Y);
			return Rectangle.FromLTRB(l, t, Math.Max(l, ToInt(Right)), Math.Max(t, ToInt(Bottom)));
		}

		static int ToInt(double v)
		{
			if (double.IsNaN(v)) return 0;
			return (int)Math.Round(Math.Max(int.MinValue / 2, Math.Min(int.MaxValue / 2, v)));
		}

		public override string ToString() { return "{X=" + X + ",Y=" + Y + ",Width=" + Width + ",Height=" + Height + "}"; }
	}
}
