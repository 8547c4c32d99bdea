using System.IO;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using Xunit;

namespace ProceduralMass.Tests
{
    public class WindowDocumentTests
    {
        [Fact]
        public void AddedShapesAreSavedAndOpenedAgain()
        {
            string file = Path.Combine(Path.GetTempPath(), "pm_window_doc.xml");
            using (var w = new WindowDriver())
            {
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                w.Click("tsmiAddGeneralTriangle");
                Assert.Equal(new[] { MassShapeType.Rectangle, MassShapeType.GeneralTriangle },
                    w.Get<MassBuilding>("building").Shapes.Select(s => s.ShapeType).ToArray());

                w.Click("tsbSave", file);
                w.Click("tsbNew");
                Assert.Empty(w.Get<MassBuilding>("building").Shapes);

                w.Click("tsbOpen", file);
                var shapes = w.Get<MassBuilding>("building").Shapes;
                Assert.IsType<MassRectangle>(shapes[0]);
                Assert.IsType<MassGeneralTriangle>(shapes[1]);
            }
        }
    }
}
