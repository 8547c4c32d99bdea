/*
 * Draws onto a GDI+ Graphics in world coordinates: each position is shifted by Center, scaled by
 * Zoom and placed at BoundCenter. Y is flipped so world y grows upward while screen y grows
 * downward. Because of the flip, box-shaped draws pass y + height, so the box's top edge in world
 * space lands on the screen top-left corner GDI+ expects.
 */
using System.Drawing;

namespace ProceduralMass.UI
{
	public class ThumbmailGraphics : IGraphics
	{
		public Graphics Graphics { get; protected set; }
		/// <summary>
		/// Zoom starts at 0, so it and both centers must be set before drawing, or every point
		/// collapses onto BoundCenter.
		/// </summary>
		public float Zoom { get; set; }
		public PointF Center { get; set; }
		public PointF BoundCenter { get; set; }

		public ThumbmailGraphics(Graphics g)
		{
			this.Graphics = g;
		}
		public void DrawLine(Pen pen, PointF pt1, PointF pt2)
		{
			Graphics.DrawLine(pen, PointToScreen(pt1), PointToScreen(pt2));
		}
		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			Graphics.DrawLine(pen, XToScreen(x1), YToScreen(y1),
				XToScreen(x2), YToScreen(y2));
		}
		public void DrawImage(Image image, float x, float y, float width, float height)
		{
			Graphics.DrawImage(image, XToScreen(x), YToScreen(y + height),
				LengthToScreen(width), LengthToScreen(height));
		}
		public void DrawEllipse(Pen pen, float x, float y, float width, float height)
		{
			Graphics.DrawEllipse(pen, XToScreen(x), YToScreen(y + height),
				LengthToScreen(width), LengthToScreen(height));
		}
		/// <summary>
		/// GDI+ measures angles clockwise on screen, and the y flip reverses direction, so the arc
		/// starts at −start − sweep. For example, start 0 and sweep 90 become start −90 and sweep
		/// 90, the upper-right quadrant in both spaces.
		/// </summary>
		public void DrawPie(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			Graphics.DrawPie(pen, XToScreen(x), YToScreen(y + height),
				LengthToScreen(width), LengthToScreen(height),
				-startAngle - sweepAngle, sweepAngle);
		}
		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			// The font size is taken as world units and scaled by Zoom; the scaled font is
			// disposed after this one call.
			using (Font actualFont = new Font(font.FontFamily, LengthToScreen(font.Size), font.Style))
			{
				Graphics.DrawString(s, actualFont, brush, XToScreen(x), YToScreen(y), format);
			}
		}
		public void FillPolygon(Brush b, PointF[] ps)
		{
			PointF[] pss = new PointF[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				pss[i] = PointToScreen(ps[i]);
			}
			Graphics.FillPolygon(b, pss);
		}

		public float XToScreen(float x)
		{
			return (x - Center.X) * Zoom + BoundCenter.X;
		}
		public float YToScreen(float y)
		{
			return -(y - Center.Y) * Zoom + BoundCenter.Y;
		}
		public float LengthToScreen(float length)
		{
			return length * Zoom;
		}
		public PointF PointToScreen(PointF pt)
		{
			return new PointF(XToScreen(pt.X), YToScreen(pt.Y));
		}
		public SizeF SizeToScreen(SizeF size)
		{
			return new SizeF(LengthToScreen(size.Width), LengthToScreen(size.Height));
		}
		/// <summary>
		/// Unlike the draw methods, this converts rect.Y as given, without adding Height.
		/// </summary>
		public RectangleF RectToScreen(RectangleF rect)
		{
			return new RectangleF(XToScreen(rect.X), YToScreen(rect.Y),
									LengthToScreen(rect.Width), LengthToScreen(rect.Height));
		}
	}

}
