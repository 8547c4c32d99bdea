/*
 * Tests the simulated annealing generator and its High and Time variants, side snapping, single
 * energy terms, neighbour ranges between parcels, courtyard detection and the constrained gradient
 * step with its QP. Helpers build a rectangular parcel through the XML loader, rectangles from
 * corner coordinates, and buildings from shape lists. Sample gives the U-shaped reference building
 * that several tests feed in. Random runs first reset shape IDs and seed both the annealer's
 * generator and the shared one. Generate can return null, so generation is retried up to five
 * times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Variation.EnergyItems.High;
using ProceduralMass.Variation.VariationItems;
using Xunit;

namespace ProceduralMass.Tests
{
    public class VariationEngineTests
    {
        /// <summary>
        /// Feeds Parcel.Load a four-vertex outline. The vertices run counter-clockwise: (x, y), (x
        /// + w, y), (x + w, y + h), (x, y + h). The first two carry IsStreet true.
        /// </summary>
        internal static Parcel RectParcel(float w, float h, float x = 0, float y = 0)
        {
            var doc = new XmlDocument();
            doc.LoadXml(string.Format("<Parcel><Vertex X=\"{2}\" Y=\"{3}\" IsStreet=\"true\"/><Vertex X=\"{0}\" Y=\"{3}\" IsStreet=\"true\"/>" +
                "<Vertex X=\"{0}\" Y=\"{1}\" IsStreet=\"false\"/><Vertex X=\"{2}\" Y=\"{1}\" IsStreet=\"false\"/></Parcel>", x + w, y + h, x, y));
            return Parcel.Load(doc.DocumentElement);
        }

        /// <summary>
        /// Converts corners to the centre-and-size form and sets Height equal to the floor count.
        /// For example, Rect(1, 1, 5, 2) gives X = 3, Y = 1.5, Size1 = 4, Size2 = 1, 3 floors and
        /// height 3.
        /// </summary>
        internal static MassRectangle Rect(float x0, float y0, float x1, float y1, int floors = 3)
        {
            return new MassRectangle { Size1 = x1 - x0, Size2 = y1 - y0, X = (x0 + x1) / 2, Y = (y0 + y1) / 2, Floors = floors, Height = floors };
        }

        /// <summary>
        /// Shapes are added in argument order, so an index into the building's shapes matches the
        /// argument position.
        /// </summary>
        internal static MassBuilding Building(params MassShape[] shapes)
        {
            var building = new MassBuilding();
            foreach (var shape in shapes)
            {
                building.AddShape(shape);
            }
            return building;
        }

        // A U of three wings on a 6 x 4 parcel, covering 6 of its 24.
        private static MassBuilding Sample()
        {
            // The wings are 4 x 1, 1 x 1 and 1 x 1. The left wing has 5 floors and the others 3,
            // which is the 3 to 5 floor range a generated building is checked against.
            return Building(Rect(1, 1, 5, 2), Rect(1, 2, 2, 3, 5), Rect(4, 2, 5, 3));
        }

        /// <summary>
        /// Seeds the two generators with different seeds and resets the shape ID counter, so a run
        /// with a given seed repeats.
        /// </summary>
        private static void Seed(SimulatedAnnealing sa, int seed)
        {
            MassShape.ResetID();
            sa.rand = new Random(seed);
            RandomGenerator.rand = new Random(seed + 1);
        }

        [Fact]
        public void AnnealingAsFormMainSetsItUpGrowsABuildingInsideTheParcel()
        {
            var parcel = RectParcel(6, 4);
            var sa = new SimulatedAnnealing();
            Seed(sa, 7);
            sa.SnapingThreshold = 0.1f;
            var aei = new AreaEnergyItem { Weight = 1 };
            sa.Energies.Add(new ShapeNumberEnergyItem { Weight = 1 });
            sa.Energies.Add(new ParcelEnergyItem { Weight = 1 });
            sa.Energies.Add(aei);
            sa.Energies.Add(new HeightEnergyItem { Weight = 0.2f });
            sa.SetSample(Sample(), parcel);
            // SetSample reads the sample's coverage into the area term: 6 of the parcel's 24 gives
            // 0.25.
            Assert.Equal(0.25f, aei.Ratio, 4);

            MassBuilding mb = null;
            for (int i = 0; i < 5 && mb == null; i++)
            {
                mb = sa.Generate(parcel);
            }

            Assert.NotNull(mb);
            Assert.Equal(3, mb.Shapes.Count);
            // Every shape must lie inside the parcel.
            Assert.All(mb.Shapes, s => Assert.True(parcel.IsInside(s)));
            // Floors must stay within the sample's own range.
            Assert.All(mb.Shapes, s => Assert.InRange(s.Floors, 3, 5));
        }

        [Fact]
        public void HighAndTimeVariantsCompleteShortRuns()
        {
            var parcel = RectParcel(6, 4);
            // Two base wings and a twelve-floor tower.
            var sample = Building(Rect(1, 1, 5, 2), Rect(1, 2, 2, 3), Rect(4, 2, 5, 3, 12));

            // The result must keep the sample's split: two shapes at or below BaseMaxFloor and one
            // above it, matching two 3-floor wings and a 12-floor tower.
            var high = new SimulatedAnnealingHigh();
            Seed(high, 3);
            high.Energies.Add(new ShapeNumberEnergyItemHigh { Weight = 1 });
            high.Energies.Add(new ParcelEnergyItemHigh { Weight = 1 });
            high.Energies.Add(new HeightEnergyItemHigh { Weight = 0.2f });
            var hrei = new HeightRatioEnergyItemHigh { Weight = 0.1f };
            high.Energies.Add(hrei);
            high.SetSample(sample, parcel);
            // A sample with a tower must give the height-ratio term a positive ratio.
            Assert.True(hrei.Ratio > 0);
            MassBuilding hb = null;
            for (int i = 0; i < 5 && hb == null; i++)
            {
                hb = high.Generate(parcel);
            }
            Assert.NotNull(hb);
            Assert.Equal(2, hb.Shapes.Count(s => s.Floors <= high.BaseMaxFloor));
            Assert.Equal(1, hb.Shapes.Count(s => s.Floors > high.BaseMaxFloor));
            // A sample without a tower is taken too.
            high.SetSample(Sample(), parcel);

            // The Time variant is bounded by StopTime instead of being retried. Its single result
            // must exist and score under 1 on its two terms.
            var time = new SimulatedAnnealingTime { StopTime = 300 };
            Seed(time, 5);
            time.Energies.Add(new ShapeNumberEnergyItem { Weight = 1 });
            time.Energies.Add(new ParcelEnergyItem { Weight = 1 });
            time.SetSample(Sample(), parcel);
            var tb = time.Generate(parcel);
            Assert.NotNull(tb);
            Assert.True(time.CalEnergy(tb, parcel) < 1);
        }

        [Fact]
        public void SnapAllMovesSidesOntoNearLinesUpToSizeMax()
        {
            var parcel = RectParcel(6, 4);
            var a = Rect(0.05f, 1, 2, 2);       // 0.05 off the parcel edge
            var b = Rect(2.08f, 1, 4, 2);       // 0.08 off a
            var c = Rect(1, 2.5f, 2, 3.5f);     // 0.5 off a
            var d = Rect(2.99f, 3, 5.95f, 3.5f); // 0.05 off the parcel edge, but 3.01 long when snapped
            var sa = new SimulatedAnnealing { sizeMax = 3 };
            sa.SnapAll(Building(a, b, c, d), parcel);

            // a's left side moves from 0.05 to the parcel edge, giving [0, 2]. b's left side moves
            // from 2.08 onto a's right side at 2, giving [2, 4].
            Assert.Equal(new[] { 1f, 2f }, new[] { a.X, a.Size1 });
            Assert.Equal(new[] { 3f, 2f }, new[] { b.X, b.Size1 });
            // c is 0.5 away and stays where it was.
            Assert.Equal(new[] { 1.5f, 3f, 1f, 1f }, new[] { c.X, c.Y, c.Size1, c.Size2 });
            // Snapping d's right side to 6 would make it 3.01 long, over sizeMax 3, so it keeps
            // its 2.96 length.
            Assert.Equal(2.96f, d.Size1, 4);
        }

        [Fact]
        public void RotationEnergyCountsAQuarterTurnFromAParcelLineAsAligned()
        {
            // A wing along the slanted edge of the parcel, its long side across the edge's direction.
            var wing = new MassRectangle { Size1 = 1, Size2 = 3, Rotation = (float)(Math.PI / 6), X = 6.5f, Y = 3.5f };
            SimulatedAnnealing.SpecialOperation op;
            // Calculate returns the energy, hands back a special operation and is given a
            // four-entry array. Zero means a quarter turn from the slanted edge counts as aligned.
            Assert.Equal(0, new RotationEnergyItem().Calculate(Building(wing), CornerGeneratorTests.SlantedParcel(), out op, new float[4]));
        }

        [Fact]
        public void NeighborEnergyShrinksTheShapeThatCoversATinyPieceOutsideTheNeighbourRange()
        {
            // The second block's right side lies on the edge x = 3 and starts 0.00044 below the neighbour's range.
            var parcel = RectParcel(3, 3);
            // Side 1 runs from (3, 0) to (3, 3), so this range, as a share of its length, covers y
            // 0.80325 to 1.85325. The second block spans y 0.80281 to 1.85301.
            parcel.NeighborPos[1] = Tuple.Create(0.26775f, 0.61775f);
            var building = Building(new MassRectangle { X = 1.64617f, Y = 1.75143f, Size1 = 1.47641f, Size2 = 1.42647f },
                new MassRectangle { X = 2.35553f, Y = 1.32791f, Size1 = 1.28894f, Size2 = 1.0502f });
            SimulatedAnnealing.SpecialOperation op;
            new NeighborEnergyItem { Weight = 1, SA = new SimulatedAnnealing() }.Calculate(building, parcel, out op, new float[4]);
            // The item asks for operation 3 on shape index 1. Its width is unchanged and its
            // height drops from 1.0502 to 1.04932, a loss of 0.00088, twice the 0.00044 overhang.
            Assert.Equal(3, op.OP);
            Assert.Equal(1, op.Index);
            Assert.Equal(1.28894f, op.Size.Width, 4);
            Assert.Equal(1.04932f, op.Size.Height, 4);
        }

        [Fact]
        public void TimeLapseKeepsTheFirstNeighbourRangeOfAnEdgeThatTwoParcelsBorder()
        {
            // Parcels 1 and 2 stand side by side on the top edge of parcel 0.
            var nm = new NeighborManager { Parcels = new List<Parcel> { RectParcel(6, 3), RectParcel(3, 3, 0, 3), RectParcel(3, 3, 3, 3) } };
            nm.AddResult(1, Building(Rect(0, 3, 2, 4)));
            nm.AddResult(2, Building(Rect(4, 3, 6, 4)));
            // Both results touch parcel 0's top side, index 2 in RectParcel's vertex order, and
            // that side holds a single range.
            Assert.Equal(new[] { 2 }, nm.Parcels[0].NeighborPos.Keys);
            Assert.Equal(1f / 3, nm.Parcels[0].NeighborPos[2].Item1, 4);
        }

        [Fact]
        public void RandomValueVariesBlocksWhoseCornersLieOnTheOutlineInsideEachOther()
        {
            // Level tops (4.105), overlapping in x from 2.3425 to 2.5445: each top corner there lies on
            // the outline's top edge, inside the other block.
            var building = Building(new MassRectangle { X = 3.625f, Y = 3.05f, Size1 = 2.565f, Size2 = 2.11f, Floors = 3, Height = 3 },
                new MassRectangle { X = 1.533f, Y = 2.605f, Size1 = 2.023f, Size2 = 3, Floors = 3, Height = 3 });
            // RandomValue builds and solves a QP. Flag 1 is the solved case, after which a has
            // moved and both tops stay level at 4.105.
            var rusv = new RandomUnionShapeValue { Building = building };
            rusv.RandomValue();
            Assert.Equal(1, rusv.QP.Flag);
            var a = (MassRectangle)building.Shapes[0];
            var b = (MassRectangle)building.Shapes[1];
            Assert.NotEqual(3.625f, a.X);
            Assert.Equal(a.Y + a.Size2 / 2, b.Y + b.Size2 / 2, 3);
        }

        [Fact]
        public void CourtyardFinderFindsTheHoleOfARingAndTheOpenSideOfAU()
        {
            var ring = Building(Rect(0, 0, 6, 1), Rect(0, 5, 6, 6), Rect(0, 1, 1, 5), Rect(5, 1, 6, 5));
            // The ring's hole is [1, 5] x [1, 5], area 16. It comes back as one four-point loop
            // with Item2 true, and CalArea gives -16 for the order it is returned in.
            var courtyard = Assert.Single(CourtyardFinder.Find(ring));
            Assert.True(courtyard.Item2);
            Assert.Equal(4, courtyard.Item1.Count);
            Assert.Equal(-16, Utility.Geometry.Area.CalArea(courtyard.Item1.ToArray()), 2);

            Assert.Empty(CourtyardFinder.Find(Building(Rect(0, 0, 4, 2))));
            Assert.Empty(CourtyardFinder.Find(Building(Rect(0, 0, 4, 1), Rect(0, 1, 1, 3))));   // an L has no courtyard

            // The U's open courtyard is [2, 4] x [2, 3], area 2. It comes back with Item2 false.
            var open = Assert.Single(CourtyardFinder.Find(Sample()));
            Assert.False(open.Item2);
            Assert.Equal(4, open.Item1.Count);   // back wall and both inner sides
            Assert.Equal(-2, Utility.Geometry.Area.CalArea(open.Item1.ToArray()), 2);
        }

        [Fact]
        public void AreaEnergyGrowsAsCoverageLeavesTheSampleRatio()
        {
            var parcel = RectParcel(6, 4);
            var aei = new AreaEnergyItem();
            aei.SetSample(Sample(), parcel);
            Assert.Equal(0.25f, aei.Ratio, 4);

            SimulatedAnnealing.SpecialOperation op;
            Func<float, float> energy = w => aei.Calculate(Building(Rect(0, 0, w, 2)), parcel, out op, new float[4]);
            // A 3 x 2 block covers 6 of 24, exactly the sample's 0.25, so the term is zero. Wider
            // or narrower blocks move coverage away from 0.25, and the term rises in both
            // directions.
            Assert.Equal(0, energy(3), 4);
            Assert.True(energy(4) > 0);
            Assert.True(energy(5) > energy(4));
            Assert.True(energy(2) > 0);
            Assert.True(energy(1) > energy(2));

            // With FixedRatio set, SetSample keeps a ratio assigned by hand.
            aei.FixedRatio = true;
            aei.Ratio = 0.5f;
            aei.SetSample(Sample(), parcel);
            Assert.Equal(0.5f, aei.Ratio);
        }

        [Fact]
        public void AStepWhoseQPIsInfeasibleKeepsTheBuildingInsideItsParcel()
        {
            // A 2 x 2 block in the corner of a 4 x 4 lot that must be at least 5 deep: no point meets
            // every rule, so the step's QP answers -2. The area term grows both sides about the
            // centre, which would carry the block over the lot's edges.
            var parcel = RectParcel(4, 4);
            var b = Building(Rect(0, 0, 2, 2));
            var ai = new AreaItem { Building = b, ParcelArea = 16, TargetRatio = 0.9f, BaseOnly = true, Weight = 1 };
            ai.GenerateExpression();
            ai.GenerateGradient();
            ai.GenerateHessian();
            // As a hard rule, a thickness of at least 5 cannot fit inside a 4 x 4 lot.
            var ti = new ThicknessItem { Building = b, IsHardConstraint = true, ThicknessMin = 5, ThicknessMax = 6 };
            ti.GenerateExpression();
            var cgo = new ConstrainedGradientOptimization { Buildings = new List<MassBuilding> { b }, Parcels = new List<Parcel> { parcel }, StepCount = 1 };
            cgo.Items.Add(ai);
            cgo.Items.Add(ti);
            // Solving the generated step QP directly from a four-entry start shows the -2 answer
            // before the full optimisation runs.
            var qp = cgo.GenerateQP(b, parcel);
            qp.Solve(new double[] { 1, 1, 2, 2 });
            Assert.Equal(-2, qp.Flag);

            // A single step must leave the block inside the lot even though its QP answers -2.
            cgo.Optimize();

            Assert.All(b.Shapes, s => Assert.True(parcel.IsInside(s)));
        }

        [Fact]
        public void CourtyardTermsOfARingEqualTheirMeasuredValues()
        {
            // A 5 x 5 ring round a 3 x 3 courtyard, 2 floors, 6 high: under 45 degree light each inner
            // wall is shaded 3 up over its 3 length; the facades are 32 long.
            Func<float, float, float, float, MassRectangle> wing = (x0, y0, x1, y1) =>
            {
                // Height is raised to 6 after Rect, which would have set it to the floor count, 2.
                var r = Rect(x0, y0, x1, y1, 2);
                r.Height = 6;
                return r;
            };
            var ring = Building(wing(0, 0, 5, 1), wing(0, 4, 5, 5), wing(0, 1, 1, 4), wing(4, 1, 5, 4));
            // The command line's term is the shaded share of the facade area, the window's Energy
            // term the shaded length times depth squared over length times height squared.
            var court = new CourtyardItem { Building = ring, HeightAngle = (float)(Math.PI / 4) };
            court.GenerateExpression();
            var courtNew = new CourtyardNewItem { Building = ring, HeightAngle = (float)(Math.PI / 4) };
            courtNew.GenerateExpression();

            // The expected values must hold both with and without ForceRealValue.
            foreach (bool real in new[] { false, true })
            {
                court.ForceRealValue = courtNew.ForceRealValue = real;
                // Four inner walls, each shaded 3 x 3, give 36 over a facade area of 32 x 6 = 192,
                // which is 0.1875.
                Assert.Equal(4 * 3 * 3 / 192.0, court.CalCurrentValue()[0], 5);
                // 4 walls x shaded length 3 x depth squared 9 gives 108, over 32 x 6 squared =
                // 1152, which is 0.09375.
                Assert.Equal(4 * 3 * 3 * 3 / (32 * 36.0), courtNew.CalCurrentValue()[0], 5);
            }
        }
    }
}
