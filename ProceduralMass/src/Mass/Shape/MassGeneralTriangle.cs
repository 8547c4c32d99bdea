/*
 * Represents a triangular mass in a unit local frame: the apex sits at (Foot/Base, 1) and the base
 * corners at (-0.5, 0) and (0.5, 0). Scaling (Base, Altitude), rotation and position then place it
 * in the world through TransformPoint and GetVector4. Users edit Base, Altitude and Foot directly,
 * or through derived angles and side lengths whose setters rewrite those three values. Rendering,
 * edges, anchors and bounds all use the same three local vertices. Drag handlers treat anchor 0 as
 * the apex and anchors 1 and 2 as the base ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SlimDX.DXGI;
using System.Windows.Forms;
using SlimDX;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.Common;
using ProceduralMass.UI;
using ProceduralMass.Editor;
using System.Xml;
using ProceduralMass.Utility;
using System.ComponentModel;

using Vector4 = SlimDX.Vector4;
using Point = System.Drawing.PointF;

namespace ProceduralMass.Mass.Shape
{
    public class MassGeneralTriangle : MassShape
    {
        public MassGeneralTriangle()
            : base(true)
        {
            // Attaches a MassAbstractTriangle and immediately syncs it from this shape.
            AbstractShape = new MassAbstractTriangle();
            AbstractShape.UpdateShape(this);
        }
        /// <summary>
        /// Offset, in world units along the base, of the apex's perpendicular foot from the base
        /// midpoint. Its default of 0 gives an isosceles triangle.
        /// </summary>
        float _foot ;
        /// <summary>
        /// Xs and Ys hold the local vertices: index 0 is the apex, 1 the left base corner and 2 the
        /// right one. The Base and Foot setters keep Xs[0] equal to Foot / Base.
        /// </summary>
        float[] Xs = new float[3] { 0.0f, -0.5f, 0.5f };
        float[] Ys = new float[3] { 1, 0, 0 };
        /// <summary>
        /// Holds the world vertices captured when a secondary drag begins; OnDragSecondary uses
        /// them as the fixed points.
        /// </summary>
        Point[] pts = new Point[3];

        protected internal override int FacadeNumber
        {
            get { return 3; }
        }

        /// <summary>
        /// Bounds are the min and max over the three transformed vertices.
        /// </summary>
        public override void UpdateStatistic()
        {
            MassPoint[] vs = new MassPoint[3];
            for (int i = 0; i < 3; ++i) vs[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));

            XMin = Math.Min(Math.Min(vs[0].X, vs[1].X), vs[2].X);
            XMax = Math.Max(Math.Max(vs[0].X, vs[1].X), vs[2].X);
            YMin = Math.Min(Math.Min(vs[0].Y, vs[1].Y), vs[2].Y);
            YMax = Math.Max(Math.Max(vs[0].Y, vs[1].Y), vs[2].Y);
        }


        /// <summary>
        /// Emits one facade per edge, then three cap vertices at height parameter 1 with normal (0,
        /// 0, -1), and one cap triangle. IndexNum divides the bytes written by 4 because each uint
        /// index takes 4 bytes.
        /// </summary>
        public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol, DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos)
        {
            int oldIndexPos = (int)dsIndex.Position;
            for (int i = 0; i < 3; ++i)
            {
                int nextI = (i + 1) % 3;
                CreateFacade(new Vector2(Xs[i], Ys[i]), new Vector2(Xs[nextI], Ys[nextI]), dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }
            // vertices of the bottom
            for (int i = 0; i < 3; ++i)
            {
                dsPos.Write(GetVector4(Xs[i], Ys[i], 1));
                dsNormal.Write(new Vector3(0, 0, -1));
                dsCol.Write(new Vector4(Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f));
            }

            // Writes Floors + 1 outline rings at Z = f / Floors, each closed by repeating vertex
            // 0, so each ring has 4 points. For example, 3 floors give rings at 0, 1/3, 2/3 and 1.
            for (int f = 0; f <= Floors; ++f)
            {
                float Z = 1.0f / Floors * f;
                for (int i = 0; i < 3; ++i)
                {
                    dsVerticesPos.Write(GetVector4(Xs[i], Ys[i], Z));
                }
                dsVerticesPos.Write(GetVector4(Xs[0], Ys[0], Z));
                LineVerticesNum = 4;
            }
            dsIndex.WriteRange(new uint[] { currentIndex, currentIndex + 1, currentIndex + 2 });
            currentIndex += 3;
            IndexNum = ((int)dsIndex.Position - oldIndexPos) / 4;
        }

        public override void Render2D(IGraphics g, System.Drawing.Brush b)
        {
            PointF[] gtri = new PointF[3];
            for (int i = 0; i < 3; ++i) gtri[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));

            g.FillPolygon(b, gtri);
        }

        public override void Render2D(IGraphics g, System.Drawing.Pen pen)
        {
            for (int i = 0; i < 3; ++i)
            {
                int nextI = (i + 1) % 3;
                g.DrawLine(pen, TransformPoint(new MassPoint(Xs[i], Ys[i])), TransformPoint(new MassPoint(Xs[nextI], Ys[nextI])));
            }
        }

        /// <summary>
        /// Returns the larger of half the base and the distance from the base midpoint to the apex.
        /// For example, Base 4, Foot 3 and Altitude 4 give max(2, 5) = 5.
        /// </summary>
        public override float UIRadius
        {
            get
            {
                return Math.Max(_scaling.X / 2.0f, (float)Math.Sqrt(_foot * _foot + _scaling.Y * _scaling.Y));
            }
        }

        /// <summary>
        /// Anchor indices follow Xs and Ys; OnDrag and OnDragSecondary depend on this order.
        /// </summary>
        public override MassPoint[] GetAncherPoints()
        {
            MassPoint[] vs = new MassPoint[3];
            for (int i = 0; i < 3; ++i) vs[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));

            return vs;
        }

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

        [Category("Triangle")]
        [Lockable(true)]
        public float Base
        {
            get
            {
                return _scaling.X;
            }
            set
            {
                // Clamped to at least NumericThreshold so that Foot / Base stays finite. Xs[0] is
                // then recomputed so the foot keeps its world offset when the base changes.
                if (value < Settings.NumericThreshold) value = Settings.NumericThreshold;
                _scaling.X = NumericUtility.RoundValue(value);
                Xs[0] = Foot / Base;
                BuildMatrix();
            }
        }

        [Category("Triangle")]
        public float Altitude
        {
            get
            {
                return _scaling.Y;
            }
            set
            {
                // Clamped and rounded like Base. The apex's local Y stays 1, so the height follows
                // _scaling.Y.
                if (value < Settings.NumericThreshold) value = Settings.NumericThreshold;
                _scaling.Y = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        [Description("Position of the foot on the base. 0 means the center of the base.")]
        [Category("Triangle")]
        public float Foot
        {
            get
            {
                return _foot;
            }
            set
            {
                // Rounds the value, moves the apex's local X to match, and raises OnMassChanged.
                _foot = NumericUtility.RoundValue(value);
                Xs[0] = Foot / Base;
                OnMassChanged();
            }
        }

        [Description("Bottom left corner's angle. If you change this value, base and altitude will be kept, while foot will be changed.")]
        [Category("Triangle")]
        [TypeConverter(typeof(DegreeConverter))]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Angle1
        {
            get
            {
                // Base / 2 + Foot is the horizontal run from the left corner to the foot. The
                // setter solves for Foot: for example, Base 4, Altitude 2 and 45° give 2 / 1 − 2 =
                // 0.
                return (float)Math.Atan2(Altitude, Base / 2 + Foot);
            }
            set
            {
                Foot = Altitude / (float)Math.Tan(value) - Base / 2;
            }
        }


        [Category("Triangle")]
        [Description("Bottom left corner's angle. If you change this value, base and altitude will be kept, while foot will be changed.")]
        [TypeConverter(typeof(DegreeConverter))]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Angle2
        {
            get
            {
                // Mirrors Angle1 using the right corner's run Base / 2 − Foot. For example, Base
                // 4, Altitude 2 and 45° give Foot = 2 − 2 = 0.
                return (float)Math.Atan2(Altitude, Base / 2 - Foot);
            }
            set
            {
                Foot = Base / 2 - Altitude / (float)Math.Tan(value);
            }
        }

        [Category("Triangle")]
        [Description("Left side length. If you change this value, base and angle1 will be kept, while altitude and foot will be changed.")]
        [Lockable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Side1
        {
            get
            {
                // The left side is the hypotenuse of Altitude and the left run.
                float temp = Base / 2 + Foot;
                return (float)Math.Sqrt(Altitude * Altitude + temp * temp);
            }
            set
            {
                // Scales Altitude and the left run by the same factor, which keeps Base and
                // Angle1. For example, Base 4, Foot 1 and Altitude 4 give a run of 3 and a side of
                // 5; setting the side to 10 gives Altitude 8, run 6 and Foot 4.
                float prevSide1 = Side1;
                float temp = Base / 2 + Foot;
                Altitude *= value / prevSide1;
                float newTemp = temp * value / prevSide1;
                Foot = newTemp - Base / 2;
            }
        }


        [Category("Triangle")]
        [Lockable(true)]
        [Description("Right side length. If you change this value, base and angle2 will be kept, while altitude and foot will be changed.")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Side2
        {
            get
            {
                float temp = Base / 2 - Foot;
                return (float)Math.Sqrt(Altitude * Altitude + temp * temp);
            }
            set
            {
                // Mirrors Side1 on the right. For example, Base 4, Foot −1 and Altitude 4 give a
                // run of 3 and a side of 5; setting the side to 10 gives Altitude 8, run 6 and
                // Foot −4.
                float prevSide2 = Side2;
                float temp = Base / 2 - Foot;
                Altitude *= value / prevSide2;
                float newTemp = temp * value / prevSide2;
                Foot = Base / 2 - newTemp;
            }
        }

        [Category("Triangle")]
        [Description("Top corner's angle. If you change this value, base will be kept, angle1 and angle2 will be changed propertionally, and foot and base will be changed as well.")]
        [TypeConverter(typeof(DegreeConverter))]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float AngleTop
        {
            get
            {
                // The three interior angles sum to π.
                return (float)(Math.PI - Angle1 - Angle2);
            }
            set
            {
                float prevAngle1 = Angle1, prevAngle2 = Angle2;

                // Splits π − value between the two base angles in their current proportion.
                float newAngle1 = (float)(Math.PI - value) * Angle1 / (Angle1 + Angle2), newAngle2 = (float)(Math.PI - value) * Angle2 / (Angle1 + Angle2);
                float newtan1 = (float)Math.Tan(newAngle1), newtan2 = (float)Math.Tan(newAngle2);

                // Each run equals Altitude / tan of its angle, and the two runs sum to Base;
                // solving gives these formulas. For example, Base 4 with both angles at 60° gives
                // Altitude 2√3 ≈ 3.46 and Foot 0.
                Altitude = Base * newtan1 * newtan2 / (newtan1 + newtan2);
                Foot = Base / 2 * (newtan2 - newtan1) / (newtan1 + newtan2);

            }
        }

        /// <summary>
        /// Stores the triangle's shape values as XML attributes.
        /// </summary>
        protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
        {
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Base", Base);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Altitude", Altitude);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Foot", Foot);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Rotation", Rotation);
        }
        protected override void LoadAttributes(XmlNode xmlNode)
        {
            // Base is loaded before Foot so that Xs[0] = Foot / Base uses the loaded base. Missing
            // attributes default to 1, 1, 0 and 0.
            Base = XmlIO.GetAttributeFloat(xmlNode, "Base", 1.0f);
            Altitude = XmlIO.GetAttributeFloat(xmlNode, "Altitude", 1.0f);
            Foot = XmlIO.GetAttributeFloat(xmlNode, "Foot", 0.0f);
            Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0.0f);
        }

        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            base.OnDragBegin(ancherIdx, order);
            if (order == 2)
            {
                // Captures the current world vertices as fixed references for OnDragSecondary.
                for (int j = 0; j < 3; ++j) pts[j] = TransformPoint(new MassPoint(Xs[j], Ys[j]));
            }
        }

        public override void OnDrag(PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
            base.OnDrag(pt, CanvasLockDirection.All);
            // The offset from (X, Y) is rotated into the shape's frame: u = dx·cos + dy·sin runs
            // along the base, and v = −dx·sin + dy·cos is perpendicular to it.
            float dx = pt.X - X;
            float dy = pt.Y - Y;
            if (DragAncherIndex == 0)
            {

                // Dragging the apex sets Foot from u and Altitude from v. A negative v is raised
                // to 0, and the setter then clamps it to the threshold. A lock direction skips the
                // matching component.
                if (lockDir != CanvasLockDirection.VerticalLocal) Foot = (float)(dx * Math.Cos(Rotation) + dy * Math.Sin(Rotation));
                if (lockDir != CanvasLockDirection.HorizontalLocal) Altitude = (float)Math.Max(-dx * Math.Sin(Rotation) + dy * Math.Cos(Rotation), 0);
            }
            else if (DragAncherIndex > 0)
            {
                // Dragging either base corner resizes the base symmetrically, to twice the
                // along-base distance.
                if (lockDir != CanvasLockDirection.VerticalLocal) Base = (float)Math.Abs(dx * Math.Cos(Rotation) + dy * Math.Sin(Rotation)) * 2.0f;
            }
        }

        public override void OnDragSecondary(PointF pt)
        {
            if (DragAncherIndex == 0)
            {
                float dx = pt.X - X;
                float dy = pt.Y - Y;
                Foot = dx * (float)Math.Cos(Rotation) + dy * (float)Math.Sin(Rotation);
                float calAlt = -dx * (float)Math.Sin(Rotation) + dy * (float)Math.Cos(Rotation);
                // When the apex is dragged below the base, the shape is turned by π and Foot and
                // Altitude are negated instead of clamping. For example, calAlt −3 becomes
                // Altitude 3.
                if (calAlt >= 0)
                {
                    Altitude = calAlt;
                }
                else
                {
                    if (Rotation > 0) Rotation -= (float)Math.PI; else Rotation += (float)Math.PI;
                    Foot = -Foot;
                    Altitude = -calAlt;
                }
            }
            else
            {
                if (DragAncherIndex > 0)
                {
                    // The dragged corner and the opposite corner captured at drag start define the
                    // new base; its length, angle and midpoint become Base, Rotation and the
                    // position.
                    PointF[] dragLine = new PointF[2];
                    if (DragAncherIndex == 1)
                    {
                        dragLine[0] = pt;
                        dragLine[1] = pts[2];
                    }
                    else
                    {
                        dragLine[0] = pts[1];
                        dragLine[1] = pt;
                    }

                    float dx = dragLine[1].X - dragLine[0].X;
                    float dy = dragLine[1].Y - dragLine[0].Y;
                    Base = (float)Math.Sqrt(dx * dx + dy * dy);
                    Rotation = (float)Math.Atan2(dy, dx);
                    X = (dragLine[0].X + dragLine[1].X) / 2;
                    Y = (dragLine[0].Y + dragLine[1].Y) / 2;

                    // Re-expresses the apex captured at drag start in the new local frame, so the
                    // apex stays fixed in the world while the base moves.
                    PointF downPt = new PointF(pts[0].X - X, pts[0].Y - Y);
                    // rotate global to local
                    Foot = downPt.X * (float)Math.Cos(Rotation) + downPt.Y * (float)Math.Sin(Rotation);
                    float calAlt = -downPt.X * (float)Math.Sin(Rotation) + downPt.Y * (float)Math.Cos(Rotation);
                    if (calAlt >= 0)
                    {
                        Altitude = calAlt;
                    }
                    else
                    {
                        // Flips the triangle as in the apex case when the captured apex lies on
                        // the negative side of the new base.
                        if (Rotation > 0) Rotation -= (float)Math.PI; else Rotation += (float)Math.PI;
                        Foot = -Foot;
                        Altitude = -calAlt;
                    }

                }
            }
        }

        /// <summary>
        /// Returns the edges in vertex order: apex to left corner, left to right, and right back to
        /// the apex.
        /// </summary>
        public override List<MassLine> GetLines()
        {
            List<MassLine> lines = new List<MassLine>();
            for (int i = 0; i < 3; ++i)
            {
                int j = (i + 1) % 3;
                lines.Add(new MassLine(TransformPoint(new MassPoint(Xs[i], Ys[i])), TransformPoint(new MassPoint(Xs[j], Ys[j]))));
            }
            return lines;
        }

        public override float Area
        {
            // Depends only on Base and Altitude, so moving the foot never changes the area.
            get { return Base * Altitude / 2; }
        }

        /// <summary>
        /// Copies the same four values that SaveAttributes stores, in the same order, so the
        /// target's Base is set before its Foot.
        /// </summary>
        public override void CloneAttributes(MassShape shape)
        {
            MassGeneralTriangle rect = shape as MassGeneralTriangle;
            rect.Base = Base;
            rect.Altitude = Altitude;
            rect.Foot = Foot;
            rect.Rotation = Rotation;
        }
    }
}
