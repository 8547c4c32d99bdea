/*
 * Models a rectangle as a unit square centred on the origin, with corners held in the Xs and Ys
 * tables. The square is scaled by Size1 and Size2 and placed through TransformPoint. Every
 * geometric query (bounding box, outlines, anchors, lines, 2D drawing) walks the same four corners
 * in the same order, with edges running from corner i to corner (i + 1) & 3. Dragging is two-step:
 * OnDragBegin records a reference corner for the chosen drag order, then OnDrag, OnDragSecondary
 * or OnDragTertiary recompute sizes, rotation and centre from the pointer and that corner.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using ProceduralMass.Mass.AbstractShape;

namespace ProceduralMass.Mass.Shape
{
    public class MassRectangle : MassShape
    {
        /// <summary>
        /// The corners are listed in the order (-0.5,-0.5), (0.5,-0.5), (0.5,0.5), (-0.5,0.5). The
        /// same index serves as the anchor index in the drag handlers.
        /// </summary>
        private static readonly float[] Xs = new float[] { -0.5f, 0.5f, 0.5f, -0.5f };
        private static readonly float[] Ys = new float[] { -0.5f, -0.5f, 0.5f, 0.5f };

        #region Initialization

        public MassRectangle()
            : base(true)
        {
            AbstractShape = new MassAbstractParallelogram();//The shape always has 4 vertices.
            AbstractShape.UpdateShape(this);
        }

        #endregion

        #region Overrides

        protected internal override int FacadeNumber
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Update the boundary box and centroids.
        /// </summary>
        public override void UpdateStatistic()
        {
            MassPoint[] pts = new MassPoint[4];

            for (int i = 0; i < 4; i++)
            {
                pts[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }

            XMin = Math.Min(Math.Min(pts[0].X, pts[1].X), Math.Min(pts[2].X, pts[3].X));
            XMax = Math.Max(Math.Max(pts[0].X, pts[1].X), Math.Max(pts[2].X, pts[3].X));

            YMin = Math.Min(Math.Min(pts[0].Y, pts[1].Y), Math.Min(pts[2].Y, pts[3].Y));
            YMax = Math.Max(Math.Max(pts[0].Y, pts[1].Y), Math.Max(pts[2].Y, pts[3].Y));
        }

        public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol, 
            DataStream dsIndex, ref uint currentIndex,  DataStream dsVerticesPos)
        {
            int BeginPosition = (int)dsIndex.Position;

            //Facades
            for (int i = 0; i < 4; i++)//4
            {
                // The & 3 wraps corner 3 back to corner 0, so the four facades close the loop 0-1,
                // 1-2, 2-3, 3-0.
                int j = (i + 1) & 3;
                CreateFacade(new SlimDX.Vector2(Xs[i], Ys[i]), new Vector2(Xs[j], Ys[j]), dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }

            // Top face: four vertices at height 1 with normal (0, 0, -1), and the shape colour
            // scaled from 0-255 bytes to 0-1 floats.
            for (int i = 0; i < 4; i++)
            {
                dsPos.Write(GetVector4(Xs[i], Ys[i], 1));
                dsNormal.Write(new SlimDX.Vector3(0, 0, -1));
                dsCol.Write(new SlimDX.Vector4(Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f));
            }

            // Writes one closed outline per floor level, from 0 to Floors inclusive. With Floors =
            // 3 the heights are 0, 1/3, 2/3 and 1, giving four outlines.
            for (int level = 0; level <= Floors; level++)
            {
                float z = 1f * level / Floors;
                for (int i = 0; i < 4; i++)
                {
                    dsVerticesPos.Write(GetVector4(Xs[i], Ys[i], z));
                }
                // Repeating corner 0 closes the loop, so each outline has five vertices, the count
                // stored in LineVerticesNum.
                dsVerticesPos.Write(GetVector4(Xs[0], Ys[0], z));
                LineVerticesNum = 5;
            }


            // At this point currentIndex reflects any advance made through ref by the CreateFacade
            // calls, so triangles (0, 1, 2) and (0, 2, 3) address the four top-face vertices
            // written just above.
            dsIndex.WriteRange(new uint[]{
                currentIndex + 0,
                currentIndex + 1,
                currentIndex + 2,
                currentIndex + 0,
                currentIndex + 2,
                currentIndex + 3
            });

            currentIndex += 4;

            // Indices are written as uint, four bytes each, so the byte distance divided by 4 is
            // the number of indices this call added, facades included.
            IndexNum = ((int)dsIndex.Position - BeginPosition) / 4;
        }

        /// <summary>
        /// Render again on visible shape objects when node view updates.
        /// </summary>
        /// <param name="g">Graphic device</param>
        /// <param name="b">Brush used to fill the inner area.</param>
        public override void Render2D(IGraphics g, Brush b)
        {
            PointF[] pts = new PointF[4];

            for (int i = 0; i < 4; i++)
            {
                pts[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }

            g.FillPolygon(b, pts);
        }

        public override void Render2D(IGraphics g, Pen pen)
        {
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                g.DrawLine(pen,
                    TransformPoint(new MassPoint(Xs[i], Ys[i])),
                    TransformPoint(new MassPoint(Xs[j], Ys[j])));
            }
        }

        public override float UIRadius
        {
            get
            {
                // Half the diagonal, which is the radius of the circle through the corners. Size1
                // = 3 and Size2 = 4 give 2.5.
                return (float)Math.Sqrt(Size1 * Size1 + Size2 * Size2) / 2;
            }
        }

        public override MassPoint[] GetAncherPoints()
        {
            MassPoint[] pts = new MassPoint[4];

            for (int i = 0; i < 4; i++)
            {
                pts[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }

            return pts;
        }

        /// <summary>
        /// Hidden from the property grid.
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

        [Lockable(true)]
        [Category("Rectangle")]
        [Description("Length of one side. If rotation is 0, it is the side along horizontal direction.")]
        public float Size1
        {
            get
            {
                return _scaling.X;
            }
            set
            {
                // A size below NumericThreshold is raised to it before rounding. BuildMatrix runs
                // after the field changes so the transform follows the new size.
                if (value < Settings.NumericThreshold)
                    value = Settings.NumericThreshold;

                _scaling.X = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        [Lockable(true)]
        [Category("Rectangle")]
        [Description("Length of another side. If rotation is 0, it is the side along vertical direction.")]
        public float Size2
        {
            get
            {
                return _scaling.Y;
            }
            set
            {
                if (value < Settings.NumericThreshold)
                    value = Settings.NumericThreshold;

                _scaling.Y = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        #endregion

        #region Serializations

        protected override void SaveAttributes(System.Xml.XmlNode xmlNode, System.Xml.XmlDocument xmlDoc)
        {
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Size1", Size1);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Size2", Size2);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Rotation", Rotation);
        }

        protected override void LoadAttributes(System.Xml.XmlNode xmlNode)
        {
            // Loading goes through the setters, so missing attributes give a 1 by 1 square with no
            // rotation, and stored sizes are clamped and rounded again.
            Size1 = XmlIO.GetAttributeFloat(xmlNode, "Size1", 1);
            Size2 = XmlIO.GetAttributeFloat(xmlNode, "Size2", 1);
            Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0);
        }

        #endregion

        #region Drag Handle
        PointF ptn1, pto;

        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            base.OnDragBegin(ancherIdx, order);

            if (DragAncherIndex < 0)
                return;
            
            if (order == 2)
            {
                // (index + 3) & 3 is the previous corner: dragging corner 0 stores corner 3, and
                // dragging corner 2 stores corner 1.
                int i = (DragAncherIndex + 3) & 3;
                ptn1 = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
            else if (order == 3)
            {
                // (index + 2) & 3 is the diagonal corner: 0 pairs with 2, and 1 pairs with 3.
                int i = (DragAncherIndex + 2) & 3;
                pto = TransformPoint(new MassPoint(Xs[i], Ys[i]));
            }
        }

        public override void OnDrag(System.Drawing.PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
            base.OnDrag(pt);
            if (DragAncherIndex < 0)
                return;

            // The dragged corner is mirrored about the centre, so the full span is twice its
            // offset, projected onto the rotated axes. With Rotation 0, centre (0, 0) and pointer
            // (2, 1.5), this gives Size1 = 4 and Size2 = 3.
            float dx = (pt.X - X) * 2;
            float dy = (pt.Y - Y) * 2;

            // VerticalLocal keeps Size1 and HorizontalLocal keeps Size2; any other lock value
            // changes both.
            if (lockDir != CanvasLockDirection.VerticalLocal)
                Size1 = (float)Math.Abs(dx * Math.Cos(Rotation) + dy * Math.Sin(Rotation));
            if (lockDir != CanvasLockDirection.HorizontalLocal)
                Size2 = (float)Math.Abs(-dx * Math.Sin(Rotation) + dy * Math.Cos(Rotation));
        }

        public override void OnDragSecondary(PointF pt)
        {
            if (DragAncherIndex < 0)
                return;

            // The segment from the previous corner to the pointer becomes one full side. Its
            // length sets Size2 for anchors 0 and 2 and Size1 for anchors 1 and 3, and its
            // direction sets Rotation.
            float dx = pt.X - ptn1.X;
            float dy = pt.Y - ptn1.Y;
            float AbsSide = (float)Math.Sqrt(dx * dx + dy * dy);
            PointF Midpoint = new PointF((pt.X + ptn1.X) / 2, (pt.Y + ptn1.Y) / 2);//Not the center point

            //Switch the role of Sides and Heights
            switch (DragAncherIndex)
            {
                ///////////
                case 0:
                    Rotation = (float)Math.Atan2(dx, -dy);
                    Size2 = AbsSide;
                    // The centre lies half the other size away from the side's midpoint,
                    // perpendicular to the side. Rotation is set first because this offset uses
                    // it.
                    X = Midpoint.X + (float)Math.Cos(Rotation) * Size1 / 2;
                    Y = Midpoint.Y + (float)Math.Sin(Rotation) * Size1 / 2;
                    break;
                ///////////
                case 1:
                    // Example: ptn1 (0, 0), pointer (4, 0) and Size2 = 2 give Rotation 0, Size1 =
                    // 4, midpoint (2, 0) and centre (2, 1), which puts corner 0 back on (0, 0).
                    Rotation = (float)Math.Atan2(dy, dx);
                    Size1 = AbsSide;
                    X = Midpoint.X - (float)Math.Sin(Rotation) * Size2 / 2;
                    Y = Midpoint.Y + (float)Math.Cos(Rotation) * Size2 / 2;
                    break;
                ///////////
                case 2:
                    Rotation = (float)Math.Atan2(-dx, dy);
                    Size2 = AbsSide;
                    X = Midpoint.X - (float)Math.Cos(Rotation) * Size1 / 2;
                    Y = Midpoint.Y - (float)Math.Sin(Rotation) * Size1 / 2;
                    break;
                ///////////
                case 3:
                    Rotation = (float)Math.Atan2(-dy, -dx);//Accurate
                    Size1 = AbsSide;
                    X = Midpoint.X + (float)Math.Sin(Rotation) * Size2 / 2;
                    Y = Midpoint.Y - (float)Math.Cos(Rotation) * Size2 / 2;
                    break;
                ///////////
                default:
                    break;
            }
        }

        public override void OnDragTertiary(PointF pt)
        {
            if (DragAncherIndex < 0)
                return;

            // The opposite corner stays fixed. The diagonal to the pointer is projected onto the
            // current axes to get the sizes, and its midpoint becomes the centre. With Rotation 0,
            // pto (0, 0) and pointer (4, 2), this gives Size1 = 4, Size2 = 2 and centre (2, 1).
            float dx = pt.X - pto.X;
            float dy = pt.Y - pto.Y;
            Size1 = (float)Math.Abs(dx * Math.Cos(Rotation) + dy * Math.Sin(Rotation));
            Size2 = (float)Math.Abs(-dx * Math.Sin(Rotation) + dy * Math.Cos(Rotation));
            X = (pt.X + pto.X) / 2;
            Y = (pt.Y + pto.Y) / 2;
        }


        public override List<MassLine> GetLines()
        {
            List<MassLine> lines = new List<MassLine>();
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                lines.Add(new MassLine(
                    TransformPoint(new MassPoint(Xs[i], Ys[i])),
                    TransformPoint(new MassPoint(Xs[j], Ys[j]))
                    ));
            }
            return lines;
        }

        #endregion

        /// <summary>
        /// Get the absolute area of scaling 
        /// </summary>
        public override float Area
        {
            // Product of the two sides, unaffected by rotation; 3 by 4 gives 12.
            get { return (Size1 * Size2); }
        }

        /// <summary>
        /// Clone the attributes of shape to another one.
        /// </summary>
        public override void CloneAttributes(MassShape shape)
        {
            // The target is cast with as, so it must be a MassRectangle. Values go through its
            // setters and are clamped and rounded there.
            MassRectangle obj = shape as MassRectangle;

            obj.Size1 = Size1;
            obj.Size2 = Size2;
            obj.Rotation = Rotation;
        }

        internal void ApplyWithoutCheck(float x, float y, float size1, float size2)
        {
            // Writes the translation and scaling fields directly, so the Size1/Size2 minimum is
            // not applied, though values are still rounded. Rotation keeps its current value.
            _translation.X = NumericUtility.RoundValue(x);
            _translation.Y = NumericUtility.RoundValue(y);

            _scaling.X = NumericUtility.RoundValue(size1);
            _scaling.Y = NumericUtility.RoundValue(size2);

            // Scale comes first, then rotation about Z, then translation. _height is the Z scale
            // and the Z translation is negated.
            WorldMatrix =
                Matrix.Scaling(_scaling.X, _scaling.Y, _height) *
                Matrix.RotationZ(_rotation) *
                Matrix.Translation(_translation.X, _translation.Y, -_translation.Z);
        }
    }
}
