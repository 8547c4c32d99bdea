/*
 * Penalises changes in the number of outline and hole loops in a building's base union, measured
 * against a sample. SetSample must run first: it stores the sample's outline and hole counts.
 * Calculate then counts the same loops for each candidate and compares the two.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.EnergyItems
{
    class OutlineHoleNumberEnergyItem : EnergyItem
    {
        /// <summary>
        /// Share of the energy given to hole-count change; outline-count change gets the rest.
        /// </summary>
        public float HoleWeight { get; set; }

        int outlinenum;
        int holenum;
        UnionShape us = new UnionShape();

        public OutlineHoleNumberEnergyItem()
        {
            HoleWeight = 0.5f;
        }

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            us.Building = sample;
            var ushapes = us.GetBoundaryUnion(true);
            outlinenum = 0;
            holenum = 0;
            foreach (var s in ushapes)
            {
                for (int i = 0; i < s.Item1.Length; i++)
                {
                    if (s.Item2[i])
                        holenum++;
                    else
                        outlinenum++;
                }
            }
        }
        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            int onum = 0;
            int hnum = 0;
            us.Building = building;
            var ushapes = us.GetBoundaryUnion(true);
            foreach (var s in ushapes)
            {
                for (int i = 0; i < s.Item1.Length; i++)
                {
                    if (s.Item2[i])
                        hnum++;
                    else
                        onum++;
                }
            }

            // Each term is the squared relative change, and only the hole divisor is clamped to 1
            // so a sample without holes still works. Example: a sample with 2 outlines and 1 hole
            // against a candidate with 3 outlines and 0 holes gives 0.25·0.5 + 1·0.5 = 0.625.
            return ((float)(onum - outlinenum) * (onum - outlinenum) / outlinenum / outlinenum) * (1 - HoleWeight) + ((float)(hnum - holenum) * (hnum - holenum) / Math.Max(holenum, 1) / Math.Max(holenum, 1)) * HoleWeight;
        }
    }
}
