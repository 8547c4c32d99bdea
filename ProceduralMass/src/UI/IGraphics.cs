/*
 * Puts drawing onto a System.Drawing Graphics behind float-based draw and fill calls. It also
 * offers converters that map x, y, lengths, points, sizes and rectangles to screen coordinates.
 * The underlying Graphics stays reachable through a property for calls the interface does not
 * wrap.
 */
using System.Drawing;

namespace ProceduralMass.UI
{
    public interface IGraphics
    {
        Graphics Graphics { get; }

        void DrawLine(Pen pen, PointF pt1, PointF pt2);
        void DrawLine(Pen pen, float x1, float y1, float x2, float y2);
        void DrawImage(Image image, float x, float y, float width, float height);
        void DrawEllipse(Pen pen, float x, float y, float width, float height);
        void DrawPie(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle);
        void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format);
        void FillPolygon(Brush b, PointF[] ps);

        float XToScreen(float x);
        float YToScreen(float y);
        float LengthToScreen(float length);
        PointF PointToScreen(PointF pt);
        SizeF SizeToScreen(SizeF size);
        RectangleF RectToScreen(RectangleF rect);
    }
}
