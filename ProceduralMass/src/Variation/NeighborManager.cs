/*
 * Records which part of parcel edges a building covers and hands that range to the matching edge
 * of a neighbouring parcel. AddResult walks the edges of one parcel, measures the covered fraction
 * with MeasureLine, and stores it in the NeighborPos of the first other parcel with an overlapping
 * edge. MeasureLine and PointPos express positions as fractions of an edge's length from its
 * Point1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation
{
    public class NeighborManager
    {
        /// <summary>
        /// Null until the caller assigns it; AddResult indexes it directly.
        /// </summary>
        public List<Parcel> Parcels = null;
        /// <summary>
        /// Edges already keyed in the parcel's own NeighborPos are skipped; the measured range is
        /// stored on the neighbour's edge, not on this parcel's.
        /// </summary>
        public void AddResult(int index, MassBuilding building)
        {
            for (int i = 0; i < Parcels[index].Lines.Count; i++)
            {
                if (!Parcels[index].NeighborPos.ContainsKey(i))
                {
                    MassLine ml = Parcels[index].Lines[i];
                    Tuple<float, float> res = MeasureLine(ml, building);
                    if (res != null)
                    {
                        bool bFind = false;
                        // Searches the other parcels in order and stops at the first overlapping
                        // edge, so at most one neighbour edge receives the range.
                        for (int m = 0; m < Parcels.Count; m++)
                        {
                            if (m != index)
                            {
                                for (int l = 0; l < Parcels[m].Lines.Count; l++)
                                {
                                    MassLine onl = Parcels[m].Lines[l];
                                    if (MassLine.IsOverlapped(ml, onl, out bool same))
                                    {
                                        // The range is mirrored when the matching edge runs the
                                        // other way: a cover of 0.2 to 0.5 here becomes 0.5 to 0.8
                                        // there. An entry already recorded for edge l is kept.
                                        if (!Parcels[m].NeighborPos.ContainsKey(l))
                                        {
                                            Parcels[m].NeighborPos.Add(l, same ? new Tuple<float, float>(res.Item1, res.Item2) : new Tuple<float, float>(1f-res.Item2, 1f - res.Item1));
                                        }
                                        bFind = true;
                                        break;
                                    }
                                }
                                if (bFind)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each line of every shape, min takes the smallest start fraction and max the largest
        /// end fraction of the overlap; on a 10-long edge, overlaps from 2 to 4 and 6 to 8 give
        /// (0.2, 0.8), gap included. With no overlap min stays 1 and max 0, so null is returned.
        /// </summary>
        public Tuple<float, float> MeasureLine(MassLine currentLine, MassBuilding building)
        {
            float min = 1f;
            float max = 0f;
            foreach(MassShape shape in building.Shapes)
            {
                List<MassLine> ols = shape.GetLines();
                foreach(MassLine ol in ols)
                {
                    MassLine l = MassLine.IntersectLine(currentLine, ol, false);
                    if (l != null)
                    {
                        min = Math.Min(min, PointPos(currentLine, l.Point1));
                        max = Math.Max(max, PointPos(currentLine, l.Point2));
                    }
                }
            }
            if (min < max)
            {
                return new Tuple<float, float>(min, max);
            }
            return null;
        }

        /// <summary>
        /// Distance from line.Point1 to point divided by the line's length, e.g. 3 along a 12-long
        /// line gives 0.25; the point is not checked to lie on the line.
        /// </summary>
        public float PointPos(MassLine line, MassPoint point)
        {
            MassLine nl = new MassLine(line.Point1, point);
            return nl.Length / line.Length;
        }
    }
}
