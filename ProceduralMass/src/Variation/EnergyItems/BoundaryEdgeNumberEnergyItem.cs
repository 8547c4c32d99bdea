/*
 * Scores how far a building's boundary point count drifts from a sample's. SetSample stores the
 * total point count of the sample's boundary union as the reference, so it must run before
 * Calculate, which counts the same for the candidate building and returns the squared relative
 * difference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ProceduralMass.Mass;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.Variation.EnergyItems
{
    public class BoundaryEdgeNumberEnergyItem : EnergyItem
    {
        private UnionShape us = new UnionShape();
        private int num;

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            us.Building = sample;
            List<Tuple<PointF[][], bool[]>> bs = us.GetBoundaryUnion(true);
            num = 0;
            foreach (Tuple<PointF[][], bool[]> t in bs)
            {
                foreach (PointF[] pfs in t.Item1) { num += pfs.Length; }
            }
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;

            int num2 = 0;
            us.Building = building;
            List<Tuple<PointF[][], bool[]>> boundarys = us.GetBoundaryUnion(true);
            foreach (Tuple<PointF[][], bool[]> t in boundarys)
            {
                foreach (PointF[] pfs in t.Item1)
                { num2 += pfs.Length; }
            }

            // The squared change is divided by the squared reference: a sample with 8 points and a
            // building with 10 give (2*2)/8/8 = 0.0625, and losing points scores the same as
            // gaining them.
            return (float)(num2 - num) * (num2 - num) / num / num;
        }
    } 
}
