/*
 * A WinForms control that shows a world plane with y pointing up, centred on Center and scaled by
 * Zoom in pixels per world unit. The user pans by dragging with the middle button and zooms with
 * the wheel. Each paint clears the control to BackColor and then raises Render with a
 * CanvasGraphics that wraps the Graphics and this control. Mouse down, move and up are forwarded
 * with their positions already converted to world units by ScreenToX and ScreenToY. The pan fields
 * are set on middle-button down, read on each move and reset on release.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace ProceduralMass.UI
{
    public partial class PaintCanvas : UserControl
    {
        public event EventHandler<PaintCanvasEventArgs> Render;
        public event EventHandler<MouseCanvasEventArgs> MouseDownCanvas;
        public event EventHandler<MouseCanvasEventArgs> MouseMoveCanvas;
        public event EventHandler<MouseCanvasEventArgs> MouseUpCanvas;

        // The downpoint on the clientsize
        private PointF downPoint = new PointF();
        /// <summary>
        /// Center as it was when the middle button went down; each move computes the pan from this
        /// fixed start instead of adding up small steps.
        /// </summary>
        private PointF oldCenter = new PointF();

        public PaintCanvas()
        {
            InitializeComponent();

            // Every pan or zoom repaints the whole view after clearing it, so double buffering
            // keeps the redraw from flickering.
            DoubleBuffered = true;

            // Must be set before ResetView, which copies DefaultZoom into Zoom.
            DefaultZoom = 1.0f;
            ResetView();
        }

        [DefaultValue(1.0f)]
        public float Zoom { get; set; }

        public PointF Center { get; set; }

        [DefaultValue(1.0f)]
        public float DefaultZoom { get; set; }

        public void ResetView()
        {
            Center = new PointF(0f, 0f);
            Zoom = DefaultZoom;
        }

        protected void OnRender(Graphics g)
        {
            g.Clear(BackColor);

            if (Render != null)
                Render(this, new PaintCanvasEventArgs(new CanvasGraphics(g, this)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            OnRender(e.Graphics);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The mapping is measured from half of ClientSize, so every drawn point moves when the
            // size changes and the whole view must be redrawn.
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Middle button down, start pan
            if (e.Button == MouseButtons.Middle)
            {
                downPoint = e.Location;
                oldCenter = Center;
            }

            if (MouseDownCanvas != null)
                MouseDownCanvas(this, new MouseCanvasEventArgs(e.Button, e.Clicks, ScreenToX(e.X), ScreenToY(e.Y), e.Delta));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Middle button down, pan
            if (e.Button == MouseButtons.Middle)
            {
                // Example with Zoom 2, dragging 10 px right and 10 px down: X becomes oldCenter.X
                // - 5 and Y becomes oldCenter.Y + 5. Because y is flipped on screen, the content
                // follows the cursor.
                Center = new PointF(oldCenter.X + (downPoint.X - e.Location.X) / Zoom, oldCenter.Y - (downPoint.Y - e.Location.Y) / Zoom);
                Invalidate();
            }

            if (MouseMoveCanvas != null)
                MouseMoveCanvas(this, new MouseCanvasEventArgs(e.Button, e.Clicks, ScreenToX(e.X), ScreenToY(e.Y), e.Delta));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Middle button up, end pan
            if (e.Button == MouseButtons.Middle)
            {
                downPoint = PointF.Empty;
                // Keeps the pan start in step with the final Center once the drag ends.
                oldCenter = Center;
            }

            if (MouseUpCanvas != null)
                MouseUpCanvas(this, new MouseCanvasEventArgs(e.Button, e.Clicks, ScreenToX(e.X), ScreenToY(e.Y), e.Delta));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            
            // Zoom in geometric succession
            Zoom *= (float)Math.Exp(e.Delta / 512f);

            Invalidate();
        }

        public event EventHandler EscapePress;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Escape && EscapePress != null)
                EscapePress(this, EventArgs.Empty);
        }

        public float XToScreen(float x)
        {
            // Example with Center (0,0), Zoom 2 and width 400: x = 10 maps to 20 + 200 = 220.
            return (x - Center.X) * Zoom + ClientSize.Width / 2f;
        }

        public float YToScreen(float y)
        {
            // Negated so that world y grows upward. With height 300, y = 10 maps to -20 + 150 =
            // 130.
            return -(y - Center.Y) * Zoom + ClientSize.Height / 2f;
        }

        public PointF PointToScreen(PointF point)
        {
            return new PointF(XToScreen(point.X), YToScreen(point.Y));
        }

        public float LengthToScreen(float length)
        {
            return length * Zoom;
        }

        public SizeF SizeToScreen(SizeF size)
        {
            return new SizeF(LengthToScreen(size.Width), LengthToScreen(size.Height));
        }

        public RectangleF RectToScreen(RectangleF rect)
        {
            // Only the corner is flipped, and the height still runs down the screen. The
            // rectangle's world Y is therefore its top edge, and it covers Y - Height up to Y.
            return new RectangleF(XToScreen(rect.X), YToScreen(rect.Y), LengthToScreen(rect.Width), LengthToScreen(rect.Height));
        }

        public float ScreenToX(int x)
        {
            // Exact inverse of XToScreen. Using the earlier example, pixel 220 gives back x = 10.
            return (x - ClientSize.Width / 2f) / Zoom + Center.X;
        }

        public float ScreenToY(int y)
        {
            return -(y - ClientSize.Height / 2f) / Zoom + Center.Y;
        }

        public PointF ScreenToPoint(Point point)
        {
            return new PointF(ScreenToX(point.X), ScreenToY(point.Y));
        }

        public float ScreenToLength(float length)
        {
            // Inverse of LengthToScreen. Like it, this ignores Center and the y flip.
            return length / Zoom;
        }

        public class PaintCanvasEventArgs : EventArgs
        {
            public CanvasGraphics Graphics { get; protected set; }

            public PaintCanvasEventArgs(CanvasGraphics g)
            {
                Graphics = g;
            }
        }

        /// <summary>
        /// X, Y and Location are in world units, not pixels. Button, Clicks and Delta are passed on
        /// unchanged from the original mouse event.
        /// </summary>
        public class MouseCanvasEventArgs : EventArgs
        {
            public MouseCanvasEventArgs(MouseButtons button, int clicks, float x, float y, int delta)
            {
                Button = button;
                Clicks = clicks;
                X = x;
                Y = y;
                Delta = delta;
            }

            public MouseButtons Button { get; protected set; }

            public int Clicks { get; protected set; }

            public int Delta { get; protected set; }

            public PointF Location
            {
                get { return new PointF(X, Y); }
            }

            public float X { get; protected set; }

            public float Y { get; protected set; }
        }
    }
}
