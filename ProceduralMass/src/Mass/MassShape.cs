using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using SlimDX;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass.Shape;
using ProceduralMass.UI;
using ProceduralMass.Utility;

namespace ProceduralMass.Mass
{
    /// <summary>
    /// Base of every mass shape: a unit outline in local coordinates placed in the plan by its
    /// scaling, rotation and translation, and extruded from Z by Height in Floors storeys.
    /// </summary>
    public abstract class MassShape : IPropertyLockable, ICloneable
    {
        #region Identification

        /// <summary>
        /// The last ID handed out; a new shape takes the next one.
        /// </summary>
        private static int lastID = -1;

        /// <summary>
        /// The next new shape gets the ID id + 1.
        /// </summary>
        public static void ResetID(int id = -1)
        {
            lastID = id;
        }

        [ReadOnly(true)]
        [Category("Mass")]
        public int ID { get; set; }

        [Category("Mass")]
        public MassShapeType ShapeType
        {
            get
            {
                // Every shape class is named "Mass" followed by its type name.
                return (MassShapeType)Enum.Parse(typeof(MassShapeType), GetType().Name.Substring(4));
            }
        }

        [Browsable(false)]
        public MassBuilding Building { get; internal set; }

        [Category("Mass")]
        public MassAbstractShape AbstractShape { get; protected set; }

        #endregion

        #region Initialization

        protected MassShape(bool generateID)
        {
            if (generateID)
            {
                ID = ++lastID;
            }
            _scaling = new Vector2(1, 1);
            _height = 1;
            _floors = 1;
            Color = ColorUtility.GetColor(ID + 1);
            DragAncherIndex = -1;
            WorldMatrix = Matrix.Scaling(_scaling.X, _scaling.Y, _height) *
                Matrix.RotationZ(_rotation) *
                Matrix.Translation(_translation.X, _translation.Y, -_translation.Z);
            UpdateStatistic();
        }

        public static MassShape Create(MassShapeType type)
        {
            switch (type)
            {
                case MassShapeType.Rectangle:
                    return new MassRectangle();
                case MassShapeType.GeneralTriangle:
                    return new MassGeneralTriangle();
                case MassShapeType.RightTriangle:
                    return new MassRightTriangle();
                case MassShapeType.Parallelogram:
                    return new MassParallelogram();
                case MassShapeType.Rhombus:
                    return new MassRhombus();
                case MassShapeType.Square:
                    return new MassSquare();
                case MassShapeType.EquilateralTriangle:
                    return new MassEquilateralTriangle();
                case MassShapeType.Corner:
                    return new MassCorner();
                default:
                    throw new ArgumentException("Unknown shape type.");
            }
        }

        /// <summary>
        /// A copy of the same type that keeps the ID, so styles, constraints and corners keyed by
        /// the ID still find it.
        /// </summary>
        public object Clone()
        {
            int last = lastID;
            MassShape shape = Create(ShapeType);
            lastID = last;
            shape.ID = ID;
            shape.Color = Color;
            shape.X = X;
            shape.Y = Y;
            shape.Z = Z;
            shape.Height = Height;
            shape.Floors = Floors;
            shape.locks = new Dictionary<string, bool>(locks);
            CloneAttributes(shape);
            return shape;
        }

        public abstract void CloneAttributes(MassShape shape);

        #endregion

        #region Serializations

