/*
 * Scores how far a building's shapes miss the intervals listed for parcel edges in NeighborPos,
 * and proposes one move to reduce that miss. Calculate clips every shape edge against each listed
 * parcel edge and merges the clipped pieces. It then sums, in fractions of edge length, both the
 * uncovered parts of each interval and the covered parts lying outside it. The largest such piece
 * is remembered and turned into a SpecialOperation that either places a new rectangle in a gap or
 * shrinks a rectangle that overhangs. ReProposal rolls the fields back to what the last Calculate
 * started from and draws a new random operation from that remembered piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Common;

namespace ProceduralMass.Variation.EnergyItems
{
    /// <summary>
    /// Each Calculate copies the new* fields into the old* fields before overwriting them, so a
    /// following ReProposal brings back the result of the Calculate call before the latest one.
    /// </summary>
    public class NeighborEnergyItem : EnergyItem
    {
        /// <summary>
        /// Added to the normalized mismatch e/sum only when the mismatch is positive; a call with
        /// no mismatch returns 0 without it.
        /// </summary>
        public float BaseEnergy;
        /// <summary>
        /// Weight from the previous Calculate. newE is only overwritten when a call finds positive
        /// mismatch, so it can carry over unchanged across calls.
        /// </summary>
        private float oldE;
        private float newE;
        /// <summary>
        /// Describes the largest mismatch piece: its length, the key of the parcel edge holding it
        /// (-1 for none), its start and end as fractions along that edge, and whether it is
        /// uncovered (true: fill it with a new shape) or an overhang (false: shrink a shape).
        /// </summary>
        private float oldMaxLength;
        private float newMaxLength;
        private int oldMaxIdx;
        private int newMaxIdx;
        private float oldMaxP1;
        private float newMaxP1;
        private float oldMaxP2;
        private float newMaxP2;
        private bool oldMaxOp;
        private bool newMaxOp;

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
        }

        /// <summary>
        /// Returns e/sum + BaseEnergy, where e is the total mismatch length and sum the total
        /// interval length, both in edge fractions, or 0 when e is not positive; the out operation
        /// can still be non-null when 0 is returned. Example: interval [0.2,0.8] with one covering
        /// [0.1,0.5] gives overhang 0.1 plus gap 0.3, so e=0.4, sum=0.6 and the result is
        /// 0.667+BaseEnergy.
        /// </summary>
        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            // Snapshot the previous result before resetting, so ReProposal can revert to it.
            oldE = newE;
            oldMaxLength = newMaxLength;
            oldMaxIdx = newMaxIdx;
            oldMaxP1 = newMaxP1;
            oldMaxP2 = newMaxP2;
            oldMaxOp = newMaxOp;
            float e = 0f;
            float sum = 0f;
            newMaxLength = 0;
            newMaxIdx = -1;
            newMaxP1 = 0;
            newMaxP2 = 0;
            newMaxOp = true;
            // Each entry maps an index into parcel.Lines to a (start, end) interval given as
            // fractions along that edge.
            foreach (KeyValuePair<int, Tuple<float, float>> line in parcel.NeighborPos)
            {
                // sum grows by every interval's length, even when the interval turns out fully
                // covered.
                sum += line.Value.Item2 - line.Value.Item1;
                List<MassLine> lines = new List<MassLine>();
                foreach (MassShape s in building.Shapes)
                {
                    List<MassLine> l = s.GetLines();
                    foreach (MassLine l1 in l)
                    {
                        // Only the parts of shape edges lying on this parcel edge are kept.
                        MassLine intersect = MassLine.IntersectLine(parcel.Lines[line.Key], l1);
                        if (intersect != null)
                        {
                            lines.Add(intersect);
                        }
                    }
                }

                // Full passes repeat because a union can widen lines[i] until it overlaps an entry
                // already passed; the loop stops once a pass merges nothing.
                while (lines.Count > 1)
                {
                    bool b = false;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        for (int j = i + 1; j < lines.Count; j++)
                        {
                            bool t;
                            if (MassLine.IsOverlapped(lines[i], lines[j], out t))
                            {
                                lines[i] = MassLine.UnionLine(lines[i], lines[j]);
                                lines.RemoveAt(j);
                                // Step back so the element shifted into slot j is also tested
                                // against the grown lines[i].
                                j--;
                                b = true;
                            }
                        }
                    }
                    if (!b)
                        break;
                }

                // Sorted by start fraction, pos holds start/end pairs: even slots are covering
                // starts, odd slots covering ends.
                var coverings = lines.OrderBy(l => PointPos(parcel.Lines[line.Key], l.Point1));
                var pos = new List<float>();
                foreach (MassLine coverLine in coverings)
                {
                    pos.Add(PointPos(parcel.Lines[line.Key], coverLine.Point1));
                    pos.Add(PointPos(parcel.Lines[line.Key], coverLine.Point2));
                }

                // No covering at all: the whole interval counts as mismatch and is a candidate gap
                // to fill.
                if (lines.Count == 0)
                {
                    float maxLength = line.Value.Item2 - line.Value.Item1;
                    if (maxLength > newMaxLength)
                    {
                        newMaxLength = maxLength;
                        newMaxIdx = line.Key;
                        newMaxP1 = line.Value.Item1;
                        newMaxP2 = line.Value.Item2;
                        newMaxOp = true;
                    }
                    e += maxLength;
                    continue;
                }
                // Overhang before the interval: a covering starting more than NumericThreshold
                // before Item1 contributes its part up to Item1, or up to its own end if that
                // comes first.
                for (int i = 0; i < pos.Count; i += 2)
                {
                    if (pos[i] < line.Value.Item1 - Settings.NumericThreshold)
                    {
                        float maxLength = Math.Min(line.Value.Item1, pos[i + 1]) - pos[i];
                        if (maxLength > newMaxLength)
                        {
                            newMaxLength = maxLength;
                            newMaxIdx = line.Key;
                            newMaxP1 = pos[i];
                            newMaxP2 = Math.Min(line.Value.Item1, pos[i + 1]);
                            newMaxOp = false;
                        }
                        e += maxLength;
                    }
                }
                // Overhang after the interval, mirrored: from the later of Item2 and the covering
                // start, up to the covering end.
                for (int i = 1; i < pos.Count; i += 2)
                {
                    if (pos[i] > line.Value.Item2 + Settings.NumericThreshold)
                    {
                        float maxLength = pos[i] - Math.Max(line.Value.Item2, pos[i - 1]);
                        if (maxLength > newMaxLength)
                        {
                            newMaxLength = maxLength;
                            newMaxIdx = line.Key;
                            newMaxP1 = Math.Max(line.Value.Item2, pos[i - 1]);
                            newMaxP2 = pos[i];
                            newMaxOp = false;
                        }
                        e += maxLength;
                    }
                }

                // Walks the gaps between coverings, with i = -1 meaning the gap before the first
                // one. The edge ends 0 and 1 bound the first and last gap, and each gap's overlap
                // with the interval counts as uncovered. In the example, i=1 gives the gap
                // [0.5,1], overlap [0.5,0.8], length 0.3.
                for (int i = -1; i < pos.Count; i += 2)
                {
                    float pos2 = (i + 1 < pos.Count) ? pos[i + 1] : 1;
                    float pos1 = (i >= 0) ? pos[i] : 0;
                    if (pos2 > line.Value.Item1 + Settings.NumericThreshold && pos1 < line.Value.Item2 - Settings.NumericThreshold)
                    {
                        float maxLength = Math.Min(line.Value.Item2, pos2) - Math.Max(line.Value.Item1, pos1);
                        if (maxLength > newMaxLength)
                        {
                            newMaxLength = maxLength;
                            newMaxIdx = line.Key;
                            newMaxP1 = Math.Max(line.Value.Item1, pos1);
                            newMaxP2 = Math.Min(line.Value.Item2, pos2);
                            newMaxOp = true;
                        }
                        e += maxLength;
                    }
                }
            }

            if (newMaxIdx >= 0)
            {
                // Snaps the edge's Dir to a multiple of π/2 and wraps it to 0..3; for example, Dir
                // = -π/2 rounds to -1 and becomes 3. Each case below handles one of these four
                // values.
                int rightAngleDir = (int)(Math.Round(parcel.Lines[newMaxIdx].Dir / (Math.PI / 2)));
                while (rightAngleDir < 0)
                    rightAngleDir += 4;
                while (rightAngleDir >= 4)
                    rightAngleDir -= 4;

                operation = new SimulatedAnnealing.SpecialOperation();
                // Gap case: OP 0 with a random size, anchored at a randomly chosen end of the gap.
                // sign makes the rectangle extend forward from P1 or backward from P2 along the
                // edge.
                if (newMaxOp)
                {
                    operation.OP = 0;
                    operation.Size = new SizeF(SA.GenerateSize(), SA.GenerateSize());
                    bool m = SA.rand.NextDouble() < 0.5f;
                    MassPoint originalPoint = GetPoint(parcel.Lines[newMaxIdx], m ? newMaxP1 : newMaxP2);
                    int sign = m ? 1 : -1;
                    // The center sits half a size from the anchor along the edge and half the
                    // other size off it. The off-edge push is +Y for case 0, -X for 1, -Y for 2
                    // and +X for 3.
                    switch (rightAngleDir)
                    {
                        case 0:
                            // The along-edge dimension takes the gap length only when that length
                            // lies strictly between sizeMin and sizeMax; otherwise the random size
                            // stays.
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Width = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X + sign * operation.Size.Width / 2, originalPoint.Y + operation.Size.Height / 2);
                            break;
                        case 1:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Height = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X - operation.Size.Width / 2, originalPoint.Y + sign * operation.Size.Height / 2);
                            break;
                        case 2:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Width = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X - sign * operation.Size.Width / 2, originalPoint.Y - operation.Size.Height / 2);
                            break;
                        case 3:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Height = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X + operation.Size.Width / 2, originalPoint.Y - sign * operation.Size.Height / 2);
                            break;
                    }
                }
                else
                {
                    // Overhang case: rebuild the overhang piece as a segment and collect, once
                    // each, the shapes with an edge that intersects it.
                    var line = new MassLine(GetPoint(parcel.Lines[newMaxIdx], newMaxP1), GetPoint(parcel.Lines[newMaxIdx], newMaxP2));
                    var shapes = new List<MassShape>();
                    foreach (MassShape s in building.Shapes)
                    {
                        List<MassLine> l = s.GetLines();
                        foreach (MassLine l1 in l)
                        {
                            MassLine intersect = MassLine.IntersectLine(l1, line);
                            if (intersect != null && !shapes.Contains(s))
                            {
                                shapes.Add(s);
                            }
                        }
                    }

                    // One of them is picked at random and read as a MassRectangle. OP stays 1 with
                    // that shape's index unless the resize below applies.
                    var seletedShape = shapes[SA.rand.Next(shapes.Count)] as MassRectangle;
                    operation.Index = building.Shapes.IndexOf(seletedShape);
                    operation.OP = 1;
                    float dis = 0;
                    switch (rightAngleDir)
                    {
                        case 0:
                            // dis is the size that, with center X unchanged, puts the right edge
                            // at Point1.X (first branch) or the left edge at Point2.X (second
                            // branch). Example: X=5, Size1=4 spans [3,7]; with Point2.X=4 the
                            // second branch gives dis = 4 - 2·1 = 2, which is [4,6].
                            if (seletedShape.X - seletedShape.Size1 / 2 < line.Point1.X - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (seletedShape.X + seletedShape.Size1 / 2 - line.Point1.X);
                            }
                            else if (seletedShape.X + seletedShape.Size1 / 2 > line.Point2.X + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (line.Point2.X - (seletedShape.X - seletedShape.Size1 / 2));
                            }
                            // Only a resize larger than sizeMin becomes OP 3, replacing the
                            // along-edge dimension and keeping the other.
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(dis, seletedShape.Size2);
                            }
                            break;
                        case 1:
                            // Same rule as case 0, applied to Y and Size2.
                            if (seletedShape.Y - seletedShape.Size2 / 2 < line.Point1.Y - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (seletedShape.Y + seletedShape.Size2 / 2 - line.Point1.Y);
                            }
                            else if (seletedShape.Y + seletedShape.Size2 / 2 > line.Point2.Y + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (line.Point2.Y - (seletedShape.Y - seletedShape.Size2 / 2));
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(seletedShape.Size1, dis);
                            }
                            break;
                        case 2:
                            // Mirror of case 0: the first branch brings the left edge to Point1.X
                            // and the second brings the right edge to Point2.X, again keeping the
                            // center.
                            if (seletedShape.X + seletedShape.Size1 / 2 > line.Point1.X + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (line.Point1.X - (seletedShape.X - seletedShape.Size1 / 2));
                            }
                            else if (seletedShape.X - seletedShape.Size1 / 2 < line.Point2.X - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (seletedShape.X + seletedShape.Size1 / 2 - line.Point2.X);
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(dis, seletedShape.Size2);
                            }
                            break;
                        case 3:
                            // Case 2's rule applied to Y and Size2.
                            if (seletedShape.Y + seletedShape.Size2 / 2 > line.Point1.Y + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (line.Point1.Y - (seletedShape.Y - seletedShape.Size2 / 2));
                            }
                            else if (seletedShape.Y - seletedShape.Size2 / 2 < line.Point2.Y - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (seletedShape.Y + seletedShape.Size2 / 2 - line.Point2.Y);
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(seletedShape.Size1, dis);
                            }
                            break;
                    }
                }
            }

            // The mismatch is scaled by the total interval length. With no NeighborPos entries e
            // stays 0, so the division by a zero sum is never reached.
            if (e > 0)
            {
                float weight = e / sum + BaseEnergy;
                newE = weight;
                operation.Weight = weight;
                return weight;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Fraction of line's length from its Point1 to point. The distance is unsigned, so points
        /// on the line give 0..1; for example, 2.5 along a line of length 10 gives 0.25.
        /// </summary>
        public float PointPos(MassLine line, MassPoint point)
        {
            return new MassLine(line.Point1, point).Length / line.Length;
        }

        /// <summary>
        /// Inverse of PointPos for points on the segment: linear interpolation, with pos 0 giving
        /// Point1 and pos 1 giving Point2.
        /// </summary>
        public MassPoint GetPoint(MassLine line, float pos)
        {
            return line.Point1 + (line.Point2 - line.Point1) * pos;
        }

        /// <summary>
        /// Restores the fields saved at the start of the last Calculate and draws a fresh random
        /// operation from the restored piece, without recomputing energy. Its construction matches
        /// Calculate's step for step, so a change to one needs the same change in the other.
        /// </summary>
        public override void ReProposal(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            newE = oldE;
            newMaxLength = oldMaxLength;
            newMaxIdx = oldMaxIdx;
            newMaxP1 = oldMaxP1;
            newMaxP2 = oldMaxP2;
            newMaxOp = oldMaxOp;

            // A restored newMaxIdx of -1 means that earlier call found no mismatch, and operation
            // stays null.
            if (newMaxIdx >= 0)
            {
                int rightAngleDir = (int)(Math.Round(parcel.Lines[newMaxIdx].Dir / (Math.PI / 2)));
                while (rightAngleDir < 0)
                    rightAngleDir += 4;
                while (rightAngleDir >= 4)
                    rightAngleDir -= 4;

                operation = new SimulatedAnnealing.SpecialOperation();
                // The random size, the anchor end or the chosen shape are drawn anew here, so the
                // operation can differ from the one the restored call produced.
                if (newMaxOp)
                {
                    operation.OP = 0;
                    operation.Size = new SizeF(SA.GenerateSize(), SA.GenerateSize());
                    bool m = SA.rand.NextDouble() < 0.5f;
                    MassPoint originalPoint = GetPoint(parcel.Lines[newMaxIdx], m ? newMaxP1 : newMaxP2);
                    int sign = m ? 1 : -1;
                    switch (rightAngleDir)
                    {
                        case 0:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Width = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X + sign * operation.Size.Width / 2, originalPoint.Y + operation.Size.Height / 2);
                            break;
                        case 1:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Height = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X - operation.Size.Width / 2, originalPoint.Y + sign * operation.Size.Height / 2);
                            break;
                        case 2:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Width = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X - sign * operation.Size.Width / 2, originalPoint.Y - operation.Size.Height / 2);
                            break;
                        case 3:
                            if (SA.sizeMin < newMaxLength && SA.sizeMax > newMaxLength)
                            {
                                operation.Size.Height = newMaxLength;
                            }
                            operation.Position = new PointF(originalPoint.X + operation.Size.Width / 2, originalPoint.Y - sign * operation.Size.Height / 2);
                            break;
                    }
                }
                else
                {
                    var line = new MassLine(GetPoint(parcel.Lines[newMaxIdx], newMaxP1), GetPoint(parcel.Lines[newMaxIdx], newMaxP2));
                    var shapes = new List<MassShape>();
                    foreach (MassShape s in building.Shapes)
                    {
                        List<MassLine> l = s.GetLines();
                        foreach (MassLine l1 in l)
                        {
                            MassLine intersect = MassLine.IntersectLine(l1, line);
                            if (intersect != null && !shapes.Contains(s))
                            {
                                shapes.Add(s);
                            }
                        }
                    }

                    var seletedShape = shapes[SA.rand.Next(shapes.Count)] as MassRectangle;
                    operation.Index = building.Shapes.IndexOf(seletedShape);
                    operation.OP = 1;
                    float dis = 0;
                    // Same shrink rule as in Calculate: the size that, keeping the center, brings
                    // the rectangle's near edge onto the overhang segment's end.
                    switch (rightAngleDir)
                    {
                        case 0:
                            if (seletedShape.X - seletedShape.Size1 / 2 < line.Point1.X - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (seletedShape.X + seletedShape.Size1 / 2 - line.Point1.X);
                            }
                            else if (seletedShape.X + seletedShape.Size1 / 2 > line.Point2.X + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (line.Point2.X - (seletedShape.X - seletedShape.Size1 / 2));
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(dis, seletedShape.Size2);
                            }
                            break;
                        case 1:
                            if (seletedShape.Y - seletedShape.Size2 / 2 < line.Point1.Y - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (seletedShape.Y + seletedShape.Size2 / 2 - line.Point1.Y);
                            }
                            else if (seletedShape.Y + seletedShape.Size2 / 2 > line.Point2.Y + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (line.Point2.Y - (seletedShape.Y - seletedShape.Size2 / 2));
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(seletedShape.Size1, dis);
                            }
                            break;
                        case 2:
                            if (seletedShape.X + seletedShape.Size1 / 2 > line.Point1.X + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (line.Point1.X - (seletedShape.X - seletedShape.Size1 / 2));
                            }
                            else if (seletedShape.X - seletedShape.Size1 / 2 < line.Point2.X - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size1 - 2f * (seletedShape.X + seletedShape.Size1 / 2 - line.Point2.X);
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(dis, seletedShape.Size2);
                            }
                            break;
                        case 3:
                            if (seletedShape.Y + seletedShape.Size2 / 2 > line.Point1.Y + Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (line.Point1.Y - (seletedShape.Y - seletedShape.Size2 / 2));
                            }
                            else if (seletedShape.Y - seletedShape.Size2 / 2 < line.Point2.Y - Settings.NumericThreshold)
                            {
                                dis = seletedShape.Size2 - 2f * (seletedShape.Y + seletedShape.Size2 / 2 - line.Point2.Y);
                            }
                            if (dis > SA.sizeMin)
                            {
                                operation.OP = 3;
                                operation.Size = new SizeF(seletedShape.Size1, dis);
                            }
                            break;
                    }
                }
                // Unlike Calculate, Weight is set whenever an operation is made, from the restored
                // newE.
                operation.Weight = newE;
            }
        }
    }
}
