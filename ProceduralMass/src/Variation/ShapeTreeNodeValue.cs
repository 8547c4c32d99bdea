/*
 * Per-node data for the shape tree: an optional shape, its outline as lines with one colour per
 * line, bounding extents, area and volume statistics, and semantic labels shown in a property
 * grid. UpdateStatistic fills these from the node's own shape, or, when there is none, by
 * combining the values of its direct children. Children must therefore be updated before their
 * parent. DrawThumbnail then draws the collected outline, scaled to the node's own extent at the
 * root or to its parent's extent below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using System.ComponentModel;
using ProceduralMass.UI;
using System.Drawing.Design;
using System.Drawing;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Value Associated with Tree Node in Shape Tree
    /// </summary>
    public class ShapeTreeNodeValue
    {
        /// <summary>
        /// Back-reference set by ShapeTreeNode's constructors. UpdateStatistic, when the node has
        /// no shape, and DrawThumbnail both dereference it.
        /// </summary>
        [Browsable(false)]
        internal ShapeTreeNode TreeNode { get; set; }
        /// <summary>
        /// Boundary and Colors are parallel lists: Colors[i] is the colour of Boundary[i], and
        /// UpdateStatistic always adds to both together.
        /// </summary>
        [Browsable(false)]
        public List<MassLine> Boundary { get; protected set; }
        [Browsable(false)]
        public List<Color> Colors { get; protected set; }
        [Browsable(false)]
        public MassShape Shape { get; set; }
        [Browsable(false)]
        public ShapeVertex Vertex { get; set; }

        public ShapeTreeNodeValue()
        {
            Boundary = new List<MassLine>();
            Colors = new List<Color>();
            this.Labels = new List<string>();
        }

        public ShapeTreeNodeValue(MassShape shape)
            : this()
        {
            Shape = shape;
        }

        [Browsable(false)]
        public float XMin { get; protected set; }
        [Browsable(false)]
        public float XMax { get; protected set; }
        [Browsable(false)]
        public float YMin { get; protected set; }
        [Browsable(false)]
        public float YMax { get; protected set; }

        [Category("Statistic")]
        public float ZMin { get; protected set; }
        [Category("Statistic")]
        public float ZMax { get; protected set; }
        [Category("Statistic")]
        public float HeightMin { get; protected set; }
        [Category("Statistic")]
        public float HeightMax { get; protected set; }
        [Category("Statistic")]
        public float Area { get; protected set; }
        [Category("Statistic")]
        public float Volume { get; protected set; }
        /// <summary>
        /// With Area 0, the float division yields NaN or infinity rather than throwing.
        /// </summary>
        [Category("Statistic")]
        public float AvgHeight { get { return Volume / Area; } }

        internal void UpdateStatistic()
        {
            // Each extreme starts at the opposite sentinel so that the first value replaces it. A
            // node with no shape and no children keeps these sentinels and Area 0.
            XMin = float.MaxValue;
            XMax = float.MinValue;
            YMin = float.MaxValue;
            YMax = float.MinValue;
            ZMin = float.MaxValue;
            ZMax = float.MinValue;
            HeightMin = float.MaxValue;
            HeightMax = float.MinValue;
            Area = 0;
            Volume = 0;
            Boundary.Clear();
            Colors.Clear();
            if (Shape != null)
            {
                List<MassLine> lines = Shape.GetLines();
                foreach (MassLine line in lines)
                {
                    // Both endpoints of every line extend the X and Y bounds, and each line gets
                    // the shape's colour.
                    Boundary.Add(new MassLine(line.Point1, line.Point2));
                    Colors.Add(Shape.Color);
                    if (line.Point1.X < XMin) XMin = line.Point1.X;
                    if (line.Point1.X > XMax) XMax = line.Point1.X;
                    if (line.Point1.Y < YMin) YMin = line.Point1.Y;
                    if (line.Point1.Y > YMax) YMax = line.Point1.Y;
                    if (line.Point2.X < XMin) XMin = line.Point2.X;
                    if (line.Point2.X > XMax) XMax = line.Point2.X;
                    if (line.Point2.Y < YMin) YMin = line.Point2.Y;
                    if (line.Point2.Y > YMax) YMax = line.Point2.Y;
                }
                // Example: Z 2, Height 3 and Area 10 give ZMin 2, ZMax 5, a height range of 3 to
                // 3, and Volume 30.
                ZMin = Shape.Z;
                ZMax = Shape.Z + Shape.Height;
                HeightMin = HeightMax = Shape.Height;
                Area = Shape.Area;
                Volume = Shape.Area * Shape.Height;
            }
            else
            {
                // Uses the children's already computed values, with OneLevel limiting foreach to
                // direct children. Area and Volume are summed, so AvgHeight becomes an
                // area-weighted mean: areas 10 and 20 with volumes 30 and 120 give 150 / 30 = 5.
                ShapeTreeNode.Traversal = ShapeTreeNode.TraversalMode.OneLevel;
                foreach (ShapeTreeNode child in TreeNode)
                {
                    ShapeTreeNodeValue value = child.Value;
                    Boundary.AddRange(value.Boundary);
                    Colors.AddRange(value.Colors);
                    if (value.XMin < XMin) XMin = value.XMin;
                    if (value.XMax > XMax) XMax = value.XMax;
                    if (value.YMin < YMin) YMin = value.YMin;
                    if (value.YMax > YMax) YMax = value.YMax;
                    if (value.ZMin < ZMin) ZMin = value.ZMin;
                    if (value.ZMax > ZMax) ZMax = value.ZMax;
                    if (value.HeightMin < HeightMin) HeightMin = value.HeightMin;
                    if (value.HeightMax > HeightMax) HeightMax = value.HeightMax;
                    Area += value.Area;
                    Volume += value.Volume;
                }
            }
        }

        public void DrawThumbnail(Graphics g, Rectangle bound, Font font)
        {
            ThumbmailGraphics tg = new ThumbmailGraphics(g);
            //Set Zoom Factor
            //Set Center
            if(TreeNode.Parent == null)
            {
                // A root fits its own extent, and the 60/64 factor leaves a margin. Example: a
                // 128x64 bound and a 10x4 extent give min(12.8, 16) * 0.9375 = 12.
                tg.Zoom = (float)Math.Min(bound.Width / (this.XMax - this.XMin), bound.Height / (this.YMax - this.YMin)) * 60.0f / 64.0f;
                tg.Center = new PointF((XMin + XMax) / 2, (YMin + YMax) / 2);
                // x is the bound's left plus half the scaled width plus 2 (for example 0 + 5 * 12
                // + 2 = 62); y is the bound's vertical middle.
                tg.BoundCenter = new PointF(bound.Left + (XMax - XMin) / 2 * tg.Zoom + 2, (float)(bound.Top + bound.Bottom) / 2);
            }
            else
            {
                // A child uses its parent's extent, so all children of one node are drawn with the
                // same zoom and centre.
                ShapeTreeNodeValue parentValue = TreeNode.Parent.Value;
                tg.Zoom = (float)Math.Min(bound.Width / (parentValue.XMax - parentValue.XMin), bound.Height / (parentValue.YMax - parentValue.YMin)) * 60.0f / 64.0f;
                tg.Center = new PointF((parentValue.XMin + parentValue.XMax) / 2, (parentValue.YMin + parentValue.YMax) / 2);
                tg.BoundCenter = new PointF(bound.Left + (parentValue.XMax - parentValue.XMin) / 2 * tg.Zoom + 2, (float)(bound.Top + bound.Bottom) / 2);
            }
            //Draw Content
            using (Pen pen = new Pen(Color.Transparent, 2))
            {
                // The pen's colour is replaced for each line from the parallel Colors list; the
                // using block disposes the pen afterwards.
                for (int i = 0; i < Boundary.Count; i++)
                {
                    pen.Color = Colors[i];
                    tg.DrawLine(pen, (PointF)Boundary[i].Point1, (PointF)Boundary[i].Point2);
                }
            }
        }

        [Browsable(false)]
        public ShapeGraph Graph { get; set; }

        /// <summary>
        /// Edited in the property grid with the string collection editor and converted by
        /// StringListConverter; ShapeTreeNode saves the labels as one comma-joined attribute.
        /// </summary>
        [Category("Semantic")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [TypeConverter(typeof(StringListConverter))]
        public List<string> Labels { get; protected set; }

        /// <summary>
        /// Saved as the SemanticLevel attribute; Load defaults it to 0.
        /// </summary>
        [Category("Semantic")]
        public int SemanticLevel { get; set; }

    }
}
