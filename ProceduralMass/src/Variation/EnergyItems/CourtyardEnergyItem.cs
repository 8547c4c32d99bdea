/*
 * Scores the shape of a building's courtyards. CourtyardFinder extracts boundaries, and one shared
 * BoundaryExpression turns each into quadratic expressions for area and perimeters.
 * CalCurrentValue evaluates these at the building's current rectangle parameters. The ratios per
 * boundary are averaged, scaled by floor height and added to 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using System.Xml.Serialization;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation.EnergyItems
{
    public class CourtyardEnergyItem : EnergyItem
    {
        private CourtyardFinder CourtyardFinder = new CourtyardFinder();
        /// <summary>
        /// Reused for every boundary; each pass overwrites its inputs before AnalyseBoundary.
        /// </summary>
        private BoundaryExpression BoundaryExpression = new BoundaryExpression();

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {

        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;   // no suggested special function

            if (building.Shapes.Count == 0)
            {
                // A building without shapes scores 1, the same as one where no boundary is found.
                return 1f;
            }

            List<QuadraticExpression> areaQEs = new List<QuadraticExpression>();
            List<QuadraticExpression> pQEs = new List<QuadraticExpression>();
            List<QuadraticExpression> pInQEs = new List<QuadraticExpression>();
            List<QuadraticExpression> pOutQEs = new List<QuadraticExpression>();
            var boundaries = CourtyardFinder.Find(building);
            foreach (var boundary in boundaries)
            {
                // Building, Boundary and IsClosed are all set before AnalyseBoundary, because the
                // Area and Perimeter calls that follow read its analysis.
                BoundaryExpression.Building = building;
                BoundaryExpression.Boundary = new Tuple<PointF[][], bool[]>(
                    new PointF[][] { boundary.Item1.ToArray() }, new bool[] { boundary.Item2 });
                BoundaryExpression.IsClosed = boundary.Item2;
                BoundaryExpression.AnalyseBoundary();

                // The area expression is stored negated.
                QuadraticExpression areaQE = -BoundaryExpression.Area();
                areaQEs.Add(areaQE);

                QuadraticExpression pQE = BoundaryExpression.Perimeter(true, false);
                pQEs.Add(pQE);

                // Closed boundaries get null placeholders, so all four lists stay index-aligned
                // and the loop below can tell the two cases apart.
                if (boundary.Item2)
                {
                    // if closed
                    pInQEs.Add(null);
                    pOutQEs.Add(null);
                }
                else
                {
                    QuadraticExpression pInQE = BoundaryExpression.Perimeter(false, false);
                    pInQEs.Add(pInQE);

                    QuadraticExpression pOutQE = BoundaryExpression.Perimeter(false, true);
                    pOutQEs.Add(pOutQE);
                }
            }

                float result = 0;
                for (int i = 0; i < areaQEs.Count; i++)
                {
                    if (pInQEs[i] != null)
                    {
                        // Open boundary: area over perimeter, weighted by the ratio of the partial
                        // perimeters from Perimeter(false, false) and Perimeter(false, true).
                        result -=
                            (CalCurrentValue(areaQEs[i].Expression, areaQEs[i].VariableIndices, building) /
                            CalCurrentValue(pQEs[i].Expression, pQEs[i].VariableIndices, building)) *
                            (CalCurrentValue(pInQEs[i].Expression, pInQEs[i].VariableIndices, building) /
                            CalCurrentValue(pOutQEs[i].Expression, pOutQEs[i].VariableIndices, building));
                    }
                    else
                    {
                        result -=
                           (CalCurrentValue(areaQEs[i].Expression, areaQEs[i].VariableIndices, building) /
                           CalCurrentValue(pQEs[i].Expression, pQEs[i].VariableIndices, building));
                    }
                }
                if (areaQEs.Count > 0)
                {
                    // Average over the boundaries; skipped when there are none, leaving 0.
                    result /= areaQEs.Count;
                }
            

            // normalize
            float C = 0.15f;
            float aveP = (float)(parcel.Area());
            // Scale = 0.15 * 4 / (height per floor of the first shape); height 30 with 10 floors
            // gives 0.2.
            C *= 4 / (building.Shapes[0].Height / building.Shapes[0].Floors);

            return 1 + result * C;
        }

        /// <summary>
        /// Fills vars from the building. Each variable index holds a shape index above its low two
        /// bits, and those bits pick X, Y, Size1 or Size2, so index 9 reads the Y of shape 2.
        /// Shapes are cast to MassRectangle.
        /// </summary>
        public float CalCurrentValue(QuadraticConstraint qc, int[] variableIndices, MassBuilding building)
        {
            double[] vars = new double[qc.N];
            for (int i = 0; i < qc.N; i++)
            {
                int index = variableIndices[i];
                MassRectangle shape = building.Shapes[index >> 2] as MassRectangle;
                switch (index & 3)
                {
                    case 0:
                        vars[i] = shape.X;
                        break;
                    case 1:
                        vars[i] = shape.Y;
                        break;
                    case 2:
                        vars[i] = shape.Size1;
                        break;
                    case 3:
                        vars[i] = shape.Size2;
                        break;
                    default:
                        break;
                }
            }

            double cur;
            // Verify returns the expression's value at vars through cur.
            qc.Verify(out cur, vars);
            return (float)cur;
        }
    }
}
