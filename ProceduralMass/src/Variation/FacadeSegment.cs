/*
 * Splits a building's per-floor union boundary into facades. Every boundary edge is grouped with
 * edges from all floors that lie on the same infinite line, keyed by angle and perpendicular
 * offset. That line is cut at every edge endpoint, and each interval records which floors cover
 * it. Consecutive covered floors form one facade with a floor range, and neighbouring intervals
 * with the same range are merged. GetLineInfo maps plan points into line coordinates, and GetPoint
 * maps them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Common;
using System.Drawing;
using System.Diagnostics;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation
{
    public class FacadeSegment
    {
        private MassBuilding _building;

        public MassBuilding Building
        {
            get { return _building; }
            // Passes the building on to the UnionShape that Segment reads its boundaries from, so
            // both always refer to the same building.
            set
            {
                _building = value;
                UnionShape.Building = value;
            }
        }

        /// <summary>
        /// Holds one entry per floor, with that floor's rings and one flag per ring. The list index
        /// is the floor number stored in facades and PointInfo.
        /// </summary>
        public List<Tuple<PointF[][], bool[]>> Boundarys { get; protected set; }
        public List<MassFacade> Facades { get; protected set; }

        private UnionShape UnionShape = new UnionShape();

        public void Segment()
        {
            // Within pieces, each direction key maps to offset keys, and each offset key maps to
            // an array with one list of (pos1, pos2, facade) per floor.
            Boundarys = UnionShape.GetBoundaryUnion(false);
            Dictionary<float, Dictionary<float, List<Tuple<float, float, MassFacade>>[]>> pieces = new Dictionary<float, Dictionary<float, List<Tuple<float, float, MassFacade>>[]>>();
            for (int i = 0; i < Boundarys.Count; i++)
                for (int j = 0; j < Boundarys[i].Item1.Length; j++)
                    for (int k = 0; k < Boundarys[i].Item1[j].Length; k++)
                    {
                        PointF pt1 = Boundarys[i].Item1[j][k];
                        PointF pt2 = Boundarys[i].Item1[j][(k + 1) % Boundarys[i].Item1[j].Length];

                        // A zero-length edge has no direction; GetLineInfo would divide by its
                        // zero length.
                        if (MassPoint.IsSame(pt1, pt2))
                            continue;

                        float dir;
                        float posLine;
                        float pos1;
                        float pos2;

                        GetLineInfo(pt1, pt2, out dir, out posLine, out pos1, out pos2);

                        // Each edge starts as a one-floor facade whose StartFloor is its floor i,
                        // and AddFacadeInfo uses that as the array slot.
                        MassFacade mf = new MassFacade(pt1, pt2, i, i,
                            new PointInfo(i, j, k),
                            new PointInfo(i, j, (k + 1) % Boundarys[i].Item1[j].Length));

                        AddFacadeInfo(pieces, dir, posLine, pos1, pos2, mf, Boundarys.Count);
                    }

            //AVOID MULTI SEGMENTATION
            if (Facades == null)
                Facades = new List<MassFacade>();
            else
                Facades.Clear();

            foreach (var facadeLineGroup in pieces)
            {
                foreach (var facadeLine in facadeLineGroup.Value)
                {
                    // Breakpoints along this line are every edge endpoint from every floor.
                    // Because all endpoints are included, each edge covers an interval between
                    // neighbouring breakpoints either wholly or not at all.
                    List<Tuple<float, PointInfo>> poses = new List<Tuple<float, PointInfo>>();
                    foreach (var facadeList in facadeLine.Value)
                    {
                        foreach (var mtp in facadeList)
                        {
                            AddPos(poses, mtp.Item1, mtp.Item3.PointInfo1);
                            AddPos(poses, mtp.Item2, mtp.Item3.PointInfo2);
                        }
                    }
                    // Tuples compare the position first. AddPos keeps positions more than four
                    // thresholds apart, so the PointInfo items are never compared.
                    poses.Sort();

                    // Holds one slot per interval; a slot left null means no floor covers that
                    // interval.
                    MassFacade[] buffer = new MassFacade[poses.Count - 1];
                    for (int i = 0; i < poses.Count - 1; i++)
                    {
                        bool[] hasFacade = new bool[Boundarys.Count];
                        for (int j = 0; j < hasFacade.Length; j++)
                        {
                            foreach (var mtp in facadeLine.Value[j])
                            {
                                // This containment test relies on pos1 < pos2, which holds because
                                // edges in one group share a direction.
                                if (mtp.Item1 - Settings.NumericThreshold <= poses[i].Item1 && mtp.Item2 + Settings.NumericThreshold >= poses[i + 1].Item1)
                                {
                                    hasFacade[j] = true;
                                    break;
                                }
                            }
                        }

                        // Example: coverage [T,T,F,T,T,F,T] gives start 0 and end 1 here, and the
                        // loop below then adds facades for floors 3-4 and 6-6.
                        int start = -1;
                        int end = -1;
                        // Only the first run of consecutive floors is kept in the buffer; runs
                        // above a gap after it are added as separate facades.
                        for (int j = 0; j < hasFacade.Length; j++)
                        {
                            if (hasFacade[j] && start == -1)
                                start = j;

                            if (start >= 0 && !hasFacade[j] && end == -1)
                                end = j - 1;
                        }
                        // When coverage runs to the top floor, end is never set, so it becomes the
                        // last floor.
                        if (end == -1)
                            end = hasFacade.Length - 1;

                        if (start >= 0)
                        {
                            buffer[i] = new MassFacade(
                                GetPoint(facadeLineGroup.Key, facadeLine.Key, poses[i].Item1),
                                GetPoint(facadeLineGroup.Key, facadeLine.Key, poses[i + 1].Item1),
                                start, end, poses[i].Item2, poses[i + 1].Item2);

                            for (int s = end + 1; s < hasFacade.Length; s++)
                            {
                                if (!hasFacade[s])
                                    continue;
                                int e = s;
                                while (e + 1 < hasFacade.Length && hasFacade[e + 1])
                                    e++;
                                Facades.Add(new MassFacade(
                                    GetPoint(facadeLineGroup.Key, facadeLine.Key, poses[i].Item1),
                                    GetPoint(facadeLineGroup.Key, facadeLine.Key, poses[i + 1].Item1),
                                    s, e, poses[i].Item2, poses[i + 1].Item2));
                                // Jumps past the run just added; the loop increment then lands on
                                // the uncovered floor after it.
                                s = e;
                            }
                        }
                    }

                    //OUTPUT OR MERGE
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (buffer[i] != null)
                        {
                            // Extends this facade over following slots with the same floor range,
                            // taking the last slot's end point and vertex info. Absorbed slots are
                            // nulled so they aren't output twice. Example: slots A(0-2), B(0-2),
                            // null, C(0-2) give A stretched to B's end, and C is output alone.
                            int j = 0;
                            while (i + j + 1 < buffer.Length && buffer[i + j + 1] != null && buffer[i + j + 1].StartFloor == buffer[i].StartFloor && buffer[i + j + 1].EndFloor == buffer[i].EndFloor)
                            {
                                j++;
                                buffer[i].Point2 = buffer[i + j].Point2;
                                buffer[i].PointInfo2 = buffer[i + j].PointInfo2;
                                buffer[i + j] = null;
                            }

                            Facades.Add(buffer[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// dir is the edge angle, posLine is the line's offset along the left normal (-sin, cos),
        /// and pos1 and pos2 are the positions along (cos, sin). Example: (1,2)-&gt;(1,5) gives dir
        /// π/2, posLine -1, pos1 2, pos2 5. pos2 - pos1 equals the edge length.
        /// </summary>
        private void GetLineInfo(PointF pt1, PointF pt2, out float dir, out float posLine, out float pos1, out float pos2)
        {
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;

            dir = (float)Math.Atan2(dy, dx);
            // Atan2 returns values in (-π, π], so an edge along -x can come out near -π or at π.
            // Folding values near -π onto π keeps both in one direction group.
            if (dir < -Math.PI + Settings.NumericAngleThreshold)
                dir = (float)Math.PI;

            double d = Math.Sqrt(dx * dx + dy * dy);
            double sin = dy / d;
            double cos = dx / d;

            posLine = (float)(-pt1.X * sin + pt1.Y * cos);
            pos1 = (float)(pt1.X * cos + pt1.Y * sin);
            pos2 = (float)(pt2.X * cos + pt2.Y * sin);
        }

        /// <summary>
        /// The first key inserted within tolerance represents its group, and GetPoint rebuilds
        /// points from those keys. A new offset group gets an empty list for each of the floors
        /// slots.
        /// </summary>
        private void AddFacadeInfo(Dictionary<float, Dictionary<float, List<Tuple<float, float, MassFacade>>[]>> pieces, float dir, float posLine, float pos1, float pos2, MassFacade mf, int floors)
        {
            Dictionary<float, List<Tuple<float, float, MassFacade>>[]> dict = null;
            foreach (var v in pieces)
            {
                if (Math.Abs(v.Key - dir) < Settings.NumericAngleThreshold)
                {
                    dict = v.Value;
                    break;
                }
            }
            if (dict == null)
            {
                pieces.Add(dir, new Dictionary<float, List<Tuple<float, float, MassFacade>>[]>());
                dict = pieces[dir];
            }

            List<Tuple<float, float, MassFacade>>[] list = null;
            foreach (var v in dict)
            {
                if (Math.Abs(v.Key - posLine) < Settings.NumericThreshold)
                {
                    list = v.Value;
                    break;
                }
            }
            if (list == null)
            {
                dict.Add(posLine, new List<Tuple<float, float, MassFacade>>[floors]);
                list = dict[posLine];
                for (int i = 0; i < floors; i++)
                    list[i] = new List<Tuple<float, float, MassFacade>>();
            }

            list[mf.StartFloor].Add(new Tuple<float, float, MassFacade>(pos1, pos2, mf));
        }

        private void AddPos(List<Tuple<float, PointInfo>> poses, float pos, PointInfo pi)
        {
            // A position within four thresholds of one already kept is skipped, so the first
            // PointInfo seen for it wins.
            if (poses.All(p => Math.Abs(p.Item1 - pos) > Settings.NumericThreshold * 4))
                poses.Add(new Tuple<float, PointInfo>(pos, pi));
        }

        /// <summary>
        /// Computes point = posLine*(-sin, cos) + pos*(cos, sin). Near-axis values are snapped:
        /// cos(π/2) is about 6e-17 and becomes 0, so (π/2, -1, 2) gives exactly (1, 2).
        /// </summary>
        private PointF GetPoint(float dir, float posLine, float pos)
        {
            double cos = Math.Cos(dir);
            double sin = Math.Sin(dir);
            if (Math.Abs(cos) < Settings.NumericThreshold)
                cos = 0;
            else if (Math.Abs(cos - 1) < Settings.NumericThreshold)
                cos = 1;
            else if (Math.Abs(cos + 1) < Settings.NumericThreshold)
                cos = -1;

            if (Math.Abs(sin) < Settings.NumericThreshold)
                sin = 0;
            else if (Math.Abs(sin - 1) < Settings.NumericThreshold)
                sin = 1;
            else if (Math.Abs(sin + 1) < Settings.NumericThreshold)
                sin = -1;

            return new PointF((float)(-posLine * sin + pos * cos), (float)(posLine * cos + pos * sin));
        }

        /// <summary>
        /// A wall from Point1 to Point2 covering floors StartFloor through EndFloor inclusive;
        /// PointInfo1 and PointInfo2 locate the source vertices of its ends.
        /// </summary>
        [DebuggerDisplay("({Point1.X},{Point1.Y})-({Point2.X},{Point2.Y}), {StartFloor}-{EndFloor}")]
        public class MassFacade
        {
            public PointF Point1 { get; set; }
            public PointF Point2 { get; set; }
            public int StartFloor { get; set; }
            public int EndFloor { get; set; }
            public PointInfo PointInfo1 { get; set; }
            public PointInfo PointInfo2 { get; set; }

            public MassFacade(PointF pt1, PointF pt2, int start, int end, PointInfo pi1, PointInfo pi2)
            {
                Point1 = pt1;
                Point2 = pt2;
                StartFloor = start;
                EndFloor = end;
                PointInfo1 = pi1;
                PointInfo2 = pi2;
            }
        }

        /// <summary>
        /// Locates a vertex in Boundarys by floor index, ring index within the floor and vertex
        /// index within the ring.
        /// </summary>
        public class PointInfo
        {
            public int Floor { get; set; }
            public int Boundary { get; set; }
            public int Vertex { get; set; }

            public PointInfo(int floor, int boundary, int vertex)
            {
                Floor = floor;
                Boundary = boundary;
                Vertex = vertex;
            }
        }
    }
}
