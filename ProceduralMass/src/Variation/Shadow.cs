/*
 * Builds ground-plane footprints of a mass building lit from LightDirection. The Building setter
 * also feeds a UnionShape, whose per-level outline union (index f−1 for level f) drives the
 * methods, so Building must be assigned before any call. Each method turns the light into a
 * horizontal offset per floor, taken from the first shape's height per floor, and sweeps outline
 * edges along it into quads. GetShadow unions the quads on edges facing one side into the cast
 * shadow. GetInnerShadow collects per-band quads on edges facing the other side, together with
 * their wall area. The two single-edge methods each build one such quad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Utility;
using SlimDX;

namespace ProceduralMass.Variation
{
    public class Shadow
    {
        private UnionShape Union;
        private MassBuilding _building;
        /// <summary>
        /// Building
        /// </summary>
        public MassBuilding Building
        {
            get { return this._building; }
            set
            {
                // Keeps the union helper on the same building, so its outlines are computed from
                // the building just set.
                this._building = value;
                this.Union.Building = value;
            }
        }
        public Vector3 LightDirection { get; set; }
        public Shadow()
        {
            this.Union = new UnionShape();
        }
        public Tuple<PointF[][], bool[]> GetShadow()
        {
            if (this.Building.Shapes.Count == 0) return new Tuple<PointF[][], bool[]>(new PointF[0][], new bool[0]);
            // Horizontal shift of a point per floor of height: the light's X/Z and Y/Z times one
            // floor's height, taken from the first shape. For example, light (1, 0, 2) with a
            // height of 30 over 10 floors gives (1.5, 0).
            MassVector oneFloor = new MassVector(LightDirection.X / LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors, LightDirection.Y / LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors);
            List<Tuple<PointF[][], bool[]>> unionAll = this.Union.GetBoundaryUnion(false);
            HashSet<int> floors = new HashSet<int>();
            foreach (MassShape shape in this.Building.Shapes) floors.Add(shape.Floors);
            List<PointF[]> polygons = new List<PointF[]>();
            // Each distinct floor count is a roof level; the union outline at that level is moved
            // to its projection by oneFloor × f.
            foreach (int f in floors)
            {
                PointF[][] topPolygons = new PointF[unionAll[f - 1].Item1.Length][];
                bool[] topOuters = new bool[unionAll[f - 1].Item2.Length];
                for (int a = 0; a < topPolygons.Length; a++)
                {
                    topPolygons[a] = new PointF[unionAll[f - 1].Item1[a].Length];
                    for (int b = 0; b < topPolygons[a].Length; b++)
                    {
                        topPolygons[a][b] = new PointF(unionAll[f - 1].Item1[a][b].X + oneFloor.X * f, unionAll[f - 1].Item1[a][b].Y + oneFloor.Y * f);
                    }
                    topOuters[a] = unionAll[f - 1].Item2[a];
                }
                for (int a = 0; a < topPolygons.Length; a++)
                {
                    for (int b = 0; b < topPolygons[a].Length; b++)
                    {
                        PointF v1 = unionAll[f - 1].Item1[a][b];
                        PointF v2 = unionAll[f - 1].Item1[a][(b + 1) % unionAll[f - 1].Item1[a].Length];
                        // This is the Z component of oneFloor × edge. The threshold scales with
                        // both lengths, so it tests the sine of their angle, dropping edges nearly
                        // parallel to the light and edges facing the other way.
                        float cross = oneFloor.X * (v2.Y - v1.Y) + oneFloor.Y * (v1.X - v2.X);
                        if (cross <= Common.Settings.NumericThreshold * oneFloor.Length * new MassLine(v1, v2).Length) continue;
                        // Quad from the projected edge back to the edge itself, covering the
                        // ground swept by the light over that wall's full height.
                        PointF[] f3 = new PointF[4];
                        f3[0] = topPolygons[a][b];
                        f3[1] = topPolygons[a][(b + 1) % topPolygons[a].Length];
                        f3[2] = v2;
                        f3[3] = v1;
                        polygons.Add(f3);
                    }
                }
            }
            // Overlapping quads from all levels and edges merge into one set of outlines with
            // outer flags.
            return BooleanShape.UnionPolygon(polygons.ToArray());
        }
        public List<InnerShadow> GetInnerShadow()
        {
            float totalArea;
            return GetInnerShadow(out totalArea);
        }
        /// <summary>
        /// Walks roof levels upward and treats each wall band between the previous level and this
        /// one using this level's outline. Each quad lies on the ground between the band's bottom
        /// and top projections. totalarea sums edge length × band height; an empty building yields
        /// an empty list and 0.
        /// </summary>
        public List<InnerShadow> GetInnerShadow(out float totalarea)
        {
            if (this.Building.Shapes.Count == 0)
            {
                totalarea = 0;
                return new List<InnerShadow>();
            }
            MassVector oneFloor = new MassVector(this.LightDirection.X / this.LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors, this.LightDirection.Y / this.LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors);
            // Horizontal offset per unit height, i.e. how far the light leans from vertical;
            // angle0 is its heading.
            float rat0 = new MassVector(this.LightDirection.X / this.LightDirection.Z, this.LightDirection.Y / this.LightDirection.Z).Length;
            float angle0 = (float)Math.Atan2(this.LightDirection.Y, this.LightDirection.X);
            List<Tuple<PointF[][], bool[]>> unionAll = this.Union.GetBoundaryUnion(false);
            HashSet<int> floors = new HashSet<int>();
            foreach (MassShape shape in this.Building.Shapes) floors.Add(shape.Floors);
            List<InnerShadow> results = new List<InnerShadow>();
            int lastFloor = 0;
            totalarea = 0;
            foreach (int f in floors.OrderBy(f=>f))
            {
                PointF[][] topPolygons = new PointF[unionAll[f - 1].Item1.Length][];
                PointF[][] bottomPolygons = new PointF[unionAll[f - 1].Item1.Length][];
                bool[] topOuters = new bool[unionAll[f - 1].Item2.Length];
                for (int a = 0; a < topPolygons.Length; a++)
                {
                    topPolygons[a] = new PointF[unionAll[f - 1].Item1[a].Length];
                    bottomPolygons[a] = new PointF[unionAll[f - 1].Item1[a].Length];
                    for (int b = 0; b < topPolygons[a].Length; b++)
                    {
                        topPolygons[a][b] = new PointF(unionAll[f - 1].Item1[a][b].X + oneFloor.X * f, unionAll[f - 1].Item1[a][b].Y + oneFloor.Y * f);
                        bottomPolygons[a][b] = new PointF(unionAll[f - 1].Item1[a][b].X + oneFloor.X * lastFloor, unionAll[f - 1].Item1[a][b].Y + oneFloor.Y * lastFloor);
                    }
                    topOuters[a] = unionAll[f - 1].Item2[a];
                }
                // Band height in world units: a height of 30 over 10 floors, with f = 5 after
                // lastFloor = 2, gives 9.
                float height = (f - lastFloor) * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors;
                for (int a = 0; a < topPolygons.Length; a++)
                {
                    for (int b = 0; b < topPolygons[a].Length; b++)
                    {
                        PointF v1 = unionAll[f - 1].Item1[a][b];
                        PointF v2 = unionAll[f - 1].Item1[a][(b + 1) % unionAll[f - 1].Item1[a].Length];
                        float cross = oneFloor.X * (v2.Y - v1.Y) + oneFloor.Y * (v1.X - v2.X);
                        // This is the opposite test to GetShadow: only edges turned the other way
                        // from the light by more than the threshold sine are kept, so the sine
                        // used below is never near zero.
                        if (cross >= -Common.Settings.NumericThreshold * oneFloor.Length * new MassLine(v1, v2).Length) continue;
                        PointF[] f3 = new PointF[4];
                        f3[0] = bottomPolygons[a][b];
                        f3[1] = bottomPolygons[a][(b + 1) % bottomPolygons[a].Length];
                        f3[2] = topPolygons[a][(b + 1) % topPolygons[a].Length];
                        f3[3] = topPolygons[a][b];

                        float angle = (float)Math.Atan2(v2.Y - v1.Y, v2.X - v1.X);
                        float deltaAngle = Math.Abs(angle - angle0);
                        if (deltaAngle > Math.PI) deltaAngle = 2 * (float)Math.PI - deltaAngle;
                        // deltaAngle, folded into [0, π], is the angle between the edge and the
                        // light heading, and Ratio is 1 / (sin × lean). An edge square to a light
                        // leaning 45° (rat0 = 1) gets 1; an edge at 30° to it gets 2.
                        float ratio = 1f / ((float)Math.Sin(deltaAngle) * rat0);

                        InnerShadow t = new InnerShadow();
                        t.Ratio = ratio;
                        t.Boundary = new Tuple<PointF[][], bool[]>(new PointF[][] { f3 }, new bool[] { false });
                        t.BaseLine = new MassLine(v1, v2);
                        t.Floor = f;
                        // Offsets that carry the base edge to the band's bottom and top
                        // projections.
                        t.Offset1 = oneFloor * (float)lastFloor;
                        t.Offset2 = oneFloor * (float)f;
                        results.Add(t);
                        totalarea += t.BaseLine.Length * height;
                    }
                }
                lastFloor = f;
            }
            return results;
        }
        /// <summary>
        /// One wall band: its ground quad (a single polygon flagged as not outer), its base edge,
        /// its roof level, its shading Ratio and the offsets to its bottom and top projections.
        /// </summary>
        public class InnerShadow
        {
            public float Ratio { get; set; }
            public Tuple<PointF[][], bool[]> Boundary { get; set; }
            public MassLine BaseLine { get; set; }
            public int Floor { get; set; }
            public MassVector Offset1 { get; set; }
            public MassVector Offset2 { get; set; }
        }
        /// <summary>
        /// Builds the band quad for one edge under a light chosen for that edge. d points along the
        /// edge normal (the edge direction turned a quarter counterclockwise) and rises at angle
        /// above horizontal, so the offset per unit height is 1/tan(angle) and Ratio equals
        /// tan(angle). area is edge length × band height, as in the list version.
        /// </summary>
        public InnerShadow GetInnerShadow(PointF v1, PointF v2, int floor, int lastFloor, float angle, out float area)
        {
            Vector3 d = new Vector3(v1.Y - v2.Y, v2.X - v1.X, 0);
            d.Z = (float)(Math.Sqrt(d.X * d.X + d.Y * d.Y) * Math.Tan(angle));
            MassVector oneFloor = new MassVector(d.X / d.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors, d.Y / d.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors);
            float rat0 = new MassVector(d.X / d.Z, d.Y / d.Z).Length;
            float angle0 = (float)Math.Atan2(d.Y, d.X);

            float height = (floor - lastFloor) * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors;
            PointF[] f3 = new PointF[4];
            f3[0] = new PointF(v1.X + oneFloor.X * lastFloor, v1.Y + oneFloor.Y * lastFloor);
            f3[1] = new PointF(v2.X + oneFloor.X * lastFloor, v2.Y + oneFloor.Y * lastFloor);
            f3[2] = new PointF(v2.X + oneFloor.X * floor, v2.Y + oneFloor.Y * floor);
            f3[3] = new PointF(v1.X + oneFloor.X * floor, v1.Y + oneFloor.Y * floor);
            InnerShadow t = new InnerShadow()
            {
                Ratio = 1f / rat0,
                Boundary = new Tuple<PointF[][], bool[]>(new PointF[][] { f3 }, new bool[] { false }),
                BaseLine = new MassLine(v1, v2),
                Floor = floor,
                Offset1 = oneFloor * (float)lastFloor,
                Offset2 = oneFloor * (float)floor,
            };
            area = t.BaseLine.Length * height;
            return t;
        }
        /// <summary>
        /// Outer-side quad for one edge between two levels under LightDirection, or null when the
        /// edge fails GetShadow's facing test. Vertices run v2, v1 at lastFloor, then v1, v2 at
        /// floor.
        /// </summary>
        public PointF[] GetOuterShadow(PointF v1, PointF v2, int floor, int lastFloor)
        {
            MassVector oneFloor = new MassVector(LightDirection.X / LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors, LightDirection.Y / LightDirection.Z * this.Building.Shapes[0].Height / this.Building.Shapes[0].Floors);
            float rat0 = new MassVector(LightDirection.X / LightDirection.Z, LightDirection.Y / LightDirection.Z).Length;
            float angle0 = (float)Math.Atan2(LightDirection.Y, LightDirection.X);


            float cross = oneFloor.X * (v2.Y - v1.Y) + oneFloor.Y * (v1.X - v2.X);
            if (cross <= Common.Settings.NumericThreshold * oneFloor.Length * new MassLine(v1, v2).Length) return null;

            return new PointF[4] { new PointF(v2.X + oneFloor.X * lastFloor, v2.Y + oneFloor.Y * lastFloor),
            new PointF(v1.X + oneFloor.X * lastFloor, v1.Y + oneFloor.Y * lastFloor),
            new PointF(v1.X + oneFloor.X * floor, v1.Y + oneFloor.Y * floor),
            new PointF(v2.X + oneFloor.X * floor, v2.Y + oneFloor.Y * floor),
            };
        }
    }
}
