/*
 * Models a parallelogram footprint for a mass. Its four corners live in a local unit square whose
 * x coordinates are skewed by Offset relative to Base, and TransformPoint maps every output into
 * canvas coordinates. Base and Altitude are stored in the shared _scaling vector, while Offset
 * only shears the local corners. Side and Angle are derived values that write back through
 * Altitude and Offset. Dragging is a two-step protocol: OnDragBegin records the old Base and
 * Offset and a fixed corner, then OnDrag, OnDragSecondary or OnDragTertiary rebuild size, rotation
 * and position from the pointer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using SlimDX;

namespace ProceduralMass.Mass.Shape
{
    public class MassParallelogram:MassShape
    {
        /// <summary>
        /// Local corners in order 0 to 3: corners 0 and 1 lie at y = -0.5 and corners 2 and 3 at y
        /// = +0.5, so edges 0-1 and 2-3 are the two bases. The values start as an unskewed unit
        /// square; the Base and Offset setters rewrite Xs, and Ys never change.
        /// </summary>
        private float[] Xs = new float[4] { -0.5f, 0.5f, 0.5f, -0.5f };
        private float[] Ys = new float[4] { -0.5f, -0.5f, 0.5f, 0.5f };
        /// <summary>
        /// Horizontal shift of edge 2-3 relative to edge 0-1, in the same units as Base; it may be
        /// negative.
        /// </summary>
        private float _offset;
        /// <summary>
        /// oldOffset and oldBase are recorded in OnDragBegin so that drags split a new Base+Offset
        /// length in the ratio the shape had when the drag started.
        /// </summary>
        private float oldOffset;
        private float oldBase;
        /// <summary>
        /// Fixed corners for the drag in progress: ptn1 is the corner before the dragged one and is
        /// the pivot for OnDragSecondary; pto is the opposite corner and is held still by
        /// OnDragTertiary.
        /// </summary>
        private PointF ptn1, pto;

        public MassParallelogram():base(true)
        {
            AbstractShape = new MassAbstractParallelogram();
            AbstractShape.UpdateShape(this);
        }

        protected internal override int FacadeNumber
        {
            get { return 4; }
        }

        /// <summary>
        /// Computes the axis-aligned bounding box of the four transformed corners. With rotation
        /// and skew any corner can be the extreme one, so all four are compared on each axis.
        /// </summary>
        public override void UpdateStatistic()
        {
            MassPoint[] vec = new MassPoint[4];
            for (int i = 0; i < 4; i++)
            {
                vec[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            XMin = Math.Min(Math.Min(vec[0].X, vec[1].X), Math.Min(vec[2].X, vec[3].X));
            XMax = Math.Max(Math.Max(vec[0].X, vec[1].X), Math.Max(vec[2].X, vec[3].X));
            YMin = Math.Min(Math.Min(vec[0].Y, vec[1].Y), Math.Min(vec[2].Y, vec[3].Y));
            YMax = Math.Max(Math.Max(vec[0].Y, vec[1].Y), Math.Max(vec[2].Y, vec[3].Y));
        }

        /// <summary>
        /// Writes the side walls first, then the cap, then the outline vertices. currentIndex is
        /// kept pointing past every vertex written so that the next shape's indices continue from
        /// it.
        /// </summary>
        public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol, DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos)
        {
            // Byte position before writing; it is used at the end to count how many indices this
            // shape added.
            int idxPos = (int)dsIndex.Position;
            int i, j;
            for (i = 0; i < 4; i++)
            {
                // j wraps to 0 after corner 3, so the fourth facade closes the loop from corner 3
                // back to corner 0.
                j = (i + 1) % 4;
                CreateFacade(new Vector2(Xs[i], Ys[i]),
                    new Vector2(Xs[j], Ys[j]),
                    dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }

            // The cap is four vertices at height 1.0 with a fixed (0,0,-1) normal and the shape
            // colour scaled from 0-255 to 0-1; for example R = 255 gives 1.0.
            for (i = 0; i < 4; i++)
            {
                dsPos.Write(GetVector4(Xs[i], Ys[i], 1.0f));
                dsNormal.Write(new Vector3(0f, 0f, -1f));
                dsCol.Write(new Vector4((float)Color.R / 255f, (float)Color.G / 255f, (float)Color.B / 255f, (float)Color.A / 255f));
            }

            // Writes one closed ring per floor level from 0 to Floors inclusive. Floors = 3 writes
            // 4 rings at h = 0, 1/3, 2/3 and 1, each with 5 vertices because corner 0 is repeated
            // to close the ring.
            for (i = 0; i <= Floors; i++)
            {
                float h = 1.0f / Floors * i;
                for (j = 0; j < 4; j++)
                {
                    dsVerticesPos.Write<Vector4>(GetVector4(Xs[j], Ys[j], h));
                }

                dsVerticesPos.Write<Vector4>(GetVector4(Xs[0], Ys[0], h));
                LineVerticesNum = 5;
            }

            // Two triangles, (0,1,2) and (0,2,3), cover the cap. currentIndex already points at
            // the first cap vertex because the facades advanced it.
            dsIndex.WriteRange(new uint[6] { currentIndex, currentIndex + 1, currentIndex + 2,
                    currentIndex, currentIndex + 2, currentIndex + 3 });
            currentIndex += 4;
            // Indices are 4-byte uints, so dividing the bytes written by 4 gives the number of
            // indices this shape added.
            IndexNum = ((int)dsIndex.Position - idxPos) / 4;
        }

        public override void Render2D(IGraphics g, Brush b)
        {
            PointF[] vec = new PointF[4];
            for (int i = 0; i < 4; i++)
            {
                vec[i] = (PointF)TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            g.FillPolygon(b, vec);
        }

        public override void Render2D(IGraphics g, Pen pen)
        {
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) % 4;
                g.DrawLine(pen, (PointF)TransformPoint(new MassPoint(Xs[i], Ys[i])), (PointF)TransformPoint(new MassPoint(Xs[j], Ys[j])));
            }
        }

        /// <summary>
        /// Returns the distance from the centre to the farthest corner: half of Altitude
        /// vertically, and half of Base plus half of the absolute Offset horizontally. For example,
        /// Base 2, Altitude 2 and Offset 1 give width 1.5, height 1 and a radius of about 1.80.
        /// </summary>
        public override float UIRadius
        {
            get
            {
                float height = _scaling.Y / 2.0f;
                float width = _scaling.X / 2.0f + Math.Abs(_offset / 2.0f);

                return (float)Math.Sqrt(width * width + height * height);
            }
        }

        /// <summary>
        /// Anchor i is corner i after the transform; the drag switches below treat DragAncherIndex
        /// as this corner index.
        /// </summary>
        public override MassPoint[] GetAncherPoints()
        {
            MassPoint[] points = new MassPoint[4];

            for (int i = 0; i < 4; i++)
            {
                points[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }

            return points;
        }

        /// <summary>
        /// Hidden from the property grid because Base and Altitude expose the same two components
        /// with their own rules.
        /// </summary>
        [Browsable(false)]
        public override Vector2 Scaling
        {
            get
            {
                return base.Scaling;
            }
            set
            {
                base.Scaling = value;
            }
        }

        [Category("Parallelogram")]
        [Lockable(true)]
        [Description("Length of one side. If rotation is 0, it is the side along horizontal direction.")]
        public float Base
        {
            get
            {
                return _scaling.X;
            }
            set
            {
                // Clamped to Settings.NumericThreshold so that Base stays positive; the Offset /
                // Base divisions below rely on that.
                if (value < Settings.NumericThreshold)
                {
                    value = Settings.NumericThreshold;
                }
                _scaling.X = NumericUtility.RoundValue(value);

                // The local skew is Offset / Base, so Xs must be recomputed. For example, Base 2
                // and Offset 1 give -0.75, 0.25, 0.75, -0.25; scaled by 2 these become -1.5, 0.5,
                // 1.5, -0.5, which puts edge 2-3 one unit right of edge 0-1.
                Xs[0] = -0.5f - Offset / Base / 2.0f;
                Xs[1] = 0.5f - Offset / Base / 2.0f;
                Xs[2] = 0.5f + Offset / Base / 2.0f;
                Xs[3] = -0.5f + Offset / Base / 2.0f;

                BuildMatrix();
            }
        }
        [Category("Parallelogram")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("The distance between 2 bases.")]
        public float Altitude
        {
            get
            {
                return _scaling.Y;
            }
            set
            {
                if (value < Settings.NumericThreshold)
                {
                    value = Settings.NumericThreshold;
                }
                // Only the y scale changes here; Ys stay at ±0.5, so the corners need no update.
                _scaling.Y = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        [Category("Parallelogram")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("If rotation is 0, this value is the relative horizontal position of top base to bottom base.")]
        public float Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                // No minimum is applied: zero gives a rectangle and a negative value skews the
                // other way.
                _offset = NumericUtility.RoundValue(value);
                Xs[0] = -0.5f - Offset / Base / 2.0f;
                Xs[1] = 0.5f - Offset / Base / 2.0f;
                Xs[2] = 0.5f + Offset / Base / 2.0f;
                Xs[3] = -0.5f + Offset / Base / 2.0f;

                // Offset is stored only in Xs and not in _scaling, so this setter recomputes the
                // corners and raises OnMassChanged instead of calling BuildMatrix.
                OnMassChanged();
            }
        }

        [Lockable(true)]
        [Category("Parallelogram")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("The length of the side other than base side. If you change this value, angle will be kept while altitude will be changed.")]
        public float Side
        {
            get
            {
                // Returns the length of the slanted edge as the hypotenuse of Altitude and Offset;
                // for example, Altitude 3 and Offset 4 give 5.
                return (float)Math.Sqrt(Altitude * Altitude + Offset * Offset);
            }
            set
            {
                if (value < Settings.NumericThreshold)
                {
                    value = Settings.NumericThreshold;
                }
                // Altitude and Offset are scaled by the same factor, so Angle is unchanged.
                // Setting Side to 10 on the 3-4-5 example gives Altitude 6 and Offset 8.
                float factor = value / Side;
                Altitude *= factor;
                Offset *= factor;
            }
        }

        [Category("Parallelogram")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [TypeConverter(typeof(DegreeConverter))]
        [Description("If rotation is 0, it is the bottom left angle. If you change this value, altitude will be kept while offset will be changed")]
        public float Angle
        {
            get
            {
                // Returns the angle in radians between edge 0-1 and edge 0-3, whose local
                // direction is (Offset, Altitude). Offset 0 gives pi/2, and a positive Offset
                // gives less than pi/2.
                return (float)Math.Atan2(Altitude, Offset);
            }
            set
            {
                // Clamped to the open range (0, pi) by the angle threshold. Altitude is kept and
                // Offset follows; for example, Altitude 2 at pi/4 gives Offset 2.
                if (value < Settings.NumericAngleThreshold)
                {
                    value = Settings.NumericAngleThreshold;
                }
                else if (value >= Math.PI)
                {
                    value = (float)Math.PI - Settings.NumericAngleThreshold;
                }

                Offset = Altitude / (float)Math.Tan(value);
            }
        }

        protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
        {
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Base", Base);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Altitude", Altitude);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Offset", Offset);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Rotation", Rotation);
        }

        protected override void LoadAttributes(XmlNode xmlNode)
        {
            // Offset is loaded after Base so that its setter rebuilds Xs with the loaded Base.
            // Missing attributes fall back to an unskewed, unrotated unit square.
            Base = XmlIO.GetAttributeFloat(xmlNode, "Base", 1.0f);
            Altitude = XmlIO.GetAttributeFloat(xmlNode, "Altitude", 1.0f);
            Offset = XmlIO.GetAttributeFloat(xmlNode, "Offset", 0.0f);
            Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0.0f);
        }

        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            // The base call sets DragAncherIndex; a negative value means no corner was hit, so
            // nothing is recorded.
            base.OnDragBegin(ancherIdx, order);
            if (DragAncherIndex < 0)
            {
                return;
            }

            oldOffset = Offset;
            oldBase = Base;

            if (order == 2)
            {
                // (i + 3) % 4 is the previous corner; for example, dragging corner 0 pivots around
                // corner 3.
                int index = (DragAncherIndex + 3) % 4;
                ptn1 = (PointF)TransformPoint(new MassPoint(Xs[index], Ys[index]));
            }
            else if (order == 3)
            {
                // (i + 2) % 4 is the diagonally opposite corner; for example, corner 1 pairs with
                // corner 3.
                int index = (DragAncherIndex + 2) % 4;
                pto = (PointF)TransformPoint(new MassPoint(Xs[index], Ys[index]));
            }
        }

        public override void OnDrag(PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
            base.OnDrag(pt);

            // Pointer offset from the centre (X, Y). Primary drags resize symmetrically about the
            // centre, so local lengths are doubled.
            float offsetDX = pt.X - X;
            float offsetDY = pt.Y - Y;

            if (lockDir != CanvasLockDirection.HorizontalLocal)
            {
                // Rotating (dx, dy) by -Rotation gives local y = -dx sin R + dy cos R and local x
                // = dx cos R + dy sin R. Altitude becomes twice |local y| unless the
                // horizontal-local lock is set.
                Altitude = (float)(Math.Abs(-(double)offsetDX * Math.Sin(Rotation) + (double)offsetDY * Math.Cos(Rotation)) * 2.0);
            }

            if (lockDir != CanvasLockDirection.VerticalLocal)
            {
                switch (DragAncherIndex)
                {
                    // Corners 0 and 2 sit (Base + Offset) / 2 from the centre along local x, so
                    // twice local x is split in the oldOffset:oldBase ratio. For example, oldBase
                    // 2, oldOffset 1 and local x 3 give Base = 6 / 1.5 = 4 and Offset = 6 / 3 = 2.
                    case 0:
                        Base = (float)Math.Abs(((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2.0 / (1f + oldOffset / oldBase));
                        Offset = -(float)((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2f / (1f + oldBase / oldOffset);
                        break;
                    // Corner 1 is at local x (Base - Offset) / 2, so Offset = Base - 2x; corner 3
                    // is at (Offset - Base) / 2, so Offset = 2x + Base. Base keeps oldBase in both
                    // cases.
                    case 1:
                        Offset = -(float)((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2f + oldBase;
                        break;
                    case 2:
                        Base = (float)Math.Abs(((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2.0 / (1f + oldOffset / oldBase));
                        Offset = (float)((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2f / (1f + oldBase / oldOffset);
                        break;
                    case 3:
                        Offset = (float)((double)offsetDX * Math.Cos(Rotation) + (double)offsetDY * Math.Sin(Rotation)) * 2f + oldBase;
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the shape so that pivot ptn1 stays put and the dragged corner follows pt. The
        /// pivot-to-pointer vector sets rotation and one edge length, and then the centre is placed
        /// using the new size.
        /// </summary>
        public override void OnDragSecondary(PointF pt)
        {
            float dx = pt.X - ptn1.X;
            float dy = pt.Y - ptn1.Y;
            float side = (float)Math.Sqrt(dx * dx + dy * dy);
            PointF center = new PointF((pt.X + ptn1.X) / 2, (pt.Y + ptn1.Y) / 2);
            float delta;
            switch (DragAncherIndex)
            {
                case 0:
                    // The vector from corner 0 to corner 3 is (-dx, -dy) and points along local
                    // (Offset, Altitude), so subtracting Angle leaves the rotation. A result at or
                    // below -pi is raised by 2 pi.
                    delta = (float)Math.Atan2(-dy, -dx) - Angle;
                    if (delta <= -Math.PI)
                    {
                        delta += (float)(2 * Math.PI);
                    }
                    Rotation = delta;
                    Side = side;
                    // Corner 0 sits at local (-(Base + Offset) / 2, -Altitude / 2), so the centre
                    // is pt minus that vector rotated. This runs after Side so it uses the
                    // rescaled Altitude and Offset.
                    X = pt.X + (float)Math.Cos(Rotation) * (Base + Offset) / 2 - (float)Math.Sin(Rotation) * Altitude / 2;
                    Y = pt.Y + (float)Math.Sin(Rotation) * (Base + Offset) / 2 + (float)Math.Cos(Rotation) * Altitude / 2;
                    break;
                case 1:
                    // Dragging corner 1 makes the dragged edge base 0-1: its direction is the
                    // rotation and its length is Base. Its midpoint is local (-Offset / 2,
                    // -Altitude / 2).
                    Rotation = (float)Math.Atan2(dy, dx);
                    Base = side;
                    X = center.X + (float)Math.Cos(Rotation) * Offset / 2 - (float)Math.Sin(Rotation) * Altitude / 2;
                    Y = center.Y + (float)Math.Sin(Rotation) * Offset / 2 + (float)Math.Cos(Rotation) * Altitude / 2;
                    break;
                case 2:
                    delta = (float)Math.Atan2(dy, dx) - Angle;
                    if (delta <= -Math.PI)
                    {
                        delta += (float)(2 * Math.PI);
                    }
                    Rotation = delta;
                    Side = side;
                    // Corner 2 sits at local ((Base + Offset) / 2, Altitude / 2), so that rotated
                    // vector is subtracted from pt.
                    X = pt.X - (float)Math.Cos(Rotation) * (Base + Offset) / 2 + (float)Math.Sin(Rotation) * Altitude / 2;
                    Y = pt.Y - (float)Math.Sin(Rotation) * (Base + Offset) / 2 - (float)Math.Cos(Rotation) * Altitude / 2;
                    break;
                case 3:
                    // Edge 2-3 runs along local -x, so the reversed vector gives the rotation; its
                    // midpoint is local (Offset / 2, Altitude / 2).
                    Rotation = (float)Math.Atan2(-dy, -dx);
                    Base = side;
                    X = center.X - (float)Math.Cos(Rotation) * Offset / 2 + (float)Math.Sin(Rotation) * Altitude / 2;
                    Y = center.Y - (float)Math.Sin(Rotation) * Offset / 2 - (float)Math.Cos(Rotation) * Altitude / 2;
                    break;
            }
        }

        /// <summary>
        /// Moves the dragged corner while the opposite corner pto stays fixed. Because (dx, dy)
        /// spans the whole diagonal, lengths are not doubled as they are in OnDrag.
        /// </summary>
        public override void OnDragTertiary(PointF pt)
        {
            float dx = pt.X - pto.X;
            float dy = pt.Y - pto.Y;
            Altitude = (float)(Math.Abs(-(double)dx * Math.Sin(Rotation) + (double)dy * Math.Cos(Rotation)));
            // Uses the same split as OnDrag: along the diagonal, local x is Base + Offset for
            // corners 0 and 2, and Base - Offset or Offset - Base for corners 1 and 3.
            switch (DragAncherIndex)
            {
                case 0:
                    Base = (float)Math.Abs(((double)dx * Math.Cos(Rotation) + (double)dy * Math.Sin(Rotation)) / (1f + oldOffset / oldBase));
                    Offset = -(float)((double)dx * Math.Cos(Rotation) + (double)dy * Math.Sin(Rotation)) / (1f + oldBase / oldOffset);
                    break;
                case 1:
                    Offset = -(float)((double)dx * Math.Cos((double)Rotation) + (double)dy * Math.Sin((double)Rotation)) + oldBase;
                    break;
                case 2:
                    Base = (float)Math.Abs(((double)dx * Math.Cos((double)Rotation) + (double)dy * Math.Sin((double)Rotation)) / (1f + oldOffset / oldBase));
                    Offset = (float)((double)dx * Math.Cos((double)Rotation) + (double)dy * Math.Sin((double)Rotation)) / (1f + oldBase / oldOffset);
                    break;
                case 3:
                    Offset = (float)((double)dx * Math.Cos((double)Rotation) + (double)dy * Math.Sin((double)Rotation)) + oldBase;
                    break;
            }
            // The centre is the midpoint of the diagonal between the two corners.
            X = (pt.X + pto.X) / 2;
            Y = (pt.Y + pto.Y) / 2;
        }

        /// <summary>
        /// Returns the edges in corner order, with the last one closing from corner 3 back to
        /// corner 0.
        /// </summary>
        public override List<MassLine> GetLines()
        {
            List<MassLine> list = new List<MassLine>();

            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) % 4;
                list.Add(new MassLine(TransformPoint(new MassPoint(Xs[i], Ys[i])),
                    TransformPoint(new MassPoint(Xs[j], Ys[j]))));
            }

            return list;
        }

        public override float Area
        {
            get
            {
                // Offset does not change the area; for example, Base 2 and Altitude 3 give 6 for
                // any skew.
                return Base * Altitude;
            }
        }

        /// <summary>
        /// Copies the same four values that SaveAttributes writes, with Offset set after Base so
        /// the target's corners use the new Base.
        /// </summary>
        public override void CloneAttributes(MassShape shape)
        {
            MassParallelogram parallelogram = shape as MassParallelogram;
            parallelogram.Base = Base;
            parallelogram.Altitude = Altitude;
            parallelogram.Offset = Offset;
            parallelogram.Rotation = Rotation;
        }
    }
}
