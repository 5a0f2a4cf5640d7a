using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SolvoTra.DisplayControls
{
	/// <summary>
	/// The panel the forms lay out on: a rounded rectangle filled with a gradient from
	/// PanelColor1 (top) to PanelColor2 (bottom), corners of Radius pixels.
	/// </summary>
	public class RoundedPanel : System.Windows.Forms.Panel
	{
		private Color m_PanelColor1 = Color.DodgerBlue;
		private Color m_PanelColor2 = Color.SkyBlue;
		private int m_Radius = 10;

		public RoundedPanel()
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		public Color PanelColor1
		{
			get { return m_PanelColor1; }
			set { m_PanelColor1 = value; Invalidate(); }
		}

		public Color PanelColor2
		{
			get { return m_PanelColor2; }
			set { m_PanelColor2 = value; Invalidate(); }
		}

		public int Radius
		{
			get { return m_Radius; }
			set { m_Radius = Math.Max(0, value); Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
			if (rect.Width > 0 && rect.Height > 0)
			{
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				using (GraphicsPath path = RoundedRectangle(rect, Math.Min(m_Radius, Math.Min(rect.Width, rect.Height) / 2)))
				using (LinearGradientBrush brush = new LinearGradientBrush(rect, m_PanelColor1, m_PanelColor2, LinearGradientMode.Vertical))
				using (Pen pen = new Pen(m_PanelColor1))
				{
					e.Graphics.FillPath(brush, path);
					e.Graphics.DrawPath(pen, path);
				}
			}
			base.OnPaint(e);
		}

		private static GraphicsPath RoundedRectangle(Rectangle rect, int radius)
		{
			GraphicsPath path = new GraphicsPath();
			if (radius <= 0)
			{
				path.AddRectangle(rect);
				return path;
			}
			int d = radius * 2;
			path.AddArc(rect.X, rect.Y, d, d, 180, 90);
			path.AddArc(rect.Right - d, rect.Y, d, d, 270, 90);
			path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0, 90);
			path.AddArc(rect.X, rect.Bottom - d, d, d, 90, 90);
			path.CloseFigure();
			return path;
		}
	}
}
