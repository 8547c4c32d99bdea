/*
 * Drives the main window through a round of parcel and building-set files. It saves the two-square
 * building and its parcel, reloads them, builds a two-building set and a two-parcel file from
 * single saved files, saves the set back and loads it as fixed buildings. It then checks the union
 * outlines and the constraint counts per parcel. Twice makes the multi-entry files, and Outline
 * turns a union into a sorted vertex string so the comparison ignores where its boundary starts.
 * The views the loads turn on are static VisualManager flags, so the test toggles them off before
 * it ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Variation;
using Xunit;

namespace ProceduralMass.Tests
{
    public class WindowParcelTests
    {
        /// <summary>
        /// A file holding the root of the given file twice under a new root, as a user puts a set
        /// together from one saved file.
        /// </summary>
        private static string Twice(string file, string root, string name)
        {
            var part = new XmlDocument();
            part.Load(file);
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement(root));
            // A file whose root already matches (a saved MassBuildings or Parcels file) gives its
            // first child, otherwise its whole root is the entry. ImportNode copies the node into
            // doc, so the same node can be added twice.
            XmlNode node = root == part.DocumentElement.Name ? part.DocumentElement.FirstChild : part.DocumentElement;
            doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
            doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
            string path = Path.Combine(Path.GetDirectoryName(file), name);
            doc.Save(path);
            return path;
        }

        private static string Outline(XmlNode union)
        {
            // Only outer boundaries count, not holes; sorting the "X,Y" strings ordinally makes
            // two outlines with the same corners compare equal whatever their start vertex or
            // winding.
            return string.Join(" ", union.SelectNodes("Floor/Boundary[@IsHole='False']/Vertex").Cast<XmlNode>()
                .Select(v => v.Attributes["X"].Value + "," + v.Attributes["Y"].Value).OrderBy(p => p, System.StringComparer.Ordinal));
        }

        [Fact]
        public void ParcelsBuildingSetsAndTheirOutlinesAreSavedLoadedAndCounted()
        {
            string dir = WindowGraphTests.Dir("pm_wparcel");
            using (var w = new WindowDriver())
            {
                WindowGraphTests.Squares(w, 2);
                w.Click("tsbSave", Path.Combine(dir, "building.xml"));
                w.Click("tsbSaveParcel", Path.Combine(dir, "parcel.xml"));
                w.Click("tsbLoadParcel", Path.Combine(dir, "parcel.xml"));
                // The parcel is the outline of the two squares, 4 x 2.
                Assert.Equal(8, w.Get<List<Parcel>>("parcels").Single().Area(), 4);

                w.Click("tsbLoadAllBuildings", Twice(Path.Combine(dir, "building.xml"), "MassBuildings", "set.xml"));
                // Each building loaded from the duplicated file keeps both of its squares.
                Assert.Equal(new[] { 2, 2 }, w.Get<List<MassBuilding>>("allBuildings").Select(b => b.Shapes.Count).ToArray());
                string saved = Path.Combine(dir, "saved.xml");
                w.Click("tsbSaveAllBuildings", saved);
                var doc = new XmlDocument();
                doc.Load(saved);
                // The saved set has one child element per building, each loading back on its own
                // through MassBuilding.Load.
                Assert.Equal(new[] { 2, 2 }, doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => MassBuilding.Load(n, saved).Shapes.Count).ToArray());
                w.Click("tsbLoadFixedBuildings", saved);
                Assert.Equal(2, w.Get<List<MassBuilding>>("fixedBuildings").Count);

                w.Click("tsbSaveUnion", Path.Combine(dir, "unions.xml"));
                w.Click("tsbConvertUnions", saved);
                // Both the window's union file and the converted file, saved.xml's name with U
                // added, hold one outline per building: the 4 x 2 rectangle from (-1, -1) to (3,
                // 1).
                foreach (string file in new[] { "unions.xml", "savedU.xml" })
                {
                    doc.Load(Path.Combine(dir, file));
                    Assert.Equal(new[] { "-1,-1 -1,1 3,-1 3,1", "-1,-1 -1,1 3,-1 3,1" },
                        doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(Outline).ToArray());
                }

                // Each building of the set on its own copy of the parcel.
                w.Click("tsbLoadParcel", Twice(Path.Combine(dir, "parcel.xml"), "Parcels", "parcels.xml"));
                w.Messages.Clear();
                w.Click("tsbCountConstraints");
                // One message per parcel; the two parcels are copies of one, so their counts
                // match.
                Assert.Equal(2, w.Messages.Count);
                Assert.True(int.Parse(w.Messages[0]) > 0);
                Assert.Equal(w.Messages[0], w.Messages[1]);

                // The loads turned on the views of all buildings and of the parcels; they are
                // turned off again for the windows that follow.
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }
    }
}
