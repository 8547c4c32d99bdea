using System;
using System.Linq;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Variation;
using Xunit;

namespace ProceduralMass.Tests
{
    public class CornerGeneratorTests
    {
        // A parcel with a 60 degree corner at (10, 0) and a 120 degree one at (5, 8.66).
        internal static Parcel SlantedParcel()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Parcel><Vertex X=\"0\" Y=\"0\" IsStreet=\"true\"/><Vertex X=\"10\" Y=\"0\" IsStreet=\"true\"/>" +
                "<Vertex X=\"5\" Y=\"8.660254\" IsStreet=\"false\"/><Vertex X=\"0\" Y=\"8.660254\" IsStreet=\"false\"/></Parcel>");
            return Parcel.Load(doc.DocumentElement);
        }

        // A 4 x 1 wing along the bottom edge ending `gap` before (10, 0), and one along the
        // slanted edge starting 1.5 after it.
        private static MassBuilding Wings(float gap)
        {
            double ux = -0.5, uy = Math.Sqrt(3) / 2, nx = -uy, ny = ux;
            var building = new MassBuilding();
            building.AddShape(new MassRectangle { Size1 = 4, Size2 = 1, X = 8 - gap, Y = 0.5f });
            building.AddShape(new MassRectangle
            {
                Size1 = 4, Size2 = 1, Rotation = (float)(2 * Math.PI / 3),
                X = (float)(10 + 3.5 * ux + 0.5 * nx), Y = (float)(3.5 * uy + 0.5 * ny)
            });
            return building;
        }

        [Fact]
        public void CornerFillsTheGapBetweenWingsAtASlantedParcelCorner()
        {
            var building = Wings(1.5f);
            var generator = new CornerGenerator { Building = building, Parcel = SlantedParcel() };
            generator.AnalysisParcel();
            generator.GenerateCorner();

            var corner = Assert.IsType<MassCorner>(building.Shapes.Last());
            Assert.Equal(3, building.Shapes.Count);
            Assert.Same(building.Shapes[0], corner.RefRect1);
            Assert.Same(building.Shapes[1], corner.RefRect2);
            Assert.Equal(8.5, corner.Vertices[1].X, 3);   // the first wing's end on the bottom edge
            Assert.Equal(10, corner.Vertices[2].X, 3);    // the parcel corner
            Assert.Equal(0, corner.Vertices[2].Y, 3);
            Assert.Equal(9.25, corner.Vertices[3].X, 3);  // the second wing's end on the slanted edge

            generator.RemoveCorner();
            Assert.Equal(2, building.Shapes.Count);
            Assert.All(building.Shapes, s => Assert.IsType<MassRectangle>(s));

            // Wings that end far from each other do not meet, so no corner is made.
            var apart = Wings(5.5f);
            generator.Building = apart;
            generator.GenerateCorner();
            Assert.Equal(2, apart.Shapes.Count);
        }
    }
}
