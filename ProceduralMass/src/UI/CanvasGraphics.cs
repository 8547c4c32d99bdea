/*
 * Implements IGraphics for drawing in world units: each call converts positions and lengths
 * through the PaintCanvas and forwards the result to a System.Drawing.Graphics. Rectangle-based
 * calls take y + height as the top edge, treating world y as increasing upward.
 */
using System.Drawing;
using SlimDX;

using Point = System.Drawing.PointF;


namespace ProceduralMass.UI
{
    /// <summary>
    /// Drawing lines in real scale
    /// </summary>
    public class CanvasGraphics : IGraphics
    {
        public Graphics Graphics { get; protected set; }
        public PaintCanvas Canvas { get; protected set; }

        public CanvasGraphics(Graphics g, PaintCanvas canvas)
        {
            Graphics = g;
            Canvas = canvas;
        }

        public void DrawLine(Pen pen, Point pt1, Point pt2)
        {
            Graphics.DrawLine(pen, PointToScreen(pt1), PointToScreen(pt2));
        }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            Graphics.DrawLine(pen, XToScreen(x1), YToScreen(y1), XToScreen(x2), YToScreen(y2));
        }

        public void DrawImage(Image image, float x, float y, float width, float height)
        {
            // The world rectangle's corner (x, y + height) becomes the screen top-left, and width
            // and height are scaled by LengthToScreen.
            Graphics.DrawImage(image, XToScreen(x), YToScreen(y + height), LengthToScreen(width), LengthToScreen(height));
        }

        public void DrawEllipse(Pen pen, float x, float y, float width, float height)
        {
            Graphics.DrawEllipse(pen, XToScreen(x), YToScreen(y + height), LengthToScreen(width), LengthToScreen(height));
        }

        public void DrawPie(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            // Mirrors the arc for the flipped y axis: the start angle becomes −start − sweep while
            // the sweep stays the same. For example, start 0 with sweep 90 becomes start −90 with
            // sweep 90.
            Graphics.DrawPie(pen, XToScreen(x), YToScreen(y + height), LengthToScreen(width), LengthToScreen(height), -startAngle - sweepAngle, sweepAngle);
        }

        public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
        {
            // Scales the font size so text zooms with the canvas; only the anchor point is
            // converted, and the temporary font is disposed after drawing.
            using (Font screenFont = new Font(font.FontFamily, LengthToScreen(font.Size), font.Style))
            {
                Graphics.DrawString(s, screenFont, brush, XToScreen(x), YToScreen(y), format);
            }
        }

        public void FillPolygon(Brush b, PointF[] ps)
        {
            // Converts into a new array, so the caller's points are left unchanged.
            PointF[] transfromPoint = new PointF[ps.Length];
            for (int i = 0; i < ps.Length; ++i) transfromPoint[i] = PointToScreen(ps[i]);

            Graphics.FillPolygon(b, transfromPoint);
        }

        /// <summary>
        /// These conversion helpers delegate to the canvas, so the current zoom and pan apply at
        /// call time.
        /// </summary>
        public float XToScreen(float x)
        {
            return Canvas.XToScreen(x);
        }

        public float YToScreen(float y)
        {
            return Canvas.YToScreen(y);
        }

        public float LengthToScreen(float length)
        {
            return Canvas.LengthToScreen(length);
        }

        public PointF PointToScreen(PointF pt)
        {
            return Canvas.PointToScreen(pt);
        }

        public SizeF SizeToScreen(SizeF size)
        {
            return Canvas.SizeToScreen(size);
        }

        public RectangleF RectToScreen(RectangleF rect)
        {
            return Canvas.RectToScreen(rect);
        }

       
    }
}
