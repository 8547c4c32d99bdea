/*
 * Scores a building by how much of the parcel's construction polygon its footprint leaves
 * uncovered, and proposes an insert operation to fill that gap. Calculate unions the building's
 * outlines and subtracts them from the polygon whose vertices are the Point1 of each construction
 * line. The uncovered area divided by the parcel's construction area is the energy. In the largest
 * uncovered piece that borders an attached construction line, it collects anchor vertices and
 * places a random rectangle against one of them. Calculate and ReProposal share a before/after
 * copy of the uncovered piece, its anchors and its energy, so ReProposal can redraw a proposal
 * from the previous step's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Render;
using ProceduralMass.Utility.Geometry;
using SlimDX;

namespace ProceduralMass.Variation.EnergyItems
{
    public class ConstructionLineEnergyItem : EnergyItem
    {
        /// <summary>
        /// Vertices of the uncovered piece that anchors point into. Each Calculate moves new to old
        /// before recomputing, and ReProposal copies old back to new.
        /// </summary>
        private PointF[] oldDiff, newDiff;
        /// <summary>
        /// Anchors as (edge index in the piece, true for the edge's Point1 and false for its
        /// Point2, true if the anchor matched a point in convexPoints).
        /// </summary>
        private List<Tuple<int, bool, bool>> oldOverlappedPos, newOverlappedPos;
        /// <summary>
        /// Energy from the previous Calculate and from the latest one; ReProposal uses the restored
        /// value to weight its operation.
        /// </summary>
        private float oldE, newE;
        /// <summary>
        /// Keeps no sample; the energy depends only on the building and parcel passed to Calculate.
        /// </summary>
        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
        }
        /// <summary>
        /// Returns the uncovered fraction of the construction area, 0 to 1, and sets operation to
        /// an insert proposal or null. Calling it shifts the old/new state, so a following
        /// ReProposal returns to what this call held on entry.
        /// </summary>
        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            // The state is shifted before the early return, so even an empty building moves the
            // previous result into old.
            oldDiff = newDiff;
            oldOverlappedPos = newOverlappedPos;
            oldE = newE;

            // With no shapes nothing is covered, so the energy is 1. The new state is left as it
            // was and no operation is proposed.
            if (building.Shapes.Count == 0)
            {
                return 1.0f;
            }

            // The union helper reads its input from the Building property, so that property must
            // be set before GetBoundaryUnion.
            UnionShape.Building = building;
            var polyList = UnionShape.GetBoundaryUnion(true);

            // Keeps only the polygons of the first union result whose flag is false, and passes
            // them on with hole flags all false.
            var filterCount = polyList[0].Item2.Count(h => !h);
            var includedPolygon = new PointF[filterCount][];
            var IsHoles = new bool[filterCount];
            var count = 0;
            for (int i = 0; i < polyList[0].Item2.Length; ++i)
            {
                if (!polyList[0].Item2[i])
                {
                    includedPolygon[count] = polyList[0].Item1[i];
                    IsHoles[count++] = false;
                }
            }
            var boundaryList = new Tuple<PointF[][], bool[]>(includedPolygon, IsHoles);

            var polys = new PointF[1][];
            var A = new bool[1]{false};
            // The construction polygon is built from each line's Point1 in list order, so the
            // lines are expected to run in sequence around the outline.
            polys[0] = new PointF[parcel.ConstructionLines.Count];
            for (int i = 0; i < parcel.ConstructionLines.Count; ++i)
            {
                polys[0][i] = (PointF)parcel.ConstructionLines[i].Point1;
            }

            var constructionPolygon = new Tuple<PointF[][], bool[]>(polys, A);
            // Subtracting the building outline from the construction polygon leaves the pieces the
            // building does not cover.
            Tuple<PointF[][], bool[]> diff = BooleanShape.DifferencePolygon(constructionPolygon, boundaryList);
            float diffArea = Area.CalArea(diff.Item1, diff.Item2);
            // Example: a construction area of 200 with 50 left uncovered gives a ratio of 0.25.
            float ratio = diffArea / (float)parcel.ConstructionArea();

            List<PointF> convexPoints = new List<PointF>();
            List<PointF> concavePoints = new List<PointF>();
            // Each construction vertex is tested with its cyclic neighbours. Vertices for which
            // Angle.Obtuse is true go to convexPoints and the rest to concavePoints; the anchor
            // rules below depend on these lists.
            for (int i = 0; i < polys[0].Length; ++i)
            {
                if (Angle.Obtuse(polys[0][(i + polys[0].Length - 1) % polys[0].Length], polys[0][i],
                             polys[0][(i + 1) % polys[0].Length]))
                {
                    convexPoints.Add(polys[0][i]);
                }
                else
                {
                    concavePoints.Add(polys[0][i]);
                }
            }

            // find biggest part
            float maxArea = 0;
            // Only a piece larger than every earlier accepted piece is examined, and it becomes
            // the target only if it yields an anchor. The last accepted piece therefore sets
            // newDiff and the operation.
            for (int i = 0; i < diff.Item1.Length; ++i)
            {
                var a = Area.CalArea(diff.Item1[i]);
                if (a > maxArea)
                {
                    var sameIdList = new List<int>();
                    for (int j = 0; j < diff.Item1[i].Length; ++j)
                    {
                        var line = new MassLine((MassPoint)diff.Item1[i][j], (MassPoint)diff.Item1[i][(j + 1) % diff.Item1[i].Length]);
                        // 是否为 overlap line
                        bool haveOne = false;
                        for (int k = 0; k < parcel.ConstructionLines.Count; ++k)
                        {
                            // Only construction lines flagged in ConstructionAttachs count. An
                            // edge qualifies as soon as one of them reports a partial overlap.
                            if (parcel.ConstructionAttachs[k])
                            {
                                // The global tolerances are raised tenfold just for this overlap
                                // test. Both exits restore them: the break path before breaking,
                                // the other path after the test.
                                Settings.NumericThreshold *= 10;
                                Settings.NumericAngleThreshold *= 10;
                                bool partial;
                                if (MassLine.IsOverlapped(line, parcel.ConstructionLines[k], out partial))
                                {
                                    if (partial)
                                    {
                                        Settings.NumericThreshold /= 10;
                                        Settings.NumericAngleThreshold /= 10;
                                        haveOne = true;
                                        break;
                                    }
                                }
                                Settings.NumericThreshold /= 10;
                                Settings.NumericAngleThreshold /= 10;
                            }
                        }

                        if (haveOne)
                        {
                            sameIdList.Add(j);
                        }
                    }

                    // Rebuilt for every candidate piece, so the list left at the end comes from
                    // the last piece that beat maxArea, even when that list is empty.
                    newOverlappedPos = new List<Tuple<int, bool, bool>>();
                    for (int j = 0; j < sameIdList.Count; ++j)
                    {
                        // An edge start point in convexPoints becomes a corner anchor. A point
                        // found in neither list becomes a plain anchor. A point in concavePoints
                        // gives no anchor.
                        if (Contains(diff.Item1[i][sameIdList[j]], convexPoints))
                        {
                            // first p1
                            newOverlappedPos.Add(new Tuple<int, bool, bool>(sameIdList[j], true, true));
                        }
                        else if (!Contains(diff.Item1[i][sameIdList[j]], concavePoints))
                        {
                            // first p2
                            newOverlappedPos.Add(new Tuple<int, bool, bool>(sameIdList[j], true, false));
                        }

                        // The edge's end point is classified by the same rules, with Item2 false
                        // so the edge's Point2 is used.
                        if (Contains(diff.Item1[i][(sameIdList[j] + 1) % diff.Item1[i].Length], convexPoints))
                        {
                            // then p2
                            newOverlappedPos.Add(new Tuple<int, bool, bool>(sameIdList[j], false, true));
                        }
                        else if (!Contains(diff.Item1[i][(sameIdList[j] + 1) % diff.Item1[i].Length], concavePoints))
                        {
                            // then p2
                            newOverlappedPos.Add(new Tuple<int, bool, bool>(sameIdList[j], false, false));
                        }
                    }

                    // A piece with no anchors neither raises maxArea nor yields an operation, so a
                    // smaller piece with anchors can still win later.
                    if (newOverlappedPos.Count > 0)
                    {
                        maxArea = a;
                        newDiff = diff.Item1[i];
                        // find overlapped point
                        operation = new SimulatedAnnealing.SpecialOperation();
                        // OP 0 makes SimulatedAnnealingTime insert a rectangle at Position. Index
                        // -1 marks that no existing shape is referenced.
                        operation.OP = 0;
                        operation.Index = -1;

                        // Picks one anchor uniformly at random.
                        var k = newOverlappedPos[SA.rand.Next(newOverlappedPos.Count)];
                        var line = new MassLine((MassPoint)diff.Item1[i][k.Item1], (MassPoint)diff.Item1[i][(k.Item1 + 1) % diff.Item1[i].Length]);
                        if (k.Item2)
                        {
                            operation.Position = (PointF)line.Point1;
                        }
                        else
                        {
                            operation.Position = (PointF)line.Point2;
                        }
                        // Quarter turns bring the edge direction into 0 to π/2, and each turn
                        // flips inverse. Example: Dir = π drops once to π/2 with inverse false;
                        // Dir = 0.1 needs no turn and keeps inverse true.
                        var inverse = true;

                        var angles = parcel.GetAngles();
                        float angle = line.Dir;
                        while (angle > Math.PI / 2.0)
                        {
                            angle -= MathHelper.PI / 2.0f;
                            inverse = !inverse;
                        }
                        while (angle < 0)
                        {
                            angle += MathHelper.PI / 2.0f;
                            inverse = !inverse;
                        }
                        // Angles within tolerance of either end of the range are set to 0.
                        if (Math.Abs(angle) < Settings.NumericAngleThreshold || Math.Abs(angle - Math.PI / 2.0) < Settings.NumericAngleThreshold)
                        {
                            angle = 0.0f;
                        }
                        // Takes the parcel angle closest to the reduced angle by absolute
                        // difference. Example: reduced 0.1 with parcel angles {0, 1.2} gives 0. If
                        // GetAngles is empty, the reduced angle is kept.
                        var minDiff = float.MaxValue;
                        float selectedAngle = angle;
                        foreach (var lineAngle in angles)
                        {
                            var l = (float)lineAngle;
                            if (Math.Abs(l - angle) < minDiff)
                            {
                                minDiff = Math.Abs(l - angle);
                                selectedAngle = l;
                            }
                        }
                        operation.Rotation = selectedAngle;
                        // Width and height are drawn independently from the annealer's size
                        // generator.
                        operation.Size = new SizeF(SA.GenerateSize(), SA.GenerateSize());

                        // The centre is moved half a side along the edge's left normal (-sin Dir,
                        // cos Dir). inverse decides which side spans that normal: Height when
                        // true, Width when false.
                        if (inverse)
                        {
                            // A plain anchor moves only along the normal, so the rectangle is
                            // centred across the anchor along the edge.
                            if (!k.Item3)
                            {
                                operation.Position =
                                    new PointF(
                                        operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Height / 2.0f,
                                        operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Height / 2.0f);
                            }
                            else
                            {
                                // A corner anchor also moves half the other side along the edge:
                                // forward from Point1, backward from Point2. This keeps the
                                // rectangle on the edge's own span.
                                if (k.Item2)
                                {
                                    operation.Position =
                                        new PointF(
                                            operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Height / 2.0f + (float)Math.Cos(line.Dir) * operation.Size.Width / 2.0f,
                                            operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Height / 2.0f + (float)Math.Sin(line.Dir) * operation.Size.Width / 2.0f);
                                }
                                else
                                {
                                    operation.Position =
                                        new PointF(
                                            operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Height / 2.0f - (float)Math.Cos(line.Dir) * operation.Size.Width / 2.0f,
                                            operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Height / 2.0f - (float)Math.Sin(line.Dir) * operation.Size.Width / 2.0f);
                                }
                            }
                        }
                        else
                        {
                            // Same placement with Width and Height swapped, because an odd number
                            // of quarter turns made the other side face the normal.
                            if (!k.Item3)
                            {
                                operation.Position =
                                    new PointF(
                                        operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Width / 2.0f,
                                        operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Width / 2.0f);
                            }
                            else
                            {
                                if (k.Item2)
                                {
                                    operation.Position =
                                        new PointF(
                                            operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Width / 2.0f + (float)Math.Cos(line.Dir) * operation.Size.Height / 2.0f,
                                            operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Width / 2.0f + (float)Math.Sin(line.Dir) * operation.Size.Height / 2.0f);
                                }
                                else
                                {
                                    operation.Position =
                                        new PointF(
                                            operation.Position.X - (float)Math.Sin(line.Dir) * operation.Size.Width / 2.0f - (float)Math.Cos(line.Dir) * operation.Size.Height / 2.0f,
                                            operation.Position.Y + (float)Math.Cos(line.Dir) * operation.Size.Width / 2.0f - (float)Math.Sin(line.Dir) * operation.Size.Height / 2.0f);
                                }
                            }
                        }
                    }
                }
            }
            // The energy is stored even when no operation was produced, so ReProposal can weight
            // with it later.
            newE = ratio;

            if (operation != null)
            {
                // An operation's draw weight grows with the uncovered fraction. Example: ratio
                // 0.25 and Weight 4 give 1.
                operation.Weight = ratio * Weight;
            }
            return ratio;
        }

        /// <summary>
        /// True when pt lies within NumericThreshold of any point in list, measured as the length
        /// of the segment between them.
        /// </summary>
        private bool Contains(PointF pt, List<PointF> list)
        {
            return
                list.Any(
                    item => new MassLine((MassPoint)pt, (MassPoint)item).Length < Settings.NumericThreshold);
        }
        /// <summary>
        /// Draws a fresh random proposal from the state saved before the last Calculate, used after
        /// that call's change was rejected. Without an earlier Calculate call that reached the
        /// anchor search, oldOverlappedPos is null and no operation is proposed.
        /// </summary>
        public override void ReProposal(MassBuilding building, Parcel parcel,
                                        out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            // Copying old into new makes the next Calculate's shift keep this restored state as
            // old.
            newDiff = oldDiff;
            newOverlappedPos = oldOverlappedPos;
            newE = oldE;

	        // Nothing is proposed when the restored anchor list is null (no earlier anchor search)
	        // or empty.
	        if( newOverlappedPos != null && newOverlappedPos.Count > 0 )
	        {
                operation = new SimulatedAnnealing.SpecialOperation();
	            operation.OP = 0;
	            operation.Index = -1;

                // Uses the same anchor, rotation and offset rules as Calculate, applied to the
                // restored piece. Only the random anchor and sizes differ.
                var k = newOverlappedPos[SA.rand.Next(newOverlappedPos.Count)];
                var line = new MassLine((MassPoint)newDiff[k.Item1], (MassPoint)newDiff[(k.Item1 + 1) % newDiff.Length]);
                if (k.Item2)
                {
                    operation.Position = (PointF)line.Point1;
                }
                else
                {
                    operation.Position = (PointF)line.Point2;
                }
	            var inverse = true;

                var angles = parcel.GetAngles();
                float angle = line.Dir;
                while (angle > Math.PI / 2.0)
                {
                    angle -= MathHelper.PI / 2.0f;
                    inverse = !inverse;
                }
                while (angle < 0)
                {
                    angle += MathHelper.PI / 2.0f;
                    inverse = !inverse;
                }
                if (Math.Abs(angle) < Settings.NumericAngleThreshold || Math.Abs(angle - Math.PI / 2.0) < Settings.NumericAngleThreshold)
                {
                    angle = 0.0f;
                }
                var minDiff = float.MaxValue;
                float selectedAngle = angle;
                foreach (var lineAngle in angles)
                {
                    var l = (float)lineAngle;
                    if (Math.Abs(l - angle) < minDiff)
                    {
                        minDiff = Math.Abs(l - angle);
                        selectedAngle = l;
                    }
                }
                operation.Rotation = selectedAngle;
                operation.Size = new SizeF(SA.GenerateSize(), SA.GenerateSize());

                if (inverse)
                {
                    if (!k.Item3)
                    {
                        operation.Position =
                            new PointF(
                                (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Height / 2.0),
                                (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Height / 2.0));
                    }
                    else
                    {
                        if (k.Item2)
                        {
                            operation.Position =
                                new PointF(
                                    (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Height / 2.0 + (Math.Cos(line.Dir)) * operation.Size.Width / 2.0),
                                    (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Height / 2.0 + Math.Sin(line.Dir) * operation.Size.Width / 2.0));
                        }
                        else
                        {
                            operation.Position =
                                new PointF(
                                    (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Height / 2.0 - (Math.Cos(line.Dir)) * operation.Size.Width / 2.0),
                                    (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Height / 2.0 - Math.Sin(line.Dir) * operation.Size.Width / 2.0));
                        }
                    }
                }
                else
                {
                    if (!k.Item3)
                    {
                        operation.Position =
                            new PointF(
                                (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Width / 2.0),
                                (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Width / 2.0));
                    }
                    else
                    {
                        if (k.Item2)
                        {
                            operation.Position =
                                new PointF(
                                    (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Width / 2.0 + (Math.Cos(line.Dir)) * operation.Size.Height / 2.0),
                                    (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Width / 2.0 + Math.Sin(line.Dir) * operation.Size.Height / 2.0));
                        }
                        else
                        {
                            operation.Position =
                                new PointF(
                                    (float)(operation.Position.X - (Math.Sin(line.Dir)) * operation.Size.Width / 2.0 - (Math.Cos(line.Dir)) * operation.Size.Height / 2.0),
                                    (float)(operation.Position.Y + Math.Cos(line.Dir) * operation.Size.Width / 2.0 - Math.Sin(line.Dir) * operation.Size.Height / 2.0));
                        }
                    }
                }
                // Weighted by the restored energy, not by the one the rejected step produced.
                operation.Weight = newE * Weight;
	        }
        }

        // Fields
        private UnionShape UnionShape = new UnionShape();
        /// <summary>
        /// Reused by every call for the difference of the construction polygon and the building
        /// outline.
        /// </summary>
        private BooleanShape BooleanShape = new BooleanShape();
    }
}
