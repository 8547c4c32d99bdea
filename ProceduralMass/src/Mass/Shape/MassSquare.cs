/*
 * Models a square building mass as a unit square centred on the origin, whose four corners
 * TransformPoint maps into the plan; Size writes both scaling axes, so the sides stay equal. The
 * same corner tables feed the bounding box, the 2D fill and outline, the anchor points, the edge
 * lines and the 3D buffers, so each of these lists corners in the same order. Dragging takes two
 * steps: OnDragBegin stores a fixed reference corner for the chosen mode. OnDrag, OnDragSecondary
 * or OnDragTertiary then rebuilds Size, Rotation and position from the pointer and that stored
 * corner.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using SlimDX;
using ProceduralMass.UI;
using System.Drawing;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Utility;
using ProceduralMass.Editor;
using ProceduralMass.Mass.AbstractShape;

namespace ProceduralMass.Mass.Shape
{
    public class MassSquare : MassShape
    {
        /// <summary>
        /// Local corners in order 0 (-,-), 1 (+,-), 2 (+,+), 3 (-,+); adding 1 and masking with
        /// &amp; 3 steps to the next corner and wraps 3 back to 0.
        /// </summary>
        private static readonly float[] Xs = { -0.5f, 0.5f, 0.5f, -0.5f };
        private static readonly float[] Ys = { -0.5f, -0.5f, 0.5f, 0.5f };

        /// <summary>
        /// World position of the corner before the dragged one, kept fixed while an edge is
        /// dragged.
        /// </summary>
        private PointF ptn1;
        /// <summary>
        /// World position of the corner opposite the dragged one, kept fixed while a diagonal is
        /// dragged.
        /// </summary>
        private PointF pto;
        public MassSquare()
            : base(true)
        {
            // The abstract shape is refreshed from this square as soon as it is built.
            AbstractShape = new MassAbstractParallelogram();
            AbstractShape.UpdateShape(this);
        }

        protected internal override int FacadeNumber { get { return 4; } }

        /// <summary>
        /// Bounding box of the four transformed corners, so rotation widens it: side 2 turned 45
        /// degrees spans about 2.83 on each axis around the centre.
        /// </summary>
        public override void UpdateStatistic()
        {
            MassPoint[] mps = new MassPoint[4];
            for (int i = 0; i < 4; i++)
            {
                mps[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            XMin = Math.Min(Math.Min(mps[0].X, mps[1].X), Math.Min(mps[2].X, mps[3].X));
            XMax = Math.Max(Math.Max(mps[0].X, mps[1].X), Math.Max(mps[2].X, mps[3].X));
            YMin = Math.Min(Math.Min(mps[0].Y, mps[1].Y), Math.Min(mps[2].Y, mps[3].Y));
            YMax = Math.Max(Math.Max(mps[0].Y, mps[1].Y), Math.Max(mps[2].Y, mps[3].Y));
        }

        /// <summary>
        /// Writes four side facades, then four roof vertices in the fill colour, then one closed
        /// outline loop per floor level into dsVerticesPos, then two roof triangles; IndexNum
        /// counts the indices this call writes.
        /// </summary>
        public override void Create3DRendering(
            DataStream dsPos, DataStream dsNormal, DataStream dsCol,
            DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos)
        {
            // Byte offset before writing; each uint index takes 4 bytes, which is why the
            // difference is divided by 4 at the end.
            int beginIndex = (int)dsIndex.Position;
            // 4 building surfaces
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                CreateFacade(new Vector2(Xs[i], Ys[i]), new Vector2(Xs[j], Ys[j]),
                    dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }

            // outline
            for (int i = 0; i < 4; i++)
            {
                // Roof corners sit at the top of the normalized height, z = 1.
                dsPos.Write<Vector4>(GetVector4(Xs[i], Ys[i], 1.0f));

                dsNormal.Write<Vector3>(new Vector3(0.0f, 0.0f, -1.0f));

                // Colour channels are scaled from 0-255 to 0-1.
                dsCol.Write<Vector4>(new Vector4(
                    Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f));
            }

            // outline for each floor
            for (int j = 0; j <= Floors; j++)
            {
                // Floors + 1 levels from ground z = 0 to roof z = 1; with 4 floors they are 0,
                // 0.25, 0.5, 0.75 and 1.
                float z = 1f * j / Floors;
                for (int i = 0; i < 4; i++)
                {
                    dsVerticesPos.Write<Vector4>(GetVector4(Xs[i], Ys[i], z));
                }
                // last one
                dsVerticesPos.Write<Vector4>(GetVector4(Xs[0], Ys[0], z));
                // Each loop holds five vertices because corner 0 is repeated to close it.
                LineVerticesNum = 5;
            }

            // Two triangles, (0,1,2) and (0,2,3), over the four roof vertices counted from
            // currentIndex.
            dsIndex.WriteRange<uint>(new uint[] { currentIndex, currentIndex + 1, currentIndex + 2,
                                                  currentIndex, currentIndex + 2, currentIndex + 3 });
            currentIndex += 4;

            IndexNum = ((int)dsIndex.Position - beginIndex) / 4;
        }

        public override void Render2D(IGraphics g, Brush b)
        {
            PointF[] pts = new PointF[4];
            for (int i = 0; i < 4; i++)
            {
                pts[i] = (PointF)TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            g.FillPolygon(b, pts);
        }

        /// <summary>
        /// Draws the four transformed edges one by one instead of as a polygon.
        /// </summary>
        public override void Render2D(IGraphics g, Pen pen)
        {
            for (int i = 0; i < 4; i++)
            {
                int i2 = (i + 1) & 3;
                g.DrawLine(pen,
                    (PointF)TransformPoint(new MassPoint(Xs[i], Ys[i])),
                    (PointF)TransformPoint(new MassPoint(Xs[i2], Ys[i2])));
            }
        }

        public override float UIRadius
        {
            // Half the diagonal: side 2 gives a radius of about 1.41.
            get { return Size * (float)Math.Sqrt(2) / 2f; }
        }

        /// <summary>
        /// Entry i is local corner i, so drag anchor indices match the Xs and Ys order.
        /// </summary>
        public override MassPoint[] GetAncherPoints()
        {
            MassPoint[] mps = new MassPoint[4];
            for (int i = 0; i < 4; i++)
            {
                mps[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            return mps;
        }

        public override float Area
        {
            get { return Size * Size; }
        }

        // Properties
        [Browsable(false)]
        public override Vector2 Scaling { get { return base.Scaling; } set { base.Scaling = value; } }

        /// <summary>
        /// Side length, stored in both scaling components.
        /// </summary>
        [Category("Square")]
        [Lockable(true)]
        [Description("Length of side.")]
        public float Size
        {
            get { return _scaling.X; }
            set
            {
                // Values below the threshold, zero and negatives included, are raised to it before
                // rounding.
                if (value < Settings.NumericThreshold)
                {
                    value = Settings.NumericThreshold;
                }
                _scaling.X = _scaling.Y = NumericUtility.RoundValue(value);
                // Rebuilding the matrix makes TransformPoint use the new size.
                BuildMatrix();
            }
        }

        /// <summary>
        /// Only Size and Rotation are written here; LoadAttributes reads them back with defaults 1
        /// and 0.
        /// </summary>
        protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
        {
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Size", Size);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Rotation", Rotation);
        }

        protected override void LoadAttributes(XmlNode xmlNode)
        {
            // Goes through the Size setter, so the loaded value is clamped, rounded and the matrix
            // rebuilt.
            Size = XmlIO.GetAttributeFloat(xmlNode, "Size", 1.0f);
            Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0.0f);
        }

        /// <summary>
        /// Order 2 prepares edge dragging and order 3 prepares diagonal dragging; any other order
        /// stores no corner.
        /// </summary>
        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            base.OnDragBegin(ancherIdx, order);
            if (DragAncherIndex >= 0)
            {
                if (order == 2)
                {
                    // width first
                    int index = (DragAncherIndex + 3) & 3;
                    // (DragAncherIndex + 3) & 3 is the previous corner, e.g. corner 0 pairs with
                    // corner 3, so the two span one edge.
                    ptn1 = (PointF)TransformPoint(new MassPoint(Xs[index], Ys[index]));
                }
                else if (order == 3)
                {
                    // then height
                    // x = s1 * cos(r) * t1 - s2 * sin(r) * t2
                    // y = s1 * sin(r) * t1 + s2 * cos(r) * t2
                    int index = (DragAncherIndex + 2) & 3;
                    // (DragAncherIndex + 2) & 3 is the opposite corner: 0 with 2, and 1 with 3.
                    pto = (PointF)TransformPoint(new MassPoint(Xs[index], Ys[index]));
                }
            }
        }

        public override void OnDrag(PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
            // The lock direction argument is ignored and All is passed on.
            base.OnDrag(pt, CanvasLockDirection.All);
            if (DragAncherIndex >= 0)
            {
                // w and h form the full diagonal, twice the centre-to-pointer offset, and the side
                // is the diagonal over sqrt 2. A pointer at (3, 4) from the centre gives diagonal
                // 10 and Size about 7.07, with Rotation and centre unchanged.
                float w = (pt.X - X) * 2;
                float h = (pt.Y - Y) * 2;
                Size = (float)Math.Sqrt((w * w + h * h) / 2);
            }
        }

        /// <summary>
        /// Keeps ptn1 fixed and makes the segment from it to the pointer one side. Size is its
        /// length, Rotation turns the matching local edge onto it, and the centre moves half a side
        /// inward from the edge midpoint.
        /// </summary>
        public override void OnDragSecondary(PointF pt)
        {
            if (DragAncherIndex >= 0)
            {
                float w = pt.X - ptn1.X;
                float h = pt.Y - ptn1.Y;
                Size = (float)Math.Sqrt((w * w + h * h));

                PointF center = new PointF((pt.X + ptn1.X) / 2, (pt.Y + ptn1.Y) / 2);
                switch (DragAncherIndex)
                {
                    // For corner 0 the fixed corner is 3, so the edge runs along local -y and
                    // Rotation comes from atan2(w, -h).
                    case 0:
                        Rotation = (float)Math.Atan2(w, -h);
                        X = center.X + (float)Math.Cos(Rotation) * Size / 2;
                        Y = center.Y + (float)Math.Sin(Rotation) * Size / 2;
                        break;
                    // For corner 1 the edge runs from corner 0 along local +x, so Rotation =
                    // atan2(h, w) and the centre lies half a side along local +y. With ptn1 at (0,
                    // 0) and the pointer at (2, 0): Size 2, Rotation 0, centre (1, 1).
                    case 1:
                        Rotation = (float)Math.Atan2(h, w);
                        X = center.X - (float)Math.Sin(Rotation) * Size / 2;
                        Y = center.Y + (float)Math.Cos(Rotation) * Size / 2;
                        break;
                    case 2:
                        Rotation = (float)Math.Atan2(-w, h);
                        X = center.X - (float)Math.Cos(Rotation) * Size / 2;
                        Y = center.Y - (float)Math.Sin(Rotation) * Size / 2;
                        break;
                    case 3:
                        Rotation = (float)Math.Atan2(-h, -w);
                        X = center.X + (float)Math.Sin(Rotation) * Size / 2;
                        Y = center.Y - (float)Math.Cos(Rotation) * Size / 2;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps the opposite corner pto fixed, takes Size as the pointer distance over sqrt 2, and
        /// leaves Rotation unchanged.
        /// </summary>
        public override void OnDragTertiary(PointF pt)
        {
            if (DragAncherIndex >= 0)
            {
                float w = pt.X - pto.X;
                float h = pt.Y - pto.Y;
                Size = (float)Math.Sqrt((w * w + h * h) / 2);

                // The signs of the pointer offset along the local x and y axes choose the quadrant
                // around pto that the square fills.
                int w1 = ((Math.Cos(Rotation) * w + Math.Sin(Rotation) * h) >= 0) ? 1 : -1;
                int h1 = ((-Math.Sin(Rotation) * w + Math.Cos(Rotation) * h) >= 0) ? 1 : -1;
                // Centre = pto plus half a side along each rotated axis with those signs. Rotation
                // 0, pto (0, 0) and pointer (4, 2) give Size about 3.16 and centre about (1.58,
                // 1.58).
                X = pto.X + (float)(Math.Cos(Rotation) * Size * w1 / 2 - Math.Sin(Rotation) * Size * h1 / 2);
                Y = pto.Y + (float)(Math.Sin(Rotation) * Size * w1 / 2 + Math.Cos(Rotation) * Size * h1 / 2);
            }

        }

        /// <summary>
        /// World-space edges in corner order; the last one closes from corner 3 back to 0.
        /// </summary>
        public override List<MassLine> GetLines()
        {
            List<MassLine> lines = new List<MassLine>();
            for (int i = 0; i < 4; i++)
            {
                int i2 = (i + 1) & 3;
                lines.Add(new MassLine(TransformPoint(new MassPoint(Xs[i], Ys[i])),
                    TransformPoint(new MassPoint(Xs[i2], Ys[i2]))));
            }
            return lines;
        }

        public override void CloneAttributes(MassShape shape)
        {
            // Only Size and Rotation are copied, and the cast expects shape to be a MassSquare.
            MassSquare square = shape as MassSquare;
            square.Size = Size;
            square.Rotation = Rotation;
        }
    }
}
