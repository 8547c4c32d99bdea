/*
 * Turns mouse press, drag and release on a canvas into edits of one ShapeGraph vertex. MouseDown
 * hit-tests the vertices and stores the press point plus the chosen vertex's position and
 * rotation; MouseMove applies the drag as an offset from those stored values and repaints Canvas;
 * MouseUp clears them. While Graph is null all three return at once, and MouseMove needs Canvas
 * set once a vertex is selected.
 */
using System;
using System.Windows.Forms;
using ProceduralMass.UI;
using System.Drawing;
using ProceduralMass.Variation;
using ProceduralMass.Utility;
using ProceduralMass.Common;

namespace ProceduralMass.Editor
{
    public class CanvasGraphEditor
    {
        /// <summary>
        /// Press point and the selected vertex's pose at press time; each move is recomputed from
        /// these rather than added up step by step.
        /// </summary>
        private PointF downPoint;
        private ShapeVertex selectedVertex;
        private PointF oldPos;
        private float oldRot;
        private bool isDown;
        private bool isMoved;

        public ShapeGraph Graph { get; set; }
        public PaintCanvas Canvas { get; set; }

        public void MouseDown(PointF pt)
        {
            if (Graph == null)
                return;

            downPoint = pt;
            isDown = true;
            isMoved = false;

            float maxZ = float.MinValue;

            // get vertex under the point
            ShapeVertex vert = null;
            foreach (Graph<ShapeVertex, ShapeEdge>.GraphVertex vertex in Graph.Vertices)
            {
                float dx = vertex.Value.Position.X - pt.X, dy = vertex.Value.Position.Y - pt.Y;
                // A vertex is hit within half of GraphVertexSize of the point, compared squared:
                // size 10 gives radius 5, so dx 3, dy 4 (25 ≤ 25) still hits. With no Building the
                // last hit in iteration order wins.
                if (dx * dx + dy * dy <= Settings.GraphVertexSize * Settings.GraphVertexSize / 4f)
                {
                    if (Graph.Building == null || TestZ(vertex.Value, ref maxZ))
                        vert = vertex.Value;
                }
            }
            selectedVertex = vert;
            if (selectedVertex != null)
            {
                oldPos = selectedVertex.Position;
                oldRot = selectedVertex.Rotation;
            }
        }
        /// <summary>
        /// Returns true when the shape top (Z + Height) of the vertex or of any descendant beats
        /// maxZ, raising maxZ as it goes; the loop keeps going after a success so maxZ ends at the
        /// subtree's highest top. Because maxZ is shared across hit vertices, a later hit wins only
        /// if strictly higher: tops 5 then 5 keep the first.
        /// </summary>
        private bool TestZ(ShapeVertex vertex, ref float maxZ)
        {
            bool flag = false;
            if (vertex.Shape != null)
            {
                if (vertex.Shape.Z + vertex.Shape.Height > maxZ)
                {
                    maxZ = vertex.Shape.Z + vertex.Shape.Height;
                    flag = true;
                }
            }
            if(vertex.ChildVertices != null)
                foreach (var child in vertex.ChildVertices)
                    if (TestZ(child, ref maxZ))
                        flag = true;
            return flag;
        }
        public void MouseMove(PointF pt)
        {
            if (Graph == null)
                return;
            if (!isDown || selectedVertex == null)
                return;

            // judge whether the mouse has moved
            if (!isMoved)
            {
                // Once the screen-scaled press-to-cursor distance passes the threshold, isMoved
                // stays true until MouseUp, so small jitter after a click never shifts the vertex.
                float dis = Canvas.LengthToScreen((float)Math.Sqrt((pt.X - downPoint.X) * (pt.X - downPoint.X) + (pt.Y - downPoint.Y) * (pt.Y - downPoint.Y)));
                isMoved = dis > Settings.MouseThreshold;
            }
            if (!isMoved) // to prevent the unmove but change position
                return;

            if (Control.ModifierKeys == Keys.Alt)
            {
                // Only Alt alone rotates. Vertical drag, scaled by LengthToScreen, adds a fiftieth
                // per unit in radians, then wraps into (-π, π]: 3.0 plus 0.4 gives 3.4, wrapped to
                // about -2.88.
                float rot = oldRot + Canvas.LengthToScreen(pt.Y - downPoint.Y) / 50f;
                if (rot > Math.PI) rot -= 2 * (float)Math.PI;
                if (rot <= -Math.PI) rot += 2 * (float)Math.PI;
                selectedVertex.Rotation = rot;
            }
            else
                selectedVertex.Position = new PointF(oldPos.X + pt.X - downPoint.X, oldPos.Y + pt.Y - downPoint.Y);
            Canvas.Invalidate();
        }
        public void MouseUp()
        {
            if (Graph == null)
                return;
            if (!isDown || selectedVertex == null)
                return;

            downPoint = PointF.Empty;
            selectedVertex = null;
            oldPos = Point.Empty;
            oldRot = 0;
            isDown = false;
            isMoved = false;
        }
    }
}
