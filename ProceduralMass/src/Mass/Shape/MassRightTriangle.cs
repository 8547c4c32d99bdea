/*
 * Models a right-triangle building mass whose three vertices come from unit-space tables, one row
 * per Direction, and are mapped to the canvas through TransformPoint. Base and Altitude are the X
 * and Y components of the shape's scaling, so every geometric output (bounds, 2D fill and outline,
 * edges, anchors, 3D buffers) reads the same table row. The drag handlers turn cursor positions
 * into new leg lengths, a new rotation or a new position. The tertiary drag relies on state that
 * OnDragBegin captures when the drag starts. XML and clone support copy Base, Altitude, Direction
 * and Rotation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using System.Drawing;
using SlimDX;
using SlimDX.Direct3D10;

using ProceduralMass.Common;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Editor;

namespace ProceduralMass.Mass.Shape
{
    public class MassRightTriangle : MassShape
    {
        public enum RightTriangleDirection { Left, Right }
        private RightTriangleDirection _direction;
        #region Vertices
        /// <summary>
        /// These are the unit-space vertices for each direction. Row 0 (Left) is (0,0), (1,0),
        /// (0,1) and row 1 (Right) is (0,0), (0,1), (-1,0). In both rows vertex 0 is the
        /// right-angle corner, and the row index is the enum value.
        /// </summary>
        static readonly float[,] Xs = new float[,] {
            { 0, 1, 0 },
            { 0, 0, -1 }};
        static readonly float[,] Ys = new float[,] {
            { 0, 0, 1 },
            { 0, 1, 0 }};

        /// <summary>
        /// These give the anchor index of the base end and of the altitude end for each direction.
        /// Anchor k is vertex k+1, so Left has its base end at anchor 0 and Right has it at anchor
        /// 1.
        /// </summary>
        static readonly int[] BaseIndex = new int[] { 0, 1 };
        static readonly int[] AltitudeIndex = new int[] { 1, 0 };
        #endregion

        public MassRightTriangle()
            : base(true)
        {
            AbstractShape = new MassAbstractTriangle();
            AbstractShape.UpdateShape(this);
        }

        #region Help
        /// <summary>
        /// There is one facade for each edge of the triangle.
        /// </summary>
        protected internal override int FacadeNumber
        {
            get { return 3; }
        }
        #endregion

        public override void UpdateStatistic()
        {
            // The bounding box is taken over the three transformed vertices.
            MassPoint[] points = new MassPoint[3];
            for (int i = 0; i < 3; i++)
            {
                points[i] = TransformPoint(new MassPoint(Xs[(int)_direction, i], Ys[(int)_direction, i]));
            }

            XMin = Math.Min(Math.Min(points[0].X, points[1].X), points[2].X);
            XMax = Math.Max(Math.Max(points[0].X, points[1].X), points[2].X);
            YMin = Math.Min(Math.Min(points[0].Y, points[1].Y), points[2].Y);
            YMax = Math.Max(Math.Max(points[0].Y, points[1].Y), points[2].Y);
        }
        #region 3D Drawing
        public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol, DataStream dsIndex,
            ref uint currentIndex, DataStream dsVerticesPos)
        {
            // The byte position before writing is kept so the number of indices added can be
            // counted at the end.
            int originalIndex = (int)dsIndex.Position;

            int next;
            for (int i = 0; i < 3; i++)
            {
                next = (i + 1) % 3;
                CreateFacade(
                    new Vector2(Xs[(int)_direction, i], Ys[(int)_direction, i]),
                    new Vector2(Xs[(int)_direction, next], Ys[(int)_direction, next]),
                    dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }

            // Top cap: three vertices at height 1 facing (0,0,-1), coloured with the shape colour
            // scaled from 0–255 to 0–1.
            for (int i = 0; i < 3; i++)
            {
                dsPos.Write(GetVector4(Xs[(int)_direction, i], Ys[(int)_direction, i], 1));
                dsNormal.Write(new Vector3(0, 0, -1));
                dsCol.Write(new Vector4(Color.R / 255.0f, Color.G / 255.0f, Color.B / 255.0f, Color.A / 255.0f));
            }

            // Writes one closed outline for each floor level: the three vertices plus vertex 0
            // again, giving four points per ring. With Floors = 4 the levels are z = 0, 0.25, 0.5,
            // 0.75 and 1.
            for (int floor = 0; floor <= Floors; floor++)
            {
                float z = 1.0f / Floors * floor;
                for (int i = 0; i < 3; i++)
                {
                    dsVerticesPos.Write(GetVector4(Xs[(int)_direction, i], Ys[(int)_direction, i], z));
                }
                dsVerticesPos.Write(GetVector4(Xs[(int)_direction, 0], Ys[(int)_direction, 0], z));
                LineVerticesNum = 4;
            }

            // currentIndex, advanced by reference through the CreateFacade calls, numbers the
            // three cap vertices written above.
            dsIndex.WriteRange(new uint[] { currentIndex, currentIndex + 1, currentIndex + 2 });
            currentIndex += 3;

            // Indices are 4-byte uints, so the byte difference divided by 4 is the number of
            // indices this shape wrote.
            IndexNum = ((int)dsIndex.Position - originalIndex) / 4;
        }
        #endregion

        #region 2D Drawing
        public override void Render2D(IGraphics g, Brush b)
        {
            PointF[] pts = new PointF[3];
            for (int i = 0; i < 3; i++)
            {
                pts[i] = TransformPoint(new MassPoint(Xs[(int)_direction, i], Ys[(int)_direction, i]));
            }
            g.FillPolygon(b, pts);
        }

        public override void Render2D(IGraphics g, Pen pen)
        {
            for (int i = 0; i < 3; i++)
            {
                int next = (i + 1) % 3;

                g.DrawLine(pen,
                    TransformPoint(new MassPoint(Xs[(int)_direction, i], Ys[(int)_direction, i])),
                    TransformPoint(new MassPoint(Xs[(int)_direction, next], Ys[(int)_direction, next])));
            }
        }

        public override float UIRadius
        {
            get
            {
                // This is the longer of the two legs.
                return Math.Max(_scaling.X, _scaling.Y);
            }
        }

        public override MassPoint[] GetAncherPoints()
        {
            MassPoint[] points = new MassPoint[2];
            // Only vertices 1 and 2, the ends of the two legs, are returned as anchors; the
            // right-angle corner is not draggable.
            for (int i = 1; i < 3; i++)
            {
                points[i - 1] = TransformPoint(new MassPoint(Xs[(int)_direction, i], Ys[(int)_direction, i]));
            }
            return points;
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Scaling is hidden from the property grid; its X and Y are edited through Base and
        /// Altitude instead.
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

        #region Attribute
        [Lockable(true)]
        [Category("RightTriangle")]
        public float Base
        {
            get
            {
                return _scaling.X;
            }
            set
            {
                // Lengths below Settings.NumericThreshold are raised to it, so a leg never reaches
                // zero or goes negative. The value is then rounded before BuildMatrix runs.
                if (value < Settings.NumericThreshold)
                    value = Settings.NumericThreshold;

                _scaling.X = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }
        [Lockable(true)]
        [Category("RightTriangle")]
        public float Altitude
        {
            get
            {
                return _scaling.Y;
            }
            set
            {
                // This applies the same clamp and rounding as Base, but to the Y scaling.
                if (value < Settings.NumericThreshold)
                    value = Settings.NumericThreshold;

                _scaling.Y = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }
        [Description("Indicate on which side the leg is.")]
        [Category("RightTriangle")]
        public RightTriangleDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                // A new direction only selects the other vertex-table row and leaves the scaling
                // unchanged.
                _direction = value;

                OnMassChanged();
            }
        }
        [Category("RightTriangle")]
        [Description("Bottom corner's angle. If you change this value, base will be kept, while altitude will be changed.")]
        [Lockable(true)]
        [TypeConverter(typeof(DegreeConverter))]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Angle
        {
            get
            {
                // This is the angle at the base end, atan(Altitude / Base); a base of 4 and
                // altitude of 3 give about 0.6435 rad.
                return (float)Math.Atan(Altitude / Base);
            }
            set
            {
                // Base is kept and Altitude is recomputed, so the Altitude setter's clamp and
                // rounding still apply.
                Altitude = Base * (float)Math.Tan(value);
            }
        }
        #endregion
        #region XML I/O
        protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
        {
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Base", Base);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Altitude", Altitude);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Direction", Direction);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Rotation", Rotation);
        }

        protected override void LoadAttributes(XmlNode xmlNode)
        {
            // When absent, Base and Altitude default to 1 and Rotation defaults to 0. Direction
            // has no default, and Enum.Parse throws unless the text names a member.
            Base = XmlIO.GetAttributeFloat(xmlNode, "Base", 1);
            Altitude = XmlIO.GetAttributeFloat(xmlNode, "Altitude", 1);
            Direction = (RightTriangleDirection)Enum.Parse(typeof(RightTriangleDirection), XmlIO.GetAttribute(xmlNode, "Direction"));
            Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0);
        }
        #endregion
        #region Drag Related
        /// <summary>
        /// Captured by OnDragBegin for tertiary drags: the world position of the anchor not being
        /// dragged, and the base angle to preserve.
        /// </summary>
        private PointF pto;
        private float oldAngle;

        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            base.OnDragBegin(ancherIdx, order);
            if (DragAncherIndex >= 0 && order == 3)
            {
                // Because anchor k is vertex k+1, 2 - index gives the vertex of the other anchor:
                // anchor 0 maps to vertex 2, and anchor 1 maps to vertex 1.
                int currentIndex = 2 - DragAncherIndex;
                pto = TransformPoint(new MassPoint(Xs[(int)Direction, currentIndex], Ys[(int)Direction, currentIndex]));
                oldAngle = Angle;
            }
        }

        public override void OnDrag(PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
            base.OnDrag(pt, CanvasLockDirection.All);

            // This is the cursor offset from the shape's position, which is projected below onto
            // the axes rotated by Rotation.
            float tX = pt.X - X;
            float tY = pt.Y - Y;

            if (DragAncherIndex == AltitudeIndex[(int)Direction])
            {
                if (lockDir != CanvasLockDirection.HorizontalLocal)
                {
                    // This is the local Y component of the offset, clamped at 0 before the
                    // setter's threshold clamp. It is skipped when the lock is HorizontalLocal.
                    Altitude = (float)Math.Max(-tX * Math.Sin(Rotation) + tY * Math.Cos(Rotation), 0);
                }
            }
            else if (DragAncherIndex == BaseIndex[(int)Direction])
            {
                if (lockDir != CanvasLockDirection.VerticalLocal)
                {
                    // This is the local X component. A negative value means the cursor crossed to
                    // the other side of the right-angle corner, so Direction flips to Right and
                    // the length is negated.
                    float len = (float)(tX * Math.Cos(Rotation) + tY * Math.Sin(Rotation));
                    if (len < 0)
                    {
                        Direction = RightTriangleDirection.Right;
                        Base = -len;
                    }
                    else
                    {
                        Direction = RightTriangleDirection.Left;
                        Base = len;
                    }
                    // The base anchor index differs by direction (0 for Left, 1 for Right), so the
                    // drag is re-pointed at the new base anchor to keep following the cursor.
                    DragAncherIndex = BaseIndex[(int)Direction];
                }
            }
        }

        public override void OnDragSecondary(PointF pt)
        {
            float tX = pt.X - X;
            float tY = pt.Y - Y;

            if (DragAncherIndex == AltitudeIndex[(int)Direction])
            {
                // Altitude becomes the distance to the cursor, and the rotation turns local +Y
                // toward it. A cursor at (0, 5) from the origin gives altitude 5 and rotation 0.
                Altitude = (float)Math.Sqrt(tX * tX + tY * tY);
                Rotation = (float)Math.Atan2(-tX, tY);
            }
            else if (DragAncherIndex == BaseIndex[(int)Direction])
            {
                Base = (float)Math.Sqrt(tX * tX + tY * tY);
                // Left's base runs along local +X and Right's along -X, so the rotation is taken
                // from the offset or from its negation.
                if (Direction == RightTriangleDirection.Left)
                    Rotation = (float)Math.Atan2(tY, tX);
                else
                    Rotation = (float)Math.Atan2(-tY, -tX);
            }
        }

        public override void OnDragTertiary(PointF pt)
        {
            float tX, tY;
            PointF origin;
            // In both branches (tX, tY) becomes the vector from the base end to the altitude end,
            // and origin becomes the base end. When the base end is dragged, pto is the altitude
            // end; when the altitude end is dragged, pto is the base end. Any other anchor index
            // leaves the shape unchanged.
            if (DragAncherIndex == 0 && Direction == RightTriangleDirection.Left ||
                DragAncherIndex == 1 && Direction == RightTriangleDirection.Right)
            {
                tX = pto.X - pt.X;
                tY = pto.Y - pt.Y;
                origin = pt;
            }
            else if (DragAncherIndex == 1 && Direction == RightTriangleDirection.Left ||
                DragAncherIndex == 0 && Direction == RightTriangleDirection.Right)
            {
                tX = pt.X - pto.X;
                tY = pt.Y - pto.Y;
                origin = pto;
            }
            else
            {
                return;
            }

            float rotation;
            // The hypotenuse from base end to altitude end lies at local angle pi - oldAngle for
            // Left and oldAngle for Right. Subtracting that from its world angle gives the
            // rotation that keeps the corner angle fixed.
            if (Direction == RightTriangleDirection.Left)
                rotation = (float)(Math.Atan2(tY, tX) + oldAngle - Math.PI);
            else
                rotation = (float)(Math.Atan2(tY, tX) - oldAngle);

            // Wraps the rotation into (-pi, pi], mapping -pi to pi.
            if (rotation > Math.PI)
                rotation -= (float)Math.PI * 2;
            if (rotation < -Math.PI)
                rotation += (float)Math.PI * 2;
            if (rotation == -Math.PI)
                rotation = (float)Math.PI;
            // Rotation must be set before X and Y because the corner position below is computed
            // from it.
            Rotation = rotation;

            // The base is the hypotenuse length times cos(oldAngle). A 10-unit hypotenuse at pi/4
            // gives a base and altitude of about 7.07.
            float len = (float)Math.Sqrt(tX * tX + tY * tY) * (float)Math.Cos(oldAngle);
            // The right-angle corner sits one base length back from the base end along local +X
            // for Left, or one base length forward for Right.
            if (Direction == RightTriangleDirection.Left)
            {
                X = origin.X - (float)Math.Cos(Rotation) * len;
                Y = origin.Y - (float)Math.Sin(Rotation) * len;
            }
            else
            {
                X = origin.X + (float)Math.Cos(Rotation) * len;
                Y = origin.Y + (float)Math.Sin(Rotation) * len;
            }
            Base = len;
            Altitude = len * (float)Math.Tan(oldAngle);
        }
        #endregion

        public override List<MassLine> GetLines()
        {
            List<MassLine> lines = new List<MassLine>();

            int next;
            // Edge k runs from vertex k to vertex (k+1) % 3, so each edge starts at the vertex
            // with its own index.
            for (int i = 0; i < 3; i++)
            {
                next = (i + 1) % 3;
                lines.Add(new MassLine(
                    TransformPoint(new MassPoint(Xs[(int)Direction, i], Ys[(int)Direction, i])),
                    TransformPoint(new MassPoint(Xs[(int)Direction, next], Ys[(int)Direction, next]))));
            }

            return lines;
        }

        public override float Area
        {
            get
            {
                // This is half the product of the legs, so a base of 4 and altitude of 3 give 6.
                return Base * Altitude / 2;
            }
        }
        #endregion
        #region override function
        public override void CloneAttributes(MassShape shape)
        {
            // The target must be a MassRightTriangle, and each value is copied through its setter,
            // so clamping and rounding apply.
            MassRightTriangle triangle = shape as MassRightTriangle;
            triangle.Base = Base;
            triangle.Altitude = Altitude;
            triangle.Direction = Direction;
            triangle.Rotation = Rotation;
        }
        #endregion

    }
}
