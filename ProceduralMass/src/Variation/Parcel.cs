/*
 * Holds a land parcel as a closed outline of edges, each flagged as street or not, with optional
 * construction outline, hole rings, park flag and raw config node. Parcels come from XML through
 * Load or LoadList, or from a building's unioned footprint through Create, and are written back
 * with Save or SaveList. Render2D draws them, and several containment tests (IsInside,
 * IsSureInside, IsNearInside) compare a MassShape against the outline. Every ring is stored as a
 * list of MassLine where each line's Point1 is a vertex and Point2 is the next vertex, wrapping
 * from the last vertex to the first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ProceduralMass.Mass;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.UI;
using ClipperLib;

namespace ProceduralMass.Variation {
    /// <summary>
    /// Most members read vertices from Point1 only, so Lines must stay a closed ring in vertex
    /// order for drawing, saving, area and containment to agree.
    /// </summary>
    public class Parcel {
        public List<MassLine> Lines { get; protected set; }
        /// <summary>
        /// Parallel to Lines by index: IsStreets[i] describes Lines[i], so both lists must be added
        /// to together, as Load and Create do.
        /// </summary>
        public List<bool> IsStreets { get; protected set; }

        public List<MassLine> ConstructionLines { get; set; }
        /// <summary>
        /// Parallel to ConstructionLines; Save reads it by the same index, so it must be at least
        /// as long when it is set.
        /// </summary>
        public List<bool> ConstructionAttachs { get; set; }

        public XmlNode ConfigNode { get; set; }

        public bool Park { get; set; }

        public List<MassLine> HoleLines { get; protected set; }
        /// <summary>
        /// Start index in HoleLines of each hole ring; hole h runs up to the next entry, or to the
        /// end of HoleLines for the last hole.
        /// </summary>
        public List<int> HoleGroup { get; protected set; }

        public Dictionary<int, Tuple<float, float>> NeighborPos { get; protected set; }

        public Parcel() {
            Lines = new List<MassLine>();
            IsStreets = new List<bool>();
            NeighborPos = new Dictionary<int, Tuple<float, float>>();
        }

        /// <summary>
        /// Parks are filled as one polygon; other parcels draw street edges thick, the remaining
        /// outline, holes and construction edges thin.
        /// </summary>
        public void Render2D(CanvasGraphics g) {
            if (!VisualManager.ShowParcel) {
                return;
            }
            if (Park) {
                //ground
                using (Brush brush = new SolidBrush(Color.PaleGreen)) {
                    PointF[] points = new PointF[Lines.Count];
                    for (int i = 0; i < Lines.Count; i++) {
                        points[i] = Lines[i].Point1;
                    }
                    g.FillPolygon(brush, points);
                }
            } else {
                //street
                using (Pen pen = new Pen(Color.GreenYellow, 4)) {
                    for (int i = 0; i < Lines.Count; i++) {
                        // Streets and ordinary edges are drawn in separate passes, so each pen is
                        // created once.
                        if (IsStreets[i]) {
                            g.DrawLine(pen, Lines[i].Point1, Lines[i].Point2);
                        }
                    }
                }

                //block
                using (Pen pen = new Pen(Color.Black, 1)) {
                    for (int i = 0; i < Lines.Count; i++) {
                        if (!IsStreets[i]) {
                            g.DrawLine(pen, Lines[i].Point1, Lines[i].Point2);
                        }
                    }
                    if (HoleLines != null) {
                        for (int i = 0; i < HoleLines.Count; i++) {
                            g.DrawLine(pen, HoleLines[i].Point1, HoleLines[i].Point2);
                        }
                    }
                }
                
                //construction
                if (ConstructionLines != null) {
                    using (Pen pen = new Pen(Color.PaleGreen, 1)) {
                        for (int i = 0; i < ConstructionLines.Count; i++) {
                            g.DrawLine(pen, ConstructionLines[i].Point1, ConstructionLines[i].Point2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vertices are written from Point1 in ring order; Load rebuilds the Point2 links from that
        /// order.
        /// </summary>
        public XmlNode Save(XmlDocument xmlDoc) {
            XmlNode xmlNode = xmlDoc.CreateElement("Parcel");
            for (int i = 0; i < Lines.Count; i++) {
                XmlNode newNode = xmlNode.AppendChild(xmlDoc.CreateElement("Vertex"));
                XmlIO.SetAttribute(newNode, xmlDoc, "X", Lines[i].Point1.X);
                XmlIO.SetAttribute(newNode, xmlDoc, "Y", Lines[i].Point1.Y);
                XmlIO.SetAttribute(newNode, xmlDoc, "IsStreet", IsStreets[i]);
            }

            // Park is written only when true, matching the false default Load uses.
            if (Park) {
                XmlIO.SetAttribute(xmlNode, xmlDoc, "Park", true);
            }

            if (ConstructionLines != null) {
                XmlNode newNode = xmlNode.AppendChild(xmlDoc.CreateElement("Construction"));
                for (int i = 0; i < ConstructionLines.Count; i++) {
                    XmlNode newNode1 = newNode.AppendChild(xmlDoc.CreateElement("Vertex"));
                    XmlIO.SetAttribute(newNode1, xmlDoc, "X", ConstructionLines[i].Point1.X);
                    XmlIO.SetAttribute(newNode1, xmlDoc, "Y", ConstructionLines[i].Point1.Y);
                    // Attach is written only when false, because Load defaults it to true, so a
                    // round trip keeps the same flags.
                    if (ConstructionAttachs != null && !ConstructionAttachs[i]) {
                        XmlIO.SetAttribute(newNode1, xmlDoc, "Attach", false);
                    }
                }
            }

            return xmlNode;
        }

        public static XmlNode SaveList(List<Parcel> parcels, XmlDocument xmlDoc) {
            XmlNode parcelsNode = xmlDoc.CreateElement("Parcels");
            foreach (Parcel parcel in parcels) {
                parcelsNode.AppendChild(parcel.Save(xmlDoc));
            }
            return parcelsNode;
        }

        public static Parcel Load(XmlNode xmlNode) {
            Parcel parcel = new Parcel();
            // Only a Parcel element is accepted; anything else throws FormatException.
            if (xmlNode.Name != "Parcel") {
                throw new FormatException();
            }

            parcel.Park = XmlIO.GetAttributeBool(xmlNode, "Park", false);

            foreach (XmlNode child in xmlNode) {
                if (child.Name == "Vertex") {
                    PointF p = new PointF(XmlIO.GetAttributeFloat(child, "X"), XmlIO.GetAttributeFloat(child, "Y"));
                    // Each line starts degenerate at its own vertex; the loop below points Point2
                    // at the next vertex once all vertices are known.
                    parcel.Lines.Add(new MassLine(p, p));
                    parcel.IsStreets.Add(XmlIO.GetAttributeBool(child, "IsStreet"));
                }
            }
            for (int i = 0; i < parcel.Lines.Count; i++) {
                parcel.Lines[i].Point2 = parcel.Lines[(i + 1) % parcel.Lines.Count].Point1;
            }

            XmlNode construction = xmlNode.SelectSingleNode("Construction");
            if (construction != null) {
                parcel.ConstructionLines = new List<MassLine>();
                parcel.ConstructionAttachs = new List<bool>();
                foreach (XmlNode child in construction) {
                    if (child.Name == "Vertex") {
                        PointF p = new PointF(XmlIO.GetAttributeFloat(child, "X"), XmlIO.GetAttributeFloat(child, "Y"));
                        parcel.ConstructionLines.Add(new MassLine(p, p));
                        // A missing Attach attribute counts as attached.
                        parcel.ConstructionAttachs.Add(XmlIO.GetAttributeBool(child, "Attach", true));
                    }
                }
                for (int i = 0; i < parcel.ConstructionLines.Count; i++) {
                    parcel.ConstructionLines[i].Point2 = parcel.ConstructionLines[(i + 1) % parcel.ConstructionLines.Count].Point1;
                }
            }

            // Each Hole element becomes one closed ring appended to HoleLines. For example, holes
            // with 4 and 3 vertices give HoleLines of 7 lines and HoleGroup [0, 4].
            XmlNodeList holes = xmlNode.SelectNodes("Hole");
            if (holes.Count > 0) {
                parcel.HoleLines = new List<MassLine>();
                parcel.HoleGroup = new List<int>();
                int i = 0;
                foreach (XmlNode hole in holes) {
                    parcel.HoleGroup.Add(i);
                    int start = i;
                    foreach (XmlNode child in hole) {
                        if (child.Name == "Vertex") {
                            PointF p = new PointF(XmlIO.GetAttributeFloat(child, "X"), XmlIO.GetAttributeFloat(child, "Y"));
                            parcel.HoleLines.Add(new MassLine(p, p));
                            // i advances only for Vertex children.
                            i++;
                        }
                    }
                    // A hole with no Vertex children leaves end equal to start, so its range is
                    // empty and the closing step below is skipped.
                    int end = i;
                    for (int j = start; j < end - 1; j++) {
                        parcel.HoleLines[j].Point2 = parcel.HoleLines[j + 1].Point1;
                    }
                    if (end > start) {
                        parcel.HoleLines[end - 1].Point2 = parcel.HoleLines[start].Point1;
                    }
                }
            }

            // Stays null when the element has no Config child.
            parcel.ConfigNode = xmlNode.SelectSingleNode("Config");

            return parcel;
        }

        public static List<Parcel> LoadList(XmlNode xmlNode) {
            List<Parcel> parcels = new List<Parcel>();
            // Every child node is passed to Load, so any child that is not a Parcel element makes
            // the whole list fail with FormatException.
            if (xmlNode.Name != "Parcels") {
                throw new FormatException();
            }
            foreach (XmlNode child in xmlNode) {
                parcels.Add(Load(child));
            }

            return parcels;
        }

        /// <summary>
        /// Collects the distinct edge orientations of the outline, folded into the range 0 to π/2
        /// so that perpendicular edges count as the same grid direction.
        /// </summary>
        public List<float> GetAngles() {
            List<float> angles = new List<float>();
            foreach (MassLine l in Lines) {
                float angle = l.Dir;
                // Folding by π/2 maps 3π/4 to π/4 and π to π/2; the loop below maps -π/4 to π/4.
                while (angle > Math.PI / 2) {
                    angle -= (float)(Math.PI / 2);
                }
                while (angle < 0) {
                    angle += (float)(Math.PI / 2);
                }
                // Angles within the threshold of 0 or π/2 are both snapped to 0, so axis-aligned
                // edges all give a single 0 entry.
                if (Math.Abs(angle) < Settings.NumericAngleThreshold || Math.Abs(angle - Math.PI / 2) < Settings.NumericAngleThreshold) {
                    angle = 0;
                }
                bool newAngle = false;
                foreach (float a in angles) {
                    float existAngle = (float)a;
                    if (Math.Abs(existAngle - angle) < Settings.NumericAngleThreshold) {
                        // The flag is set when a close angle is already in the list, and the angle
                        // is added only when no match was found.
                        newAngle = true;
                        break;
                    }
                }
                if (!newAngle) {
                    angles.Add(angle);
                }
            }
            return angles;
        }

        /// <summary>
        /// Builds an all non-street parcel from a building's footprint. A single shape is used as
        /// is; several shapes are unioned and must merge into exactly one polygon, otherwise
        /// ArgumentException is thrown.
        /// </summary>
        public static Parcel Create(MassBuilding building) {
            Parcel parcel = new Parcel();
           
            PointF[][] paths = new PointF[building.Shapes.Count][];
            for (int i = 0; i < building.Shapes.Count; i++) {
                List<MassLine> lines = building.Shapes[i].GetLines();
                paths[i] = new PointF[lines.Count];
                for (int j = 0; j < lines.Count; j++) {
                    paths[i][j] = lines[j].Point1;
                }
            }
            PointF[] vertices;
            if (paths.Length == 1) {
                vertices = paths[0];
            } else {
                Tuple<PointF[][], bool[]> pathsInfo = BooleanShape.UnionPolygon(paths);
                if (pathsInfo.Item1.Length != 1) {
                    throw new ArgumentException();
                }
                vertices = pathsInfo.Item1[0];
            }
            for (int i = 0; i < vertices.Length; i++) {
                parcel.Lines.Add(new MassLine(vertices[i], vertices[(i + 1) % vertices.Length]));
                parcel.IsStreets.Add(false);
            }

            return parcel;
        }

        /// <summary>
        /// Tests whether the shape lies within the outline and its holes using Clipper on an
        /// integer grid, where each coordinate is divided by NumericThreshold and rounded.
        /// </summary>
        public bool IsInside(MassShape shape) {
            List<List<IntPoint>> polygons = new List<List<IntPoint>>();
            List<IntPoint> path = new List<IntPoint>();
            for (int i = 0; i < Lines.Count; i++) {
                path.Add(new IntPoint((long)Math.Round(Lines[i].Point1.X / Settings.NumericThreshold), (long)Math.Round(Lines[i].Point1.Y / Settings.NumericThreshold)));
            }
            polygons.Add(path);

            if (HoleLines != null) {
                for (int h = 0; h < HoleGroup.Count; h++) {
                    List<IntPoint> polygon = new List<IntPoint>();
                    for (int i = HoleGroup[h]; i < (h < HoleGroup.Count - 1 ? HoleGroup[h + 1] : HoleLines.Count); i++) {
                        polygon.Add(new IntPoint((long)Math.Round(HoleLines[i].Point1.X / Settings.NumericThreshold), (long)Math.Round(HoleLines[i].Point1.Y / Settings.NumericThreshold)));
                    }
                    polygons.Add(polygon);
                }
            }

            // The clip rings are offset by 2 grid units with a miter limit of 100, so shape edges
            // lying on or just past the boundary are tolerated.
            polygons = Clipper.OffsetPolygons(polygons, 2.0, JoinType.jtMiter, 100.0);

            List<List<IntPoint>> subj = new List<List<IntPoint>>();
            List<IntPoint> sp = new List<IntPoint>();

            List<MassLine> sLines = shape.GetLines();
            for (int i = 0; i < sLines.Count; i++) {
                sp.Add(new IntPoint((long)Math.Round(sLines[i].Point1.X / Settings.NumericThreshold), (long)Math.Round(sLines[i].Point1.Y / Settings.NumericThreshold)));
            }
            subj.Add(sp);

            Clipper c = new Clipper();
            c.AddPolygons(polygons, PolyType.ptClip);
            c.AddPolygon(sp, PolyType.ptSubject);

            List<List<IntPoint>> polytree = new List<List<IntPoint>>();
            // The difference leaves the parts of the shape that fall outside the grown clip area,
            // using the positive fill rule for both inputs.
            c.Execute(ClipType.ctDifference, polytree, PolyFillType.pftPositive, PolyFillType.pftPositive);

            foreach (List<IntPoint> pl in polytree) {
                if (pl.Count > 2) {
                    for (int j = 1; j < pl.Count; j++) {
                        // A leftover ring whose points all lie within 1 grid unit of its first
                        // point is treated as rounding noise; any wider leftover means the shape
                        // sticks out.
                        if (Math.Abs(pl[j].X - pl[0].X) > 1 || Math.Abs(pl[j].Y - pl[0].Y) > 1) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every shape vertex is on the non-negative side of every outline
        /// edge's line. For a convex outline wound with its interior on that side, this means the
        /// shape lies inside it.
        /// </summary>
        public bool IsSureInside(MassShape shape) {
            List<MassLine> lines1 = shape.GetLines();
            PointF[] verts = new PointF[lines1.Count];
            for (int i = 0; i < lines1.Count; i++) {
                verts[i] = lines1[i].Point1;
            }
            for (int i = 0; i < Lines.Count; i++) {
                for (int j = 0; j < verts.Length; j++) {
                    // Cross product of the edge direction and the vector to the vertex: for edge
                    // (0,0) to (10,0) and vertex (5,-2) it gives 10·(-2) − 0·5 = -20, which
                    // rejects.
                    float ret = (Lines[i].Point2.X - Lines[i].Point1.X) * (verts[j].Y - Lines[i].Point1.Y)
                                - (Lines[i].Point2.Y - Lines[i].Point1.Y) * (verts[j].X - Lines[i].Point1.X);
                    if (ret < -Settings.NumericThreshold) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false if any parcel vertex lies inside the shape, or if any parcel edge contains
        /// the point MassLine.Intersect gives for it and a shape edge according to that edge's
        /// IsInside.
        /// </summary>
        public bool IsNearInside(MassShape shape) {
            List<MassLine> lines1 = shape.GetLines();
            PointF[] verts = new PointF[lines1.Count];
            for (int i = 0; i < lines1.Count; i++) {
                verts[i] = lines1[i].Point1;
            }
            foreach (MassLine l in Lines) {
                if (IsPointInShape(l.Point1, verts)) {
                    return false;
                }
            }
            foreach (MassLine l1 in Lines) {
                foreach (MassLine l2 in lines1) {
                    if (l1.IsInside(MassLine.Intersect(l1, l2))) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Even-odd ray casting: it toggles for each polygon edge that crosses the point's
        /// horizontal line to the left of the point, so an odd count means inside.
        /// </summary>
        private static bool IsPointInShape(PointF point, params PointF[] verts) {
            bool c = false;
            int j = verts.Length - 1;
            float testx = point.X;
            float testy = point.Y;
            for (int i = 0; i < verts.Length; i++) {
                PointF pi = verts[i];
                PointF pj = verts[j];
                // The half-open test counts a vertex on the ray for only one of its two edges, and
                // it guarantees pi.Y differs from pj.Y, so the division below never divides by
                // zero.
                if ((pi.Y < testy && pj.Y >= testy) || (pj.Y < testy && pi.Y >= testy)) {
                    // For square (0,0),(10,0),(10,10),(0,10) and point (5,5), only the edge at x =
                    // 0 crosses left of x = 5, giving one toggle and a result of true.
                    if (pi.X + (testy - pi.Y) / (pj.Y - pi.Y) * (pj.X - pi.X) < testx) {
                        c = !c;
                    }
                }
                j = i;
            }
            return c;
        }

        /// <summary>
        /// Bounding-box values taken from the vertices; Enumerable.Min and Max throw
        /// InvalidOperationException when Lines is empty.
        /// </summary>
        public float XMin { get { return Lines.Min(l => l.Point1.X); } }
        public float XMax { get { return Lines.Max(l => l.Point1.X); } }
        public float YMin { get { return Lines.Min(l => l.Point1.Y); } }
        public float YMax { get { return Lines.Max(l => l.Point1.Y); } }

        /// <summary>
        /// Passes the outline vertices in ring order to Area.CalArea; holes are not subtracted.
        /// </summary>
        public float Area() {
            PointF[] pts = new PointF[Lines.Count];
            for (int i = 0; i < pts.Length; i++) {
                pts[i] = Lines[i].Point1;
            }
            return Utility.Geometry.Area.CalArea(pts);
        }

        /// <summary>
        /// Requires ConstructionLines to be set, since it is read without a null check.
        /// </summary>
        public float ConstructionArea() {
            PointF[] pts = new PointF[ConstructionLines.Count];
            for (int i = 0; i < pts.Length; i++) {
                pts[i] = ConstructionLines[i].Point1;
            }
            return Utility.Geometry.Area.CalArea(pts);
        }

        /// <summary>
        /// Extra vertices along one side pull the result toward that side, so it can differ from
        /// the area centroid; with no lines it divides zero by zero and gives NaN.
        /// </summary>
        public PointF Center() {
            // This returns the average of the vertex coordinates.
            return new PointF(Lines.Sum(l => l.Point1.X) / Lines.Count, Lines.Sum(l => l.Point1.Y) / Lines.Count);
        }
    }
}