        /// <summary>
        /// The element is named after the shape class and holds the common attributes, then the
        /// ones the shape type writes.
        /// </summary>
        public XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode xmlNode = xmlDoc.CreateElement(GetType().Name);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "ID", ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "X", X);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Y", Y);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Z", Z);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Height", Height);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Floors", Floors);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Color", Color.ToArgb());
            SaveAttributes(xmlNode, xmlDoc);
            return xmlNode;
        }

        public static MassShape Load(XmlNode xmlNode)
        {
            MassShapeType type;
            if (!xmlNode.Name.StartsWith("Mass") || !Enum.TryParse(xmlNode.Name.Substring(4), out type))
            {
                throw new FormatException();
            }
            MassShape shape = Create(type);
            shape.ID = XmlIO.GetAttributeInt(xmlNode, "ID");
            shape.X = XmlIO.GetAttributeFloat(xmlNode, "X", 0);
            shape.Y = XmlIO.GetAttributeFloat(xmlNode, "Y", 0);
            shape.Z = XmlIO.GetAttributeFloat(xmlNode, "Z", 0);
            shape.Height = XmlIO.GetAttributeFloat(xmlNode, "Height", 1);
            shape.Floors = XmlIO.GetAttributeInt(xmlNode, "Floors", 1);
            shape.Color = Color.FromArgb(XmlIO.GetAttributeInt(xmlNode, "Color", shape.Color.ToArgb()));
            shape.LoadAttributes(xmlNode);
            return shape;
        }

        protected abstract void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc);

        protected abstract void LoadAttributes(XmlNode xmlNode);

        #endregion

        #region Transform

        protected Vector2 _scaling;
        protected Vector3 _translation;
        protected float _rotation;
        protected float _height;
        private int _floors;

        [Lockable(true)]
        [Category("Mass")]
        [Description("X of the shape's centre.")]
        public float X
        {
            get { return _translation.X; }
            set
            {
                _translation.X = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        [Lockable(true)]
        [Category("Mass")]
        [Description("Y of the shape's centre.")]
        public float Y
        {
            get { return _translation.Y; }
            set
            {
                _translation.Y = NumericUtility.RoundValue(value);
                BuildMatrix();
            }
        }

        [Category("Mass")]
        [Description("Elevation of the shape's base.")]
        public float Z
        {
            get { return _translation.Z; }
            set
            {
                _translation.Z = value;
                BuildMatrix();
            }
        }

        [Lockable(true)]
        [Category("Mass")]
        [Description("Rotation about the centre, counter-clockwise.")]
        [TypeConverter(typeof(DegreeConverter))]
        public float Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = NumericUtility.RoundAngle(value);
                BuildMatrix();
            }
        }

        [Category("Mass")]
        [Description("Height of the extrusion.")]
        public float Height
        {
            get { return _height; }
            set
            {
                _height = value;
                BuildMatrix();
            }
        }

        [Category("Mass")]
        [Description("Number of storeys.")]
        public int Floors
        {
            get { return _floors; }
            set
            {
                _floors = value;
                OnMassChanged();
            }
        }

        [Category("Mass")]
        public Color Color { get; set; }

        public virtual Vector2 Scaling
        {
            get { return _scaling; }
            set
            {
                _scaling = value;
                BuildMatrix();
            }
        }

        /// <summary>
        /// Scale by the scaling and the height, rotate, then translate; Z is negated, as up is -Z.
        /// </summary>
        [Browsable(false)]
        public Matrix WorldMatrix { get; protected set; }

        protected void BuildMatrix()
        {
            WorldMatrix = Matrix.Scaling(_scaling.X, _scaling.Y, _height) *
                Matrix.RotationZ(_rotation) *
                Matrix.Translation(_translation.X, _translation.Y, -_translation.Z);
            OnMassChanged();
        }

        /// <summary>
        /// Refreshes the bounds, the abstract shape and the building after any change.
        /// </summary>
        protected void OnMassChanged()
        {
            UpdateStatistic();
            if (AbstractShape != null)
            {
                AbstractShape.UpdateShape(this);
            }
            if (Building != null)
            {
                Building.OnMassChanged();
            }
        }

        /// <summary>
        /// From local to plan coordinates: scale, rotate, then translate.
        /// </summary>
        protected MassPoint TransformPoint(MassPoint p)
        {
            float sx = p.X * _scaling.X, sy = p.Y * _scaling.Y;
            float cos = (float)Math.Cos(_rotation), sin = (float)Math.Sin(_rotation);
            return new MassPoint(_translation.X + cos * sx - sin * sy, _translation.Y + sin * sx + cos * sy);
        }

        #endregion

        #region Statistics

        protected internal abstract int FacadeNumber { get; }

        [Browsable(false)]
        public float XMin { get; protected set; }
        [Browsable(false)]
        public float XMax { get; protected set; }
        [Browsable(false)]
        public float YMin { get; protected set; }
        [Browsable(false)]
        public float YMax { get; protected set; }

        public abstract void UpdateStatistic();

        [Category("Mass")]
        public abstract float Area { get; }

        #endregion

        #region 3D Rendering

        /// <summary>
        /// Number of indices the shape wrote in its last Create3DRendering.
        /// </summary>
        [Browsable(false)]
        public int IndexNum { get; protected set; }

        /// <summary>
        /// Vertices of one floor outline.
        /// </summary>
        [Browsable(false)]
        public int LineVerticesNum { get; protected set; }

        /// <summary>
        /// A local position; local z runs from 0 to 1 and up is -Z.
        /// </summary>
        protected Vector4 GetVector4(float x, float y, float z)
        {
            return new Vector4(x, y, -z, 1f);
        }

        /// <summary>
        /// One side wall over the local edge p1-p2: 4 vertices with the outward normal of a
        /// counter-clockwise outline, and 2 triangles.
        /// </summary>
        protected void CreateFacade(Vector2 p1, Vector2 p2, DataStream dsPos, DataStream dsNormal,
            DataStream dsCol, DataStream dsIndex, ref uint currentIndex)
        {
            float dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            Vector3 normal = length > 0 ? new Vector3(dy / length, -dx / length, 0) : new Vector3(0, 0, 0);
            Vector4 color = new Vector4(Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f);

            dsPos.Write(GetVector4(p1.X, p1.Y, 0));
            dsPos.Write(GetVector4(p2.X, p2.Y, 0));
            dsPos.Write(GetVector4(p2.X, p2.Y, 1));
            dsPos.Write(GetVector4(p1.X, p1.Y, 1));
            for (int i = 0; i < 4; i++)
            {
                dsNormal.Write(normal);
                dsCol.Write(color);
            }
            dsIndex.WriteRange(new uint[]{
                currentIndex + 0,
                currentIndex + 1,
                currentIndex + 2,
                currentIndex + 0,
                currentIndex + 2,
                currentIndex + 3
            });
            currentIndex += 4;
        }

        public abstract void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol,
            DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos);

        #endregion

        #region 2D Rendering

        public abstract void Render2D(IGraphics g, Brush b);

        public abstract void Render2D(IGraphics g, Pen pen);

        /// <summary>
        /// Fills the shape when filling is on and draws its outline; shapes not selected are faded.
        /// </summary>
        public void Render2D(IGraphics g)
        {
            int alpha = VisualManager.GetStyle(ID).Faded ? 96 : 255;
            if (VisualManager.Fill)
            {
                using (Brush b = new SolidBrush(Color.FromArgb(alpha / 2, Color)))
                {
                    Render2D(g, b);
                }
            }
            using (Pen pen = new Pen(Color.FromArgb(alpha, Color), 2))
            {
                Render2D(g, pen);
            }
        }

        /// <summary>
        /// The editing handles: the anchor points, the centre and the circle inside which a drag
        /// moves the shape, with an arrow for its rotation.
        /// </summary>
        public void Render2DAncherPoints(IGraphics g)
        {
            using (Pen pen = new Pen(Color.Black))
            {
                foreach (var pt in GetAncherPoints())
                {
                    RenderHelper.RenderAncherPoint(g, pen, pt);
                }
                RenderHelper.RenderCross(g, pen, new PointF(X, Y));
                g.DrawEllipse(pen, X - UIRadius, Y - UIRadius, UIRadius * 2, UIRadius * 2);
                // The canvas flips Y, so the screen angle is the negated rotation.
                RenderHelper.RenderArrow(g, pen, new PointF(X, Y), -Rotation);
            }
        }

        /// <summary>
        /// Draws the outline fitted to the left of the bound, with the type name at the right.
        /// </summary>
        public void DrawThumbnail(Graphics g, Rectangle bound, Font font)
        {
            ThumbmailGraphics tg = new ThumbmailGraphics(g);
            tg.Zoom = Math.Min(bound.Width / (XMax - XMin), bound.Height / (YMax - YMin)) * 60 / 64;
            tg.Center = new PointF((XMin + XMax) / 2, (YMin + YMax) / 2);
            tg.BoundCenter = new PointF(bound.Left + (XMax - XMin) / 2 * tg.Zoom + 2, (bound.Top + bound.Bottom) / 2f);

            using (Pen p = new Pen(Color))
                Render2D(tg, p);

            using (Brush br = new SolidBrush(Color.Black))
            {
                string text = ShapeType.ToString() + " " + ID;
                SizeF size = g.MeasureString(text, font);
                g.DrawString(text, font, br, new PointF(bound.Right - size.Width, (bound.Top + bound.Bottom) / 2 - size.Height / 2));
            }
        }

        [Browsable(false)]
        public abstract float UIRadius { get; }

        public abstract MassPoint[] GetAncherPoints();

        public abstract List<MassLine> GetLines();

        #endregion

        #region Drag Handle

        /// <summary>
        /// The anchor point being dragged; negative when none is.
        /// </summary>
        protected int DragAncherIndex { get; set; }

        public virtual void OnDragBegin(int ancherIdx, int order = 1)
        {
            DragAncherIndex = ancherIdx;
        }

        public virtual void OnDrag(PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All)
        {
        }

        public virtual void OnDragSecondary(PointF pt)
        {
        }

        public virtual void OnDragTertiary(PointF pt)
        {
        }

        public void OnDragEnd()
        {
            DragAncherIndex = -1;
        }

        #endregion

        #region Locks

        private Dictionary<string, bool> locks = new Dictionary<string, bool>();

        /// <summary>
        /// A property never locked reads as unlocked.
        /// </summary>
        public bool GetLocked(string propertyName)
        {
            bool value;
            return locks.TryGetValue(propertyName, out value) && value;
        }

        public void SetLocked(string propertyName, bool value)
        {
            locks[propertyName] = value;
        }

        #endregion
    }
}
