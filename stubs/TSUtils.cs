// Small working replacement of the helper library TSUtils: TSToolTip (a tooltip whose text is
// asked from the owner at the mouse position) and DrawingSurface (a double-buffered control that
// draws double-precision rectangles, lines and text with its own translation). Only the members
// the profiler code calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.TSUtils
{
	public class TSToolTip
	{
		[Flags]
		public enum TSToolTipFlags { TSTTF_NONE = 0 }

		/// <summary>Asks the owner for the tip at a client location; false or "" means no tip.</summary>
		public delegate bool QueryToolTip(Point location, out Rectangle areaToFit, out string tipText, out TSToolTipFlags flags);

		readonly Control mOwner;
		readonly QueryToolTip mQuery;
		readonly ToolTip mToolTip;
		string mShownText;
		Rectangle mShownArea;
		Point mLastMouse = new Point(int.MinValue, int.MinValue);

		public int HorizTextPadding { get; set; } = 2;
		public int TopTextPadding { get; set; } = 1;
		public int BottomTextPadding { get; set; } = 1;

		public TSToolTip(Control owner, IContainer container, QueryToolTip query)
		{
			mOwner = owner;
			mQuery = query;
			mToolTip = container != null ? new ToolTip(container) : new ToolTip();
			mToolTip.ShowAlways = true;
			mToolTip.OwnerDraw = true;
			mToolTip.Popup += OnPopup;
			mToolTip.Draw += OnDraw;
			owner.MouseMove += OnMouseMove;
			owner.MouseLeave += delegate { Hide(); };
			owner.MouseDown += delegate { Hide(); };
			owner.Disposed += delegate { Hide(); mToolTip.Dispose(); };
		}

		/// <summary>Splits the cell height left over by one line of text between top and bottom.</summary>
		public void SetVerticalPaddingBasedOnOneLineCellHeight(int cellHeight, bool centerVertically, bool unused)
		{
			int spare = Math.Max(0, cellHeight - mOwner.Font.Height);
			TopTextPadding = centerVertically ? spare / 2 : 0;
			BottomTextPadding = spare - TopTextPadding;
		}

		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Location == mLastMouse) return;
			mLastMouse = e.Location;
			Rectangle area;
			string text;
			TSToolTipFlags flags;
			bool has;
			try { has = mQuery(e.Location, out area, out text, out flags); }
			catch { has = false; area = Rectangle.Empty; text = null; }
			if (!has || string.IsNullOrEmpty(text))
			{
				Hide();
				return;
			}
			if (text == mShownText && area == mShownArea) return;
			mShownText = text;
			mShownArea = area;
			// Below the mouse pointer, so the tip never sits under the cursor.
			mToolTip.Show(text, mOwner, new Point(e.X, e.Y + 20));
		}

		void Hide()
		{
			if (mShownText == null) return;
			mShownText = null;
			mShownArea = Rectangle.Empty;
			mToolTip.Hide(mOwner);
		}

		void OnPopup(object sender, PopupEventArgs e)
		{
			Size text = TextRenderer.MeasureText(mShownText ?? "", mOwner.Font);
			e.ToolTipSize = new Size(text.Width + 2 * HorizTextPadding + 2, text.Height + TopTextPadding + BottomTextPadding + 2);
		}

		void OnDraw(object sender, DrawToolTipEventArgs e)
		{
			e.Graphics.FillRectangle(SystemBrushes.Info, e.Bounds);
			e.Graphics.DrawRectangle(SystemPens.InfoText, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
			TextRenderer.DrawText(e.Graphics, e.ToolTipText, mOwner.Font,
				new Point(e.Bounds.X + 1 + HorizTextPadding, e.Bounds.Y + 1 + TopTextPadding), SystemColors.InfoText);
		}
	}

	/// <summary>
	/// Drawing methods take document coordinates in doubles; TranslateTransform/ResetTransform
	/// keep the surface's own offset (the Graphics transform is not touched). Coordinates are
	/// clamped to +-cLimit after the offset, as GDI+ under Mono fails on huge values.
	/// </summary>
	public class DrawingSurface : Control
	{
		const double cLimit = 100000;
		double mDx, mDy;
		Graphics mClipGraphics;
		Region mClipBefore;
		DoubleRectangle mClip;

		public delegate bool WMKeyDownHandler(ref Message m);

		/// <summary>Raised for each WM_KEYDOWN reaching the surface; true means handled.</summary>
		public event WMKeyDownHandler OnWMKeyDown;

		public DrawingSurface()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			DoubleBuffered = true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused) Focus();
			base.OnMouseDown(e);
		}

		// Keys go through ProcessCmdKey before menus and dialog navigation see them.
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (msg.Msg == Utility.Win32.WM_KEYDOWN && OnWMKeyDown != null && OnWMKeyDown(ref msg)) return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		public DoublePoint PointToClient(DoublePoint screen)
		{
			Point origin = PointToScreen(Point.Empty);
			return new DoublePoint(screen.X - origin.X, screen.Y - origin.Y);
		}

		public void TranslateTransform(double dx, double dy) { mDx += dx; mDy += dy; Clip(); }
		public void ResetTransform() { mDx = 0; mDy = 0; mClipGraphics = null; }

		public void FillRectangle(Graphics g, Brush brush, DoubleRectangle r)
		{
			RectangleF f = ToDevice(r);
			if (f.Width > 0 && f.Height > 0) g.FillRectangle(brush, f);
		}

		/// <summary>Vertical gradient, top color to bottom color.</summary>
		public void FillRectangleWithGradient(Graphics g, DoubleRectangle r, Color top, Color bottom)
		{
			RectangleF f = ToDevice(r);
			if (f.Width <= 0 || f.Height <= 0) return;
			// The brush rectangle is one pixel taller so the last row gets the bottom color, not the wrap.
			using (var brush = new LinearGradientBrush(new RectangleF(f.X, f.Y - 0.5f, f.Width, f.Height + 1), top, bottom, LinearGradientMode.Vertical))
			{
				g.FillRectangle(brush, f);
			}
		}

		public void DrawRectangle(Graphics g, Pen pen, DoubleRectangle r)
		{
			RectangleF f = ToDevice(r);
			if (f.Width >= 0 && f.Height >= 0) g.DrawRectangle(pen, f.X, f.Y, f.Width, f.Height);
		}

		public void DrawLine(Graphics g, Pen pen, DoublePoint a, DoublePoint b)
		{
			g.DrawLine(pen, X(a.X), Y(a.Y), X(b.X), Y(b.Y));
		}

		public void DrawString(Graphics g, string s, Font font, Brush brush, DoubleRectangle r)
		{
			RectangleF f = ToDevice(r);
			if (string.IsNullOrEmpty(s) || f.Width <= 0 || f.Height <= 0) return;
			using (var format = new StringFormat(StringFormatFlags.NoWrap))
			{
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(s, font, brush, f, format);
			}
		}

		/// <summary>
		/// r is in document coordinates: a translation that follows moves the clip with it, until
		/// ResetTransform.
		/// </summary>
		public void IntersectClip(Graphics g, DoubleRectangle r)
		{
			mClipGraphics = g;
			mClipBefore = g.Clip;
			mClip = r;
			Clip();
		}

		void Clip()
		{
			if (mClipGraphics == null) return;
			RectangleF f = ToDevice(mClip);
			mClipGraphics.Clip = mClipBefore;
			mClipGraphics.IntersectClip(new RectangleF(f.X, f.Y, Math.Max(0, f.Width), Math.Max(0, f.Height)));
		}

		/// <summary>Blend of fraction parts of a and (1 - fraction) parts of b.</summary>
		public static Color BlendColor(Color a, double fraction, Color b)
		{
			Func<int, int, int> mix = (x, y) => Clamp(x * fraction + y * (1 - fraction));
			return Color.FromArgb(mix(a.A, b.A), mix(a.R, b.R), mix(a.G, b.G), mix(a.B, b.B));
		}

		/// <summary>Scales red, green and blue by factor: below 1 darkens, above 1 lightens.</summary>
		public static Color DimColor(Color c, double factor)
		{
			return Color.FromArgb(c.A, Clamp(c.R * factor), Clamp(c.G * factor), Clamp(c.B * factor));
		}

		static int Clamp(double v) { return (int)Math.Round(Math.Max(0, Math.Min(255, v))); }

		float X(double x) { return Safe(x + mDx); }
		float Y(double y) { return Safe(y + mDy); }

		static float Safe(double v)
		{
			if (double.IsNaN(v)) return 0;
			return (float)Math.Max(-cLimit, Math.Min(cLimit, v));
		}

		RectangleF ToDevice(DoubleRectangle r)
		{
			float l = X(r.Left), t = Y(r.Top);
			return new RectangleF(l, t, X(r.Right) - l, Y(r.Bottom) - t);
		}
	}
}
