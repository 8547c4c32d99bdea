// Stand-in for the D3DViewer control (a Direct3D 10 renderer, not rebuilt). It draws nothing of the
// scene: each paint raises Render with an inert device so the caller's render code runs, and
// ScreenCapture saves an image of the control as it shows.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct3D10;

namespace D3DViewer
{
    public class D3DViewer : UserControl
    {
        public class D3DViewerEventArgs : EventArgs
        {
            public D3DViewerEventArgs(Device device)
            {
                Device = device;
                InLayout = new InputLayout();
                InLayoutLine = new InputLayout();
                Pass = new EffectPass();
                PassLine = new EffectPass();
            }

            public Device Device { get; private set; }
            public InputLayout InLayout { get; private set; }
            public InputLayout InLayoutLine { get; private set; }
            public EffectPass Pass { get; private set; }
            public EffectPass PassLine { get; private set; }

            public void SetMatrixParam(Matrix world)
            {
            }
        }

        public class ViewerCamera
        {
            public float DefaultRadius { get; set; }
            public float Radius { get; private set; }

            public void Reset()
            {
                Radius = DefaultRadius;
            }
        }

        public D3DViewer()
        {
            Device = new Device();
            Camera = new ViewerCamera();
            BackColor = Color.Black;
        }

        public Device Device { get; private set; }
        public ViewerCamera Camera { get; private set; }

        public event EventHandler<D3DViewerEventArgs> Render;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Render != null)
            {
                Render(this, new D3DViewerEventArgs(Device));
            }
        }

        public void ScreenCapture(string fileName)
        {
            using (Bitmap bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                bmp.Save(fileName, ImageFormat.Png);
            }
        }
    }
}
