using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Fills the gap at a parcel corner that is not a right angle, where one rectangle runs along
    /// the incoming parcel edge and another along the outgoing one, with a MassCorner. The corner
    /// is bounded by the two rectangles' sides on the parcel edges (l1, l2) and by their end sides
    /// facing the parcel corner (l3, l4).
    /// </summary>
    public class CornerGenerator
    {
        public MassBuilding Building { get; set; }

        public Parcel Parcel { get; set; }

        /// <summary>
        /// Indices of the parcel lines that start at a corner which is not a right angle; the
        /// incoming line is the one before.
        /// </summary>
        private List<int> corners = new List<int>();

        public void AnalysisParcel()
        {
            corners.Clear();
            int n = Parcel.Lines.Count;
            for (int i = 0; i < n; i++)
            {
                MassLine lineIn = Parcel.Lines[(i + n - 1) % n];
                MassLine lineOut = Parcel.Lines[i];
                if (!MassLine.IsSameDirection(lineIn, lineOut) && !MassLine.IsOrthogonalDirection(lineIn, lineOut))
                {
                    corners.Add(i);
                }
            }
        }

        public void GenerateCorner()
        {
            int n = Parcel.Lines.Count;
            var rects = Building.Shapes.OfType<MassRectangle>().ToList();
            foreach (int i in corners)
            {
                MassLine lineIn = Parcel.Lines[(i + n - 1) % n];
                MassLine lineOut = Parcel.Lines[i];

                // The rectangle on the incoming line whose side ends nearest the corner, and the
                // one on the outgoing line whose side starts nearest it.
                MassRectangle rect1 = null, rect2 = null;
                int line1 = 0, line2 = 0;
                float best1 = float.MinValue, best2 = float.MaxValue;
                foreach (var rect in rects)
                {
                    var lines = rect.GetLines();
                    for (int k = 0; k < 4; k++)
                    {
                        if (OnLine(lines[k], lineIn))
                        {
                            float t = Along(lineIn, lines[k].Point2);
                            if (t <= lineIn.Length + Common.Settings.NumericThreshold && t > best1)
                            {
                                best1 = t;
                                rect1 = rect;
                                line1 = k;
                            }
                        }
                        if (OnLine(lines[k], lineOut))
                        {
                            float t = Along(lineOut, lines[k].Point1);
                            if (t >= -Common.Settings.NumericThreshold && t < best2)
                            {
                                best2 = t;
                                rect2 = rect;
                                line2 = k;
                            }
                        }
                    }
                }
                if (rect1 == null || rect2 == null || rect1 == rect2)
                {
                    continue;
                }

                // The end side that follows the side on the incoming line faces the corner, as
                // does the one before the side on the outgoing line. The rectangles meet when
                // these end sides cross.
                int line3 = (line1 + 1) % 4;
                int line4 = (line2 + 3) % 4;
                if (!MassLine.IsIntersect(rect1.GetLines()[line3], rect2.GetLines()[line4]))
                {
                    continue;
                }

                MassCorner corner = new MassCorner();
                corner.SetRef(rect1, line1, rect2, line2, rect1, line3, rect2, line4);
                corner.Floors = Math.Min(rect1.Floors, rect2.Floors);
                corner.Height = Math.Min(rect1.Height, rect2.Height);
                corner.Color = rect1.Color;
                corner.UpdateStatistic();
                Building.AddShape(corner);
            }
        }

        public void RemoveCorner()
        {
            foreach (var corner in Building.Shapes.OfType<MassCorner>().ToList())
            {
                Building.RemoveShape(corner);
            }
        }

        /// <summary>
        /// The side lies on the parcel line and runs the same way.
        /// </summary>
        private static bool OnLine(MassLine side, MassLine parcelLine)
        {
            return MassLine.IsAlignment(parcelLine, side) && Math.Cos(side.Dir - parcelLine.Dir) > 0;
        }

        /// <summary>
        /// Distance of the point along the line from its start.
        /// </summary>
        private static float Along(MassLine line, MassPoint point)
        {
            return ((point.X - line.Point1.X) * (line.Point2.X - line.Point1.X) +
                (point.Y - line.Point1.Y) * (line.Point2.Y - line.Point1.Y)) / line.Length;
        }
    }
}
