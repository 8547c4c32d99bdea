/*
 * Scores how compact a building is as an energy term. It weighs floor area against base plus wall
 * area over the union outline of all shapes, so more compact masses score lower. SetSample keeps
 * nothing.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SlimDX;
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.EnergyItems
{
    public class HeatIEnergyItem : EnergyItem
    {
        UnionShape UnionShape = new UnionShape();


        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            if (building.Shapes.Count == 0)
                return 1;


            UnionShape.Building = building;
            var ushapes = UnionShape.GetBoundaryUnion(false);
            float totalArea = 0;
            float totalPeri = 0;
            float baseArea = 0;
            for (int i = 0; i < ushapes.Count; i++)
            {
                float a = ProceduralMass.Utility.Geometry.Area.CalArea(ushapes[i].Item1, ushapes[i].Item2);
                totalPeri += Perimeter.CalPerimeter(ushapes[i].Item1, ushapes[i].Item2);

                totalArea += a;
                if (i == 0)
                    baseArea = a;
            }
            // Storey height comes from the first shape alone, e.g. height 30 over 10 floors gives
            // 3.
            float h = building.Shapes[0].Height / building.Shapes[0].Floors;
            float res = -(totalArea * h) / (baseArea + totalPeri * h);

            float k = 0.5f;
            float area = parcel.Area();
            float avg = building.Shapes.Average(ms => ms.Height);

            // Example: total area 100, base 50, perimeter 40 and h 3 give res = -300/170 ≈ -1.76.
            // An average height of 30 on a 1000 parcel gives k = 2.5/∛30000 ≈ 0.080, so the result
            // is about 0.86.
            k *= 5 / (float)(Math.Pow(avg * area, 0.3333333333333333));
            return 1 + res * k;
        }
    }
}
