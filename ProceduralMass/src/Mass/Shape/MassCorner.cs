/*
 * Builds a four-sided shape whose corners are the intersections of chosen edges from up to four
 * rectangles. SetRef, FinishLoad and CloneAttributes each set the references and then call
 * UpdateCorner, which rewrites Vertices. UpdateStatistic, both Render2D overloads,
 * Create3DRendering, GetLines and Area all read Vertices. Loading takes two steps: LoadAttributes
 * stores rectangle IDs, and FinishLoad later turns them into rectangles. The references must be
 * set before UpdateCorner runs, or it throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using ProceduralMass.Utility;
using SlimDX;
using ProceduralMass.UI;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Optimization;

namespace ProceduralMass.Mass.Shape
{
    /// <summary>
    /// Quadrilateral filling the corner between rectangles. Each vertex is the intersection of two
    /// referenced rectangle edges, so it must be rebuilt whenever those rectangles change.
    /// </summary>
    public class MassCorner : MassShape
    {
        /// <summary>
        /// UpdateCorner overwrites the entries in place, so this array instance is kept for the
        /// life of the shape.
        /// </summary>
        public PointF[] Vertices = new PointF[4];
        /// <summary>
        /// These IDs hold only what LoadAttributes reads, until FinishLoad resolves them to
        /// rectangles.
        /// </summary>
        private int RefRect1ID;
        private int RefRect2ID;
        private int RefRect3ID;
        private int RefRect4ID;

        public MassCorner()
            : base(true)
        {

        }

        public MassRectangle RefRect1 { get; set; }
        public MassRectangle RefRect2 { get; set; }
        public MassRectangle RefRect3 { get; set; }
        public MassRectangle RefRect4 { get; set; }
        /// <summary>
        /// Each RefLine value indexes the list returned by its rectangle's GetLines, so it must lie
        /// within that list's range.
        /// </summary>
        public int RefLine1 { get; set; }
        public int RefLine2 { get; set; }
        public int RefLine3 { get; set; }
        public int RefLine4 { get; set; }
        /// <summary>
        /// All eight references are assigned before the recompute, so UpdateCorner never sees a mix
        /// of old and new references.
        /// </summary>
        public void SetRef(MassRectangle refRect1, int refLine1, MassRectangle refRect2, int refLine2, MassRectangle refRect3, int refLine3, MassRectangle refRect4, int refLine4)
        {
            RefRect1 = refRect1;
            RefRect2 = refRect2;
            RefRect3 = refRect3;
            RefRect4 = refRect4;
            RefLine1 = refLine1;
            RefLine2 = refLine2;
            RefLine3 = refLine3;
            RefLine4 = refLine4;
            UpdateCorner();
        }
        /// <summary>
        /// Vertex order is fixed as follows: l3∩l4, l1∩l3, l1∩l2, l2∩l4. Rendering, GetLines and
        /// Area all assume this cyclic order.
        /// </summary>
        public void UpdateCorner()
        {
            // The edges are fetched fresh from each rectangle, so calling this after a rectangle
            // moves picks up its new geometry.
            var l1 = RefRect1.GetLines()[RefLine1];
            var l2 = RefRect2.GetLines()[RefLine2];
            var l3 = RefRect3.GetLines()[RefLine3];
            var l4 = RefRect4.GetLines()[RefLine4];

            // With this order, side V0→V1 lies on l3, V1→V2 on l1, V2→V3 on l2 and V3→V0 on l4.
            Vertices[0] = MassLine.Intersect(l3,l4);
            Vertices[1] = MassLine.Intersect(l1,l3);
            Vertices[2] = MassLine.Intersect(l1,l2);
            Vertices[3] = MassLine.Intersect(l2,l4);
        }



        internal protected override int FacadeNumber { get { return 4; } }
        /// <summary>
        /// Sets the axis-aligned bounding box of the four vertices.
        /// </summary>
        public override void UpdateStatistic()
        {
            XMin = Math.Min(Math.Min(Vertices[0].X, Vertices[1].X), Math.Min(Vertices[2].X, Vertices[3].X));
            XMax = Math.Max(Math.Max(Vertices[0].X, Vertices[1].X), Math.Max(Vertices[2].X, Vertices[3].X));
            YMin = Math.Min(Math.Min(Vertices[0].Y, Vertices[1].Y), Math.Min(Vertices[2].Y, Vertices[3].Y));
            YMax = Math.Max(Math.Max(Vertices[0].Y, Vertices[1].Y), Math.Max(Vertices[2].Y, Vertices[3].Y));
        }
        public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol,
            DataStream dsIndex,
            ref uint currentIndex,
            DataStream dsVerticesPos)
        {
            // The start position is saved so that IndexNum counts only the indices this shape
            // writes, including those written by CreateFacade.
            long pos = dsIndex.Position;
            for (int i = 0; i < 4; i++)
            {
                // a wraps from 3 to 0, which closes the loop. One facade is built per side, which
                // matches FacadeNumber.
                int a = (i + 1) % 4;
                CreateFacade(new Vector2(Vertices[i].X, Vertices[i].Y), new Vector2(Vertices[a].X, Vertices[a].Y), dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
            }
            for (int i = 0; i < 4; i++)
            {
                // The cap vertices sit at height 1, the same height as the last outline ring. The
                // index triangles below refer to them as currentIndex to currentIndex+3.
                dsPos.Write(GetVector4(Vertices[i].X, Vertices[i].Y, 1f));
                dsNormal.Write(new Vector3(0,0,-1));
                dsCol.Write(new Vector4(Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f));
            }
            // Writes Floors+1 outline rings, each closed by repeating vertex 0, so every ring has
            // 5 vertices.
            for (int f = 0; f <= Floors; f++)
            {
                // Floors is 4 in this example, so the ring heights are 0, 0.25, 0.5, 0.75 and 1.
                float height = ((1f / Floors) * f);
                for (int i = 0; i < 4; i++)
                {
                    dsVerticesPos.Write(GetVector4(Vertices[i].X, Vertices[i].Y, height));
                }
                dsVerticesPos.Write(GetVector4(Vertices[0].X, Vertices[0].Y, height));
                LineVerticesNum = 5;
            }

            // The top face is split into two triangles, (0,1,2) and (0,2,3).
            dsIndex.WriteRange(new uint[]{currentIndex,currentIndex+1,currentIndex+2,
																	currentIndex,currentIndex+2,currentIndex+3});
            // This advances past the four cap vertices. CreateFacade has already advanced
            // currentIndex for its own vertices through ref.
            currentIndex += 4;

            // The byte span is divided by 4 bytes per uint to give the index count.
            IndexNum = (int)(dsIndex.Position - pos) / sizeof(uint);

        }
        public override void Render2D(IGraphics g, Brush b)
        {
            g.FillPolygon(b, Vertices);
        }
        public override void Render2D(IGraphics g, Pen pen)
        {
            for (int i = 0; i < 4; i++)
            {
                int a = (i + 1) % 4;
                g.DrawLine(pen,TransformPoint(Vertices[i]),TransformPoint(Vertices[a]));
            }
        }
        public override float UIRadius { get { return 0; } }
        /// <summary>
        /// The shape has no anchor points, and UIRadius is 0 to match.
        /// </summary>
        public override MassPoint[] GetAncherPoints()
        {
            return new MassPoint[0];
        }


        protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
        {
            // Rectangles are saved by ID, not as objects. LoadAttributes reads the same attribute
            // names back.
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefRect1", RefRect1.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefRect2", RefRect2.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefRect3", RefRect3.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefRect4", RefRect4.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefLine1", RefLine1);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefLine2", RefLine2);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefLine3", RefLine3);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "RefLine4", RefLine4);
        }
        /// <summary>
        /// Older files that store only two references default to reusing RefRect1 and RefRect2,
        /// with edges adjacent to RefLine1 and RefLine2.
        /// </summary>
        protected override void LoadAttributes(XmlNode xmlNode)
        {
            // Only the IDs are read here. The RefRect properties stay unchanged until FinishLoad.
            // For example, RefLine1 = 2 defaults RefLine3 to 3, and RefLine2 = 0 defaults RefLine4
            // to 3.
            RefRect1ID = XmlIO.GetAttributeInt(xmlNode, "RefRect1");
            RefRect2ID = XmlIO.GetAttributeInt(xmlNode, "RefRect2");
            RefRect3ID = XmlIO.GetAttributeInt(xmlNode, "RefRect3",RefRect1ID);
            RefRect4ID = XmlIO.GetAttributeInt(xmlNode, "RefRect4",RefRect2ID);
            RefLine1 = XmlIO.GetAttributeInt(xmlNode, "RefLine1");
            RefLine2 = XmlIO.GetAttributeInt(xmlNode, "RefLine2");
            RefLine3 = XmlIO.GetAttributeInt(xmlNode, "RefLine3", (RefLine1 + 1) % 4);
            RefLine4 = XmlIO.GetAttributeInt(xmlNode, "RefLine4", (RefLine2 + 3) % 4);
        }
        /// <summary>
        /// IDs are resolved after all shapes have loaded. First throws if an ID is missing.
        /// </summary>
        public void FinishLoad(MassBuilding building)
        {
            // The as cast yields null if the matching shape is not a MassRectangle, and
            // UpdateCorner would then throw.
            RefRect1 = building.Shapes.First(ms => { return ms.ID == RefRect1ID; }) as MassRectangle;
            RefRect2 = building.Shapes.First(ms => { return ms.ID == RefRect2ID; }) as MassRectangle;
            RefRect3 = building.Shapes.First(ms => { return ms.ID == RefRect3ID; }) as MassRectangle;
            RefRect4 = building.Shapes.First(ms => { return ms.ID == RefRect4ID; }) as MassRectangle;
            UpdateCorner();
        }

        public override List<MassLine> GetLines()
        {
            // Edge i runs from vertex i to vertex i+1, and the last edge wraps to vertex 0. These
            // lines are new objects, not the referenced rectangles' edges.
            List<MassLine> lines = new List<MassLine>();
            for (int i = 0; i < 4; i++)
            {
                lines.Add(new MassLine(Vertices[i],Vertices[(i+1)%4]));
            }
            return lines;
        }
        
        /// <summary>
        /// For the unit square (0,0),(1,0),(1,1),(0,1), each triangle term is 1, so the sum is 2
        /// and the area is 1.
        /// </summary>
        public override float Area
        {
            get 
            {
                // Area of triangles (0,1,2) and (0,2,3). The signed sum is made positive
                // whatever the vertex winding.
                return Math.Abs(-(Vertices[0].X - Vertices[1].X) * (Vertices[2].Y - Vertices[1].Y) + (Vertices[0].Y - Vertices[1].Y) * (Vertices[2].X - Vertices[1].X) +
                    (Vertices[0].X - Vertices[3].X) * (Vertices[2].Y - Vertices[3].Y) - (Vertices[0].Y - Vertices[3].Y) * (Vertices[2].X - Vertices[3].X))/2;
            }
        }

        /// <summary>
        /// Shares the same reference rectangles with the clone rather than copying them.
        /// </summary>
        public override void CloneAttributes(MassShape shape)
        {
            // The as cast gives null for a shape that is not a MassCorner, and the next line then
            // throws. The final UpdateCorner fills the clone's own Vertices array.
            MassCorner corner = shape as MassCorner;
            corner.RefRect1 = this.RefRect1;
            corner.RefRect2 = this.RefRect2;
            corner.RefRect3 = this.RefRect3;
            corner.RefRect4 = this.RefRect4;
            corner.RefLine1 = this.RefLine1;
            corner.RefLine2 = this.RefLine2;
            corner.RefLine3 = this.RefLine3;
            corner.RefLine4 = this.RefLine4;
            corner.UpdateCorner();
        }
    }
}
