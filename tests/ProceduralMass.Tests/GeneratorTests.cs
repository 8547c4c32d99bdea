using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;
using Xunit;
using static ProceduralMass.Tests.VariationEngineTests;

namespace ProceduralMass.Tests
{
    public class GeneratorTests
    {
        // A U of three wings, covering 6 of a 6 x 4 parcel.
        private static MassBuilding Sample()
        {
            return Building(Rect(1, 1, 5, 2), Rect(1, 2, 2, 3, 5), Rect(4, 2, 5, 3));
        }

        // Seeds both random sources, as the window does before each run.
        private static ShapeRandomGenerator Seeded(ShapeRandomGenerator srg, int seed)
        {
            MassShape.ResetID();
            srg.rand = new Random(seed);
            RandomGenerator.rand = new Random(seed + 1);
            return srg;
        }

        private static string Shapes(IEnumerable<MassBuilding> buildings)
        {
            return string.Join(";", buildings.SelectMany(b => b.Shapes).Select(s => string.Join(",", s.X, s.Y, s.Scaling.X, s.Scaling.Y, s.Rotation, s.Floors)));
        }

        [Fact]
        public void RandomGeneratorBuildsLikeTheSampleAndOnParcelsReproducibly()
        {
            var srg = new ShapeRandomGenerator();
            srg.SetSample(Sample());
            var energy = new Energy();
            energy.SetSample(Sample());

            // Generate: the sample's three wings, turned as they are; Generate2 anneals one toward the sample.
            var drawn = Seeded(srg, 1).Generate();
            Assert.Equal(3, drawn.Shapes.Count);
            Assert.All(drawn.Shapes, s => Assert.Equal(0, s.Rotation));
            var like = Seeded(srg, 1).Generate2();
            energy.SetBuilding(like);
            Assert.True(srg.StepCount > 0);
            Assert.True(energy.Calculate() < 0.02f);

            var parcel = RectParcel(6, 4);
            var onParcel = Seeded(srg, 2).Generate3(parcel);
            Assert.NotNull(onParcel);
            Assert.All(onParcel.Shapes, s => Assert.True(parcel.IsInside(s)));
            Assert.Equal(Shapes(new[] { onParcel }), Shapes(new[] { Seeded(srg, 2).Generate3(parcel) }));

            // Two parcels sharing the line x = 6: one building each, both reaching the shared line.
            var parcels = new List<Parcel> { Parcel.Create(Building(Rect(0, 0, 6, 4))), Parcel.Create(Building(Rect(6, 0, 12, 4))) };
            var set = Seeded(srg, 6).Generate4(parcels);
            Assert.NotNull(set);
            Assert.Equal(2, set.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.NotEmpty(set[i].Shapes);
                Assert.All(set[i].Shapes, s => Assert.True(parcels[i].IsInside(s)));
            }
            Assert.Contains(set[0].Shapes, s => Math.Abs(s.XMax - 6) < 0.01f);
            Assert.Contains(set[1].Shapes, s => Math.Abs(s.XMin - 6) < 0.01f);
            Assert.Equal(Shapes(set), Shapes(Seeded(srg, 6).Generate4(parcels)));
        }

        [Fact]
        public void TangentWalkStaysWithinTheConstraintsAndTheTarget()
        {
            // An L on a 10 x 10 parcel, its long wing on the bottom edge; coverage energy
            // |0.1 - 0.6| and the thickness range as a hard constraint.
            var parcel = RectParcel(10, 10);
            var b = Building(Rect(0, 0, 6, 1), Rect(0, 1, 1, 5));
            var ai = new AreaItem { Building = b, ParcelArea = 100, TargetRatio = 0.6f, BaseOnly = true, Weight = 1 };
            ai.GenerateExpression();
            ai.GenerateGradient();
            ai.GenerateHessian();
            var ti = new ThicknessItem { Building = b, IsHardConstraint = true, ThicknessMin = 0.3f, ThicknessMax = 1.5f };
            ti.GenerateExpression();
            var cgo = new ConstrainedGradientOptimization { Buildings = new List<MassBuilding> { b }, Parcels = new List<Parcel> { parcel } };
            cgo.Items.Add(ai);
            cgo.Items.Add(ti);
            var qp = cgo.GenerateQP(b, parcel);

            // No Basis: the eigenvectors of the 5 smallest eigenvalues, as RandomVariation takes them.
            RandomGenerator.rand = new Random(1);
            var tv = new TangentVariation { Optimization = cgo, StepNumber = 3, VectorLength = 1, LengthThreshold = 0.01f, TargetEnergy = 0.48f };
            var events = new List<string>();
            tv.BeforeProjection += (o, e) => events.Add("B" + e.Step);
            tv.AfterProjection += (o, e) => events.Add("P" + e.Step);
            tv.AfterLineSearch += (o, e) => events.Add("L" + e.Step);
            double[] start = tv.GetX();
            double moved = tv.Generate();

            Assert.Equal(new[] { "B0", "P0", "L0", "B1", "P1", "L1", "B2", "P2", "L2" }, events);
            double[] end = tv.GetX();
            Assert.Equal(Math.Sqrt(start.Zip(end, (p, q) => (p - q) * (p - q)).Sum()), moved, 4);
            Assert.True(moved > 1);
            Assert.True(qp.TestSatisfy(end));
            Assert.InRange(cgo.CalCurrentTotalEnergy(), 0.47f, 0.48f);

            // A side on a parcel edge is an equality: none inside, one on the bottom edge, two in
            // the corner.
            var one = new List<MassBuilding> { Building(Rect(2, 2, 6, 3)) };
            tv.Optimization = new ConstrainedGradientOptimization { Buildings = one, Parcels = new List<Parcel> { parcel } };
            Assert.Equal(0, tv.CountConstraints());
            tv.Apply(new double[] { 4, 0.5, 4, 1 }, true);
            Assert.Equal(1, tv.CountConstraints());
            tv.Apply(new double[] { 2, 0.5, 4, 1 }, false);
            Assert.Equal(2, tv.CountConstraints());
        }
    }
}
